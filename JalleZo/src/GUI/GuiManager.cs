using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using JalleZo.Audio;
using JalleZo.Common;
using JalleZo.Game;
using JalleZo.Graphics;

namespace JalleZo.GUI
{
    /// <summary>
    /// Makes widgets and draws them every frame between BeginGui and EndGui, telling what was clicked
    /// </summary>
    public class GuiManager
    {
        private static readonly Color textColor = Color.Black;	///< Text colour, shows on white

        private BitmapFont font;	///< Font for texts
        private SpriteBatch sprite;	///< Batch for widgets
        private bool leftDown;		///< Left button is down this frame
        private bool justPressed;	///< Left button went down this frame
        private bool justReleased;	///< Left button went up this frame
        /// <summary>
        /// Widget the left button went down on. Only it can be clicked or dragged, so a button held
        /// while the screen changes doesn't click the next screen's widget at that place
        /// </summary>
        private object pressed;

        public GuiManager(BitmapFont font)
        {
            this.font = font;
            sprite = GameServices.videoDriver.CreateSpriteBatch();
        }

        public Button CreateButton(Texture texture, Rectangle normal, Rectangle active, URect position, Sound click)
        {
            return new Button(texture, normal, active, position, click);
        }

        public SwitchButton CreateStateButton(Texture texture, Rectangle normal, Rectangle active, URect position, Sound click)
        {
            return new SwitchButton(texture, normal, active, position, click);
        }

        public Slider CreateSlider(Texture texture, Rectangle thumb, Rectangle thumbActive, Rectangle track, URect position, Sound sound)
        {
            return new Slider(texture, thumb, thumbActive, track, position, sound);
        }

        public Label CreateLabel(URect position)
        {
            return new Label(position);
        }

        /// <summary>
        /// Begins frame's widgets; takes the left button
        /// </summary>
        public void BeginGui()
        {
            bool down = GameServices.mouse.IsKeyDown(MouseButtons.Left);
            justPressed = down && !leftDown;
            justReleased = !down && leftDown;
            leftDown = down;
            sprite.BeginAlpha();
            font.Begin();
        }

        /// <summary>
        /// Ends frame's widgets; texts go over them
        /// </summary>
        public void EndGui()
        {
            sprite.End();
            font.End();
            if (!leftDown)
                pressed = null;
        }

        public void DoLabel(Label label)
        {
            DrawText(label.text, label.position);
        }

        /// <summary>
        /// Draws button, active while pointer is over it
        /// </summary>
        /// <returns>True on the frame its click completes</returns>
        public bool DoButton(Button button)
        {
            bool click = Click(button, button.position);
            if (click)
                button.click.Play();
            DrawButton(button, IsOver(button.position));
            return click;
        }

        /// <summary>
        /// Draws state button, active while on; a click switches it
        /// </summary>
        /// <returns>True on the frame its click completes</returns>
        public bool DoStateButton(SwitchButton button)
        {
            bool click = Click(button, button.position);
            if (click)
            {
                button.state = !button.state;
                button.click.Play();
            }
            DrawButton(button, button.state);
            return click;
        }

        /// <summary>
        /// Draws slider; after a press on it, its value follows the pointer while the button is down
        /// </summary>
        public void DoSlider(Slider slider)
        {
            URect rect = slider.position;
            float thumbWidth = slider.thumb.Width;
            if (justPressed && IsOver(rect))
            {
                pressed = slider;
                slider.sound.Play();
            }
            bool dragged = leftDown && pressed == slider;
            if (dragged)
            {
                float x = (GameServices.mouse.absoluteX - UnifiedMetrics.xOffset) / UnifiedMetrics.xRatio;
                slider.value = Math.Max(0f, Math.Min(1f, (x - rect.pos.X - thumbWidth / 2) / (rect.size.X - thumbWidth)));
            }
            sprite.Draw(slider.texture, slider.track, rect);
            sprite.Draw(slider.texture, dragged ? slider.thumbActive : slider.thumb,
                new URect(rect.pos.X + slider.value * (rect.size.X - thumbWidth), rect.pos.Y, thumbWidth, rect.size.Y));
        }

        /// <summary>
        /// Draws pointer at the mouse position, over everything else
        /// </summary>
        public void DoPointer(Texture texture, UPoint size)
        {
            sprite.BeginAlpha();
            sprite.Draw(texture, new PointF(GameServices.mouse.absoluteX, GameServices.mouse.absoluteY), size);
            sprite.End();
        }

        private bool IsOver(URect rect)
        {
            return ((RectangleF)rect).Contains(GameServices.mouse.absoluteX, GameServices.mouse.absoluteY);
        }

        /// <summary>
        /// A click is a left press and release, both over the widget
        /// </summary>
        private bool Click(object widget, URect rect)
        {
            bool over = IsOver(rect);
            if (justPressed && over)
                pressed = widget;
            return justReleased && over && pressed == widget;
        }

        private void DrawButton(Button button, bool active)
        {
            sprite.Draw(button.texture, active ? button.active : button.normal, button.position);
            DrawText(button.text, button.position);
        }

        private void DrawText(string text, URect rect)
        {
            UPoint size = font.GetTextSize(text);
            font.Render(new UPoint(rect.pos.X + (rect.size.X - size.X) / 2, rect.pos.Y + (rect.size.Y - size.Y) / 2), text, textColor);
        }
    }
}
