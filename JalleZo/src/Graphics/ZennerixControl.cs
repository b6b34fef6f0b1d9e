using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using JalleZo.Common;

namespace JalleZo.Graphics
{
    /// <summary>
    /// Rendering panel
    /// For some reasons, worked only with own device
    /// </summary>
    public class ZennerixControl : System.Windows.Forms.UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;		///< Store components

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ZennerixControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.MaximumSize = new System.Drawing.Size(800, 600);
            this.MinimumSize = new System.Drawing.Size(320, 240);
            this.Name = "ZennerixControl";
            this.Size = new System.Drawing.Size(640, 480);
            this.ResumeLayout(false);
        }
        #endregion

        private VideoDriver driver;		///< Internal VideoDriver
        private bool isInitialized;		///< Is VideoDriver initialized

        /// <summary>
        /// Returns internal VideoDriver
        /// </summary>
        public VideoDriver Driver
        {
            get
            {
                // Access before either Initialize overload has run throws instead of returning
                // null.
                if (!isInitialized)
                    throw new ZennerixException("VideoDriver isn't initialized");
                return driver;
            }
        }

        /// <summary>
        /// Simple constructor
        /// </summary>
        public ZennerixControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes driver from settings file
        /// </summary>
        /// <param name="settingsFile">Settings file</param>
        public void Initialize(string settingsFile)
        {
            if (!File.Exists(settingsFile))
                throw new ZennerixException("Settings file " + settingsFile + " doesn't exist");

            VideoSettings settings = VideoSettings.FromFile(settingsFile);

            // Embedded rendering is windowed only; fullscreen settings are rejected before a
            // device is made.
            if (settings.fullscreen)
                throw new ZennerixException("Fullscreen rendering isn't supported in ZennerixControl");

            // Uses the control handle, so the control must already have one when Initialize is
            // called.
            driver = new VideoDriver(settings, Handle);
            isInitialized = true;

            // Requests a paint so the first frame is drawn right after the driver exists.
            Invalidate();
        }

        /// <summary>
        /// Initializes driver
        /// </summary>
        /// <param name="settings">Driver settings</param>
        public void Initialize(VideoSettings settings)
        {
            if (settings.fullscreen)
                throw new ZennerixException("Fullscreen rendering isn't supported in ZennerixControl");

            driver = new VideoDriver(settings, Handle);
            isInitialized = true;

            Invalidate();
        }

        /// <summary>
        /// Performs rendering scene
        /// </summary>
        public virtual void Render()
        {
            // Paint events may arrive before Initialize; they draw nothing then.
            if (!isInitialized)
                return;

            driver.BeginScene();
            driver.EndScene();
        }

        /// <summary>
        /// Every paint clears the scene through Render; subclasses override Render to draw content.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Render();
        }
    }
}
