// A small replacement of SdlDotNet for this project: only the members the game calls.
using System;
using System.Drawing;

namespace SdlDotNet.Input
{
    /// <summary>The keys the game reads, with SDL 1.2's key codes.</summary>
    public enum Key
    {
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        UpArrow = 273,
        DownArrow = 274,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285
    }

    public class KeyboardEventArgs : EventArgs
    {
        public Key Key;
        /// <summary>The character typed, or '\0' where the key types none.</summary>
        public char Unicode;

        public KeyboardEventArgs(Key key, char unicode)
        {
            Key = key;
            Unicode = unicode;
        }
    }

    public class MouseButtonEventArgs : EventArgs
    {
        public Point Position;

        public MouseButtonEventArgs(Point position)
        {
            Position = position;
        }
    }
}
