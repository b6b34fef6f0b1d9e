using System.Drawing;
using Microsoft.DirectX.Direct3D;

namespace JalleZo.Graphics
{
    /// <summary>
    /// Texture split into equal frames, laid left to right, then row by row
    /// </summary>
    public class SpriteSheet
    {
        private Size frame;	///< Frame size
        private int columns;	///< Frames in a row

        public SpriteSheet(Size frame, Texture texture)
        {
            this.frame = frame;
            columns = texture.GetLevelDescription(0).Width / frame.Width;
        }

        /// <summary>
        /// Source rectangle of frame i
        /// </summary>
        public Rectangle GetSpriteRect(int i)
        {
            return new Rectangle(i % columns * frame.Width, i / columns * frame.Height, frame.Width, frame.Height);
        }
    }
}
