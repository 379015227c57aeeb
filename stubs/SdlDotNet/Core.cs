// A small replacement of SdlDotNet for this project: only the members the game calls,
// handing the work to Tao.Sdl (SDL 1.2 events and timer).
using System;
using System.Drawing;
using SdlDotNet.Input;
using Tao.Sdl;

namespace SdlDotNet.Core
{
    public class TickEventArgs : EventArgs
    {
        public float SecondsElapsed;

        public TickEventArgs(float secondsElapsed)
        {
            SecondsElapsed = secondsElapsed;
        }
    }

    public static class Events
    {
        static bool quit;

        public static event EventHandler<TickEventArgs> Tick;
        public static event EventHandler<MouseButtonEventArgs> MouseButtonDown;
        public static event EventHandler<MouseButtonEventArgs> MouseButtonUp;
        public static event EventHandler<KeyboardEventArgs> KeyboardDown;
        public static event EventHandler<KeyboardEventArgs> KeyboardUp;

        /// <summary>
        /// Hands SDL's events to the handlers and raises Tick about 60 times a second, until the
        /// window is closed or QuitApplication is called.
        /// </summary>
        public static void Run()
        {
            int last = Sdl.SDL_GetTicks();
            while (!quit)
            {
                Sdl.SDL_Event e;
                while (Sdl.SDL_PollEvent(out e) != 0)
                {
                    if (e.type == Sdl.SDL_QUIT)
                        quit = true;
                    else if (e.type == Sdl.SDL_MOUSEBUTTONDOWN || e.type == Sdl.SDL_MOUSEBUTTONUP)
                        Raise(e.type == Sdl.SDL_MOUSEBUTTONDOWN ? MouseButtonDown : MouseButtonUp,
                            new MouseButtonEventArgs(new Point(e.button.x, e.button.y)));
                    else if (e.type == Sdl.SDL_KEYDOWN || e.type == Sdl.SDL_KEYUP)
                        Raise(e.type == Sdl.SDL_KEYDOWN ? KeyboardDown : KeyboardUp,
                            new KeyboardEventArgs((Key)e.key.keysym.sym, (char)e.key.keysym.unicode));
                }

                Sdl.SDL_Delay(16);
                int now = Sdl.SDL_GetTicks();
                Raise(Tick, new TickEventArgs((now - last) / 1000f));
                last = now;
            }
        }

        public static void QuitApplication()
        {
            quit = true;
        }

        static void Raise<T>(EventHandler<T> handler, T e) where T : EventArgs
        {
            if (handler != null)
                handler(null, e);
        }
    }
}
