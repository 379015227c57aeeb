/*
 * Data shared by the levels and Core: a debugger register with its access rule and text value, and
 * the event data for text a level puts out on a test point.
 */
using System;
using System.Windows.Forms;
using SdlDotNet.Graphics;

namespace RuckingenurTwo
{
    public enum RegAccess
    {
        Read,
        Write,
        Full
    }

    public enum DataType
    {
        Serial,
        Alien
    }

    class Register
    {
        public RegAccess Access;
        public string Name;
        public string Value;

        public Register(RegAccess access, string name, string value)
        {
            Access = access;
            Name = name;
            Value = value;
        }
    }

    class DataEventArgs : EventArgs
    {
        public DataType Type;
        /// <summary>
        /// Test point number; Core matches it against the probed point to feed the serial monitor.
        /// </summary>
        public int Origin;
        public string Data;

        public DataEventArgs(DataType type, int origin, string data)
        {
            Type = type;
            Origin = origin;
            Data = data;
        }
    }
}
