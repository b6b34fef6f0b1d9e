/*
 * Runs the real game screens in a window, one frame at a time, and checks board rules, scoring,
 * game over, the high score table, pausing, options, and how the program starts and fails. Pixel
 * reads one colour from an image file, and AssertPixel compares it with the back buffer at a
 * unified position. Arrange replaces the board with chosen balls and keeps the statistics in step.
 * Most tests read and write the game's non-public fields by name, so they depend on those names.
 * Each Session enters a fresh working folder, so files written by one test never reach another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CLines;
using JalleZo.Audio;
using JalleZo.Common;
using JalleZo.Game;
using JalleZo.Graphics;
using JalleZo.GUI;
using Xunit;
using CellState = CLines.Game.CellState;
using Label = JalleZo.GUI.Label;
using Menu = CLines.Menu;
using Timer = JalleZo.Common.Timer;

namespace Tests
{
    public class GameTests
    {
        static Color Pixel(string image, int x, int y)
        {
            // The bitmap is disposed straight after the read, so the image file is not left open
            // for the game to load.
            using (Bitmap bitmap = new Bitmap(image))
                return bitmap.GetPixel(x, y);
        }

        static void AssertPixel(Color expected, Session session, float x, float y)
        {
            // ARGB integers are compared because Color equality also weighs a colour's name.
            // User.X and User.Y turn the unified position into back-buffer pixels.
            Assert.Equal(expected.ToArgb(), session.driver.GDevice.BackBuffer.GetPixel(User.X(x), User.Y(y)).ToArgb());
        }

        static Session NewGame()
        {
            Session session = new Session();
            // From the menu, a click at the unified point (512, 432) leads into the game, as the
            // first test confirms by finding Game active.
            session.Click(512, 432);
            session.Frames(2);
            return session;
        }

        /// <summary>Puts just these balls on the board, the statistics counting them</summary>
        static void Arrange(Session session, params (int x, int y, CellState state)[] balls)
        {
            // Both arrays are the game's own objects, reached by reflection. Clearing them in
            // place changes the live board and counts, not copies.
            CellState[,] cells = session.Cells;
            int[] statistics = User.Get<int[]>(session.Game, "statistics");
            Array.Clear(cells, 0, cells.Length);
            Array.Clear(statistics, 0, statistics.Length);
            foreach (var ball in balls)
            {
                cells[ball.x, ball.y] = ball.state;
                // Statistics are indexed by state value minus one, so a ball whose state is 1 is
                // counted in statistics[0]. Cleared cells read as Empty, the default value.
                statistics[(int)ball.state - 1]++;
            }
        }

        static int Get(Session session, string field) { return User.Get<int>(session.Game, field); }

        [Fact]
        public void NewGameShowsTheBoardWithThreeBallsAndTheCounts()
        {
            using (Session session = NewGame())
            {
                Game game = session.Game;
                Assert.Same(game, session.manager.ActiveState);
                // These are raw window pixels. The mouse is moved away because the pointer is
                // drawn where it stands.
                User.Move(session.form, 1000, 740);
                session.Frames(1);
                CellState[,] cells = session.Cells;
                List<Point> balls = new List<Point>();
                for (int x = 0; x < 9; x++)
                    for (int y = 0; y < 9; y++)
                        if (cells[x, y] != CellState.Empty)
                            balls.Add(new Point(x, y));
                Assert.Equal(3, balls.Count);
                Assert.DoesNotContain(CellState.Empty, User.Get<CellState[]>(game, "nextCells"));

                int[] statistics = User.Get<int[]>(game, "statistics");
                Label[] counts = User.Get<Label[]>(game, "statisticsVal");
                for (int i = 0; i < 7; i++)
                {
                    // Slot i must equal the number of balls whose state value is i + 1, and its
                    // label must show that number.
                    Assert.Equal(balls.Count(b => (int)cells[b.X, b.Y] == i + 1), statistics[i]);
                    Assert.Equal(statistics[i].ToString(), counts[i].text);
                }
                Assert.Equal(new[] { "00:00", "0", "0", "0" }, new[] { "timeVal", "turnsVal", "scoreVal", "highscoreVal" }.Select(l => User.Get<Label>(game, l).text));

                URect cell = Game.GetScreenRectFromCellCoord(balls[0].X, balls[0].Y);
                // The sprite sheet holds one 64-pixel frame per colour. A ball of state value 3 is
                // sampled at x = (3 - 1) * 64 + 32 = 160, y = 32, the frame's centre, and compared
                // with the centre of its cell on screen.
                AssertPixel(Pixel("data/balls.png", ((int)cells[balls[0].X, balls[0].Y] - 1) * 64 + 32, 32), session, cell.pos.X + 32, cell.pos.Y + 32);
            }
        }

        [Fact]
        public void BallMovesOnlyAlongAFreePathAndThreeNewBallsFollow()
        {
            using (Session session = NewGame())
            {
                // The red balls at (1, 0) and (0, 1) wall in the blue corner ball, so it has no
                // path to (4, 4).
                Arrange(session, (0, 0, CellState.Blue), (1, 0, CellState.Red), (0, 1, CellState.Red));
                CellState[,] cells = session.Cells;
                session.ClickCell(0, 0);
                session.ClickCell(4, 4);
                // The extra frames would let any move finish, so the unchanged cells show that
                // none was made.
                session.Frames(5);
                Assert.Equal(CellState.Blue, cells[0, 0]);
                Assert.Equal(CellState.Empty, cells[4, 4]);

                // A clone keeps the preview as it was before the move. It can then be compared
                // with the colours that land.
                CellState[] preview = (CellState[])User.Get<CellState[]>(session.Game, "nextCells").Clone();
                session.ClickCell(1, 0);
                session.ClickCell(5, 5);
                session.Until(() => Get(session, "turns") == 1);
                Game.CellCoord[] spawned = User.Get<Game.CellCoord[]>(session.Game, "nextCoords");
                // The red ball leaves (1, 0), unless one of the new balls happens to land there.
                Assert.True(cells[1, 0] == CellState.Empty || spawned.Contains(new Game.CellCoord(1, 0)));
                Assert.Equal(CellState.Red, cells[5, 5]);
                Assert.Equal(preview, spawned.Select(c => cells[c.x, c.y]).ToArray());
                // The three arranged balls plus three new ones make six, on the board and in the
                // counts.
                Assert.Equal(6, cells.Cast<CellState>().Count(c => c != CellState.Empty));
                Assert.Equal(6, User.Get<int[]>(session.Game, "statistics").Sum());
            }
        }

        [Fact]
        public void FiveInARowVanishAndScoreWithNoNewBalls()
        {
            using (Session session = NewGame())
            {
                // Four blues lie at (0..3, 0). Moving the fifth from (4, 5) to (4, 0) completes a
                // row of five, and the red ball at (8, 8) stays out of it.
                Arrange(session, (0, 0, CellState.Blue), (1, 0, CellState.Blue), (2, 0, CellState.Blue),
                    (3, 0, CellState.Blue), (4, 5, CellState.Blue), (8, 8, CellState.Red));
                session.ClickCell(4, 5);
                session.ClickCell(4, 0);
                session.Until(() => Get(session, "score") == 5);
                // Waiting another 1200 ms gives the row time to vanish and gives any spawn time to
                // show, before the board is counted.
                int end = Timer.CurrentTimeMs + 1200;
                session.Until(() => Timer.CurrentTimeMs > end);
                Assert.Equal(1, session.Cells.Cast<CellState>().Count(c => c != CellState.Empty));
                // Only the red ball remains, and it is counted in the last slot. A scoring move
                // adds no turn and brings no new balls.
                Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 1 }, User.Get<int[]>(session.Game, "statistics"));
                Assert.Equal(0, Get(session, "turns"));
            }
        }

        [Theory]
        [InlineData(12, typeof(EnterName))]
        [InlineData(0, typeof(Highscores))]
        public void FullBoardEndsTheGame(int score, Type next)
        {
            using (Session session = NewGame())
            {
                // Only the counts are raised here. The board holds one ball, so the move to (8, 8)
                // has a free path.
                Arrange(session, (0, 0, CellState.Blue));
                User.Get<int[]>(session.Game, "statistics")[6] = 73;
                User.Set(session.Game, "score", score);
                session.ClickCell(0, 0);
                session.ClickCell(8, 8);
                session.Until(() => User.Get<bool>(session.Game, "gameOver"));
                // gameOverTime is in timer milliseconds. After 700 ms more, the game-over image
                // must be drawn while Game is still the active screen.
                int shown = Get(session, "gameOverTime") + 700;
                session.Until(() => Timer.CurrentTimeMs > shown);
                session.Frames(1);
                AssertPixel(Pixel("data/gameover.png", 128, 32), session, 512, 334);
                Assert.Same(session.Game, session.manager.ActiveState);

                // A score of 12 leads to name entry, and a score of 0 leads straight to the table.
                // Either way the game is no longer marked as running.
                session.Until(() => session.manager.ActiveState.GetType() == next);
                Assert.False(session.Game.inGame);
            }
        }

        [Fact]
        public void EnteredNameIsSavedInTheTableAndReadBack()
        {
            using (Session session = new Session())
            {
                // Logger is static, so the listener is detached in finally. Otherwise it would
                // keep writing during later tests.
                FileLogListener log = new FileLogListener("data/log.txt", "log.txt");
                Logger.AttachListener(log);
                try
                {
                    ((EnterName)session.manager.GetState("enterName")).Reset(12, 30, 65000);
                    session.manager.PushState("enterName");
                    session.Frames(1);
                    // The typed backspace removes the last letter before 'e' is added.
                    User.Type(session.form, "Bobbington-Smythx\be");
                    User.Key(session.form, Keys.Return);
                    session.Frames(2);
                    Highscores highscores = Assert.IsType<Highscores>(session.manager.ActiveState);
                    // The first five labels are skipped, and the next five are read as the first
                    // entry's rank, name, turns, time and score.
                    Assert.Equal(new[] { "1.", "Bobbington-Smythe", "30", "01:05", "12" }, User.Get<Label[]>(highscores, "scoresL").Skip(5).Take(5).Select(l => l.text));

                    // A fresh table loads from the file, which proves the entry was saved. Read
                    // back, the name keeps only its first 12 characters.
                    Highscores next = new Highscores(session.gui, session.background);
                    next.LoadResources(session.manager);
                    Assert.Equal(12, next.GetHighscore());
                    Assert.Equal("Bobbington-S", User.Get<Label[]>(next, "scoresL")[6].text);

                    byte[] scores = File.ReadAllBytes("data/scores.dat");
                    // Flipping one bit of a stored byte makes the file fail its check. The table
                    // then starts empty and logs the failure.
                    scores[20] ^= 1;
                    File.WriteAllBytes("data/scores.dat", scores);
                    Highscores reset = new Highscores(session.gui, session.background);
                    reset.LoadResources(session.manager);
                    Assert.Equal(0, reset.GetHighscore());
                    Assert.Contains("Corrupted scores file!", File.ReadAllText("data/log.txt"));
                }
                finally
                {
                    Logger.DetachListener(log);
                }
            }
        }

        [Fact]
        public void BackStopsTheClockAndContinueResumesIt()
        {
            using (Session session = NewGame())
            {
                // During a game, this click brings up the menu. The game's lastTime must then stay
                // fixed for the whole second the menu is shown.
                session.Click(512, 665);
                Assert.IsType<Menu>(session.manager.ActiveState);
                int paused = Get(session, "lastTime");
                int end = Timer.CurrentTimeMs + 1000;
                session.Until(() => Timer.CurrentTimeMs > end);
                Assert.IsType<Menu>(session.manager.ActiveState);
                Assert.Equal(paused, Get(session, "lastTime"));

                session.Click(512, 362);
                Assert.Same(session.Game, session.manager.ActiveState);
                // The left side equals paused plus the time since startTime. Staying within 400 ms
                // of paused means startTime was reset on resume, so the clock continues from where
                // it stopped.
                Assert.InRange(paused + Timer.CurrentTimeMs - Get(session, "startTime"), paused, paused + 400);
            }
        }

        [Fact]
        public void NewGameAfterBackKeepsNothingOfTheMoveLeft()
        {
            using (Session session = NewGame())
            {
                Arrange(session, (0, 0, CellState.Blue));
                // A ball is picked and sent to (8, 8), then the game is left and a new one started
                // before that move can finish.
                session.ClickCell(0, 0);
                session.ClickCell(8, 8);
                session.Click(512, 665);
                session.Click(512, 432);
                session.Frames(2);
                Arrange(session);
                // On an empty board this click must not trigger a leftover move. Both the board
                // and the counts stay at zero after 1600 ms.
                session.ClickCell(4, 4);
                int end = Timer.CurrentTimeMs + 1600;
                session.Until(() => Timer.CurrentTimeMs > end);
                Assert.Equal(0, session.Cells.Cast<CellState>().Count(c => c != CellState.Empty));
                Assert.Equal(0, User.Get<int[]>(session.Game, "statistics").Sum());
            }
        }

        [Fact]
        public void OptionsSetVolumesAndResolution()
        {
            using (Session session = new Session())
            {
                // A stream is already playing, so the new music volume has to reach a live sound.
                Sound music = GameServices.soundManager.CreateStream("data/music.ogg");
                music.Play();
                session.Click(512, 572);
                Options options = Assert.IsType<Options>(session.manager.ActiveState);

                // Two drags in raw pixels, one on each volume slider. The checks below find
                // effects at 50 and music at 0.
                User.Press(session.form, 520, 216);
                session.Frames(1);
                User.Move(session.form, 640, 216);
                session.Frames(1);
                User.Release(session.form, 640, 216);
                session.Frames(1);
                User.Press(session.form, 760, 266);
                session.Frames(1);
                User.Move(session.form, 500, 266);
                session.Frames(1);
                User.Release(session.form, 500, 266);
                session.Frames(1);
                // The three resolution buttons act as a group: after this click only res800 is on.
                session.Click(512, 450);
                Assert.Equal(new[] { false, true, false }, new[] { "res640", "res800", "res1024" }.Select(b => User.Get<SwitchButton>(options, b).state));
                session.Click(800, 530);
                session.Click(512, 696);

                Assert.IsType<Menu>(session.manager.ActiveState);
                Assert.Equal(new[] { 50, 0 }, new[] { GameServices.soundManager.EffectsVolume, GameServices.soundManager.MusicVolume });
                // -10000 is the lowest DirectX volume, which matches music volume 0.
                Assert.Equal(-10000, music.audio.Volume);
                // A separate manager reads the saved file, which shows that the volumes were
                // written and not only held in memory.
                using (SoundManager saved = new SoundManager())
                {
                    saved.LoadSettings("data/sound.xml");
                    Assert.Equal(new[] { 50, 0 }, new[] { saved.EffectsVolume, saved.MusicVolume });
                }
                VideoSettings video = VideoSettings.FromFile("data/video.xml");
                Assert.Equal(new object[] { 800, 600, true }, new object[] { video.backBufferWidth, video.backBufferHeight, video.fullscreen });
                Assert.Equal(new Size(800, 600), session.form.ClientSize);
                // The saved settings are also applied at once: an 800x600 borderless window and
                // back buffer for fullscreen.
                Assert.Equal(FormBorderStyle.None, session.form.FormBorderStyle);
                Assert.Equal(new Size(800, 600), session.driver.GDevice.BackBuffer.Size);
                session.Frames(1);
                AssertPixel(Pixel("data/logo.png", 0, 0), session, 300, 150);
            }
        }

        [Fact]
        public void ProgramStartsAtTheMenuAndExitEndsIt()
        {
            Data.Enter();
            // The real Main reads these settings: 800x600 in a window.
            Data.Video("data/video.xml", 800, 600, false);
            Sound music = null;
            Bitmap back = null;
            ProgramRun.Run(Script());
            // After Main returns, the music has stopped. Touching the back buffer throws because
            // the bitmap has been disposed.
            Assert.False(music.IsPlaying());
            Assert.Throws<ArgumentException>(() => back.Width);

            IEnumerable<bool> Script()
            {
                Form form = Application.OpenForms.OfType<ZennerixForm>().Last();
                // The pointer is drawn where the mouse is: keep it off the places looked at, after the window's own first events
                for (int i = 0; i < 3; i++)
                {
                    User.Move(form, 790, 590);
                    yield return true;
                }
                Assert.Equal("CLines", form.Text);
                Assert.Equal(new Size(800, 600), form.ClientSize);
                // Data.Enter copies no .xml, .dat or .txt files, so the sound settings and scores
                // must have been created at start-up.
                Assert.True(File.Exists("data/sound.xml") && File.Exists("data/scores.dat"));
                Assert.Contains("GameState menu registered", File.ReadAllText("data/log.txt"));
                back = GameServices.videoDriver.GDevice.BackBuffer;
                Assert.Equal(Pixel("data/logo.png", 0, 0).ToArgb(), back.GetPixel(User.X(300), User.Y(150)).ToArgb());
                Assert.Equal(Color.White.ToArgb(), back.GetPixel(User.X(512), User.Y(340)).ToArgb());
                Assert.Equal(Pixel("data/button.png", 0, 0).ToArgb(), back.GetPixel(User.X(512), User.Y(410)).ToArgb());

                // The first stream in the sound manager's list is the menu music, which must still
                // play after 2.5 s.
                music = User.Get<List<Sound>>(GameServices.soundManager, "streams")[0];
                Assert.True(music.IsPlaying());
                Stopwatch clock = Stopwatch.StartNew();
                // Each yield lets one timer tick pass, so this loop waits in real time while Main
                // keeps running.
                while (clock.ElapsedMilliseconds < 2500)
                    yield return true;
                Assert.True(music.IsPlaying());

                User.Move(form, User.X(512), User.Y(642));
                User.Press(form, User.X(512), User.Y(642));
                // The program's loop runs at least once with the button held before the release
                // ends the program.
                yield return true;
                User.Release(form, User.X(512), User.Y(642));
            }
        }

        [Fact]
        public void CriticalErrorIsLoggedAndShown()
        {
            Data.Enter();
            // Without this file, start-up fails. The failure must be logged with the file's name,
            // and a box must be shown.
            File.Delete("data/ball.cmf");
            string shown = null;
            ProgramRun.Run(Script());
            Assert.Equal("Critical error", shown);
            string log = File.ReadAllText("data/log.txt");
            Assert.Contains("Critical error:", log);
            Assert.Contains("ball.cmf", log);
            Assert.True(File.Exists("data/video.xml"));

            IEnumerable<bool> Script()
            {
                Form box = Application.OpenForms.Cast<Form>().Last();
                // The last open form is the error box. Its caption is kept, and all forms are
                // closed so that Main can return.
                shown = box.Text;
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    form.Close();
                yield break;
            }
        }
    }
}
