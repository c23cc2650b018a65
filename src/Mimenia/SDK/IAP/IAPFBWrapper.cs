/*
 * A store that registers itself as the IAPWrapper instance in Start and reports subscriptions as
 * Unsupported with zero remaining time. HandleResult takes a Facebook SDK purchase response. Null
 * or error responses are only logged. A success grants the product through PlayerItems.Purchase,
 * then consumes the purchase token through a Graph API POST.
 */
using System;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Mimenia.SDK.IAP
{
	public class IAPFBWrapper : IAPWrapper
	{

		private void Start()
		{
			// Registered in Start rather than Awake, so IAPWrapper.Purchase calls made before this
			// point log an error.
			IAPWrapper.Instance = this;
		}

		public override void Buy(string pBundle)
		{
		}

		public override long RemainingSubTime(string pBundle)
		{
			return 0;
		}

		public override Result IsAutoRenewing(string _bundle)
		{
			return Result.Unsupported;
		}

		public override Result IsSubscribed(string _bundle)
		{
			return Result.Unsupported;
		}

		public override Result IsCanceled(string _bundle)
		{
			return Result.Unsupported;
		}

		public override void ReInitWrapper(Action _onInitialized)
		{
		}

		void HandleResult(Facebook.Unity.IResult result)
		{
			if (result == null)
			{
				Debug.Log("Null Response");
				return;
			}

			if (!string.IsNullOrEmpty(result.Error))
			{
				Debug.LogError("FB result : " + result.Error);
			}
			else
			{
				string productID = result.ResultDictionary["product_id"].ToString();
				string purchaseToken = result.ResultDictionary["purchase_token"].ToString();

				//Give the player the product
				PlayerItems.Purchase(productID);

				// Tell FB the product has been fulfilled, which consumes it so the user can buy it again
				string request = string.Format("/{0}/consume?access_token={1}", purchaseToken, Facebook.Unity.AccessToken.CurrentAccessToken.TokenString);
				Facebook.Unity.FB.API(request, Facebook.Unity.HttpMethod.POST, null);
			}
		}
	}
}
