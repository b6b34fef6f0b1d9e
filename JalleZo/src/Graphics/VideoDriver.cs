using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using JalleZo.Common;

namespace JalleZo.Graphics
{
    /// <summary>
    /// Direct3D device and all that is made on it
    /// </summary>
    public class VideoDriver : IDisposable
    {
        /// <summary>
        /// Handles device reset
        /// </summary>
        public delegate void DeviceResetEventHandler(VideoDriver driver);

        /// <summary>
        /// Raised after every device reset
        /// </summary>
        public event DeviceResetEventHandler DeviceReset;

        private Device device;			///< Direct3D device
        private Control target;			///< Window rendered to
        private VideoSettings settings;		///< Settings the device is made from
        private PresentParameters presentParams;	///< Presentation parameters of the device
        private TextureManager textureMgr;	///< Textures
        private BufferManager bufferMgr;	///< Vertex and index buffers
        private List<SpriteBatch> spriteBatches = new List<SpriteBatch>();	///< Sprite batches to notify on reset
        private Matrix projMatrix;		///< Projection for the back buffer aspect
        private Color clearColor = Color.Black;	///< Scene background

        public Device GDevice { get { return device; } }
        public TextureManager TextureMgr { get { return textureMgr; } }
        public BufferManager BufferMgr { get { return bufferMgr; } }
        public Matrix ProjMatrix { get { return projMatrix; } }
        public VideoSettings Settings { get { return settings; } }

        public Color ClearColor
        {
            get
            {
                return clearColor;
            }
            set
            {
                clearColor = value;
            }
        }

        /// <summary>
        /// Creates device rendering to the control
        /// </summary>
        public VideoDriver(VideoSettings settings, Control target)
        {
            this.settings = settings;
            this.target = target;
            presentParams = new PresentParameters();
            ApplySettings();
            device = new Device(0, DeviceType.Hardware, target, CreateFlags.SoftwareVertexProcessing, presentParams);
            textureMgr = new TextureManager(device);
            bufferMgr = new BufferManager(device);
            Logger.Send("VideoDriver initialized: " + settings.backBufferWidth + "x" + settings.backBufferHeight);
        }

        /// <summary>
        /// Creates device rendering to the window
        /// </summary>
        public VideoDriver(VideoSettings settings, IntPtr handle) : this(settings, Control.FromHandle(handle))
        {
        }

        /// <summary>
        /// Takes presentation parameters, unified metrics and projection from the settings
        /// </summary>
        private void ApplySettings()
        {
            presentParams.Windowed = !settings.fullscreen;
            presentParams.SwapEffect = SwapEffect.Discard;
            presentParams.BackBufferWidth = settings.backBufferWidth;
            presentParams.BackBufferHeight = settings.backBufferHeight;
            UnifiedMetrics.SetScreenRes(settings.backBufferWidth, settings.backBufferHeight);
            projMatrix = Matrix.PerspectiveFovLH((float)Math.PI / 4, (float)settings.backBufferWidth / settings.backBufferHeight, 1f, 200f);
        }

        /// <summary>
        /// Creates sprite batch, that is kept over device resets
        /// </summary>
        public SpriteBatch CreateSpriteBatch()
        {
            SpriteBatch batch = new SpriteBatch();
            spriteBatches.Add(batch);
            return batch;
        }

        /// <summary>
        /// Rebuilds device from current settings
        /// </summary>
        public void Reset()
        {
            ZennerixForm form = target as ZennerixForm;
            if (form != null)
                form.GoFullscreen(settings.fullscreen);
            target.ClientSize = new Size(settings.backBufferWidth, settings.backBufferHeight);

            foreach (SpriteBatch batch in spriteBatches)
                batch.NotifyLost();
            ApplySettings();
            device.Reset(presentParams);
            foreach (SpriteBatch batch in spriteBatches)
                batch.NotifyReset();

            Logger.Send("Device reset: " + settings.backBufferWidth + "x" + settings.backBufferHeight);
            if (DeviceReset != null)
                DeviceReset(this);
        }

        /// <summary>
        /// Checks device before rendering
        /// </summary>
        /// <returns>False while device is lost and can't be reset yet</returns>
        public bool EnsureDevice()
        {
            int result;
            if (device.CheckCooperativeLevel(out result))
                return true;
            if (result == (int)ResultCode.DeviceLost)
                return false;
            Reset();
            return true;
        }

        /// <summary>
        /// Clears and begins scene
        /// </summary>
        public void BeginScene()
        {
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, clearColor, 1f, 0);
            device.BeginScene();
        }

        /// <summary>
        /// Ends and presents scene
        /// </summary>
        public void EndScene()
        {
            device.EndScene();
            device.Present();
        }

        /// <summary>
        /// Frees sprite batches and device
        /// </summary>
        public void Dispose()
        {
            foreach (SpriteBatch batch in spriteBatches)
                batch.Dispose();
            device.Dispose();
        }
    }
}
