using JalleZo.Common;

namespace JalleZo.GUI
{
    /// <summary>
    /// Text centred in a rectangle
    /// </summary>
    public class Label
    {
        public string text = "";	///< Shown text
        internal URect position;	///< Rectangle on screen

        internal Label(URect position)
        {
            this.position = position;
        }
    }
}
