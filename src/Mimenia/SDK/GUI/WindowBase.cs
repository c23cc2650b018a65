using System;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// A window of the GUI: its object is active while the window is open.
    /// </summary>
    public class WindowBase : MonoBehaviour
    {
        /// <summary> Seconds of the window's opening animation </summary>
        public float AnimationTime = 0.25f;

        public bool IsOpened { get; private set; }

        /// <summary> Who opened the window, as given to Open </summary>
        public object Sender { get; private set; }

        protected virtual void Awake()
        {
            GUIManager.Register(this);
        }

        /// <summary> A window whose object is switched off counts as closed </summary>
        protected virtual void OnDisable()
        {
            IsOpened = false;
        }

        /// <summary> The window decides whether it may open now </summary>
        protected virtual bool TryOpen()
        {
            return true;
        }

        public virtual void OnOpen()
        {
        }

        public virtual void OnClose()
        {
        }

        public bool CanBeOpened(bool _ignoreOpened, bool _ignoreOthers)
        {
            if (IsOpened && !_ignoreOpened)
                return false;
            return _ignoreOthers || !GUIManager.Instance.AnyWindowsOpened();
        }

        public bool Open()
        {
            if (!TryOpen())
                return false;
            bool wasOpened = IsOpened;
            IsOpened = true;
            gameObject.SetActive(true);
            if (!wasOpened)
                OnOpen();
            return true;
        }

        /// <summary> Opens the window for a map object, which becomes its sender </summary>
        public virtual bool Open(Entities.EntityBase _entity)
        {
            Sender = _entity;
            return Open();
        }

        public void Close()
        {
            if (!IsOpened)
                return;
            IsOpened = false;
            OnClose();
            gameObject.SetActive(false);
        }

        public static T Open<T>(object _sender = null) where T : WindowBase
        {
            var window = GUIManager.Instance.GetWindow<T>();
            if (window == null)
                return null;
            window.Sender = _sender;
            // A map object opens the window for itself (UIDailyBonus takes its rewards from it).
            if (_sender is Entities.EntityBase entity)
                window.Open(entity);
            else
                window.Open();
            return window;
        }
    }
}
