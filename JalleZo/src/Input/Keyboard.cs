/*
 * Gathers key events from a form between frames and turns them into a snapshot when Update runs
 * once a frame. IsKeyDown then answers from a state that stays fixed for the whole frame. The
 * class also builds up the printable characters typed, with backspace deleting the last one, until
 * ResetTypedString empties them.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace JalleZo.Input
{
    /// <summary>
    /// Keyboard state, gathered from the form's events and taken once a frame, and the typed text
    /// </summary>
    public class Keyboard
    {
        private HashSet<Keys> keys = new HashSet<Keys>();	///< Keys down, as of the last Update
        private HashSet<Keys> down = new HashSet<Keys>();	///< Keys down now
        private HashSet<Keys> pressed = new HashSet<Keys>();	///< Keys pressed since the last Update
        private string typedString = "";			///< Text typed since ResetTypedString

        public string TypedString { get { return typedString; } }

        public Keyboard(Form form)
        {
            // KeyPreview lets the form receive key events before its focused child control does,
            // so keys are caught whichever control has focus.
            form.KeyPreview = true;
            form.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                down.Add(e.KeyCode);
                pressed.Add(e.KeyCode);
            };
            form.KeyUp += delegate(object sender, KeyEventArgs e) { down.Remove(e.KeyCode); };
            form.KeyPress += delegate(object sender, KeyPressEventArgs e)
            {
                // Backspace removes one character and does nothing when the text is empty. Other
                // control characters, such as Enter, are dropped.
                if (e.KeyChar == '\b')
                {
                    if (typedString.Length > 0)
                        typedString = typedString.Substring(0, typedString.Length - 1);
                }
                else if (!char.IsControl(e.KeyChar))
                    typedString += e.KeyChar;
            };
        }

        /// <summary>
        /// Takes the state gathered since the last frame
        /// </summary>
        public void Update()
        {
            keys = new HashSet<Keys>(down);
            // Merging in the pressed keys keeps a quick tap visible for one frame. For example, if
            // A goes down and up between two Updates, down lacks A but pressed has it, so
            // IsKeyDown(A) is true until the next Update.
            keys.UnionWith(pressed);
            pressed.Clear();
        }

        public bool IsKeyDown(Keys key)
        {
            return keys.Contains(key);
        }

        public void ResetTypedString()
        {
            typedString = "";
        }
    }
}
