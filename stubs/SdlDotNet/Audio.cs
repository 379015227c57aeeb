// A small replacement of SdlDotNet for this project: only the members the game calls,
// handing the work to Tao.Sdl (SDL_mixer).
using System;
using System.IO;
using Tao.Sdl;

namespace SdlDotNet.Audio
{
    public class Sound
    {
        static bool mixerOpened;
        string file;
        IntPtr chunk;

        public Sound(string file)
        {
            if (!File.Exists(file))
                throw new FileNotFoundException("No such sound", file);
            this.file = file;
        }

        /// <summary>Plays the sound once on a free channel; the mixer is opened, and the file loaded, on first use.</summary>
        public void Play()
        {
            if (!mixerOpened)
            {
                mixerOpened = true;
                SdlMixer.Mix_OpenAudio(SdlMixer.MIX_DEFAULT_FREQUENCY, (short)SdlMixer.MIX_DEFAULT_FORMAT, 2, 1024);
            }
            if (chunk == IntPtr.Zero)
                chunk = SdlMixer.Mix_LoadWAV(file);
            SdlMixer.Mix_PlayChannel(-1, chunk, 0);
        }
    }
}
