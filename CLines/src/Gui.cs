/*
 * Loads the shared GUI assets (font, button sound, button, slider and pointer textures) once and
 * wraps the GuiManager's widget factories so callers pass only a position and text. Each button
 * and switch button uses the same two cells of the button sprite sheet and the same sound; the
 * slider is cut from fixed rectangles of the slider texture.
 */
using System.Drawing;
using Microsoft.DirectX.Direct3D;

using JalleZo.GUI;
using JalleZo.Audio;
using JalleZo.Graphics;
using JalleZo.Common;
using JalleZo.Game;

namespace CLines {
    class Gui {
        private GuiManager guiManager;
        private Sound buttonSound;
        private BitmapFont font;
        private Texture buttonTexture;
        private Texture sliderTexture;
        private Texture pointerTexture;
        private SpriteSheet buttonSheet;

        public GuiManager GuiManager { get { return guiManager; } }

                public Gui(){
                    font = new BitmapFont(Directories.GetPath("impact.fnt"));
                    buttonSound = GameServices.soundManager.CreateSample(Directories.GetPath("button.wav"));
                    buttonTexture = GameServices.videoDriver.TextureMgr.Load("button", Directories.GetPath("button.png"));
                    sliderTexture = GameServices.videoDriver.TextureMgr.Load("slider", Directories.GetPath("slider.png"));
                    pointerTexture = GameServices.videoDriver.TextureMgr.Load("pointer", Directories.GetPath("pointer.png"));
                    // Splits the button texture into 256x64 cells; cells 0 and 1 are the two
                    // images handed to each button.
                    buttonSheet = new SpriteSheet(new Size(256, 64), buttonTexture);

                    guiManager = new GuiManager(font);
                }

        public Button CreateButton(URect position, string text) {
            Button temp = guiManager.CreateButton(buttonTexture, buttonSheet.GetSpriteRect(0), buttonSheet.GetSpriteRect(1),
                                         position, buttonSound);
            temp.text = text;
            return temp;
        }

        public SwitchButton CreateStateButton(URect position, string text) {
            SwitchButton temp = guiManager.CreateStateButton(buttonTexture, buttonSheet.GetSpriteRect(0), 
                                    buttonSheet.GetSpriteRect(1),position, buttonSound);
            temp.text = text;
            return temp;
        }

        public Slider CreateSlider(URect position) {
            // The two 16x32 rectangles at y=32 and the 256x32 rectangle at the top are source
            // regions in slider.png, so changing that image's layout means changing these numbers.
            return guiManager.CreateSlider(sliderTexture, new Rectangle(0, 32, 16, 32), new Rectangle(16, 32, 16, 32),
                                        new Rectangle(0, 0, 256, 32), position, buttonSound);
        }

        public Label CreateLabel(URect position, string text) {
            Label temp = guiManager.CreateLabel(position);
            temp.text = text;
            return temp;
        }

        public void DoPointer() {
            // Highscores.Run calls this after EndGui, once per frame.
            guiManager.DoPointer(pointerTexture, new UPoint(32, 32));
        }
    }
}
