/*
 * Keeps the bank bundle list on a scene component and serves it through static lookups. It also
 * stores the purchase history in PlayerPrefs under "byed", as SKUs joined by spaces. AddBuy
 * appends to that string and marks the cached BuySum stale; BuyCount counts the entries, and
 * BuySum totals the rounded prices of known SKUs. Subscription state is rechecked when the store
 * reports loaded and again after the app resumes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Sirenix.OdinInspector;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Items;

namespace Mimenia.SDK.IAP
{
	public class BankBundles : MonoBehaviour
	{
		public static List<VirtualGood> list
		{
			get
			{
				// Null until Awake has run, so the static lookups below need an instance in the
				// scene first.
				if (instance == null) return null;
				return instance.savedList;
			}
		}
		private static BankBundles instance;
		private static System.Action removeAds;
		private static System.Action unlockAll;
		private static System.Action FullVersion;

		[Sirenix.OdinInspector.LabelText("Bundles"),
		Sirenix.OdinInspector.ListDrawerSettings(NumberOfItemsPerPage = 6, Expanded = true, ListElementLabelName = "tag")]
		public List<VirtualGood> savedList = new List<VirtualGood>();

		void Awake()
		{
			instance = this;
			IAPWrapper.OnLoaded += delegate ()
			{
				VIP.CheckUnsubscribe(VIP.BoosterType.Subscribtion);
			};
		}

		public static VirtualGood getBySKU(string pSKU)
		{
			// Matches the full tag with the bundle identifier appended, while getByTag matches the
			// bare _tag.
			return (list.Find(delegate (VirtualGood obj) { return obj.tag.Equals(pSKU); }));
		}

		public static VirtualGood getByTag(string pTag)
		{
			return list.Find(delegate (VirtualGood obj) { return obj._tag.Equals(pTag); });
		}

		public static List<Tuple<string, ProductType>> AssetsList()
		{
			var lJSON = new List<Tuple<string, ProductType>>();
			foreach (VirtualGood product in list)
			{
				// Subscription boosters register as subscription products, and every other bundle
				// registers as consumable.
				lJSON.Add(new Tuple<string, ProductType>(product.ShopTag, product.Booster == VIP.BoosterType.Subscribtion ? ProductType.Subscription : ProductType.Consumable));
			}
			return lJSON;
		}

		static int _buysum = -1;
		public static int BuyCount
		{
			get
			{
				{
					string buyed = Buyed();
					if (string.IsNullOrEmpty(buyed)) return 0;
					else
					{
						// Spaces become commas, so "a b c" splits into 3 entries.
						buyed = buyed.Trim().Replace(" ", ",");
						return buyed.Split(',').Length;
					}
				}
			}
		}

		public static string Buyed()
		{
			if (PlayerPrefs.HasKey("byed"))
				return PlayerPrefs.GetString("byed");
			else return string.Empty;
		}

		public static void AddBuy(string sku)
		{
			_buysum = -1;
			string buyed = "";
			if (PlayerPrefs.HasKey("byed"))
				buyed = PlayerPrefs.GetString("byed") + " " + sku;
			else buyed = sku;

			PlayerPrefs.SetString("byed", buyed);
		}

		public static int BuySum
		{
			get
			{
				// -1 marks the cache as stale; AddBuy resets it to -1 so the next read recomputes.
				if (_buysum < 0)
				{
					_buysum = 0;
					string buyed = Buyed();
					if (!string.IsNullOrEmpty(buyed))
					{
						string[] ss = buyed.Trim().Split(' ');
						foreach (string s in ss)
						{
							VirtualGood package = BankBundles.getBySKU(s);
							if (package != null)
								_buysum += Mathf.RoundToInt(package._price);
						}
					}
				}
				return _buysum;
			}
		}

		void OnApplicationPause(bool _isPaused)
		{
			if (!_isPaused && IAPWrapper.Instance != null)
			{
				// On resume this waits 12 seconds, reinitialises the store, and rechecks the
				// subscription once the store reports ready.
				Clocks.CallIn(() =>
				{
					IAPWrapper.Instance.ReInitWrapper(() =>
					{
						VIP.CheckUnsubscribe(VIP.BoosterType.Subscribtion);
					});
				}, 12f);
			}
		}
	}
}
