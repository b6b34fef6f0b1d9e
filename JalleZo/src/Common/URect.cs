using System.Drawing;

namespace JalleZo.Common
{
    /// <summary>
    /// Unified rectangle: position and size in virtual coordinates
    /// </summary>
    public struct URect
    {
        public UPoint pos;	///< Position
        public UPoint size;	///< Size

        /// <summary>
        /// Constructor from position and size
        /// </summary>
        public URect(float x, float y, float width, float height)
        {
            pos = new UPoint(x, y);
            size = new UPoint(width, height);
        }

        /// <summary>
        /// Converts unified rectangle to the real (screen) one
        /// </summary>
        public static explicit operator RectangleF(URect rect)
        {
            return new RectangleF(rect.pos, rect.size);
        }
    }
}
