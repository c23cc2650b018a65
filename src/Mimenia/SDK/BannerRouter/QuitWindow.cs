using Mimenia.SDK.GUI;

namespace Mimenia.SDK.BannerRouter
{
    /// <summary> The promo banner window that is shown when the friends quests are not open yet </summary>
    public class QuitWindow : BannerRouterWindow
    {
        /// <summary> Opens the window; unless _force, only while no other window is open </summary>
        public static void Show(bool _force)
        {
            var window = GUIManager.Instance.GetWindow<QuitWindow>();
            if (window != null && window.CanBeOpened(false, _force))
                window.Open();
        }
    }
}
