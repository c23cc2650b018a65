/*
 * A serializable bank bundle: its tag, base price, booster type and item contents, plus the store
 * price and currency loaded at run time. Content counts are expressions that take the player level
 * as argument "L".
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;

namespace Mimenia.SDK.IAP
{
	[System.Serializable]
	public class VirtualGood
	{

		#region Default
		public string _tag;
		public float _price;
		public string page;
		public bankPromoIcons showBanner;
		[Id(typeof(ItemDatabase))]
		public int id;
		public VIP.BoosterType Booster = VIP.BoosterType.None;
		[ExpressionArgument("L", 1d, "")]
		public List<ItemDynamic> contents = new List<ItemDynamic>();

		#endregion
		#region Programm Vars
		private string loadedPrice = string.Empty;
		private string _currency = string.Empty;

		[NonSerialized]
		public bool canPurchase = true;

		#endregion
		#region Getters
		/// <summary>
		/// The SKU is the tag joined to the current bundle identifier, so "gems" with identifier
		/// "abc" gives "gems.abc".
		/// </summary>
		public string tag { get { return _tag + "." + Config.CurrentBundle.identifier; } }
		public string ShopTag
		{
			get
			{
				return tag;
			}
		}
		public string price
		{
			get
			{
				// Before a store price is loaded this shows the base price and currency, so 4.99
				// with no currency gives "4.99 $".
				return string.IsNullOrEmpty(loadedPrice) ? string.Format("{0} {1}", _price, currency) : loadedPrice;
			}
			set
			{
				loadedPrice = value;
			}
		}
		public string currency
		{
			get
			{
				return string.IsNullOrEmpty(_currency) ? "$" : _currency;
			}
			set
			{
				_currency = value;
			}
		}
		/// <summary>
		/// Evaluates the count of the content entry whose id equals this bundle's id, so contents
		/// must include such an entry.
		/// </summary>
		public int amount { get { return (int)contents.Find((itd) => itd.id == id).Count.Evaluate(new Expression.Arg("L", Player.Current.level)); } }

		public List<Item> GetItems()
		{
			Expression.Arg level = new Expression.Arg("L", Player.Current.level);
			List<Item> _items = new List<Item>();
			foreach (ItemDynamic pair in contents)
			{
				_items.Add(pair.AsItem(level));
			}
			return _items;
		}

		public bool Contains(int itemId)
		{
			return contents.Find(item => item.id == itemId) != null;
		}
		#endregion

		public string icon
		{
			get
			{
				// Banner types without a sticker give an empty string.
				switch (showBanner)
				{
					case bankPromoIcons.BEST: return "stiker_best";
					case bankPromoIcons.HIT: return "stiker_hit";
					case bankPromoIcons.HOT: return "stiker_hot";
					case bankPromoIcons.NEW: return "stiker_new";
				}
				return string.Empty;
			}
		}
	}
}
