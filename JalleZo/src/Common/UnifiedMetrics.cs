namespace JalleZo.Common
{
    /// <summary>
    /// Relation of virtual (native) coordinates to the screen ones
    /// </summary>
    public static class UnifiedMetrics
    {
        public static float xRatio = 1;		///< Screen width over native width
        public static float yRatio = 1;		///< Screen height over native height
        public static float xOffset = 0;	///< Screen X of virtual 0
        public static float yOffset = 0;	///< Screen Y of virtual 0

        private static int nativeWidth, nativeHeight, screenWidth, screenHeight;

        /// <summary>
        /// Sets resolution, the screens are laid out for
        /// </summary>
        public static void SetNativeRes(int width, int height)
        {
            nativeWidth = width;
            nativeHeight = height;
            Recalc();
        }

        /// <summary>
        /// Sets real resolution (back buffer size). Called by the video driver
        /// </summary>
        public static void SetScreenRes(int width, int height)
        {
            screenWidth = width;
            screenHeight = height;
            Recalc();
        }

        private static void Recalc()
        {
            if (nativeWidth > 0 && screenWidth > 0)
            {
                xRatio = (float)screenWidth / nativeWidth;
                yRatio = (float)screenHeight / nativeHeight;
            }
        }
    }
}
