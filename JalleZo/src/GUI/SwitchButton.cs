using System.Drawing;
using Microsoft.DirectX.Direct3D;
using JalleZo.Audio;
using JalleZo.Common;

namespace JalleZo.GUI
{
    /// <summary>
    /// Button, that switches its state on every click
    /// </summary>
    public class SwitchButton : Button
    {
        public bool state;	///< On or off

        internal SwitchButton(Texture texture, Rectangle normal, Rectangle active, URect position, Sound click)
            : base(texture, normal, active, position, click)
        {
        }
    }
}
