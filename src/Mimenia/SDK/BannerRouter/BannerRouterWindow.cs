using Mimenia.SDK.GUI;
using Mimenia.SDK.Networking;
using UnityEngine;

namespace Mimenia.SDK.BannerRouter
{
    /// <summary>
    /// A window that shows a promo banner of another game: a new weighted random banner at each
    /// opening, hidden while none is loaded.
    /// </summary>
    public class BannerRouterWindow : WindowBase
    {
        [SerializeField]
        protected BannerButton bannerButton;

        protected LoadedFile myFile;

        protected override bool TryOpen()
        {
            if (!IsOpened)
                myFile = BannerRouter.GetRandomBanner(myFile == null ? string.Empty : myFile.Checksum);
            return base.TryOpen();
        }

        public override void OnOpen()
        {
            bannerButton.gameObject.SetActive(myFile != null);
            if (myFile != null)
            {
                bannerButton.Init(myFile);
                Statistics.SetEvent("BANNER_SHOW", myFile.Checksum);
            }
        }
    }
}
