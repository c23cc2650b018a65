using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// Holds the windows of the GUI, opens and closes them, and runs calls queued until no window
    /// is open.
    /// </summary>
    public class GUIManager : MonoBehaviour
    {
        public static GUIManager Instance { get; private set; }

        public static Canvas Canvas => Instance != null ? Instance.canvas : null;

        /// <summary> True while the windows are being created </summary>
        public static bool IsInitializing { get; private set; }

        public enum SpriteMode
        {
            Normal,
            Additive,
            Grayscale
        }

        /// <summary> Draws the images normally, lit up (a pressed button) or grey (a disabled one): the material named after the mode </summary>
        public static void ToggleSpriteMode(UnityEngine.UI.Image[] _images, SpriteMode _mode)
        {
            Material material = _mode == SpriteMode.Normal ? null : new Material { name = "UI/" + _mode };
            foreach (var image in _images)
            {
                if (image != null)
                    image.material = material;
            }
        }

        [SerializeField]
        private Canvas canvas;

        private readonly List<WindowBase> windows = new List<WindowBase>();
        private readonly List<Action> queue = new List<Action>();

        private void Awake()
        {
            Instance = this;
            if (canvas == null)
                canvas = GetComponentInChildren<Canvas>(true);
            // The windows of the scene, the closed (inactive) ones too, which wake up only when opened.
            IsInitializing = true;
            foreach (var window in GetComponentsInChildren<WindowBase>(true))
                Register(window);
            IsInitializing = false;
        }

        public static void Register(WindowBase _window)
        {
            if (Instance == null || Instance.windows.Contains(_window))
                return;
            Instance.windows.Add(_window);
            if (!_window.IsOpened)
                _window.gameObject.SetActive(false);
        }

        public IList<WindowBase> Windows => windows;

        public T GetWindow<T>() where T : WindowBase
        {
            foreach (var window in windows)
            {
                if (window is T found)
                    return found;
            }
            return null;
        }

        public T OpenWindow<T>() where T : WindowBase
        {
            var window = GetWindow<T>();
            if (window != null)
                window.Open();
            return window;
        }

        public void OpenWindowQueued<T>(bool _ignoreHints = false, bool _ignoreDialogs = false, bool _ignoreOthers = false, bool _afterQueue = false) where T : WindowBase
        {
            CallInQueue(() => OpenWindow<T>(), _ignoreHints, _ignoreDialogs, _ignoreOthers, _afterQueue);
        }

        public void CloseWindow<T>() where T : WindowBase
        {
            var window = GetWindow<T>();
            if (window != null)
                window.Close();
        }

        public void CloseAllWindows(bool _withQueue = true)
        {
            if (_withQueue)
                queue.Clear();
            foreach (var window in windows.ToArray())
                window.Close();
        }

        /// <summary>
        /// Whether any window is open, leaving out the kinds that the flags ignore (hints, dialogs,
        /// the other windows). With _countQueue a waiting queued call counts as well.
        /// </summary>
        public bool AnyWindowsOpened(bool _ignoreHints = false, bool _ignoreDialogs = false, bool _ignoreOthers = false, bool _countQueue = false)
        {
            if (_countQueue && queue.Count > 0)
                return true;
            foreach (var window in windows)
            {
                if (!window.IsOpened)
                    continue;
                bool ignored = window is IHintWindow ? _ignoreHints : window is UIDialog ? _ignoreDialogs : _ignoreOthers;
                if (!ignored)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the call once no window is open (of the kinds that the flags don't ignore), in the
        /// order of the queue. With _afterQueue it also waits for the calls queued before it.
        /// </summary>
        public void CallInQueue(Action _call, bool _ignoreHints = false, bool _ignoreDialogs = false, bool _ignoreOthers = false, bool _afterQueue = false)
        {
            if (!AnyWindowsOpened(_ignoreHints, _ignoreDialogs, _ignoreOthers, _afterQueue))
            {
                _call.Execute();
                return;
            }
            queue.Add(_call);
        }

        private void Update()
        {
            if (queue.Count == 0 || AnyWindowsOpened(true))
                return;
            var call = queue[0];
            queue.RemoveAt(0);
            call.Execute();
        }
    }

    /// <summary> A window that only hints, such as an item hint; it doesn't hold the queue </summary>
    public interface IHintWindow
    {
    }
}
