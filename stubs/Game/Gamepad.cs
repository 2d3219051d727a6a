// Stand-in for the game's gamepad UI framework: the base of its screens and panels, and their states.
using GamepadUI.StateManager;
using UnityEngine;

namespace GamepadUI.StateManager
{
    public enum UIState { Closed, Active, Backgrounded }
}

namespace GamepadUI.Core
{
    public abstract class GamepadUIComponent : MonoBehaviour
    {
        public UIState State { get; private set; }
        public bool IsActive => State != UIState.Closed;
        public bool IsBackgrounded => State == UIState.Backgrounded;

        public void Open()
        {
            gameObject.SetActive(true);
            State = UIState.Active;
            OnOpen();
        }

        public void Close()
        {
            if (!IsActive) return;
            State = UIState.Closed;
            OnClose();
            gameObject.SetActive(false);
        }

        /// <summary>Another screen covers this one; it stays open underneath.</summary>
        public void Background() { if (IsActive) State = UIState.Backgrounded; }

        protected virtual void OnOpen() { }
        protected virtual void OnClose() { }
    }
}
