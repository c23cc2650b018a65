// Stand-in for the game's promo-content server (the requests of BannerRouter and FileLoader).
// It runs in process and serves the sample promo data of the PromoData folder:
//   <Url><platform>/<bundle>/banners.php  -> the tab-separated table of promoted games (banners.tsv),
//   <Url><platform>/<game>/<checksum>.jpg -> the picture of that game, PromoData/<game>/<checksum>.jpg.
// The same table is served to every platform and bundle; anything else answers 404.
using System;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace Servers
{
    public static class PromoServer
    {
        /// <summary>The default of BannerRouter.serverURL.</summary>
        public const string Url = "http://promo-content.example/content/";

        /// <summary>The folder of the sample data (PromoData beside the program unless a test says otherwise).</summary>
        public static string Folder = Path.Combine(AppContext.BaseDirectory, "PromoData");

        /// <summary>When set (by a test), the table served instead of banners.tsv.</summary>
        public static string Table;

        public static void Register()
        {
            StandInServers.Register(Url, Handle);
        }

        private static WebResponseInfo Handle(WebRequestInfo _request)
        {
            string[] parts = _request.Url.Substring(Url.Length).Split('?')[0].Split('/');
            if (parts.Length == 3 && parts[2] == "banners.php")
                return Answer(Table != null ? Encoding.UTF8.GetBytes(Table) : Read("banners.tsv"));
            if (parts.Length == 3 && parts[2].EndsWith(".jpg"))
                return Answer(Read(Path.Combine(parts[1], parts[2])));
            return new WebResponseInfo(404, "not found");
        }

        private static byte[] Read(string _file)
        {
            string path = Path.Combine(Folder, _file);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        private static WebResponseInfo Answer(byte[] _body)
        {
            return _body == null ? new WebResponseInfo(404, "not found") : new WebResponseInfo(200, _body);
        }
    }
}
