using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Mimenia.SDK.Networking
{
    /// <summary> What a loaded file is: icons and pictures are textures, the rest is text </summary>
    public enum FileType
    {
        NONE,
        ICON,
        PICTURE
    }

    /// <summary> The named values of a file; the columns of the promo table carry the same names </summary>
    public enum FileParam
    {
        NAME,
        BANNER,
        ICON,
        BUNDLE,
        PERC
    }

    /// <summary>
    /// A remote file, known by its checksum: once downloaded, its content is kept in memory and in
    /// its folder on the device, so a later start finds it loaded.
    /// </summary>
    public class LoadedFile : ISerializable<JsonObject>, IDisposable
    {
        public string url;

        private string folder;
        private Texture texture;
        private string text;
        private readonly Dictionary<FileParam, string> values = new Dictionary<FileParam, string>();

        public FileType Type { get; private set; }
        public string Checksum { get; set; } = string.Empty;
        /// <summary> Whether the last table still lists the file </summary>
        public bool FileActual { get; set; }

        public string Name { get { return GetValue(FileParam.NAME); } }

        /// <summary> The name of the file in the folder: one per name and type, whatever its checksum </summary>
        public string FileName
        {
            get { return Name + "." + Type + (IsTexture ? ".jpg" : ".txt"); }
        }

        /// <summary> The store page of the game that the file promotes </summary>
        public string Link
        {
            get { return "https://play.google.com/store/apps/details?id=" + GetValue(FileParam.BUNDLE); }
        }

        private bool IsTexture { get { return Type == FileType.ICON || Type == FileType.PICTURE; } }
        private string LocalPath { get { return System.IO.Path.Combine(folder, FileName); } }

        public bool IsLoaded { get { return texture != null || text != null || File.Exists(LocalPath); } }
        public bool IsTextureLoaded { get { return texture != null; } }

        public static LoadedFile Create(string _name, string _path, FileType _type)
        {
            var result = new LoadedFile { folder = _path ?? string.Empty, Type = _type };
            result.SetValue(FileParam.NAME, _name ?? string.Empty);
            return result;
        }

        /// <summary> Setting the texture also writes it to the folder </summary>
        public Texture Texture
        {
            get { return texture; }
            set
            {
                texture = value;
                if (value is Texture2D texture2D)
                    Write(texture2D.EncodeToJPG());
            }
        }

        /// <summary> Setting the text also writes it to the folder </summary>
        public string Text
        {
            set
            {
                text = value;
                if (value != null)
                    Write(System.Text.Encoding.UTF8.GetBytes(value));
            }
        }

        /// <summary> The texture, read from the folder when it is not in memory; null when not loaded </summary>
        public Task<Texture> GetTextureAsync()
        {
            if (texture != null || !File.Exists(LocalPath))
                return Task.FromResult(texture);
            string path = LocalPath;
            return Task.Run(() =>
            {
                var loaded = new Texture2D(2, 2);
                loaded.LoadImage(File.ReadAllBytes(path));
                texture = loaded;
                return (Texture) loaded;
            });
        }

        public string GetValue(FileParam _param)
        {
            return values.GetOrDefault(_param, string.Empty);
        }

        public int GetIntValue(FileParam _param)
        {
            return int.TryParse(GetValue(_param), out int result) ? result : 0;
        }

        public void SetValue(FileParam _param, string _value)
        {
            values[_param] = _value;
        }

        /// <summary> Drops the content, from memory and from the folder, so it loads again (any thread) </summary>
        public void Clear()
        {
            text = null;
            texture = null;
            if (File.Exists(LocalPath))
                File.Delete(LocalPath);
        }

        public void Dispose()
        {
            if (texture != null)
                UnityEngine.Object.Destroy(texture);
            texture = null;
        }

        private void Write(byte[] _bytes)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(LocalPath, _bytes);
        }

        public JsonObject Serialize()
        {
            var data = new JsonObject();
            data["type"] = (int) Type;
            data["checksum"] = Checksum;
            data["url"] = url;
            var list = new JsonObject();
            foreach (var pair in values)
                list[pair.Key.ToString()] = pair.Value;
            data["values"] = list;
            return data;
        }

        public void Deserialize(JsonObject _data)
        {
            Type = _data.Get("type", 0).Cast(FileType.NONE);
            Checksum = _data.Get("checksum", string.Empty);
            url = _data.Get<string>("url", null);
            values.Clear();
            foreach (var pair in _data.Get("values", new JsonObject()))
                values[pair.Key.Cast(FileParam.NAME)] = pair.Value as string ?? string.Empty;
        }
    }
}
