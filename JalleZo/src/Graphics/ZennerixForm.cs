using System.Drawing;
using System.Windows.Forms;
using JalleZo.Common;

namespace JalleZo.Graphics
{
    /// <summary>
    /// Wrapper for Form class - initializes internal VideoDriver for 
    /// last device settings
    /// </summary>
    public class ZennerixForm : Form
    {
        private VideoDriver videoDriver;		///< Valid VideoDriver

        /// <summary>
        /// Returns internal VideoDriver
        /// </summary>
        public VideoDriver VideoDriver
        {
            get
            {
                return videoDriver;
            }
        }

        /// <summary>
        /// Initializes commond stuff and Video
        /// Driver with last setttings
        /// </summary>
         public ZennerixForm(VideoSettings settings)
        {
            // Border style is set before sizing, so ClientSize is applied to the final frame.
            GoFullscreen(settings.fullscreen);
            Cursor.Hide();
            // The client area matches the back buffer so the device is created at the configured
            // resolution.
            ClientSize = new Size(settings.backBufferWidth, settings.backBufferHeight);
            // The form itself is handed to the driver as the render target.
            videoDriver = new VideoDriver(settings, this);
            Show();
        }

        /// <summary>
        /// Changes border style for fullscreen/windowed mode
        /// </summary>
        /// <param name="fullscreen">True sets no border (for fullscreen mode), false sets simple border</param>
        public void GoFullscreen(bool fullscreen)
        {
            if (fullscreen)
                FormBorderStyle = FormBorderStyle.None;
            else
            {
                FormBorderStyle = FormBorderStyle.FixedSingle;
                // A fixed border without maximize keeps the client area equal to the back buffer
                // size.
                MaximizeBox = false;
            }
        }
    }
}
