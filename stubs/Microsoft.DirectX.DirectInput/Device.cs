// Stand-in for Managed DirectX's Microsoft.DirectX.DirectInput.Device, SystemGuid and
// CooperativeLevelFlags: the keyboard's state is gathered from the KeyDown and KeyUp events of
// the window whose handle SetCooperativeLevel receives. All keys are released when that window
// is deactivated (a Form) or loses focus (any other control).
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
    public static class SystemGuid
    {
        // Any fixed value does: only the keyboard is stood in for.
        public static readonly Guid Keyboard = new Guid("7e1b2c4d-3a5f-4c2e-8d90-1f6a0b3c5d01");
    }

    [Flags]
    public enum CooperativeLevelFlags
    {
        Exclusive = 1,
        NonExclusive = 2,
        Foreground = 4,
        Background = 8,
        NoWindowsKey = 16,
    }

    public class Device : IDisposable
    {
        private static readonly Dictionary<Keys, Key> keyMap = BuildKeyMap();
        private readonly bool[] down = new bool[256];
        private Control window;

        public Device(Guid deviceGuid)
        {
        }

        /// <summary>
        /// If the handle belongs to no Control, the keys stay up.
        /// </summary>
        public void SetCooperativeLevel(IntPtr hwnd, CooperativeLevelFlags flags)
        {
            Detach();
            window = Control.FromHandle(hwnd);
            if (window == null) return;
            window.KeyDown += OnKeyDown;
            window.KeyUp += OnKeyUp;
            Form form = window as Form;
            if (form != null)
            {
                // Keys pressed while a child control has the focus count too.
                form.KeyPreview = true;
                form.Deactivate += OnFocusLost;
            }
            else
            {
                window.LostFocus += OnFocusLost;
            }
        }

        public void Acquire()
        {
        }

        public KeyboardState GetCurrentKeyboardState()
        {
            lock (down)
            {
                return new KeyboardState((bool[])down.Clone());
            }
        }

        public void Dispose()
        {
            Detach();
        }

        private void Detach()
        {
            if (window == null) return;
            window.KeyDown -= OnKeyDown;
            window.KeyUp -= OnKeyUp;
            Form form = window as Form;
            if (form != null) form.Deactivate -= OnFocusLost;
            else window.LostFocus -= OnFocusLost;
            window = null;
            OnFocusLost(null, EventArgs.Empty);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            SetKey(e.KeyCode, true);
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            SetKey(e.KeyCode, false);
        }

        private void OnFocusLost(object sender, EventArgs e)
        {
            lock (down)
            {
                Array.Clear(down, 0, down.Length);
            }
        }

        private void SetKey(Keys code, bool isDown)
        {
            Key key;
            if (!keyMap.TryGetValue(code, out key)) return;
            lock (down)
            {
                down[(int)key] = isDown;
            }
        }

        /// <summary>
        /// Keys whose names are the same in both enums (letters, digits, F1..F12, Space, Escape,
        /// Return, ...) map by name; the rest are listed.
        /// </summary>
        private static Dictionary<Keys, Key> BuildKeyMap()
        {
            Dictionary<Keys, Key> map = new Dictionary<Keys, Key>();
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                Keys code;
                if (Enum.TryParse(key.ToString(), out code)) map[code] = key;
            }
            map[Keys.Up] = Key.UpArrow;
            map[Keys.Down] = Key.DownArrow;
            map[Keys.Left] = Key.LeftArrow;
            map[Keys.Right] = Key.RightArrow;
            map[Keys.ShiftKey] = Key.LeftShift;
            map[Keys.LShiftKey] = Key.LeftShift;
            map[Keys.RShiftKey] = Key.RightShift;
            map[Keys.ControlKey] = Key.LeftControl;
            map[Keys.LControlKey] = Key.LeftControl;
            map[Keys.RControlKey] = Key.RightControl;
            return map;
        }
    }
}
