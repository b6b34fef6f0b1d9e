/*
 * Tests the GUI widgets on a bare Engine, with none of the game's screens. Screen holds a
 * GuiManager with a font and a button texture. Each Frame call runs one GUI pass: it updates the
 * mouse, begins the GUI, asks the widget, and ends the GUI. A test queues mouse events through
 * User and then calls Frame to see how the widget responded. Button and StateButton place a 256x64
 * button at unified (100, 100), using the texture's left and right halves for its two looks.
 */
using System.Drawing;
using JalleZo.Common;
using JalleZo.Game;
using JalleZo.Graphics;
using JalleZo.GUI;
using Xunit;

namespace Tests
{
    public class GuiTests
    {
        class Screen : Engine
        {
            public GuiManager gui;
            Microsoft.DirectX.Direct3D.Texture texture;

            public Screen()
            {
                gui = new GuiManager(new BitmapFont("data/impact.fnt"));
                texture = driver.TextureMgr.Load("button", "data/button.png");
            }

            /// <summary>
            /// The tests treat (150, 120) as a point on this button and (10, 10) as a point off it.
            /// </summary>
            public Button Button() { return gui.CreateButton(texture, new Rectangle(0, 0, 256, 64), new Rectangle(256, 0, 256, 64), new URect(100, 100, 256, 64), GameServices.soundManager.CreateSample("data/button.wav")); }
            public SwitchButton StateButton() { return gui.CreateStateButton(texture, new Rectangle(0, 0, 256, 64), new Rectangle(256, 0, 256, 64), new URect(100, 100, 256, 64), GameServices.soundManager.CreateSample("data/button.wav")); }

            public bool Frame(Button button)
            {
                GameServices.mouse.Update();
                gui.BeginGui();
                // The runtime type picks the call. A SwitchButton is a Button, so it must go to
                // DoStateButton to flip its state.
                bool click = button is SwitchButton ? gui.DoStateButton((SwitchButton)button) : gui.DoButton(button);
                gui.EndGui();
                return click;
            }

            public void Frame(Slider slider)
            {
                GameServices.mouse.Update();
                gui.BeginGui();
                gui.DoSlider(slider);
                gui.EndGui();
            }
        }

        [Fact]
        public void ButtonClicksOnPressAndReleaseOverIt()
        {
            using (Screen screen = new Screen())
            {
                Button button = screen.Button();
                User.Press(screen.form, 150, 120);
                // Pressing alone never clicks, not even over two frames.
                Assert.False(screen.Frame(button));
                Assert.False(screen.Frame(button));
                User.Release(screen.form, 150, 120);
                // The click comes on release over the button, plays the button's sound, and is
                // reported only once.
                Assert.True(screen.Frame(button));
                Assert.True(button.click.IsPlaying());
                Assert.False(screen.Frame(button));

                // Pressed outside and released over the button: no click.
                User.Press(screen.form, 10, 10);
                screen.Frame(button);
                User.Move(screen.form, 150, 120);
                User.Release(screen.form, 150, 120);
                Assert.False(screen.Frame(button));

                // Pressed over the button and released outside: no click either.
                User.Press(screen.form, 150, 120);
                screen.Frame(button);
                User.Release(screen.form, 10, 10);
                Assert.False(screen.Frame(button));

                // Held down while the screen changes: the next screen's button at that place doesn't click
                User.Press(screen.form, 150, 120);
                screen.Frame(button);
                Button next = screen.Button();
                User.Release(screen.form, 150, 120);
                Assert.False(screen.Frame(next));
            }
        }

        [Fact]
        public void StateButtonFlipsOnEachClick()
        {
            using (Screen screen = new Screen())
            {
                SwitchButton button = screen.StateButton();
                // Two rounds: the first click turns the state on and the second turns it off.
                for (int i = 1; i <= 2; i++)
                {
                    User.Press(screen.form, 150, 120);
                    screen.Frame(button);
                    User.Release(screen.form, 150, 120);
                    Assert.True(screen.Frame(button));
                    Assert.Equal(i == 1, button.state);
                }
            }
        }

        [Fact]
        public void SliderFollowsADragWithinItsRange()
        {
            using (Screen screen = new Screen())
            {
                // The track is 256 wide from x 500, and the knob is 16 wide.
                Slider slider = screen.gui.CreateSlider(GameServices.videoDriver.TextureMgr.Load("slider", "data/slider.png"),
                    new Rectangle(0, 32, 16, 32), new Rectangle(16, 32, 16, 32), new Rectangle(0, 0, 256, 32),
                    new URect(500, 200, 256, 32), GameServices.soundManager.CreateSample("data/button.wav"));
                // Moving the mouse without a press leaves the value at 0.
                User.Move(screen.form, 1000, 210);
                screen.Frame(slider);
                Assert.Equal(0f, slider.value);

                User.Press(screen.form, 510, 210);
                screen.Frame(slider);
                User.Move(screen.form, 628, 210);
                screen.Frame(slider);
                // 628 lies 128 past the track's left edge at 500, half of its 256 width, hence
                // 0.5.
                Assert.Equal(0.5f, slider.value);
                User.Move(screen.form, 1000, 210);
                screen.Frame(slider);
                // While held, the value is clamped to the range 0 to 1, however far the mouse
                // goes.
                Assert.Equal(1f, slider.value);
                User.Move(screen.form, 0, 210);
                screen.Frame(slider);
                Assert.Equal(0f, slider.value);
                // After the release, moves no longer change the value.
                User.Release(screen.form, 700, 210);
                screen.Frame(slider);
                User.Move(screen.form, 628, 210);
                screen.Frame(slider);
                Assert.Equal(0f, slider.value);
            }
        }
    }
}
