/*
 * Abstract store front with a static Instance that a concrete store sets. Purchase forwards to
 * that instance, or logs an error when none is set, and subscription queries answer with a Result.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public abstract class IAPWrapper : MonoBehaviour
{
	public static IAPWrapper Instance;

	public static System.Action OnLoaded;

	public abstract void Buy(string pBundle);

	public static void Purchase(string pBundle)
	{
		if (Instance != null)
		{
			Instance.Buy(pBundle);
		}
		else
		{
			Debug.LogError("Store not initialized ");
		}
	}

	public abstract long RemainingSubTime(string pBundle);

	public abstract Result IsAutoRenewing(string _bundle);

	public abstract Result IsSubscribed(string _bundle);

	public abstract Result IsCanceled(string _bundle);

	public abstract void ReInitWrapper(Action _onInitialized);
}
