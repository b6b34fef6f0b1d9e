using System;

namespace JalleZo.Audio
{
    /// <summary>
    /// Sound effect or music, made by the SoundManager
    /// </summary>
    public class Sound : IDisposable
    {
        internal Microsoft.DirectX.AudioVideoPlayback.Audio audio;	///< Played sound

        internal Sound(string file)
        {
            audio = new Microsoft.DirectX.AudioVideoPlayback.Audio(file);
        }

        /// <summary>
        /// Sets volume from 0 (silent) to 100 (full); the device takes hundredths of a decibel
        /// </summary>
        public void SetVolume(int volume)
        {
            audio.Volume = volume <= 0 ? -10000 : Math.Max(-10000, (int)(2000 * Math.Log10(volume / 100.0)));
        }

        /// <summary>
        /// Plays from the beginning
        /// </summary>
        public void Play()
        {
            audio.Stop();
            audio.Play();
        }

        public bool IsPlaying()
        {
            return audio.Playing;
        }

        public void Dispose()
        {
            audio.Stop();
            audio.Dispose();
        }
    }
}
