/*
 * Keeps sounds in two groups, short effects and music, each with its own volume. Each Create
 * method applies its group's current volume to the new sound and remembers it, so a later change
 * to EffectsVolume or MusicVolume reaches every sound already made. The two volumes are saved to
 * and loaded from a small XML file. Dispose frees every sound and empties both groups.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace JalleZo.Audio
{
    /// <summary>
    /// Makes sounds and keeps the effects and music volumes (0 to 100) on them
    /// </summary>
    public class SoundManager : IDisposable
    {
        private List<Sound> samples = new List<Sound>();	///< Short effects
        private List<Sound> streams = new List<Sound>();	///< Music
        private int effectsVolume = 100;
        private int musicVolume = 100;

        public int EffectsVolume
        {
            get
            {
                return effectsVolume;
            }
            set
            {
                // Stored before the loop so that sounds created later also start at this value.
                effectsVolume = value;
                foreach (Sound sound in samples)
                    sound.SetVolume(value);
            }
        }

        public int MusicVolume
        {
            get
            {
                return musicVolume;
            }
            set
            {
                musicVolume = value;
                foreach (Sound sound in streams)
                    sound.SetVolume(value);
            }
        }

        /// <summary>
        /// Creates short effect, played at EffectsVolume
        /// </summary>
        public Sound CreateSample(string file)
        {
            Sound sound = new Sound(file);
            sound.SetVolume(effectsVolume);
            samples.Add(sound);
            return sound;
        }

        /// <summary>
        /// Creates music, played at MusicVolume
        /// </summary>
        public Sound CreateStream(string file)
        {
            Sound sound = new Sound(file);
            sound.SetVolume(musicVolume);
            streams.Add(sound);
            return sound;
        }

        public void SaveSettings(string file)
        {
            // The file holds a sound root with effectsVolume and musicVolume children, for example
            // 100 and 100.
            new XElement("sound", new XElement("effectsVolume", effectsVolume),
                new XElement("musicVolume", musicVolume)).Save(file);
        }

        public void LoadSettings(string file)
        {
            XElement settings = XElement.Load(file);
            // Goes through the property setters so the loaded volumes reach sounds that already
            // exist. A missing element makes the explicit int conversion throw.
            EffectsVolume = (int)settings.Element("effectsVolume");
            MusicVolume = (int)settings.Element("musicVolume");
        }

        /// <summary>
        /// Stops and frees every sound made
        /// </summary>
        public void Dispose()
        {
            foreach (Sound sound in samples)
                sound.Dispose();
            foreach (Sound sound in streams)
                sound.Dispose();
            // The lists are emptied after disposal so that later volume changes skip the freed
            // sounds. The manager can still create new sounds afterwards.
            samples.Clear();
            streams.Clear();
        }
    }
}
