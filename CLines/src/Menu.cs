/*
 * Draws the main menu each frame and turns button presses into state changes on the GameManager.
 * LoadResources must run before Run, because Run uses the buttons, logo and sprite batch it
 * creates. Run looks up the "game" state to decide whether Continue Game is offered and to resume
 * or reset that game after pushing it.
 */
using JalleZo.Common;
using JalleZo.Game;

namespace CLines
{
	/// <summary>
	/// Class representing the main menu
	/// </summary>
	internal class Menu : IGameState
	{

		private Gui gui;
		private Background background;
		private JalleZo.GUI.Button continueGame, newGame, highscores, options,
			exit;
		private Microsoft.DirectX.Direct3D.Texture logo;
		private URect logoPos;
		private JalleZo.Graphics.SpriteBatch sprite;

		public Menu(Gui gui, Background background)
		{
			this.gui = gui;
			this.background = background;
		}

		#region IGameState Members

		public void LoadResources(GameManager manager)
		{
			// The buttons share x and size and sit 70 pixels apart, from y 330 down to 610.
			continueGame = gui.CreateButton(new URect(384, 330, 256, 64), "Continue Game");
			newGame = gui.CreateButton(new URect(384, 400, 256, 64), "New Game");
			highscores = gui.CreateButton(new URect(384, 470, 256, 64), "Highscores");
			options = gui.CreateButton(new URect(384, 540, 256, 64), "Options");
			exit = gui.CreateButton(new URect(384, 610, 256, 64), "Exit");

			logo = GameServices.videoDriver.TextureMgr.Load("logo", Directories.GetPath("logo.png"));
			logoPos = new URect(256, 120, 512, 128);

			sprite = GameServices.videoDriver.CreateSpriteBatch();

			// clear the screen with white
			GameServices.videoDriver.ClearColor = System.Drawing.Color.White;
		}

		public void Run(GameManager manager)
		{
			GameServices.mouse.Update();

			// When the device is not usable, the whole frame is skipped, including button
			// handling.
			if (!GameServices.videoDriver.EnsureDevice())
			{
				return;
			}

			GameServices.videoDriver.BeginScene();

			background.Render();

			sprite.BeginAlpha();
			sprite.Draw(logo, logoPos);
			sprite.End();

			Game game = (Game)manager.GetState("game");

			// draw the gui
			gui.GuiManager.BeginGui();

			// continue game
			if (game.inGame && gui.GuiManager.DoButton(continueGame))
			{
				// Continue only restarts the timer's start point, so time counted before the
				// game's Pause is kept.
				manager.PushState("game");
				game.Continue();
			}
			// new game
			if (gui.GuiManager.DoButton(newGame))
			{
				manager.PushState("game");
				// Reset follows the push and gives the game a fresh board, score and clock.
				game.Reset(manager);
			}
			// highscores
			if (gui.GuiManager.DoButton(highscores))
			{
				manager.PushState("highscores");
			}
			// options
			if (gui.GuiManager.DoButton(options))
			{
				manager.PushState("options");
			}
			// exit
			if (gui.GuiManager.DoButton(exit))
			{
				// Exit pops the menu itself off the state stack instead of pushing another state.
				manager.PopState();
			}
			gui.GuiManager.EndGui();

			// draw pointer
			gui.DoPointer();

			GameServices.videoDriver.EndScene();
		}

		#endregion
	}
}
