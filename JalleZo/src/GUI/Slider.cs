/*
 * Holds what a horizontal slider needs to be drawn and grabbed. That is one texture with source
 * rectangles for the track, the thumb and the dragged thumb, its place on screen, and the sound
 * played when grabbed. Only value is public, and only this assembly can create sliders.
 */
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using JalleZo.Audio;
using JalleZo.Common;

namespace JalleZo.GUI
{
    /// <summary>
    /// Horizontal slider, its value from 0 to 1
    /// </summary>
    public class Slider
    {
        /// <summary>
        /// Nothing in this class limits the value to its 0 to 1 range.
        /// </summary>
        public float value;		///< Thumb position, 0 to 1
        internal Texture texture;	///< Texture with track and thumbs
        internal Rectangle thumb;	///< Thumb, source rectangle
        internal Rectangle thumbActive;	///< Dragged thumb, source rectangle
        internal Rectangle track;	///< Track, source rectangle
        internal URect position;	///< Rectangle on screen
        internal Sound sound;		///< Played when grabbed

        internal Slider(Texture texture, Rectangle thumb, Rectangle thumbActive, Rectangle track, URect position, Sound sound)
        {
            this.texture = texture;
            this.thumb = thumb;
            this.thumbActive = thumbActive;
            this.track = track;
            this.position = position;
            this.sound = sound;
        }
    }
}
