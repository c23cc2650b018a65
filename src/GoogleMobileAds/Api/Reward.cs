/*
 * Event data for a granted reward: its type name and its numeric amount.
 */
using UnityEngine;

namespace GoogleMobileAds.Api
{
	using System;
	public class Reward : EventArgs
	{
		public Reward()
		{
		}

		public String Type
		{
			get;
			set;
		}

		public Double Amount
		{
			get;
			set;
		}
	}

}
