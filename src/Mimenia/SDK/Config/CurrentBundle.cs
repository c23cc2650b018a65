using Mimenia.SDK.Tools;

namespace Mimenia.SDK.Config
{
    /// <summary> The application bundle that is running; the store's product ids end with its identifier </summary>
    public static class CurrentBundle
    {
        private static string _identifier;

        /// <summary> The application id, from "identifier" of Content/bank.json </summary>
        public static string identifier => _identifier ??= (Content.Read("bank") ?? new JsonObject()).Get("identifier", string.Empty);
    }
}
