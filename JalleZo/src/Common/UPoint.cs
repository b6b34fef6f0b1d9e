using System.Drawing;

namespace JalleZo.Common
{
    /// <summary>
    /// Unified point. Just an idea.
    /// Stores virtual coordinates instead of real (screen) coordinates
    /// </summary>
    public struct UPoint
    {
        private PointF p;		///< Virtual coordinates

        private bool recalc;			///< Do we need to recalculate cached values
        private PointF cachedResultP;	///< Cached value of the Point. As a result of cast operation
        private SizeF cachedResultS;	///< Cached value of the Size. As a result of cast operation

        /// <summary>
        /// Represents X unified (virtual) coordinate.
        /// When set, makes a cache recalculation
        /// </summary>
        public float X
        {
            get
            {
                return p.X;
            }
            set
            {
                p.X = value;
                recalc = true;
            }
        }

        /// <summary>
        /// Represents Y unified (virtual) coordinate.
        /// When set, makes a cache recalculation
        /// </summary>
        public float Y
        {
            get
            {
                return p.Y;
            }
            set
            {
                p.Y = value;
                recalc = true;
            }
        }

        /// <summary>
        /// Recalculates internal caches
        /// </summary>
        private void Recalc()
        {
            // Screen size is the virtual value scaled by the ratio; the position adds the offset
            // too. With xRatio 2 and xOffset 10, X = 5 gives width 10 and position 20.
            cachedResultS.Width = cachedResultP.X = p.X * UnifiedMetrics.xRatio;
            cachedResultS.Height = cachedResultP.Y = p.Y * UnifiedMetrics.yRatio;

            cachedResultP.X += UnifiedMetrics.xOffset;
            cachedResultP.Y += UnifiedMetrics.yOffset;

            recalc = false;
        }

        /// <summary>
        /// Constructor, that sets internal coords
        /// to specified values
        /// </summary>
        public UPoint(int nX, int nY)
        {
            p = new PointF(nX, nY);
            cachedResultP = new PointF();
            cachedResultS = new SizeF();
            recalc = true;
        }

        /// <summary>
        /// Same as previous, but coordinates may be floats
        /// </summary>
        public UPoint(float nX, float nY)
        {
            p = new PointF(nX, nY);
            cachedResultP = new PointF();
            cachedResultS = new SizeF();
            recalc = true;
        }

        /// <summary>
        /// Converts unified format to the Point
        /// </summary>
        /// <param name="vec">Unified Point</param>
        /// <returns>Real point</returns>
        public static implicit operator PointF(UPoint vec)
        {
            // vec is a copy, so the recomputed cache and cleared flag are not stored back; the
            // work repeats on every cast from a point whose flag is set.
            if (vec.recalc)
                vec.Recalc();
            return vec.cachedResultP;
        }

        /// <summary>
        /// Converts unified format to the Size
        /// </summary>
        /// <param name="vec">Unified Point</param>
        /// <returns>Real size</returns>
        public static implicit operator SizeF(UPoint vec)
        {
            if (vec.recalc)
                vec.Recalc();
            return vec.cachedResultS;
        }
    }
}
