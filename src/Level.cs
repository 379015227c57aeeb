/*
 * Base class for the boards. It holds the events Core subscribes to, and virtual members that Core
 * calls every tick and on input, with do-nothing defaults that each level overrides as needed.
 * Subclasses raise the events through the On methods.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SdlDotNet.Audio;
using SdlDotNet.Graphics;

namespace RuckingenurTwo
{
    // Event Data for showing a datasheet
    class ShowDatasheetEventArgs : EventArgs
    {
        public string Datasheet;

       public ShowDatasheetEventArgs(String datasheet)
        {
            Datasheet = datasheet;
        }
    }

    partial class Level
    {
        public event EventHandler<ShowDatasheetEventArgs> ShowDatasheet;
        public event EventHandler<DataEventArgs> DataOutput;
        public event EventHandler LevelWon;
        public event EventHandler LevelLost;

        /// <summary>
        /// Each On method checks for subscribers, so raising an event that nothing handles does
        /// nothing.
        /// </summary>
        protected void OnShowDatasheet(ShowDatasheetEventArgs e)
        {
            if (ShowDatasheet != null)
                ShowDatasheet(this, e);
        }

        protected void OnDataOutput(DataEventArgs e)
        {
            if (DataOutput != null)
                DataOutput(this, e);
        }

        protected void OnLevelWon()
        {
            if (LevelWon != null)
                LevelWon(this, EventArgs.Empty);
        }

        protected void OnLevelLost()
        {
            if (LevelLost != null)
                LevelLost(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes the value into the register, unless the register is read-only.
        /// </summary>
        protected void WriteRegister(Register register, string value)
        {
            // Only Read registers refuse writes; Write and Full registers take the value.
            if (register.Access != RegAccess.Read)
                register.Value = value;
        }

        public virtual Dictionary<int, Point> TestPoints
        {
            // Core enumerates this every tick to draw and probe the test points.
            get { return null; }
        }

        public virtual void MouseDown(Point position) { }
        public virtual void MouseUp() { }
        public virtual float ReadVoltage(int point) { return 0; }
        public virtual void SetPulse(int point, PinState state) {}
        /// <summary>
        /// Null tells Core the point has no debug interface.
        /// </summary>
        public virtual List<Register> ReadDebug(int point) { return null; }
        public virtual void WriteDebug(int point, int register, string data){}
        public virtual void WriteSerial(int point, string data){}
        public virtual void Update(float timeDelta) { }
        public virtual void Draw(Surface texScreen, bool highlightClickRegions) { }
        public virtual void DrawFinal(Surface texScreen) { }
    }
}
