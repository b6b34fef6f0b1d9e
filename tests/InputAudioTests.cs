/*
 * Checks that keyboard and mouse input is held until an Update call takes it in, and that sound
 * volumes, durations and saved settings behave as the game expects. Each input test builds a Form
 * and feeds it events through User before reading state. Each audio test calls Data.Enter before
 * it opens a SoundManager with relative data paths.
 */
using System.IO;
using System.Threading;
using System.Windows.Forms;
using JalleZo.Audio;
using JalleZo.Input;
using Xunit;

namespace Tests
{
    public class InputAudioTests
    {
        [Fact]
        public void TypedNameFollowsTheKeys()
        {
            using (Form form = new Form())
            {
                Keyboard keyboard = new Keyboard(form);
                // The backspace removes the x and the following b replaces it, so the text reads
                // "Bobb", while the carriage return never appears in it.
                User.Type(form, "Bobx\bb\r");
                User.Key(form, Keys.Return);
                // Events sent before this call show up only after it, so the Return key counts as
                // down here and the second Update clears it.
                keyboard.Update();
                Assert.Equal("Bobb", keyboard.TypedString);
                Assert.True(keyboard.IsKeyDown(Keys.Return));
                keyboard.Update();
                Assert.False(keyboard.IsKeyDown(Keys.Return));
                keyboard.ResetTypedString();
                Assert.Equal("", keyboard.TypedString);
            }
        }

        [Fact]
        public void MouseTakesPositionAndButtonOnUpdate()
        {
            using (Form form = new Form())
            {
                Mouse mouse = new Mouse(form);
                User.Move(form, 10, 20);
                // The press and release at 30,40 come after the move to 10,20, so the last event's
                // position wins.
                User.Press(form, 30, 40);
                // The press stays invisible until Update runs.
                Assert.False(mouse.IsKeyDown(MouseButtons.Left));
                User.Release(form, 30, 40);
                mouse.Update();
                Assert.Equal(new[] { 30, 40 }, new[] { mouse.absoluteX, mouse.absoluteY });
                // The press is still reported after the release, because Update keeps a click that
                // happened between two calls.
                Assert.True(mouse.IsKeyDown(MouseButtons.Left));
                mouse.Update();
                Assert.False(mouse.IsKeyDown(MouseButtons.Left));
            }
        }

        [Fact]
        public void VolumesReachTheSoundsAndLoadBack()
        {
            Data.Enter();
            using (SoundManager sounds = new SoundManager())
            {
                Sound sample = sounds.CreateSample("data/button.wav");
                Sound stream = sounds.CreateStream("data/music.ogg");
                sounds.EffectsVolume = 50;
                sounds.MusicVolume = 0;
                // A sample follows the effects volume and a stream follows the music volume as
                // soon as each is set.
                Assert.Equal(-602, sample.audio.Volume);
                Assert.Equal(-10000, stream.audio.Volume);
                sounds.SaveSettings("sound.xml");
            }
            using (SoundManager sounds = new SoundManager())
            {
                sounds.LoadSettings("sound.xml");
                Assert.Equal(new[] { 50, 0 }, new[] { sounds.EffectsVolume, sounds.MusicVolume });
                // A sample created after LoadSettings already gets the loaded effects volume.
                Assert.Equal(0, sounds.CreateSample("data/fadein.wav").audio.Volume + 602);
            }
        }

        [Fact]
        public void SoundPlaysForItsLength()
        {
            Data.Enter();
            using (SoundManager sounds = new SoundManager())
            {
                Sound sample = sounds.CreateSample("data/button.wav");
                Assert.Equal(0.2, sample.audio.Duration, 3);
                Assert.Equal(2.0, sounds.CreateStream("data/music.ogg").audio.Duration, 3);
                sample.Play();
                Assert.True(sample.IsPlaying());
                // The 300 ms wait is longer than the 0.2 s sample, so it has finished by the time
                // it is checked.
                Thread.Sleep(300);
                Assert.False(sample.IsPlaying());
                // A finished sample can be played again.
                sample.Play();
                Assert.True(sample.IsPlaying());
                Assert.Throws<FileNotFoundException>(() => sounds.CreateSample("data/missing.wav"));
            }
        }
    }
}
