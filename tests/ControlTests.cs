/*
 * Tests that a ZennerixControl renders through its driver only after Initialize succeeds, whether
 * it is given a settings file name or a VideoSettings object. It also tests that the control
 * throws ZennerixException for a missing driver, a missing file, or settings it refuses.
 */
using System.Drawing;
using System.Windows.Forms;
using JalleZo.Common;
using JalleZo.Graphics;
using Xunit;

namespace Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Calls the control's OnPaint through User.Raise with a PaintEventArgs covering its client
        /// area, so the test does not wait for a real paint message.
        /// </summary>
        static void Paint(ZennerixControl control)
        {
            using (Graphics graphics = control.CreateGraphics())
                User.Raise(control, "OnPaint", new PaintEventArgs(graphics, control.ClientRectangle));
        }

        [Fact]
        public void InitializedControlPaintsThroughItsDriver()
        {
            Data.Enter();
            VideoSettings settings = Data.Video("video.xml", 640, 480, false);
            using (Form form = new Form())
            {
                ZennerixControl fromFile = new ZennerixControl(), fromSettings = new ZennerixControl();
                form.Controls.Add(fromFile);
                form.Controls.Add(fromSettings);
                fromFile.Initialize("video.xml");
                fromSettings.Initialize(settings);
                foreach (ZennerixControl control in new[] { fromFile, fromSettings })
                {
                    control.Driver.ClearColor = Color.Red;
                    Paint(control);
                    // Both controls must end up with a 640 by 480 back buffer. The centre pixel at
                    // 320,240 must carry the red clear colour after painting.
                    Assert.Equal(new Size(640, 480), control.Driver.GDevice.BackBuffer.Size);
                    Assert.Equal(Color.Red.ToArgb(), control.Driver.GDevice.BackBuffer.GetPixel(320, 240).ToArgb());
                }
            }
        }

        [Fact]
        public void ControlRefusesWhatItCannotRender()
        {
            Data.Enter();
            ZennerixControl control = new ZennerixControl();
            Assert.Throws<ZennerixException>(() => control.Driver);
            // Painting a control that was never initialized must not throw, because this call sits
            // outside any Assert.Throws.
            Paint(control);
            Assert.Throws<ZennerixException>(() => control.Initialize("missing.xml"));
            // With the settings now at 1024 by 768 and fullscreen, both Initialize paths must
            // throw, and the control must still have no driver afterwards.
            VideoSettings settings = Data.Video("video.xml", 1024, 768, true);
            Assert.Throws<ZennerixException>(() => control.Initialize(settings));
            Assert.Throws<ZennerixException>(() => control.Initialize("video.xml"));
            Assert.Throws<ZennerixException>(() => control.Driver);
        }
    }
}
