// A small replacement of SdlDotNet for this project: only the members the game calls.
using System.Drawing;

namespace SdlDotNet.Graphics.Primitives
{
    /// <summary>A rectangle outline, drawn with Surface.Draw.</summary>
    public struct Box
    {
        public Rectangle Rectangle;

        public Box(Point location, Size size)
        {
            Rectangle = new Rectangle(location, size);
        }
    }
}
