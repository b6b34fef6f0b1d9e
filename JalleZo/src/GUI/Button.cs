/*
 * Holds what a button needs to be drawn and clicked. That is one texture with two source
 * rectangles for its normal and active looks, its place on screen in unified coordinates, and the
 * sound to play. The constructor is internal, so only this assembly can create buttons.
 */
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using JalleZo.Audio;
using JalleZo.Common;

namespace JalleZo.GUI
{
    /// <summary>
    /// Button with a text on it
    /// </summary>
    public class Button
    {
        public string text = "";	///< Text on button
        internal Texture texture;	///< Texture with both looks
        internal Rectangle normal;	///< Normal look, source rectangle
        internal Rectangle active;	///< Active look, source rectangle
        internal URect position;	///< Rectangle on screen
        internal Sound click;		///< Played on click

        internal Button(Texture texture, Rectangle normal, Rectangle active, URect position, Sound click)
        {
            this.texture = texture;
            this.normal = normal;
            this.active = active;
            this.position = position;
            this.click = click;
        }
    }
}
