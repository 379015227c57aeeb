// A small replacement of SdlDotNet for this project: only the members the game calls,
// handing the work to Tao.Sdl (SDL 1.2, SDL_image and SDL_ttf).
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using SdlDotNet.Graphics.Primitives;
using Tao.Sdl;

namespace SdlDotNet.Graphics
{
    public class Surface : IDisposable
    {
        internal IntPtr Handle;
        bool transparent;
        Color transparentColor;

        internal Surface(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                throw new InvalidOperationException(Sdl.SDL_GetError());
            Handle = handle;
        }

        /// <summary>Loads an image file (PNG and the other SDL_image formats).</summary>
        public Surface(string file) : this(SdlImage.IMG_Load(file))
        {
        }

        /// <summary>An empty 32-bit surface.</summary>
        internal Surface(int width, int height)
            : this(Sdl.SDL_CreateRGBSurface(Sdl.SDL_SWSURFACE, width, height, 32, 0xFF0000, 0xFF00, 0xFF, 0))
        {
        }

        ~Surface()
        {
            // SDL leaves the screen surface alone here.
            Sdl.SDL_FreeSurface(Handle);
        }

        /// <summary>Frees the pixels now rather than when the GC comes by.</summary>
        public void Dispose()
        {
            Sdl.SDL_FreeSurface(Handle);
            Handle = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        // SDL_Surface opens with Uint32 flags, SDL_PixelFormat *format and int w, h, at these offsets on
        // 32 and 64-bit machines alike (Tao's own SDL_Surface struct is packed for 32-bit only).
        IntPtr Format
        {
            get { return Marshal.ReadIntPtr(Handle, IntPtr.Size); }
        }

        Size Size
        {
            get { return new Size(Marshal.ReadInt32(Handle, 2 * IntPtr.Size), Marshal.ReadInt32(Handle, 2 * IntPtr.Size + 4)); }
        }

        /// <summary>A copy in the screen's pixel format, which blits faster.</summary>
        public Surface Convert()
        {
            return new Surface(Sdl.SDL_DisplayFormat(Handle));
        }

        public void Blit(Surface source)
        {
            Blit(source, Point.Empty);
        }

        public void Blit(Surface source, Point destination)
        {
            Size size = source.Size;
            Sdl.SDL_Rect from = new Sdl.SDL_Rect(0, 0, (short)size.Width, (short)size.Height);
            Sdl.SDL_Rect to = new Sdl.SDL_Rect((short)destination.X, (short)destination.Y, 0, 0);
            Sdl.SDL_BlitSurface(source.Handle, ref from, Handle, ref to);
            GC.KeepAlive(source);
        }

        public void Fill(Color color)
        {
            Fill(new Rectangle(Point.Empty, Size), color);
        }

        public void Fill(Rectangle rectangle, Color color)
        {
            Sdl.SDL_Rect rect = new Sdl.SDL_Rect((short)rectangle.X, (short)rectangle.Y, (short)rectangle.Width, (short)rectangle.Height);
            Sdl.SDL_FillRect(Handle, ref rect, MapColor(color));
        }

        /// <summary>Draws the outline of the box, one pixel wide.</summary>
        public void Draw(Box box, Color color)
        {
            Rectangle r = box.Rectangle;
            Fill(new Rectangle(r.X, r.Y, r.Width, 1), color);
            Fill(new Rectangle(r.X, r.Bottom - 1, r.Width, 1), color);
            Fill(new Rectangle(r.X, r.Y, 1, r.Height), color);
            Fill(new Rectangle(r.Right - 1, r.Y, 1, r.Height), color);
        }

        int MapColor(Color color)
        {
            return Sdl.SDL_MapRGB(Format, color.R, color.G, color.B);
        }

        /// <summary>Whether pixels of TransparentColor are left out when this surface is blitted.</summary>
        public bool Transparent
        {
            set { transparent = value; SetColorKey(); }
        }

        public Color TransparentColor
        {
            set { transparentColor = value; SetColorKey(); }
        }

        void SetColorKey()
        {
            Sdl.SDL_SetColorKey(Handle, transparent ? Sdl.SDL_SRCCOLORKEY : 0, MapColor(transparentColor));
        }
    }

    public static class Video
    {
        public static Surface SetVideoMode(int width, int height)
        {
            Sdl.SDL_Init(Sdl.SDL_INIT_VIDEO);
            Sdl.SDL_EnableUNICODE(1);
            return new Surface(Sdl.SDL_SetVideoMode(width, height, 0, Sdl.SDL_SWSURFACE));
        }

        public static string WindowCaption
        {
            set { Sdl.SDL_WM_SetCaption(value, value); }
        }

        /// <summary>Shows the frame drawn on the screen surface.</summary>
        public static void Update()
        {
            Sdl.SDL_Flip(Sdl.SDL_GetVideoSurface());
        }
    }

    public class Font
    {
        IntPtr handle;

        public Font(string file, int pointSize)
        {
            SdlTtf.TTF_Init();
            handle = SdlTtf.TTF_OpenFont(file, pointSize);
            if (handle == IntPtr.Zero)
                throw new InvalidOperationException(SdlTtf.TTF_GetError());
        }

        /// <summary>Renders one line of text over a background of its own; an empty text gives an empty surface.</summary>
        public Surface Render(string text, Color foreground, Color background, bool antiAlias)
        {
            int width, height;
            // Tao hands TTF_Size* a UTF-16 string, which is what TTF_SizeUNICODE reads.
            SdlTtf.TTF_SizeUNICODE(handle, text, out width, out height);
            Surface result = new Surface(width, height);
            result.Fill(background);
            if (text.Length > 0)
            {
                Sdl.SDL_Color color = new Sdl.SDL_Color(foreground.R, foreground.G, foreground.B);
                Surface glyphs = new Surface(antiAlias ? SdlTtf.TTF_RenderText_Blended(handle, text, color)
                    : SdlTtf.TTF_RenderText_Solid(handle, text, color));
                result.Blit(glyphs);
                glyphs.Dispose();
            }
            return result;
        }
    }
}
