using System;
using System.Collections.Generic;
using System.Drawing;
using JalleZo.Common;
using JalleZo.Game;

namespace CLines
{
	/// <summary>
	/// Class representing the game it self
	/// </summary>
	internal class Game : IGameState
	{
		#region Definitions
		/// <summary>
		/// An enumeration repsenting the states of a cell
		/// </summary>
		public enum CellState
		{
			/// <summary>
			/// Each colour's value minus one is its column in the balls sprite sheet and its index
			/// in the statistics array, so the order here must match the texture.
			/// </summary>
			Empty = 0,
			Blue,
			Green,
			Yellow,
			LightBlue,
			Orange,
			Pink,
			Red
		};

		/// <summary>
		/// Struct representing a cell coordinate
		/// </summary>
		public struct CellCoord
		{
			/// <summary>
			/// (-1, -1) marks "no cell" for the selection and for mouse hits outside the grid.
			/// </summary>
			public int x, y;

			public CellCoord(int x, int y)
			{
				this.x = x;
				this.y = y;
			}
		}

		// Definitions concerning the balls texture
		private const int ballsWidth = 448;
		/// <summary>
		/// 448 = 7 × 64, so the balls texture is one row of seven frames, one per colour.
		/// </summary>
		private const int ballsHeight = 64;
		private const int ballSize = 64;

		// Definitions concerning the game board
		private const int boardSize = 596;
		private const int boardX = 214;
		private const int boardY = 36;
		private URect boardPosition;
		#endregion


		#region Variables
		private Gui gui;
		private Background background;
		private int startTime;
		private int lastTime;
		public bool inGame;

		// Sounds
		private JalleZo.Audio.Sound fadeInS;
		private JalleZo.Audio.Sound fadeOutS;

		#region Textures
		private Microsoft.DirectX.Direct3D.Texture board;
		private Microsoft.DirectX.Direct3D.Texture balls;
		private Microsoft.DirectX.Direct3D.Texture marker;
		private Microsoft.DirectX.Direct3D.Texture gameOverT;
		private URect gameOverR;
		private JalleZo.Graphics.SpriteSheet ballsSheet;
		#endregion

		#region Gui
		private JalleZo.GUI.Button back;
		private JalleZo.GUI.Label next;
		private URect next1Position, next2Position, next3Position;
		private JalleZo.GUI.Label timeL, timeVal, turnsL, turnsVal,
			scoreL, scoreVal, highscoreL, highscoreVal, statisticsL;
		private JalleZo.GUI.Label[] statisticsVal;
		private int[] statistics;
		private URect[] statisticsPos;
		#endregion

		private JalleZo.Graphics.SpriteBatch sprite;

		// Variables
		private CellState[,] cells;
		private CellState[] nextCells;
		private CellCoord[] nextCoords;
		private CellCoord selected;
		private CellCoord dest;
		private Random randomizer;
		private Algorithms algorithms;
		private RectAnimator animator;
		private bool wasAnimatorActive;
		private int score;

		// Fade in/out variables
		private bool turnDone = true;
		private int selectedColor = -1;
		private int turns = -1;
		private int fadeInStart = -1000;
		private int fadeInLength = 1000;
		private bool fadeInDone = true;
		private int fadeOutStart = -1000;
		private int fadeOutLength = 1000;
		private bool fadeOutDone;
		private List<CellCoord> fadeOut;
		private List<CellState> fadeOutColors;

		// Game over things
		private bool gameOver;
		private int gameOverTime;
		#endregion


		/// <summary>
		/// Get game board screen rectangle from cell coordinates
		/// </summary>
		public static URect GetScreenRectFromCellCoord(CellCoord coord)
		{
			return GetScreenRectFromCellCoord(coord.x, coord.y);
		}

		/// <summary>
		/// Get game board screen rectangle from cell coordinates
		/// </summary>
		public static URect GetScreenRectFromCellCoord(int x, int y)
		{
			// Each cell is 64 px with a 2 px border before it. For example, x = 0 gives 214 + 2 =
			// 216, and x = 8 gives 214 + 18 + 512 = 744, ending at 808 inside the 810 px board
			// edge.
			return new URect(boardX + 2 * (x + 1) + x * ballSize,
				boardY + 2 * (y + 1) + y * ballSize, ballSize, ballSize);
		}

		/// <summary>
		/// Get score based on amount of balls
		/// </summary>
		private int BallsToPoints(int balls)
		{
			// Lines shorter than five, or longer than nine, score nothing.
			switch (balls)
			{
				case 5:
					return 5;
				case 6:
					return 7;
				case 7:
					return 10;
				case 8:
					return 15;
				case 9:
					return 30;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Get selected cell from mouse coordinates
		/// </summary>
		private CellCoord GetSelectedCell(int mouseX, int mouseY)
		{
			// A click on a 2 px border inside the board matches no cell and falls through to (-1,
			// -1).
			URect rect = new URect(0, 0, 0, 0);

			// test if clicked inside the board
			if (((RectangleF)boardPosition).Contains(mouseX, mouseY))
			{
				// if clicked on the board, get the coords
				for (int y = 0; y < 9; ++y)
				{
					for (int x = 0; x < 9; ++x)
					{
						// set rectangle for testing
						rect.pos.X = boardX + 2 * (x + 1) + x * ballSize;
						rect.pos.Y = boardY + 2 * (y + 1) + y * ballSize;
						rect.size.X = rect.size.Y = ballSize;

						if (((RectangleF)rect).Contains(mouseX, mouseY))
						{
							return new CellCoord(x, y);
						}
					}
				}
			}
			return new CellCoord(-1, -1);
		}

		/// <summary>
		/// Test if cell coordinate is valid
		/// </summary>
		public static bool ValidCoord(CellCoord coord)
		{
			return (coord.x >= 0 && coord.x <= 8 && coord.y >=0 && coord.y <= 8);
		}

		/// <summary>
		/// Test if cell coordinate is valid
		/// </summary>
		public static bool ValidCoord(int x, int y)
		{
			return (x >= 0 && x <= 8 && y >= 0 && y <= 8);
		}

		/// <summary>
		/// Randomize cell colors
		/// </summary>
		private void RandomizeColors()
		{
			// Next(1, 8) yields 1..7, so Empty is never picked.
			for (int i = 0; i < 3; ++i)
			{
				// skip empty
				nextCells[i] = (CellState)randomizer.Next(1,8);
			}
		}

		/// <summary>
		/// Randomize cells
		/// </summary>
		private void RandomizeCoords()
		{
			// This needs at least three empty cells, or the inner loop never ends. The game-over
			// check at more than 76 balls leaves at least five of the 81 cells free.
			for (int i = 0; i < 3; ++i)
			{
				CellCoord coord = new CellCoord();
				while (true)
				{
					coord.x = randomizer.Next(0, 9);
					coord.y = randomizer.Next(0, 9);
					if (cells[coord.x, coord.y] == CellState.Empty)
					{
						// test for duplicates
						bool okay = true;
						// Only earlier picks from this same call are compared, so the three spawn
						// cells are distinct.
						for (int j = 0; j < i; ++j)
						{
							if (nextCoords[j].x == coord.x &&
								nextCoords[j].y == coord.y)
							{
								okay = false;
							}
						}

						// break if coords not duplicates
						if (okay)
						{
							break;
						}
					}
				}

				// set correct coords
				nextCoords[i] = coord;
			}
		}

		/// <summary>
		/// This counts balls on the board plus the next three already counted, never cells read
		/// from the board.
		/// </summary>
		private int TotalBalls()
		{
			int total = 0;
			for (int i = 0; i < 7; ++i)
			{
				total += statistics[i];
			}
			return total;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public Game(Gui gui, Background background)
		{
			this.gui = gui;
			this.background = background;
			this.selected.x = -1;
			this.selected.y = -1;
			this.randomizer = new Random();
		}

		#region IGameState Members
		/// <summary>
		/// Load resources (called when game initialized)
		/// </summary>
		public void LoadResources(GameManager manager)
		{
			boardPosition = new URect(boardX, boardY, boardSize, boardSize);
			next1Position = new URect(10, 100, ballSize, ballSize);
			next2Position = new URect(75, 100, ballSize, ballSize);
			next3Position = new URect(140, 100, ballSize, ballSize);

			// load textures
			board = GameServices.videoDriver.TextureMgr.Load("board", Directories.GetPath("board.png"), boardSize, boardSize);
			balls = GameServices.videoDriver.TextureMgr.Load("balls", Directories.GetPath("balls.png"), ballsWidth, ballsHeight);
			ballsSheet = new JalleZo.Graphics.SpriteSheet(new Size(ballSize, ballSize), balls);
			marker = GameServices.videoDriver.TextureMgr.Load("marker", Directories.GetPath("marker.png"));

			// load game over texture
			gameOverT = GameServices.videoDriver.TextureMgr.Load("gameover", Directories.GetPath("gameover.png"));
			gameOverR = new URect(384, 302, 256, 64);

			// load buttons
			back = gui.CreateButton(new URect(384, 660, 256, 64), "Back");

			// load sprite batch
			sprite = GameServices.videoDriver.CreateSpriteBatch();

			// create algorithms
			algorithms = new Algorithms();
			animator = new RectAnimator(0);

			// create interface lists
			fadeOutColors = new List<CellState>();

			// get gui texts
			next = gui.CreateLabel(new URect(0, 60, boardX, 20), "Next:");
			timeL = gui.CreateLabel(new URect(0, 180, boardX, 20), "Time:");
			timeVal = gui.CreateLabel(new URect(0, 220, boardX, 20), "00:00");
			turnsL = gui.CreateLabel(new URect(0, 300, boardX, 20), "Turns:");
			turnsVal = gui.CreateLabel(new URect(0, 340, boardX, 20), "0");
			scoreL = gui.CreateLabel(new URect(0, 420, boardX, 20), "Score:");
			scoreVal = gui.CreateLabel(new URect(0, 460, boardX, 20), "0");
			highscoreL = gui.CreateLabel(new URect(0, 540, boardX, 20), "Highscore:");
			highscoreVal = gui.CreateLabel(new URect(0, 580, boardX, 20),
				((Highscores)manager.GetState("highscores")).GetHighscore().ToString());

			// create statistics interface
			statisticsL = gui.CreateLabel(new URect(810, 60, boardX, 20), "Statistics:");
			statisticsVal = new JalleZo.GUI.Label[7];
			statisticsPos = new URect[7];
			for (int i = 1; i <= 7; ++i)
			{
				statisticsVal[i-1] = gui.CreateLabel(new URect(900, 55 + i * 70, 100, 20), "0");
				statisticsPos[i-1] = new URect(860, 40 + i * 70, ballSize, ballSize);
			}

			// load sounds
			fadeInS = GameServices.soundManager.CreateSample(Directories.GetPath("fadein.wav"));
			fadeOutS = GameServices.soundManager.CreateSample(Directories.GetPath("fadeout.wav"));
		}

		/// <summary>
		/// Reset the game
		/// </summary>
		public void Reset(GameManager manager)
		{
			cells = new CellState[9, 9];
			nextCells = new CellState[3];
			nextCoords = new CellCoord[3];
			statistics = new int[7];

			RandomizeColors();
			// The next balls are counted when they are chosen, before they land on the board.
			++statistics[(int)nextCells[0] - 1];
			++statistics[(int)nextCells[1] - 1];
			++statistics[(int)nextCells[2] - 1];
			RandomizeCoords();

			highscoreVal.text = ((Highscores)manager.GetState("highscores")).GetHighscore().ToString();
			// The first frame's DrawFadeIn then places the initial balls at once, with no fade.
			fadeInDone = true;

			inGame = true;
			// Starting at -1, the first placement in Run brings the counter to 0.
			turns = -1;
			score = 0;
			startTime = Timer.CurrentTimeMs;
			lastTime = 0;

			gameOver = false;
			gameOverTime = 0;

			// No selection, move or fade of the last game carries over to the new board.
			selected.x = -1;
			selected.y = -1;
			animator = new RectAnimator(0);
			wasAnimatorActive = false;
			fadeInStart = -1000;
			fadeOutStart = -1000;
		}

		/// <summary>
		/// The game is being paused and will not be run anymore
		/// </summary>
		public void Pause()
		{
			// Time played is kept in lastTime while paused. The current run segment is measured
			// from startTime, which Continue resets.
			lastTime += Timer.CurrentTimeMs - startTime;
		}

		/// <summary>
		/// The game will continue to run after a pause
		/// </summary>
		public void Continue()
		{
			startTime = Timer.CurrentTimeMs;
		}

		/// <summary>
		/// Run a frame
		/// </summary>
		public void Run(GameManager manager)
		{
			// update keyboard and mouse
			GameServices.mouse.Update();
			GameServices.keyboard.Update();

			// The frame, including input effects on the board, is skipped while the device is
			// unavailable.
			if (!GameServices.videoDriver.EnsureDevice())
			{
				return;
			}

			// mouse coordinates
			int mouseCellX;
			int mouseCellY;

			// select cell with mouse
			HandleMouse(out mouseCellX, out mouseCellY);

			// begin scene
			GameServices.videoDriver.BeginScene();
			background.Render();

			// draw game board
			sprite.BeginAlpha();
			sprite.Draw(board, boardPosition);

			DrawMarker(mouseCellX, mouseCellY);
			// Fade-in runs before the counter below, so a turn completed this frame is shown in
			// this frame's GUI.
			DrawFadeIn();
			DrawBalls();
			DrawMovingBalls();
			DrawFadeOut();

			// we are on the next turn, it has to be drawn as well
			if (turnDone == true)
			{
				++turns;
				turnDone = false;
			}

			// draw gui
			DrawGui(manager);

			// end scene
			GameServices.videoDriver.EndScene();

			// switch to highscores if game over and a small delay has passed
			if (gameOver && Timer.CurrentTimeMs > gameOverTime + 2000)
			{
				inGame = false;
				Highscores hs = (Highscores)manager.GetState("highscores");
				EnterName enterName = (EnterName)manager.GetState("enterName");

				if (hs.IsHighscore(new Highscores.Score("", turns,
					lastTime + Timer.CurrentTimeMs - startTime, score)))
				{
					enterName.Reset(score, turns, lastTime + Timer.CurrentTimeMs - startTime);
					// Game pops itself before pushing, so Back from the next screen returns to the
					// menu.
					manager.PopState();
					manager.PushState("enterName");
				}
				else
				{
					manager.PopState();
					manager.PushState("highscores");
				}
			}
		}
		#endregion

		private void DrawGui(GameManager manager)
		{
			// next cells
			sprite.Draw(balls, ballsSheet.GetSpriteRect((int)nextCells[0] - 1),
				next1Position, Color.White);
			sprite.Draw(balls, ballsSheet.GetSpriteRect((int)nextCells[1] - 1),
				next2Position, Color.White);
			sprite.Draw(balls, ballsSheet.GetSpriteRect((int)nextCells[2] - 1),
				next3Position, Color.White);

			// statistics
			for (int i = 0; i < 7; ++i)
			{
				sprite.Draw(balls, ballsSheet.GetSpriteRect(i),
					statisticsPos[i], Color.White);
			}

			// draw game over if game over and a small delay has passed
			if (gameOver && Timer.CurrentTimeMs < gameOverTime + 2000)
			{
				// Alpha reaches 255 after 600 ms. Beyond that, FromArgb would throw, so the
				// full-opacity draw is used instead.
				int alpha = (int)((Timer.CurrentTimeMs - gameOverTime) / 600f * 255f);
				if (alpha < 256)
				{
					Color color = Color.FromArgb(alpha, Color.White);
					sprite.Draw(gameOverT, Rectangle.Empty, gameOverR, color);
				}
				else
				{
					sprite.Draw(gameOverT, gameOverR);
				}
			}
			// Sprites must end before the GUI pass begins.
			sprite.End();

			// draw gui
			gui.GuiManager.BeginGui();
			gui.GuiManager.DoLabel(next);
			gui.GuiManager.DoLabel(timeL);
			timeVal.text = Timer.TimeToString(lastTime + Timer.CurrentTimeMs - startTime);
			gui.GuiManager.DoLabel(timeVal);
			gui.GuiManager.DoLabel(turnsL);
			turnsVal.text = turns.ToString();
			gui.GuiManager.DoLabel(turnsVal);
			gui.GuiManager.DoLabel(scoreL);
			scoreVal.text = score.ToString();
			gui.GuiManager.DoLabel(scoreVal);
			gui.GuiManager.DoLabel(highscoreL);
			gui.GuiManager.DoLabel(highscoreVal);
			gui.GuiManager.DoLabel(statisticsL);
			for (int i = 0; i < 7; ++i)
			{
				statisticsVal[i].text = statistics[i].ToString();
				gui.GuiManager.DoLabel(statisticsVal[i]);
			}

			// draw buttons and check if they are pressed
			if (gui.GuiManager.DoButton(back))
			{
				manager.PopState();
				// The clock stops while the menu is shown. The menu's Continue restarts it.
				this.Pause();
			}
			gui.GuiManager.EndGui();

			// draw pointer
			gui.DoPointer();
		}

		/// <summary>
		/// Draw fade out animation if needed
		/// </summary>
		private void DrawFadeOut()
		{
			// render fade out
			if (Timer.CurrentTimeMs <= fadeOutStart + fadeOutLength)
			{
				// This goes from 255 down to 0 over fadeOutLength ms. fadeOutColors is indexed in
				// step with fadeOut.
				int alpha = 255 - (int)(
					(Timer.CurrentTimeMs - fadeOutStart) / (float)fadeOutLength * 255f);

				Color color = Color.FromArgb(alpha, 255, 255, 255);

				// draw all fadeOut cells
				int i = 0;
				URect rect;
				foreach (CellCoord coord in fadeOut)
				{
					rect = GetScreenRectFromCellCoord(coord);
					sprite.Draw(balls, ballsSheet.GetSpriteRect((int)fadeOutColors[i++] - 1),
						rect, color);
				}
			}
			// animation is done
			else if (fadeOutStart > 0)
			{
				fadeOutDone = true;
			}

			// if the fadeout is done, reset variables
			if (fadeOutDone)
			{
				fadeOutStart = -1000;
				fadeOutDone = false;
			}
		}

		/// <summary>
		/// Draw moving balls animation if needed
		/// </summary>
		private void DrawMovingBalls()
		{
			// render connect animator
			if (animator.IsActive(Timer.CurrentTimeMs))
			{
				RectAnimator.AnimKey anim = animator.Animate(Timer.CurrentTimeMs);
				sprite.Draw(balls, ballsSheet.GetSpriteRect(selectedColor - 1),
					anim.rect, Color.White);
				wasAnimatorActive = true;
			}
			// animation just ended, reset variables
			else if (wasAnimatorActive)
			{
				// The moved ball reaches the board only once its path animation ends. Until then,
				// its cell is empty, and its colour is held in selectedColor.
				cells[dest.x, dest.y] = (CellState)selectedColor;
				wasAnimatorActive = false;
				selected.x = -1;
				selected.y = -1;

				// see if we should make line
				List<CellCoord> toRemove = algorithms.FindLine(cells, dest);

				// we should not make line -> then make the next move
				if (toRemove.Count == 0)
				{
					// With no line, the next three balls spawn. Their positions are drawn now, but
					// they are written to cells only when the fade-in finishes.
					RandomizeCoords();
					fadeInDone = false;
					fadeInStart = Timer.CurrentTimeMs;
					++statistics[(int)nextCells[0] - 1];
					++statistics[(int)nextCells[1] - 1];
					++statistics[(int)nextCells[2] - 1];

					// The threshold is more than 76, with the new balls included, so the board
					// keeps at least five empty cells for RandomizeCoords.
					if (TotalBalls() > 76)
					{
						gameOver = true;
						gameOverTime = Timer.CurrentTimeMs;
					}
					fadeInS.Play();
				}
				// we should make line
				else
				{
					score += BallsToPoints(toRemove.Count);
					fadeOut = toRemove;
					fadeOutStart = Timer.CurrentTimeMs;
					fadeOutDone = false;
					fadeOutColors.Clear();

					// remove cells
					int cellIdx = (int)cells[fadeOut[0].x, fadeOut[0].y] - 1;
					statistics[cellIdx] -= fadeOut.Count;
					foreach (CellCoord coord in fadeOut)
					{
						// Colours are saved before clearing, because DrawFadeOut still draws them.
						fadeOutColors.Add(cells[coord.x, coord.y]);
						cells[coord.x, coord.y] = CellState.Empty;
					}
					fadeOutS.Play();
				}
			}
		}

		/// <summary>
		/// Draw all balls
		/// </summary>
		private void DrawBalls()
		{
			// draw balls
			for (int y = 0; y < 9; ++y)
			{
				for (int x = 0; x < 9; ++x)
				{
					if (cells[x, y] != CellState.Empty)
					{
						URect rect = GetScreenRectFromCellCoord(x, y);

						// Animate Ball if selected
						if (x == selected.x && y == selected.y)
						{
							// The selected ball pulses by up to ±2 px around its cell, with a
							// period of about 628 ms.
							float pulse = (float)Math.Sin(Timer.CurrentTimeMs / 100f) * 2;
							rect.pos.X -= pulse;
							rect.pos.Y -= pulse;
							rect.size.X += pulse * 2;
							rect.size.Y += pulse * 2;
						}

						// draw cell
						sprite.Draw(balls, ballsSheet.GetSpriteRect((int)cells[x, y] - 1),
							rect, Color.White);
					}
				}
			}
		}

		/// <summary>
		/// Draw fadeIn animation if needed
		/// </summary>
		private void DrawFadeIn()
		{
			// render fade in
			if (Timer.CurrentTimeMs <= fadeInStart + fadeInLength)
			{
				// Alpha rises from 0 to 255 over fadeInLength ms.
				int alpha = (int)(
					(Timer.CurrentTimeMs - fadeInStart) / (float)fadeInLength * 255f);

				Color color = Color.FromArgb(alpha, 255, 255, 255);

				for (int i = 0; i < 3; ++i)
				{
					URect rect = GetScreenRectFromCellCoord(nextCoords[i]);
					sprite.Draw(balls, ballsSheet.GetSpriteRect((int)nextCells[i] - 1),
						rect, color);
				}
			}
			// animation is done
			else if (fadeInStart > 0)
			{
				fadeInDone = true;
			}

			// if the fadein is done, reset variables
			if (fadeInDone)
			{
				// The sentinel reset stops this from firing again. turnDone makes Run advance the
				// turn count.
				fadeInStart = -1000;
				turnDone = true;
				fadeInDone = false;

				for (int i = 0; i < 3; ++i)
				{
					CellCoord coord = nextCoords[i];
					cells[coord.x, coord.y] = nextCells[i];
				}

				// generate new colors
				RandomizeColors();
			}
		}

		/// <summary>
		/// Draw marker on the mouse coords
		/// </summary>
		private void DrawMarker(int mouseCellX, int mouseCellY)
		{
			// draw pointer if valid coord
			if (ValidCoord(mouseCellX, mouseCellY))
			{
				URect rect = GetScreenRectFromCellCoord(mouseCellX, mouseCellY);
				sprite.Draw(marker, rect);
			}
		}

		/// <summary>
		/// Handle mouse
		/// </summary>
		private void HandleMouse(out int mouseCellX, out int mouseCellY)
		{
			// see if mouse is over cell
			CellCoord mouseCell = GetSelectedCell(GameServices.mouse.absoluteX,
				GameServices.mouse.absoluteY);
			mouseCellX = mouseCell.x;
			mouseCellY = mouseCell.y;

			// Clicks are ignored during a move, during a spawn fade-in, and after game over, so
			// cells is not changed mid-animation.
			if (GameServices.mouse.IsKeyDown(System.Windows.Forms.MouseButtons.Left) &&
				!animator.IsActive(Timer.CurrentTimeMs) &&
				Timer.CurrentTimeMs > fadeInStart + fadeInLength && !gameOver)
			{
				// selected cell
				if (ValidCoord(selected) && ValidCoord(mouseCell))
				{
					// user clicks a new position -> animate it
					if (selected.x != mouseCellX || selected.y != mouseCellY)
					{
						// use pathfinding algorithm
						algorithms.Init(cells, selected, mouseCell);
						if (algorithms.FindPath())
						{
							// play animation
							animator = algorithms.GetAnimator();
							// The source cell is emptied at once so it is not drawn twice. The
							// ball's colour lives on in selectedColor.
							cells[selected.x, selected.y] = CellState.Empty;
							dest = mouseCell;
						}
					}
				}

				// select new cell
				if (ValidCoord(mouseCell) &&
					cells[mouseCellX, mouseCellY] != CellState.Empty)
				{
					selectedColor = (int)cells[mouseCellX, mouseCellY];
					selected = mouseCell;
				}
			}
		}
	}
}
