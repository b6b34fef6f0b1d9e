/*
 * Game state shown after a high score. It draws a prompt and echoes the player's typed text with
 * an underscore cursor. On OK or Return it stores that name, along with the score, turns and time
 * given to Reset, in the highscores state, then replaces itself with that state on the manager's
 * stack. Reset must be called before this state runs, so that the stored numbers are current and
 * the typed string starts empty.
 */
using JalleZo.GUI;
using JalleZo.Game;
using JalleZo.Common;

namespace CLines
{
    class EnterName : IGameState
    {
        private Gui gui;
        private Background background;
        private Label highscore;
        private Label enter;
        private Label name;
        private Button ok;

        private bool end;
        private int score;
        private int turns;
        private int time;

        public EnterName(Gui gui, Background background)
        {
            this.gui = gui;
            this.background = background;
        }

        #region IGameState Members

        public void LoadResources(GameManager manager)
        {
            highscore = gui.CreateLabel(new URect(0, 200, 1024, 20), "You got a higscore!");
            enter = gui.CreateLabel(new URect(0, 300, 1024, 20), "Enter your name:");
            name = gui.CreateLabel(new URect(0, 350, 1024, 20), "");
            ok = gui.CreateButton(new URect(384, 660, 256, 64), "OK");
        }

        /// <summary>
        /// Clearing the keyboard's typed string here keeps earlier keystrokes out of the name.
        /// </summary>
        public void Reset(int score, int turns, int time)
        {
            this.score = score;
            this.turns = turns;
            this.time = time;
            GameServices.keyboard.ResetTypedString();
            end = false;
        }

        public void Run(GameManager manager)
        {
            GameServices.mouse.Update();
            GameServices.keyboard.Update();
            // If the video device is not available this frame, nothing is drawn and no input is
            // checked.
            if (!GameServices.videoDriver.EnsureDevice())
            {
                return;
            }

            GameServices.videoDriver.BeginScene();
            background.Render();

            gui.GuiManager.BeginGui();
            gui.GuiManager.DoLabel(highscore);
            gui.GuiManager.DoLabel(enter);
            name.text = GameServices.keyboard.TypedString + "_";
            gui.GuiManager.DoLabel(name);
            if (gui.GuiManager.DoButton(ok) || GameServices.keyboard.IsKeyDown(System.Windows.Forms.Keys.Return))
            {
                end = true;
            }

            gui.GuiManager.EndGui();
            gui.DoPointer();
            GameServices.videoDriver.EndScene();

            // Handled after EndScene, so the frame is finished before the stack changes. PopState
            // then PushState swaps this state for the highscores list.
            if (end)
            {
                Highscores highscores = (Highscores)manager.GetState("highscores");
                highscores.AddScore(new Highscores.Score(GameServices.keyboard.TypedString, turns, time, score));
                manager.PopState();
                manager.PushState("highscores");
            }
        }

        #endregion
    }
}
