using System.Diagnostics;

namespace JalleZo.Common
{
    /// <summary>
    /// Game time, taken once a frame
    /// </summary>
    public static class Timer
    {
        private static Stopwatch clock = new Stopwatch();	///< Runs since Init
        private static int currentTimeMs;	///< Time of the last Update

        /// <summary>
        /// Milliseconds since Init, as of the last Update
        /// </summary>
        public static int CurrentTimeMs
        {
            get
            {
                return currentTimeMs;
            }
        }

        /// <summary>
        /// Starts counting from 0
        /// </summary>
        public static void Init()
        {
            clock.Reset();
            clock.Start();
            currentTimeMs = 0;
        }

        /// <summary>
        /// Takes current time. Called once a frame
        /// </summary>
        public static void Update()
        {
            currentTimeMs = (int)clock.ElapsedMilliseconds;
        }

        /// <summary>
        /// Formats time as minutes:seconds
        /// </summary>
        public static string TimeToString(int ms)
        {
            return (ms / 60000).ToString("00") + ":" + (ms / 1000 % 60).ToString("00");
        }
    }
}
