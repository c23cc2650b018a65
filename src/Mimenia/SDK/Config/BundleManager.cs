using Mimenia.SDK.Tools;

namespace Mimenia.SDK.Config
{
    /// <summary>
    /// Settings of the application bundle for the platform it is built for (Content/bundle.json):
    /// the ad service's ids and keywords and the store page.
    /// </summary>
    public static class BundleManager
    {
        private static readonly JsonObject data = Content.Read("bundle") ?? new JsonObject();

        /// <summary> The platform of the build, from "platform" </summary>
        public static PlatformTypes platform = data.Get("platform", string.Empty).Cast(PlatformTypes.Android);

        /// <summary> The settings of the current platform </summary>
        private static JsonObject Platform => data.Get(platform.ToString(), new JsonObject());

        public static string GoogleAdsID => Platform.Get("adsAppId", string.Empty);

        public static string GoogleAdUnitId => Platform.Get("adsUnitId", string.Empty);

        public static string[] AdsKeywords => data.Get("adsKeywords", new JsonArray()).ConvertAll(_word => (string) _word).ToArray();

        /// <summary> The game's page in the platform's store </summary>
        public static string AppLink()
        {
            return string.Format(Platform.Get("store", string.Empty), CurrentBundle.identifier);
        }
    }
}
