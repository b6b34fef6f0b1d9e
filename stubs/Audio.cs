// STAND-IN for Managed DirectX 9's AudioVideoPlayback, which is Windows-only and a sound device: it makes
// no sound. Duration comes from the file's own header (WAV, Ogg Vorbis), and Playing is true from Play
// until that much time has passed.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Microsoft.DirectX.AudioVideoPlayback
{
    public class Audio : IDisposable
    {
        private Stopwatch clock = new Stopwatch();
        private double duration;

        /// <summary>Volume in hundredths of a decibel, -10000 silent to 0 full</summary>
        public int Volume { get; set; }

        /// <summary>Length in seconds</summary>
        public double Duration { get { return duration; } }

        public bool Playing { get { return clock.IsRunning && clock.Elapsed.TotalSeconds < duration; } }

        public Audio(string fileName)
        {
            byte[] file = File.ReadAllBytes(fileName);
            string text = Encoding.ASCII.GetString(file);
            if (text.StartsWith("OggS", StringComparison.Ordinal))
            {
                // Sample rate from the Vorbis identification header; length in samples from the last page's granule position
                int rate = BitConverter.ToInt32(file, text.IndexOf("\x01vorbis", StringComparison.Ordinal) + 12);
                duration = BitConverter.ToInt64(file, text.LastIndexOf("OggS", StringComparison.Ordinal) + 6) / (double)rate;
            }
            else
            {
                int byteRate = BitConverter.ToInt32(file, text.IndexOf("fmt ", StringComparison.Ordinal) + 16);
                duration = BitConverter.ToInt32(file, text.IndexOf("data", StringComparison.Ordinal) + 4) / (double)byteRate;
            }
        }

        public void Play()
        {
            clock.Start();
        }

        public void Stop()
        {
            clock.Reset();
        }

        public void Dispose()
        {
            clock.Reset();
        }
    }
}
