using System;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Drawing;
using JalleZo.Game;
using JalleZo.Common;

namespace JalleZo.Graphics
{
    /// <summary>
    /// Helper class for 2d rendering
    /// </summary>
    public class SpriteBatch : IDisposable
    {
        /// <summary>
        /// The sprite is created against the shared device at construction, so the video driver
        /// must already exist before any SpriteBatch is made.
        /// </summary>
        private Sprite sprite;		///< Sprite object for work

        /// <summary>
        /// Default constructor - initializes internal sprite
        /// </summary>
        public SpriteBatch()
        {
            sprite = new Sprite(GameServices.videoDriver.GDevice);
        }

        /// <summary>
        /// Performs specified actions when device has lost
        /// </summary>
        public void NotifyLost()
        {
            // Must be called before the device is reset; the sprite holds device resources that
            // would otherwise block the reset.
            sprite.OnLostDevice();
        }

        /// <summary>
        /// Performs specified actions when device has reset
        /// </summary>
        public void NotifyReset()
        {
            // Pairs with NotifyLost and must run after the device reset succeeds, before the next
            // Begin.
            sprite.OnResetDevice();
        }

        /// <summary>
        /// Disposes allocated memory
        /// </summary>
        public void Dispose()
        {
            sprite.Dispose();
        }

        /// <summary>
        /// Begins rendering of 2d elements
        /// </summary>
        public void Begin()
        {
            sprite.Begin(SpriteFlags.None);
        }

        /// <summary>
        /// Begins rendering of 2d elements with alpha blending
        /// </summary>
        public void BeginAlpha()
        {
            sprite.Begin(SpriteFlags.AlphaBlend);
        }

        /// <summary>
        /// Ends rendering operation
        /// </summary>
        public void End()
        {
            sprite.End();
        }

        /// <summary>
        /// Draws texture from (0, 0) to (specified) size
        /// </summary>
        /// <param name="texture">Texture to draw</param>
        /// <param name="dest">Destination point</param>
        /// <param name="size">Destination size</param>
        public void Draw(Texture texture, PointF dest, SizeF size)
        {
            // Rectangle.Empty selects the whole texture; size and position are passed straight
            // through, as screen values.
            sprite.Draw2D(texture, Rectangle.Empty, size, dest, Color.White);
        }

        /// <summary>
        /// Draws full texture to specifed place on sceen
        /// </summary>
        /// <param name="texture">Texture to draw</param>
        /// <param name="dest">Place on screen</param>
        public void Draw(Texture texture, URect dest)
        {
            // URect converts its size and position through UPoint, so virtual coordinates become
            // screen pixels here.
            sprite.Draw2D(texture, Rectangle.Empty, dest.size, dest.pos, Color.White);
        }

        /// <summary>
        /// Draws part of the texture to specified place on screen
        /// </summary>
        /// <param name="texture">Texture to draw</param>
        /// <param name="source">Source area of texture</param>
        /// <param name="dest">Destination area on the screen</param>
        public void Draw(Texture texture, Rectangle source, URect dest)
        {
            sprite.Draw2D(texture, source, dest.size, dest.pos, Color.White);
        }

        /// <summary>
        /// Draws part of the textture to specified place on screen with colorizing
        /// </summary>
        /// <param name="texture">Texture to draw</param>
        /// <param name="source">Source area of texture</param>
        /// <param name="dest">Destination area on the screen</param>
        /// <param name="color">Color of texture</param>
        public void Draw(Texture texture, Rectangle source, URect dest, Color color)
        {
            // The color tints the texel colors; White leaves the texture unchanged, which is what
            // the other overloads pass.
            sprite.Draw2D(texture, source, dest.size, dest.pos, color);
        }
    }
}
