/*
 * Starts the game: it loads or creates the video and sound settings files, builds the window,
 * input devices and timer, and publishes them through GameServices before any screen object is
 * built. It then registers five named screens with a GameManager, starts on the menu, loops music,
 * and runs the frame loop until the window closes or the manager stops; any exception is logged
 * and shown in a message box.
 */
using System;
using System.Windows.Forms;
using System.IO;

using JalleZo.Common;
using JalleZo.Input;
using JalleZo.Game;
using JalleZo.Audio;
using JalleZo.Graphics;

using Timer = JalleZo.Common.Timer;

namespace CLines {
    class Program {
        static void Main(string[] args) {
            // Setup logger
            FileLogListener logFile = new FileLogListener(Directories.GetPath("log.txt"), "log.txt");
            Logger.AttachListener(logFile);
            try {
                // Load or create default video settings
                VideoSettings videoSettings = new VideoSettings();
                // A missing video.xml is written from the default settings, so the next start
                // loads them.
                if (File.Exists(Directories.GetPath("video.xml"))) {
                    videoSettings = VideoSettings.FromFile(Directories.GetPath("video.xml"));
                }
                else {
                    SettingsSerializer<VideoSettings>.Serialize(new FileStream(Directories.GetPath("video.xml"), FileMode.Create), ref videoSettings);
                }
                // Setup form
                ZennerixForm form = new ZennerixForm(videoSettings);
                form.Icon = CLines.Properties.Resources.iconSmall;
                form.Text = "CLines";
                // Fixes the reference resolution that URect positions refer to, such as the
                // 1024-wide highscores title.
                UnifiedMetrics.SetNativeRes(1024, 768);
                
                // Initialize input objects
                Mouse mouse = new Mouse(form);
                Keyboard keyboard = new Keyboard(form);

                // Initialize sound
                SoundManager soundManager = new SoundManager();
                if (File.Exists(Directories.GetPath("sound.xml"))) {
                    soundManager.LoadSettings(Directories.GetPath("sound.xml"));
                }
                else {
                    soundManager.SaveSettings(Directories.GetPath("sound.xml"));
                }

                // Do this after creating form
                Timer.Init();

                // Provide services
                GameServices.mouse = mouse;
                // These must be set before Gui and Background are constructed, since their
                // constructors read GameServices.videoDriver and soundManager.
                GameServices.keyboard = keyboard;
                GameServices.soundManager = soundManager;
                GameServices.videoDriver = form.VideoDriver;

                // Initialize game manager
                GameManager manager = new GameManager();

                // Gui
                Gui gui = new Gui();

                // Background
                Background background = new Background();

                // Highscores
                Highscores highscores = new Highscores(gui, background);

                // EnterName
                EnterName enterName = new EnterName(gui, background);

                // Game
                Game game = new Game(gui, background);

                // Menu
                Menu menu = new Menu(gui, background);

                // Options
                Options options = new Options(gui, background);

                // These names are the keys PushState takes, as with "menu" below.
                manager.RegisterState("menu", menu);
                manager.RegisterState("options", options);
                manager.RegisterState("highscores", highscores);
                manager.RegisterState("enterName", enterName);
                manager.RegisterState("game", game);
                manager.LoadResources();
                manager.PushState("menu");

                // Play music
                Sound music = soundManager.CreateStream(Directories.GetPath("music.ogg"));
                music.Play();

                // The loop ends when the form is hidden or manager.Run returns false; restarting
                // the music whenever it stops keeps it looping.
                while (form.Visible && manager.Run()) {
                    if (!music.IsPlaying()) music.Play();
                    // Processes pending window messages, so input and close events reach the form
                    // within this loop.
                    Application.DoEvents();
                    Timer.Update();
                }
                // Runs only after the loop exits normally.
                form.VideoDriver.Dispose();
                soundManager.Dispose();
                Logger.DetachListener(logFile);
            }
            catch (Exception e) {
                // The full exception text is both logged and shown to the user before Main
                // returns.
                Logger.Send("Critical error:");
                Logger.Send(e.ToString());
                MessageBox.Show("Critical application error: " + e.ToString(), "Critical error");
            }
        }

    }
}
