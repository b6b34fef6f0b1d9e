/*
 * Gives the tests a way to drive the game. User feeds mouse and key events straight into a
 * control's protected On handlers and reads or writes fields by name. Data makes a fresh temporary
 * working folder holding a copy of the game's data. Engine sets up the global services on a form.
 * Session adds the game's screens in a GameManager and steps them frame by frame. ProgramRun runs
 * the real entry point with a scripted timer. The services are static and the working folder
 * belongs to the whole process, so tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CLines;
using JalleZo.Audio;
using JalleZo.Common;
using JalleZo.Game;
using JalleZo.Graphics;
using JalleZo.Input;
using Menu = CLines.Menu;
using Timer = JalleZo.Common.Timer;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>What a user does to a window: its mouse and key events</summary>
    static class User
    {
        public static void Raise(Control control, string handler, EventArgs e)
        {
            // The protected handler raises the control's event directly, with no window message
            // involved, so subscribers run before this call returns.
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        /// <summary>
        /// A move carries no button and no click count. Press and release carry the left button.
        /// </summary>
        public static void Move(Control form, int x, int y) { Raise(form, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, x, y, 0)); }
        public static void Press(Control form, int x, int y) { Raise(form, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
        public static void Release(Control form, int x, int y) { Raise(form, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }

        public static void Type(Control form, string text)
        {
            // Each character becomes a KeyPress, control characters such as backspace included.
            foreach (char c in text)
                Raise(form, "OnKeyPress", new KeyPressEventArgs(c));
        }

        public static void Key(Control form, Keys key)
        {
            Raise(form, "OnKeyDown", new KeyEventArgs(key));
            Raise(form, "OnKeyUp", new KeyEventArgs(key));
        }

        /// <summary>Screen pixel of a unified coordinate</summary>
        public static int X(float x) { return (int)(x * UnifiedMetrics.xRatio); }
        /// <summary>
        /// The cast truncates, so fractional pixels drop toward zero.
        /// </summary>
        public static int Y(float y) { return (int)(y * UnifiedMetrics.yRatio); }

        public static T Get<T>(object owner, string field)
        {
            // The lookup searches only fields declared on the runtime type. A private field of a
            // base class, or a wrong name, gives null and then a NullReferenceException.
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }

        public static void Set(object owner, string field, object value)
        {
            // The value must suit the field's type, or SetValue throws.
            owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(owner, value);
        }
    }

    /// <summary>A fresh working folder holding a copy of the game's data, made the current one</summary>
    static class Data
    {
        public static string Enter()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries to the first folder that holds a CLines folder,
            // where the game's data lives.
            while (!Directory.Exists(Path.Combine(root, "CLines")))
                root = Path.GetDirectoryName(root);
            string dir = Path.Combine(Path.GetTempPath(), "clines-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "data"));
            foreach (string file in Directory.GetFiles(Path.Combine(root, "CLines", "data")))
                if (!file.EndsWith(".xml") && !file.EndsWith(".dat") && !file.EndsWith(".txt"))
                    File.Copy(file, Path.Combine(dir, "data", Path.GetFileName(file)));
            // The game opens its files by relative paths such as data/..., so they resolve into
            // this copy.
            Environment.CurrentDirectory = dir;
            return dir;
        }

        /// <summary>Writes video settings of that size into the file, as the program does</summary>
        public static VideoSettings Video(string file, int width, int height, bool fullscreen)
        {
            VideoSettings settings = new VideoSettings();
            settings.backBufferWidth = width;
            settings.backBufferHeight = height;
            settings.fullscreen = fullscreen;
            SettingsSerializer<VideoSettings>.Serialize(new FileStream(file, FileMode.Create), ref settings);
            return settings;
        }
    }

    /// <summary>The engine's services on a window, as Program sets them up</summary>
    class Engine : IDisposable
    {
        public ZennerixForm form;
        public VideoDriver driver;

        public Engine()
        {
            // The order matters. The folder comes first so that everything loads from the copy.
            // The native 1024x768 size defines the unified space that User.X and User.Y scale. The
            // services are set before any screen uses them.
            Data.Enter();
            form = new ZennerixForm(new VideoSettings());
            UnifiedMetrics.SetNativeRes(1024, 768);
            GameServices.mouse = new Mouse(form);
            GameServices.keyboard = new Keyboard(form);
            GameServices.soundManager = new SoundManager();
            Timer.Init();
            GameServices.videoDriver = driver = form.VideoDriver;
        }

        public virtual void Dispose()
        {
            // Disposal runs in reverse order of creation.
            GameServices.soundManager.Dispose();
            driver.Dispose();
            form.Dispose();
        }
    }

    /// <summary>The game's screens, joined as Program joins them, run frame by frame</summary>
    class Session : Engine
    {
        public GameManager manager = new GameManager();
        public Gui gui;
        public Background background;

        public Session()
        {
            gui = new Gui();
            background = new Background();
            Highscores highscores = new Highscores(gui, background);
            EnterName enterName = new EnterName(gui, background);
            Game game = new Game(gui, background);
            Menu menu = new Menu(gui, background);
            Options options = new Options(gui, background);
            // Screens are registered under the names that GetState and PushState use.
            // LoadResources runs only after all five are in, and the menu is pushed and drawn
            // once.
            manager.RegisterState("menu", menu);
            manager.RegisterState("options", options);
            manager.RegisterState("highscores", highscores);
            manager.RegisterState("enterName", enterName);
            manager.RegisterState("game", game);
            manager.LoadResources();
            manager.PushState("menu");
            Frames(1);
        }

        /// <summary>
        /// The game screen is looked up on every access, so the screen the tests read is always the
        /// one registered.
        /// </summary>
        public Game Game { get { return (Game)manager.GetState("game"); } }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // One frame: the manager runs, then window messages are handled, then the timer
                // advances, so timer-based waits move on only as frames run.
                manager.Run();
                Application.DoEvents();
                Timer.Update();
            }
        }

        public void Until(Func<bool> condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // The condition is checked before each frame, so one that already holds runs no frame.
            // After 10 s of real time a TimeoutException ends the wait.
            while (!condition())
            {
                if (clock.ElapsedMilliseconds > 10000)
                    throw new TimeoutException();
                Frames(1);
            }
        }

        /// <summary>Left click at a unified position, a frame with the button down</summary>
        public void Click(float x, float y)
        {
            // The move comes first so the GUI sees the pointer there. One frame runs with the
            // button down and one after the release, when the click registers.
            User.Move(form, User.X(x), User.Y(y));
            User.Press(form, User.X(x), User.Y(y));
            Frames(1);
            User.Release(form, User.X(x), User.Y(y));
            Frames(1);
        }

        /// <summary>Left click on a board cell</summary>
        public void ClickCell(int x, int y)
        {
            URect cell = Game.GetScreenRectFromCellCoord(x, y);
            // The tests treat 32 units into the cell's rectangle as its centre.
            Click(cell.pos.X + 32, cell.pos.Y + 32);
        }

        /// <summary>
        /// This is the game's own array, so writes through it change the live board.
        /// </summary>
        public Game.CellState[,] Cells { get { return User.Get<Game.CellState[,]>(Game, "cells"); } }
    }

    /// <summary>Runs Program.Main, with a script that takes one step on every timer tick inside its loop</summary>
    static class ProgramRun
    {
        public static void Run(IEnumerable<bool> script)
        {
            Exception failure = null;
            // Main runs its message loop on this thread. The Windows Forms timer ticks inside that
            // loop, and each tick takes one step of the script. The timer stops when the script
            // ends.
            IEnumerator<bool> steps = script.GetEnumerator();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 50;
                timer.Tick += delegate
                {
                    try
                    {
                        if (!steps.MoveNext())
                            timer.Stop();
                    }
                    catch (Exception e)
                    {
                        // A failing step is kept, and every form is closed so that Main returns.
                        // It is then rethrown with its original stack trace.
                        failure = e;
                        timer.Stop();
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                            form.Close();
                    }
                };
                timer.Start();
                // Program's Main is not public, so it is found by name in the game's assembly and
                // called with no arguments.
                typeof(Gui).Assembly.GetType("CLines.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { new string[0] });
            }
            if (failure != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
        }
    }
}
