/*
 * Creates, caches and routes every player window by WindowType. Windows are instantiated from
 * prefabs on first request, initialized, and kept in m_Windows. OnInit creates and closes every
 * configured window up front. The player's window controller sends open and close requests to the
 * handlers here. CurrentWindow tracks the last window opened, and it is cleared when that window
 * closes or a close is requested. The aggregate open and close events come from every cached
 * window except the console and black-screen types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;
using NetObjects;

namespace BrandNewUI
{
    public class WindowsRoot : PlayerUIBehaviour
    {
        [Serializable]
        private class WindowData
        {
            public WindowType WindowType;
            public MovementableSimpleWindow Prefab;
        }

        [SerializeField] private WindowData[] m_WindowData;

        private Dictionary<WindowType, IWindow> m_Windows = new Dictionary<WindowType, IWindow>();
        public IWindow CurrentWindow { get; private set; }

        /// <summary>
        /// Start with empty handlers, so raising them never needs a null check.
        /// </summary>
        public event Action AnyWindowOpened = () => { };
        public event Action AnyWindowClosed = () => { };

        protected override void OnInit()
        {
            // Creates and closes every configured window. Duplicate types reuse the cached
            // instance.
            foreach (WindowData data in m_WindowData)
                GetInitializedWindow(data.WindowType).Close();

            Player.Windows.SetHandlers(OnWindowOpenRequested, OnWindowCloseRequested);

            foreach (KeyValuePair<WindowType, IWindow> window in m_Windows)
            {
                // Console and black-screen windows do not raise the aggregate open and close
                // events.
                if (window.Key == WindowType.Console ||
                    window.Key == WindowType.BlackScreen ||
                    window.Key == WindowType.BlackScreen_ClientDirector)
                    continue;

                window.Value.Opened += OnAnyWindowOpened;
                window.Value.Closed += OnAnyWindowClosed;
            }
        }

        protected override void OnUpdate()
        {
        }

        protected override void OnUninit()
        {
            Player.Windows.ClearHandlers();

            foreach (KeyValuePair<WindowType, IWindow> window in m_Windows)
            {
                if (window.Key == WindowType.Console ||
                    window.Key == WindowType.BlackScreen ||
                    window.Key == WindowType.BlackScreen_ClientDirector)
                    continue;

                window.Value.Opened -= OnAnyWindowOpened;
                window.Value.Closed -= OnAnyWindowClosed;
            }
        }

        public T GetInitializedWindow<T>(WindowType type)
            where T : PlayerUIBehaviour, IWindow
        {
            IWindow window = GetInitializedWindow(type);

            // Returns null when the window is missing or is not of type T.
            return window is T ? window as T : null;
        }

        public IWindow GetInitializedWindow(WindowType type)
        {
            IWindow wnd;

            if (m_Windows.TryGetValue(type, out wnd))
                return wnd;

            // If two entries share a type, the first one's prefab is used.
            var data = m_WindowData.FirstOrDefault(d => d.WindowType == type);

            if (data == null || data.Prefab == null)
            {
                Debug.LogErrorFormat("Unable to create {0} window. Add prefab to 'Window Data'", type.ToString());
                return null;
            }

            // Parented under this object and initialized before caching, so a window is only
            // handed out after Init.
            wnd = Instantiate(data.Prefab, transform);
            wnd.Init(Player, MappingController, Locator, PlayerUIRoot);
            m_Windows.Add(type, wnd);

            return wnd;
        }

        private void OnWindowOpenRequested(WindowType type, KeyValueStorage.UID windowOwner)
        {
            if (type == WindowType.None) return;

            IWindow wnd = GetInitializedWindow(type);

            // The target object is set before Open so the window can use it while opening.
            if (wnd is IObjectWindow)
                (wnd as IObjectWindow).SetObjectUID(windowOwner);

            // When the owner is a building, closing the window also sends the command to close the
            // current building.
            if (Locator.ObjectCreator.Get<Building>(windowOwner) != null)
                wnd.Closed += Player.Buildings.CmdCloseCurrentBuilding;

            wnd.Open();
            // Subscribed after Open, then removed by OnCurrentWindowClosed itself on the first
            // close.
            wnd.Closed += OnCurrentWindowClosed;

            CurrentWindow = wnd;
        }

        private void OnWindowCloseRequested(WindowType type, KeyValueStorage.UID windowOwner)
        {
            if (type == WindowType.None) return;

            IWindow wnd = GetInitializedWindow(type);

            // Unhooked before Close, so a requested close does not send the building-close command
            // back.
            if (Locator.ObjectCreator.Get<Building>(windowOwner) != null)
                wnd.Closed -= Player.Buildings.CmdCloseCurrentBuilding;

            wnd.Close();
            CurrentWindow = null;
        }

        private void OnCurrentWindowClosed()
        {
            if (CurrentWindow != null)
            {
                CurrentWindow.Closed -= OnCurrentWindowClosed;
                // Reverse lookup from instance to type. The tutorial is notified only when the
                // lookup yields a type other than None.
                var curType = m_Windows.FirstOrDefault(kvp => kvp.Value == CurrentWindow).Key;

                if (curType != WindowType.None)
                    Player.NewTutorial.AuthNotifyEvent(new TutorialEvent(TutorialEventType.WindowClosed, curType.ToString()));

                CurrentWindow = null;
            }
        }

        private void OnAnyWindowOpened()
        {
            AnyWindowOpened();
        }

        private void OnAnyWindowClosed()
        {
            AnyWindowClosed();
        }
    }
}
