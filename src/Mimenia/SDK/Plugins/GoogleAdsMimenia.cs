/*
 * Provides rewarded video ads through the Google Mobile Ads plugin as the single AdsMimenia
 * instance. Shows are limited by a pool that loses one slot for each rewarded view and gains one
 * for each CoolDownTime since lastShow, capped at PoolSize. An ad is requested 5 seconds after
 * start and again after every show result or load failure, and each show's result reaches its
 * stored callback at most once. The pool count and the last-show time are saved with the player
 * data under "ads".
 */
using System;
using System.Collections;
using Mimenia.SDK.Config;
using Mimenia.SDK.Tools;
using GoogleMobileAds.Api;
using UnityEngine;

namespace Mimenia.SDK.Plugins
{
	public class GoogleAdsMimenia : AdsMimenia
	{
		public int MinLevel = 5;

		private static AdsMimenia.onAdsShowCompleteFull OnAdsShowComplete = null;
		private RewardBasedVideoAd rewardBasedVideo;

		private static long lastShow;
		private static int _currentPoolSize;

		/// <summary>
		/// The getter adds one slot per full cooldown since lastShow, up to PoolSize: with cooldown
		/// 600, lastShow 1000, time 2500 and a stored 1, it returns min(1+2, PoolSize). The setter
		/// keeps the leftover part of the running cooldown, here 1500 % 600 = 300, by moving
		/// lastShow to 2200, so the next slot arrives at 2800.
		/// </summary>
		private static int currentPoolSize
		{
			get
			{
				var delta = Mathf.FloorToInt((Clocks.time - lastShow) / (float) AdsMimenia.instance.CoolDownTime);
				var uncappedPoolSize = _currentPoolSize + delta;
				return Math.Min(uncappedPoolSize, AdsMimenia.instance.PoolSize);
			}
			set
			{
				_currentPoolSize = value;
				var partialCooldown = (Clocks.time - lastShow) % AdsMimenia.instance.CoolDownTime;
				lastShow = Clocks.time - partialCooldown;
			}
		}

		private Coroutine videoRequestRoutine;
		
		/// <summary>
		/// A second copy removes itself, so only the first registers as the instance.
		/// </summary>
		void Awake()
		{
			if(AdsMimenia.instance != null)
			{
				Destroy(this);
				return;
			}
			AdsMimenia.instance = this;
		}

		/// <summary>
		/// Also registers Serialize and Deserialize with the player data under "ads".
		/// </summary>
		void Start()
		{
			MobileAds.Initialize(BundleManager.GoogleAdsID);
			SubscribeEvents();
			RequestVideo();
			
			PlayerData.SerializationSubscribe<JsonObject>("ads", Serialize, Deserialize);
		}

		void OnDestroy()
		{
			// A copy removed in Awake never subscribed.
			if(rewardBasedVideo != null)
				unSubscibeEvents();
		}

		void SubscribeEvents()
		{
			rewardBasedVideo = RewardBasedVideoAd.Instance;

			// Add event handlers for the events of the video being fetched and shown.
			rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
			rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
			rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
			rewardBasedVideo.OnAdStarted += HandleRewardBasedVideoStarted;
			rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
			rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
			rewardBasedVideo.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;
		}

		void unSubscibeEvents()
		{
			rewardBasedVideo.OnAdLoaded -= HandleRewardBasedVideoLoaded;
			rewardBasedVideo.OnAdFailedToLoad -= HandleRewardBasedVideoFailedToLoad;
			rewardBasedVideo.OnAdOpening -= HandleRewardBasedVideoOpened;
			rewardBasedVideo.OnAdStarted -= HandleRewardBasedVideoStarted;
			rewardBasedVideo.OnAdRewarded -= HandleRewardBasedVideoRewarded;
			rewardBasedVideo.OnAdClosed -= HandleRewardBasedVideoClosed;
			rewardBasedVideo.OnAdLeavingApplication -= HandleRewardBasedVideoLeftApplication;
		}

		void RequestVideo()
		{
			this.StartCoroutine(RequestRewardBasedVideo(), ref videoRequestRoutine);
		}
		
		/// <summary>
		/// The 5 second wait also spaces out retries after a failed load, since each failure
		/// requests again.
		/// </summary>
		IEnumerator RequestRewardBasedVideo()
		{
			yield return new WaitForSeconds(5f);
			rewardBasedVideo.LoadAd(CreateAdRequest(), BundleManager.GoogleAdUnitId);
		}

		AdRequest CreateAdRequest()
		{
			var builder = new AdRequest.Builder();
			var keywords = BundleManager.AdsKeywords;
			// Keywords are added from last to first; a null list leaves the request without
			// keywords.
			if (keywords != null)
			for (int i = keywords.Length - 1; i >= 0; i--)
			{
				builder.Keywords.Add(keywords[i]);
			}
			return builder.Build();
		}
		
		/// <summary>
		/// Checked in order, with the pool last, so its time math runs only once an ad is loaded
		/// and the player qualifies.
		/// </summary>
		protected override bool rewardVideoReady()
		{
			if(AdsMimenia.instance == null) return false;
			if(Player.Current == null) return false;
			if(!Player.Active.IsCurrent()) return false;
			if(Player.Current.level < MinLevel) return false;
			if(!rewardBasedVideo.IsLoaded()) return false;
			if(currentPoolSize <= 0) return false;
			
			return true;
		}
		
		/// <summary>
		/// The callback is kept in a static field until HandleShowResult runs; if no ad is loaded,
		/// failure is reported at once.
		/// </summary>
		protected override void showRewardVideo(onAdsShowCompleteFull pOnAdsShowComplete, string _actionID)
		{
			base.showRewardVideo(pOnAdsShowComplete, _actionID);
			OnAdsShowComplete =pOnAdsShowComplete;
			if(rewardBasedVideo.IsLoaded())
			{
				rewardBasedVideo.Show();
				return;
			}
			
			HandleShowResult(false, null, 0D);
			return;
		}

		/// <summary>
		/// Only a rewarded view uses a slot; the decrement reads the refilled count and stores it
		/// minus one, moving lastShow as the setter does. Clearing the callback makes each show
		/// report once: after a reward, the later close finds no callback and only requests a new
		/// ad.
		/// </summary>
		void HandleShowResult(bool isOk, String _type, double _value)
		{
			if (isOk) currentPoolSize--;
			if(OnAdsShowComplete != null)
				OnAdsShowComplete(isOk, _type, _value, lastAction);
			OnAdsShowComplete = null;
			
			RequestVideo();
		}
#region VideoEvents

		void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
		{
		}

		void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
		{
			HandleShowResult(false, args.Message, 0D);
		}

		void HandleRewardBasedVideoOpened(object sender, EventArgs args)
		{
		}

		void HandleRewardBasedVideoStarted(object sender, EventArgs args)
		{
		}

		void HandleRewardBasedVideoClosed(object sender, EventArgs args)
		{
			// Closing without a reward reports failure, with the event args' text as the type.
			HandleShowResult(false, args.ToString(), 0D);
		}

		void HandleRewardBasedVideoRewarded(object sender, Reward args)
		{
			HandleShowResult(true, args.Type, args.Amount);
		}

		void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
		{
			// A tap on the ad leaves the game while the show goes on; its reward or close ends it.
		} 
#endregion
		#region Serialization

		JsonObject Serialize(Player _player)
		{
			var json = new JsonObject();
			// The stored count is saved, not the refilled one; the refill is worked out again from
			// lastShow on load.
			json.Add("last", lastShow);
			json.Add("pool", _currentPoolSize);
			return json;
		}

		void Deserialize(Player _player, JsonObject _data)
		{
			// Defaults are the current time and a full pool; an exception while reading keeps
			// whatever was set before it.
			lastShow = Clocks.time;
			_currentPoolSize = PoolSize;
			try
			{
				if (_data != null)
				{
					if (_data.ContainsKey("last"))
						lastShow = JSONHelper.Get(_data, "last", Clocks.time);
					
					_currentPoolSize = JSONHelper.Get(_data, "pool", PoolSize);
				}
			}
			catch
			{

			}
			
			// The self-assignment folds slots gained since the saved lastShow into the stored
			// count and realigns lastShow through the setter.
			currentPoolSize = currentPoolSize;
		}
		#endregion
	}
}
