/*
 * Follows the pointer and buttons through a form's mouse events and copies them into the public
 * fields and a button snapshot at each Update, once a frame. Buttons are a flag set: MouseDown
 * adds a button to both down and pressed, while MouseUp removes it from down only.
 */
using System.Drawing;
using System.Windows.Forms;

namespace JalleZo.Input
{
    /// <summary>
    /// Mouse state, gathered from the form's events and taken once a frame
    /// </summary>
    public class Mouse
    {
        public int absoluteX;		///< Pointer X in client pixels
        public int absoluteY;		///< Pointer Y in client pixels

        private MouseButtons buttons;	///< Buttons down, as of the last Update
        private MouseButtons down;	///< Buttons down now
        private MouseButtons pressed;	///< Buttons pressed since the last Update, so a short click isn't missed
        private Point position;		///< Pointer position now

        public Mouse(Form form)
        {
            form.MouseMove += delegate(object sender, MouseEventArgs e) { position = e.Location; };
            form.MouseDown += delegate(object sender, MouseEventArgs e)
            {
                position = e.Location;
                down |= e.Button;
                pressed |= e.Button;
            };
            form.MouseUp += delegate(object sender, MouseEventArgs e)
            {
                position = e.Location;
                down &= ~e.Button;
            };
        }

        /// <summary>
        /// Takes the state gathered since the last frame
        /// </summary>
        public void Update()
        {
            absoluteX = position.X;
            absoluteY = position.Y;
            // Or-ing in pressed keeps a click that began and ended between two Updates. For
            // example, with down None and pressed Left, buttons becomes Left for this one frame.
            buttons = down | pressed;
            pressed = MouseButtons.None;
        }

        public bool IsKeyDown(MouseButtons button)
        {
            // When several flags are passed, this returns true if any one of them is down.
            return (buttons & button) != 0;
        }
    }
}
