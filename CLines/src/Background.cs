/*
 * Draws a slowly orbiting view of thirty randomly placed, randomly coloured ball meshes through
 * one shader effect. The constructor fixes each ball's position and colour once and sets the
 * projection, which HandleDeviceReset sets again whenever the video driver resets; Render moves
 * the camera from the current time, then draws every ball with its own world matrix and colour.
 */
using System;
using System.Drawing;

using JalleZo.Graphics;
using JalleZo.Game;
using JalleZo.Common;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using Mesh = JalleZo.Graphics.Mesh;
using Effect = JalleZo.Graphics.Effect;

namespace CLines {
    class Background {
        private const int nBalls = 30;
        Random randomizer;
        Mesh ball;
        Effect effect;
        /// <summary>
        /// Per-ball world translations and colours, both indexed 0 to nBalls-1 and filled once in
        /// the constructor.
        /// </summary>
        Matrix[] positions;
        ColorValue[] cols;
        Camera camera;
        Vector3 cameraPos;

        // Effect parameters
        EffectHandle projectionMatrix;
        EffectHandle viewMatrix;
        EffectHandle worldMatrix;
        EffectHandle colorVector;

        Color[] colors = new Color[] { Color.Blue, Color.Green, Color.Yellow, Color.LightBlue,
                                        Color.Orange, Color.Pink, Color.Red};

                public Background(){
                    ball = new Mesh(Directories.GetPath("ball.cmf"));
                    effect = new Effect(Directories.GetPath("background.fx"));
                    projectionMatrix = effect.GetParameter("proj");
                    viewMatrix = effect.GetParameter("view");
                    worldMatrix = effect.GetParameter("world");
                    colorVector = effect.GetParameter("color");
                    cols = new ColorValue[nBalls];
                    positions = new Matrix[nBalls];
                    randomizer = new Random();

                    Vector3 sphere;
                    for (int i = 0; i < nBalls; i++) {
                        // NextDouble is in [0,1), so each coordinate lands in [-20,20); for
                        // example 0.75 gives 0.25 * 40 = 10.
                        sphere.X = (float)(randomizer.NextDouble() - 0.5) * 40;
                        sphere.Y = (float)(randomizer.NextDouble() - 0.5) * 40;
                        sphere.Z = (float)(randomizer.NextDouble() - 0.5) * 40;
                        positions[i] = Matrix.Translation(sphere);

                        // Next's upper bound is exclusive, so indices 0 to 6 cover all seven
                        // entries of colors.
                        Color col = colors[randomizer.Next(0, 7)];
                        cols[i] = new ColorValue(col.R, col.G, col.B);
                    }

                    camera = new Camera();

                    effect.SetValue(projectionMatrix, GameServices.videoDriver.ProjMatrix);
                    cameraPos = new Vector3();
                    // The projection matrix can change when the device is reset, so the handler
                    // pushes the driver's new one into the effect.
                    GameServices.videoDriver.DeviceReset += new
                        JalleZo.Graphics.VideoDriver.DeviceResetEventHandler(HandleDeviceReset);
                }

        protected void HandleDeviceReset(JalleZo.Graphics.VideoDriver driver) {
            effect.SetValue(projectionMatrix, driver.ProjMatrix);
        }

        public void Render() {
            // Each axis follows its own sine or cosine period, so the camera drifts within 50
            // units in X and Z and 20 in Y; at time 0 it sits at (0, 20, 50).
            double time = Timer.CurrentTimeMs;
            float x = (float)Math.Sin(time / 40000.0);
            float z = (float)Math.Cos(time / 25000.0);
            float y = (float)Math.Cos(time / 100000.0);

            cameraPos.X = x * 50;
            cameraPos.Y = y * 20;
            cameraPos.Z = z * 50;
            camera.SetPosition(cameraPos);
            // RebuildMatrix must follow SetPosition so that camera.View below reflects the new
            // position.
            camera.RebuildMatrix();

            effect.SetValue(viewMatrix, camera.View);
            effect.Begin();
            for (int i = 0; i < nBalls; i++) {
                // World and colour are set before each Render so each draw uses only that ball's
                // values.
                effect.SetValue(worldMatrix, positions[i]);
                effect.SetValue(colorVector, cols[i]);
                effect.Render(ball);
            }
            effect.End();
        }
    }
}
