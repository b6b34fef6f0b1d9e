using System.IO;
using JalleZo.Common;

namespace JalleZo.Graphics
{
    /// <summary>
    /// Video settings. A new instance holds the defaults: 1024x768, windowed
    /// </summary>
    public class VideoSettings
    {
        public int backBufferWidth = 1024;	///< Back buffer width
        public int backBufferHeight = 768;	///< Back buffer height
        public bool fullscreen = false;		///< Fullscreen mode

        /// <summary>
        /// Reads settings, written by SettingsSerializer
        /// </summary>
        /// <param name="filename">Settings file</param>
        public static VideoSettings FromFile(string filename)
        {
            return SettingsSerializer<VideoSettings>.Deserialize(new FileStream(filename, FileMode.Open, FileAccess.Read));
        }
    }
}
