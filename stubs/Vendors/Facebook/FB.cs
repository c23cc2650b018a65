// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity): the sign-in service.
// Offline: the player is "not logged in" until a login, which succeeds at once with the local id
// FB.LocalUserId; LogOut ends it. Graph calls answer through their callbacks with empty data
// ({"data": []}, so the friends list is empty), or with an error while nobody is logged in.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public enum HttpMethod { GET, POST, DELETE }

    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T _result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public sealed class AccessToken
    {
        /// <summary>The token of the signed-in player; null while nobody is logged in.</summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }
        public string UserId { get; }
        public IEnumerable<string> Permissions { get; }

        internal AccessToken(string _tokenString, string _userId, IEnumerable<string> _permissions)
        {
            TokenString = _tokenString;
            UserId = _userId;
            Permissions = new List<string>(_permissions ?? new string[0]);
        }
    }

    internal sealed class FBResult : IGraphResult, ILoginResult, IAppRequestResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
        public string RawResult { get; set; } = "{}";
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    public static class FB
    {
        public const string LocalUserId = "local-user";

        private static int logins;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate _onInitComplete = null)
        {
            IsInitialized = true;
            _onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> _permissions = null,
            FacebookDelegate<ILoginResult> _callback = null)
        {
            logins++;
            var token = new AccessToken("local-token-" + logins, LocalUserId, _permissions);
            AccessToken.CurrentAccessToken = token;
            _callback?.Invoke(new FBResult
            {
                AccessToken = token,
                ResultDictionary = new Dictionary<string, object>
                {
                    { "user_id", token.UserId }, { "access_token", token.TokenString }
                },
                RawResult = "{\"user_id\":\"" + token.UserId + "\",\"access_token\":\"" + token.TokenString + "\"}"
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>A Graph API call: empty data for a signed-in player, an error otherwise.</summary>
        public static void API(string _query, HttpMethod _method, FacebookDelegate<IGraphResult> _callback = null,
            IDictionary<string, string> _formData = null)
        {
            if (_callback == null) return;

            if (!IsLoggedIn)
            {
                _callback(new FBResult { Error = "Not logged in", RawResult = string.Empty });
                return;
            }

            _callback(new FBResult
            {
                ResultDictionary = new Dictionary<string, object> { { "data", new List<object>() } },
                RawResult = "{\"data\":[]}"
            });
        }

        // An invite to the player's friends: the stand-in has no friends, so it reaches nobody.
        public static void AppRequest(string _message, string title = null, FacebookDelegate<IAppRequestResult> callback = null)
        {
            if (callback == null) return;
            callback(IsLoggedIn
                ? new FBResult { ResultDictionary = new Dictionary<string, object> { { "to", new List<object>() } }, RawResult = "{\"to\":[]}" }
                : new FBResult { Error = "Not logged in", RawResult = string.Empty });
        }
    }
}
