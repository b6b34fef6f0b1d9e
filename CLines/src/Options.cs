/*
 * Options screen state with sound volume sliders, a one-of-five set of resolution buttons and a
 * fullscreen toggle. These controls edit the video settings taken from the driver when the state
 * is constructed. Each Run draws one frame and applies clicks to the widgets and to videoSettings
 * at once. Pressing OK saves the volumes to sound.xml and pops this state; after that frame ends,
 * it also writes videoSettings to video.xml and resets the video driver.
 */
using JalleZo.Game;
using JalleZo.GUI;
using JalleZo.Common;
using JalleZo.Graphics;
using System.IO;

namespace CLines
{
    class Options : IGameState
    {
        private Gui gui;
        private Background background;

        private Label optionsL;
        private Label effectsVolumeL;
        private Label musicVolumeL;
        private Slider effectsVolume;
        private Slider musicVolume;
        private Label resolution;
        private SwitchButton res640;
        private SwitchButton res800;
        private SwitchButton res1024;
        private SwitchButton res1280;
        private SwitchButton res1600;
        private SwitchButton fullscreen;
        private Button ok;

        /// <summary>
        /// Fetched once in the constructor. LoadResources reads it to preset the buttons, Run edits
        /// it on each click, and it is serialized when OK is pressed.
        /// </summary>
        private VideoSettings videoSettings;

        public Options(Gui gui, Background background)
        {
            this.gui = gui;
            this.background = background;
            this.videoSettings = GameServices.videoDriver.Settings;
        }

        #region IGameState Members

        public void LoadResources(GameManager manager)
        {
            optionsL = gui.CreateLabel(new URect(0, 50, 1024, 32), "Options");
            effectsVolumeL = gui.CreateLabel(new URect(256, 195, 256, 32), "Effects Volume:");
            musicVolumeL = gui.CreateLabel(new URect(256, 245, 256, 32), "Music Volume:");
            effectsVolume = gui.CreateSlider(new URect(512, 200, 256, 32));
            musicVolume = gui.CreateSlider(new URect(512, 250, 256, 32));
            // Sound manager volumes are on a 0 to 100 scale and sliders on 0 to 1, so a volume of
            // 75 becomes 0.75.
            effectsVolume.value = GameServices.soundManager.EffectsVolume/100.0f;
            musicVolume.value = GameServices.soundManager.MusicVolume/100.0f;
            resolution = gui.CreateLabel(new URect(384, 350, 256, 64), "Resolution:");
            res640 = gui.CreateStateButton(new URect(96, 418, 256, 64), "640x480");
            // A button starts on only when the current width matches exactly; a width not in this
            // list leaves all five off.
            res640.state = videoSettings.backBufferWidth == 640;
            res800 = gui.CreateStateButton(new URect(384, 418, 256, 64), "800x600");
            res800.state = videoSettings.backBufferWidth == 800;
            res1024 = gui.CreateStateButton(new URect(672, 418, 256, 64), "1024x768");
            res1024.state = videoSettings.backBufferWidth == 1024;
            res1280 = gui.CreateStateButton(new URect(96, 498, 256, 64), "1280x1024");
            res1280.state = videoSettings.backBufferWidth == 1280;
            res1600 = gui.CreateStateButton(new URect(384, 498, 256, 64), "1600x1200");
            res1600.state = videoSettings.backBufferWidth == 1600;
            fullscreen = gui.CreateStateButton(new URect(672, 498, 256, 64), "Fullscreen");
            fullscreen.state = videoSettings.fullscreen;
            ok = gui.CreateButton(new URect(384, 664, 256, 64), "OK");
        }

        public void Run(GameManager manager)
        {
            bool end = false;

            GameServices.mouse.Update();

            if (!GameServices.videoDriver.EnsureDevice())
            {
                return;
            }

            GameServices.videoDriver.BeginScene();

            background.Render();

            GuiManager guiMgr = gui.GuiManager;

            guiMgr.BeginGui();
            guiMgr.DoLabel(optionsL);
            guiMgr.DoLabel(effectsVolumeL);
            guiMgr.DoLabel(musicVolumeL);
            guiMgr.DoSlider(effectsVolume);
            guiMgr.DoSlider(musicVolume);
            guiMgr.DoLabel(resolution);
            // After a click, if the button is on, the other four are cleared; if it is off, it is
            // switched back on, so clicking the selected resolution cannot leave none selected.
            // Width and height are set in both cases.
            if (guiMgr.DoStateButton(res640))
            {
                if (res640.state)
                    res800.state = res1024.state = res1280.state = res1600.state = false;
                else
                    res640.state = true;

                videoSettings.backBufferWidth = 640;
                videoSettings.backBufferHeight = 480;
            }
            if (guiMgr.DoStateButton(res800))
            {
                if (res800.state)
                    res640.state = res1024.state = res1280.state = res1600.state = false;
                else
                    res800.state = true;

                videoSettings.backBufferWidth = 800;
                videoSettings.backBufferHeight = 600;
            }
            if (guiMgr.DoStateButton(res1024))
            {
                if (res1024.state)
                    res800.state = res640.state = res1280.state = res1600.state = false;
                else
                    res1024.state = true;

                videoSettings.backBufferWidth = 1024;
                videoSettings.backBufferHeight = 768;
            }
            if (guiMgr.DoStateButton(res1280))
            {
                if (res1280.state)
                    res800.state = res1024.state = res640.state = res1600.state = false;
                else
                    res1280.state = true;

                videoSettings.backBufferWidth = 1280;
                videoSettings.backBufferHeight = 1024;
            }
            if (guiMgr.DoStateButton(res1600))
            {
                if (res1600.state)
                    res800.state = res1024.state = res1280.state = res640.state = false;
                else
                    res1600.state = true;

                videoSettings.backBufferWidth = 1600;
                videoSettings.backBufferHeight = 1200;
            }
            // Fullscreen is a plain toggle whose new state is copied into the settings.
            if (guiMgr.DoStateButton(fullscreen))
            {
                videoSettings.fullscreen = fullscreen.state;
            }
            if (guiMgr.DoButton(ok))
            {
                end = true;

                // The cast truncates: a slider at 0.756 gives a volume of 75.
                GameServices.soundManager.EffectsVolume = (int)(effectsVolume.value*100.0f);
                GameServices.soundManager.MusicVolume = (int)(musicVolume.value*100.0f);
                GameServices.soundManager.SaveSettings(Directories.GetPath("sound.xml"));

                // The state is popped mid-frame, but the rest of this Run still finishes the GUI
                // and the scene.
                manager.PopState();
            }
            guiMgr.EndGui();
            gui.DoPointer();

            GameServices.videoDriver.EndScene();


            // Runs after EndScene, so the device is not reset in the middle of a scene.
            // FileMode.Create replaces any existing video.xml.
            if (end == true)
            {
                SettingsSerializer<JalleZo.Graphics.VideoSettings>.Serialize(
                    new FileStream(Directories.GetPath("video.xml"), FileMode.Create), ref videoSettings);
                GameServices.videoDriver.Reset();
            }
        }

        #endregion
    }
}
