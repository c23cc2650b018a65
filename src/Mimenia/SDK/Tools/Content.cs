using System;
using System.IO;

namespace Mimenia.SDK.Tools
{
    /// <summary>
    /// The game's data that the databases are filled from: the JSON files of the Content folder
    /// beside the game.
    /// </summary>
    public static class Content
    {
        /// <summary> The folder of the data; the tests may point it elsewhere </summary>
        public static string Folder = Path.Combine(AppContext.BaseDirectory, "Content");

        /// <summary> The object of Content/{_name}.json, or null when there is no such file </summary>
        public static JsonObject Read(string _name)
        {
            string path = Path.Combine(Folder, _name + ".json");
            return File.Exists(path) ? JsonObject.FromJson(File.ReadAllText(path)) : null;
        }
    }
}
