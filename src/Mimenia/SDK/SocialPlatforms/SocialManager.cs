using System;
using System.Collections.Generic;
using Facebook.Unity;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK.SocialPlatforms
{
    /// <summary> The player of the social network </summary>
    public class SocialPlayer
    {
        public string id;
    }

    /// <summary> The social network that the player is signed in to </summary>
    public static class SocialManager
    {
        /// <summary> Null until the player signs in </summary>
        public static SocialPlayer player;

        public static string id => player != null ? player.id : null;

        /// <summary> The game's group on Facebook </summary>
        public static string groupURL = "https://www.facebook.com/groups/mimenia.farm";

        /// <summary> The player's friends who play the game, read after the login </summary>
        public static readonly List<SocialPlayer> friends = new List<SocialPlayer>();

        public static bool facebookLoggedIn => FB.IsLoggedIn;

        /// <summary> Signs in to Facebook, then reads the friends; _onComplete runs either way </summary>
        public static void FacebookLogin(Action _onComplete)
        {
            if (!FB.IsInitialized)
            {
                FB.Init(() => FacebookLogin(_onComplete));
                return;
            }

            FB.LogInWithReadPermissions(new[] {"public_profile", "user_friends"}, _result =>
            {
                if (!string.IsNullOrEmpty(_result.Error) || _result.Cancelled || _result.AccessToken == null)
                {
                    Debug.LogWarning("Facebook login failed: " + _result.Error);
                    _onComplete.Execute();
                    return;
                }

                player = new SocialPlayer {id = _result.AccessToken.UserId};
                FB.API("me/friends", HttpMethod.GET, _friends =>
                {
                    friends.Clear();
                    if (string.IsNullOrEmpty(_friends.Error) && _friends.ResultDictionary.TryGetValue("data", out object data) && data is IList<object> list)
                    {
                        foreach (var friend in list)
                        {
                            if (friend is IDictionary<string, object> fields && fields.TryGetValue("id", out object friendId))
                                friends.Add(new SocialPlayer {id = friendId.ToString()});
                        }
                    }
                    _onComplete.Execute();
                });
            });
        }

        /// <summary> Opens the game's group in the Facebook app or the browser </summary>
        public static void OpenGroupFBApp()
        {
            NativeTools.OpenURL(groupURL);
        }

        /// <summary> Invites the player's friends to the game </summary>
        public static void AppRequest()
        {
            FB.AppRequest(Language.Get("fb_invite_text"), title: Language.Get("fb_friendly"), callback: _result =>
            {
                if (!string.IsNullOrEmpty(_result.Error))
                    Debug.LogWarning("Facebook invite failed: " + _result.Error);
            });
        }
    }
}
