/*
 * Writes 640x480 video settings to a file in the temp directory, then shows a form holding a
 * ZennerixControl that is initialized from that file and cleared to a set colour, running until
 * the form closes.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using JalleZo.Common;
using JalleZo.Graphics;

namespace JalleZo.Example
{
    /// <summary>
    /// Example: a ZennerixControl on a form, initialized from a settings file, paints the cleared scene
    /// </summary>
    static class Program
    {
        static void Main()
        {
            VideoSettings settings = new VideoSettings();
            settings.backBufferWidth = 640;
            settings.backBufferHeight = 480;
            string settingsFile = Path.Combine(Path.GetTempPath(), "video.xml");
            // Serialize closes the stream, so the file is fully written before Initialize reads
            // it.
            SettingsSerializer<VideoSettings>.Serialize(new FileStream(settingsFile, FileMode.Create), ref settings);

            Form form = new Form();
            form.Text = "ZennerixControl example";
            ZennerixControl control = new ZennerixControl();
            form.ClientSize = control.Size;
            form.Controls.Add(control);
            // The control gets the settings only through the file path, not from the settings
            // object above.
            control.Initialize(settingsFile);
            control.Driver.ClearColor = Color.CornflowerBlue;
            Application.Run(form);
        }
    }
}
