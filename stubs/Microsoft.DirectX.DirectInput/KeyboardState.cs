// Stand-in for Managed DirectX's DirectInput KeyboardState and Key: a snapshot of which keys are
// down, indexed by Key. Key values are the keyboard's scan codes, as in DirectInput.
using System;

namespace Microsoft.DirectX.DirectInput
{
    /// <summary>
    /// Only some of DirectInput's keys have a member here. Keys such as the numeric pad, Minus,
    /// Equals and the Alt keys are absent, so their state cannot be read.
    /// </summary>
    public enum Key
    {
        Escape = 0x01,
        D1 = 0x02, D2 = 0x03, D3 = 0x04, D4 = 0x05, D5 = 0x06,
        D6 = 0x07, D7 = 0x08, D8 = 0x09, D9 = 0x0A, D0 = 0x0B,
        Back = 0x0E,
        Tab = 0x0F,
        Q = 0x10, W = 0x11, E = 0x12, R = 0x13, T = 0x14, Y = 0x15, U = 0x16, I = 0x17, O = 0x18, P = 0x19,
        Return = 0x1C,
        LeftControl = 0x1D,
        A = 0x1E, S = 0x1F, D = 0x20, F = 0x21, G = 0x22, H = 0x23, J = 0x24, K = 0x25, L = 0x26,
        LeftShift = 0x2A,
        Z = 0x2C, X = 0x2D, C = 0x2E, V = 0x2F, B = 0x30, N = 0x31, M = 0x32,
        RightShift = 0x36,
        Space = 0x39,
        F1 = 0x3B, F2 = 0x3C, F3 = 0x3D, F4 = 0x3E, F5 = 0x3F, F6 = 0x40,
        F7 = 0x41, F8 = 0x42, F9 = 0x43, F10 = 0x44, F11 = 0x57, F12 = 0x58,
        RightControl = 0x9D,
        Home = 0xC7,
        UpArrow = 0xC8,
        PageUp = 0xC9,
        LeftArrow = 0xCB,
        RightArrow = 0xCD,
        End = 0xCF,
        DownArrow = 0xD0,
        PageDown = 0xD1,
        Insert = 0xD2,
        Delete = 0xD3,
    }

    public class KeyboardState
    {
        private readonly bool[] down;

        internal KeyboardState(bool[] down)
        {
            this.down = down;
        }

        public bool this[Key key]
        {
            get
            {
                int index = (int)key;
                return index >= 0 && index < down.Length && down[index];
            }
        }
    }
}
