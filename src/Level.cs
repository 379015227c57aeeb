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
        /// <summary>
        /// Name of the datasheet to show; "none" hides the current datasheet.
        /// </summary>
        public string Datasheet;

       public ShowDatasheetEventArgs(String datasheet)
        {
            Datasheet = datasheet;
        }
    }

    partial class Level
    {
        /// <summary>
        /// The base level exposes no test points; subclasses override this with their own map.
        /// </summary>
        public virtual Dictionary<int, Point> TestPoints
        {
            get { return null; }
        }

        public virtual void MouseDown(Point position) { }
        public virtual void MouseUp() { }
        public virtual float ReadVoltage(int point) { return 0; }
        public virtual void SetPulse(int point, PinState state) {}
        public virtual List<Register> ReadDebug(int point) { return null; }
        public virtual void WriteDebug(int point, int register, string data){}
        public virtual void WriteSerial(int point, string data){}
        public virtual void Update(float timeDelta) { }
        public virtual void Draw(Surface texScreen, bool highlightClickRegions) { }
    }
}
