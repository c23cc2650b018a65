// Stand-in for the game's profile server (the requests of ServerDataTransfer and Player.checkUploadedProfile).
// It runs in process: it keeps each uploaded profile by user id and serves it back.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace Servers
{
    public static class ProfileServer
    {
        public const string Url = "https://profile.mimenia.local/";

        private class Profile
        {
            public string Data;
            public string Level;
            public long SaveTime;
        }

        private static readonly Dictionary<string, Profile> profiles = new Dictionary<string, Profile>();

        public static void Register()
        {
            StandInServers.Register(Url, Handle);
        }

        private static WebResponseInfo Handle(WebRequestInfo _request)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in Encoding.UTF8.GetString(_request.Body ?? new byte[0]).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=', 2);
                form[parts[0]] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
            }
            form.TryGetValue("uid", out var uid);
            form.TryGetValue("mode", out var mode);
            profiles.TryGetValue(uid ?? string.Empty, out var profile);
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            switch (mode)
            {
                case "getProfile":
                    return Answer(profile == null ? string.Empty : now + ":" + profile.SaveTime + ":" + profile.Level);
                case "loadProfile":
                    return profile == null ? new WebResponseInfo(404, Encoding.UTF8.GetBytes("no profile")) : Answer(profile.Data);
                case "saveProfile":
                    profiles[uid ?? string.Empty] = new Profile {Data = form.GetValueOrDefault("data"), Level = form.GetValueOrDefault("level", "1"), SaveTime = now};
                    return Answer("ok");
                default:
                    return new WebResponseInfo(400, Encoding.UTF8.GetBytes("unknown mode"));
            }
        }

        private static WebResponseInfo Answer(string _text)
        {
            return new WebResponseInfo(200, Encoding.UTF8.GetBytes(_text));
        }
    }
}
