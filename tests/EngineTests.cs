/*
 * Tests the engine's parts one at a time: the game-state stack, unified-to-screen scaling, bitmap
 * fonts, mesh saving and loading, effect loading, the logger, settings serialization and device
 * reset. Drawing results are read back as pixels from the device's BackBuffer bitmap. Tests that
 * need a device open an Engine in a using block so it is disposed afterwards. Static state that a
 * test changes, such as the UnifiedMetrics resolution or a Logger listener, is put back before the
 * test ends.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using JalleZo.Common;
using JalleZo.Game;
using JalleZo.Graphics;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;
using Effect = JalleZo.Graphics.Effect;
using Mesh = JalleZo.Graphics.Mesh;

namespace Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Counts calls to LoadResources and Run so the test can see which registered state the
        /// manager reached.
        /// </summary>
        class State : IGameState
        {
            public int loads, runs;
            public void LoadResources(GameManager manager) { loads++; }
            public void Run(GameManager manager) { runs++; }
        }

        [Fact]
        public void GameManagerRunsTheStateOnTopOfTheStack()
        {
            GameManager manager = new GameManager();
            State menu = new State(), game = new State();
            manager.RegisterState("menu", menu);
            manager.RegisterState("game", game);
            // LoadResources reaches every registered state once, even states that are not on the
            // stack.
            manager.LoadResources();
            Assert.Equal(1, menu.loads);
            Assert.Equal(1, game.loads);

            manager.PushState("menu");
            manager.PushState("game");
            // With game pushed after menu, only game runs. Run returns true while the stack holds
            // a state.
            Assert.True(manager.Run());
            Assert.Equal(new[] { 0, 1 }, new[] { menu.runs, game.runs });
            manager.PopState();
            manager.Run();
            Assert.Equal(1, menu.runs);
            manager.PopState();
            // Once the stack is empty, Run returns false.
            Assert.False(manager.Run());
        }

        [Fact]
        public void UnifiedCoordinatesComeOutAtScreenScale()
        {
            UnifiedMetrics.SetNativeRes(1024, 768);
            UnifiedMetrics.SetScreenRes(640, 480);
            // Native 1024 by 768 shown at 640 by 480 scales both axes by 0.625. So 512 becomes
            // 320, 384 becomes 240, 256 becomes 160 and 64 becomes 40.
            Assert.Equal(new RectangleF(320, 240, 160, 40), (RectangleF)new URect(512, 384, 256, 64));
            // 102.4 times 0.625 gives 64, and 76.8 times 0.625 gives 48.
            Assert.Equal(new PointF(64, 48), (PointF)new UPoint(102.4f, 76.8f));
            // Sets the screen back to native resolution because UnifiedMetrics is static and
            // shared by the other tests.
            UnifiedMetrics.SetScreenRes(1024, 768);
        }

        [Fact]
        public void BitmapFontMeasuresAndDrawsText()
        {
            using (Engine engine = new Engine())
            {
                BitmapFont font = new BitmapFont("data/impact.fnt");
                UPoint size = font.GetTextSize("A B");
                Assert.Equal(new[] { 36f, 20f }, new[] { size.X, size.Y });

                engine.driver.BeginScene();
                font.Begin();
                font.Render(new UPoint(100, 100), "A B", Color.Red);
                font.End();
                Bitmap back = engine.driver.GDevice.BackBuffer;
                // The text is drawn at 100,100 and is 36 wide, so x = 105 and x = 129 fall on the
                // two letters. The space at x = 117 must stay black.
                Assert.Equal(Color.Red.ToArgb(), back.GetPixel(105, 110).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), back.GetPixel(117, 110).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), back.GetPixel(129, 110).ToArgb());

                // A well-formed XML file with the wrong root element must still be rejected with
                // ZennerixException.
                File.WriteAllText("data/bad.fnt", "<?xml version=\"1.0\"?><html/>");
                Assert.Throws<ZennerixException>(() => new BitmapFont("data/bad.fnt"));
            }
        }

        /// <summary>
        /// Exposes the vertices, indices and stride that Mesh keeps for its subclasses, so the test
        /// can inspect what loading produced.
        /// </summary>
        class LoadedMesh : Mesh
        {
            public LoadedMesh(string file) : base(file) { }
            public VertexBuffer Vertices { get { return vertices; } }
            public IndexBuffer Indices { get { return indices; } }
            public int Stride { get { return vertexStride; } }
        }

        /// <summary>
        /// Lock with a size of 0 gives a stream from the offset to the end, so this copies every
        /// byte of the buffer.
        /// </summary>
        static byte[] Bytes(Resource buffer)
        {
            MemoryStream copy = new MemoryStream();
            buffer.Lock(0, 0, LockFlags.None).CopyTo(copy);
            return copy.ToArray();
        }

        [Fact]
        public void MeshSavedInCmfLoadsBack()
        {
            using (Engine engine = new Engine())
            {
                // The vertex bytes are 0 to 71 in order, so any moved or lost byte shows up in the
                // comparison. The 6 index bytes hold three 16-bit indices.
                byte[] vertexData = new byte[72], indexData = { 0, 0, 1, 0, 2, 0 };
                for (int i = 0; i < vertexData.Length; i++)
                    vertexData[i] = (byte)i;
                VertexBuffer vertices = new VertexBuffer(engine.driver.GDevice, 72, VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture3);
                vertices.SetData(vertexData, 0, LockFlags.None);
                IndexBuffer indices = new IndexBuffer(engine.driver.GDevice, 6, true);
                indices.SetData(indexData, 0, LockFlags.None);
                new Mesh(indices, vertices, 24).Save("data/saved.cmf");

                // Loading back must reproduce the stride, vertex format, 16-bit index flag and
                // both byte arrays exactly.
                LoadedMesh mesh = new LoadedMesh("data/saved.cmf");
                Assert.Equal(24, mesh.Stride);
                Assert.Equal(VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture3, mesh.Vertices.Description.VertexFormat);
                Assert.Equal(vertexData, Bytes(mesh.Vertices));
                Assert.True(mesh.Indices.Description.Is16BitIndices);
                Assert.Equal(indexData, Bytes(mesh.Indices));
                mesh.Save("data/saved.cmf");

                // A file of 32 zero bytes must make loading throw ZennerixException.
                File.WriteAllBytes("data/bad.cmf", new byte[32]);
                Assert.Throws<ZennerixException>(() => new Mesh("data/bad.cmf"));
                File.WriteAllBytes("data/bad.cmf", new byte[32]);
            }
        }

        [Fact]
        public void EffectLoadsAndItsParametersTakeValues()
        {
            using (Engine engine = new Engine())
            {
                // The listener collects effect messages in effect.log. The finally block detaches
                // it from the static Logger even when an assertion fails.
                FileLogListener log = new FileLogListener("effect.log", "effect");
                Logger.AttachListener(log);
                try
                {
                    Effect effect = new Effect("data/background.fx");
                    Matrix world = Matrix.Translation(new Vector3(1, 2, 3));
                    effect.SetValue("world", world);
                    // A value set through the wrapper must read back from the underlying D3DEffect
                    // under the handle that GetParameter returns.
                    Assert.Equal(world, effect.D3DEffect.GetValue(effect.GetParameter("world")));
                    Assert.NotNull(effect.GetParameter("color"));
                    // With two techniques in the file, the log must show that the first one was
                    // selected.
                    File.WriteAllText("data/two.fx", "technique First { pass P0 {} } technique Second { pass P0 {} }");
                    new Effect("data/two.fx");
                    Assert.Contains("Technique First selected", File.ReadAllText("effect.log"));

                    // A missing file must throw and also log a compilation failure.
                    Assert.Throws<ZennerixException>(() => new Effect("data/missing.fx"));
                    Assert.Contains("Effect compilation failed", File.ReadAllText("effect.log"));

                    // This file declares a parameter but no technique. The stub's FromFile reports
                    // that as an error, and the wrapper must throw.
                    File.WriteAllText("data/plain.fx", "float4 color;");
                    Assert.Throws<ZennerixException>(() => new Effect("data/plain.fx"));
                }
                finally
                {
                    Logger.DetachListener(log);
                }
            }
        }

        [Fact]
        public void LoggerSendsMessagesToAttachedFileListeners()
        {
            Data.Enter();
            FileLogListener log = new FileLogListener("log.txt", "log.txt");
            Logger.AttachListener(log);
            Logger.Send("first");
            // The message sent after detaching must not reach the file, so "first" has to stay the
            // last line.
            Logger.DetachListener(log);
            Logger.Send("second");
            string[] lines = File.ReadAllLines("log.txt");
            Assert.Equal("first", lines[lines.Length - 1]);
        }

        [Fact]
        public void VideoSettingsWrittenBySerializerReadBack()
        {
            Data.Enter();
            VideoSettings settings = new VideoSettings();
            settings.backBufferWidth = 800;
            settings.backBufferHeight = 600;
            settings.fullscreen = true;
            // Writes 800 by 600 fullscreen through the serializer, then reads it back with
            // FromFile, to show that the two agree on the XML.
            SettingsSerializer<VideoSettings>.Serialize(new FileStream("video.xml", FileMode.Create), ref settings);
            VideoSettings read = VideoSettings.FromFile("video.xml");
            Assert.Equal(new object[] { 800, 600, true }, new object[] { read.backBufferWidth, read.backBufferHeight, read.fullscreen });
        }

        [Fact]
        public void ResetRebuildsTheDeviceAtTheNewSize()
        {
            using (Engine engine = new Engine())
            {
                VideoDriver driver = engine.driver;
                // A new Engine starts with both the form's client area and the back buffer at 1024
                // by 768.
                Assert.Equal(new Size(1024, 768), engine.form.ClientSize);
                Assert.Equal(new Size(1024, 768), driver.GDevice.BackBuffer.Size);
                int resets = 0;
                driver.DeviceReset += delegate(VideoDriver d) { resets++; };
                driver.CreateSpriteBatch();

                driver.Settings.backBufferWidth = 640;
                driver.Settings.backBufferHeight = 480;
                driver.Settings.fullscreen = true;
                driver.Reset();

                // A single Reset must raise DeviceReset exactly once. It must also resize the form
                // and back buffer to 640 by 480 and remove the border for fullscreen. It must set
                // xRatio to 640 / 1024 = 0.625.
                Assert.Equal(1, resets);
                Assert.Equal(new Size(640, 480), engine.form.ClientSize);
                Assert.Equal(FormBorderStyle.None, engine.form.FormBorderStyle);
                Assert.Equal(new Size(640, 480), driver.GDevice.BackBuffer.Size);
                Assert.Equal(0.625f, UnifiedMetrics.xRatio);
                // Because PerspectiveFovLH sets M11 to M22 divided by the aspect ratio, M22 / M11
                // gives back 640 / 480, about 1.3333, compared to 4 decimal places.
                Assert.Equal(640f / 480, driver.ProjMatrix.M22 / driver.ProjMatrix.M11, 4);
            }
        }
    }
}
