/*
 * Compiles a Direct3D effect file on the shared video device, picks one technique for it, and
 * draws meshes through every pass of that technique. A caller sets parameter values, then calls
 * Begin, Render for each mesh, and End, in that order. Render relies on the pass count read once
 * in the constructor. Parameter handles are looked up by name on first use and kept in a
 * dictionary. After that, the string SetValue overloads cost one dictionary lookup, while the
 * handle overloads skip it.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using JalleZo.Common;
using System.IO;
using JalleZo.Game;

namespace JalleZo.Graphics
{
    /// <summary>
    /// Wrapper for Direct3D effects
    /// </summary>
    public class Effect
    {
        protected Microsoft.DirectX.Direct3D.Effect d3dEffect;	///< Wrapping effect
        protected EffectHandle technique;				///< Selected technique
        /// <summary>
        /// Pass count of the chosen technique, read once in the constructor; Render loops this many
        /// times for each mesh.
        /// </summary>
        protected int passes;					///< Total passes in this technique
        /// <summary>
        /// Maps a parameter name to the handle the Direct3D effect returned for it; filled by
        /// PreLoadParameter directly and by GetParameter lazily.
        /// </summary>
        protected Dictionary<string, EffectHandle> parameters;	///< Cached effect parameters

        /// <summary>
        /// Returns Direct3D effect, for special purposes (like get or set parameter not from this class)
        /// </summary>
        public Microsoft.DirectX.Direct3D.Effect D3DEffect
        {
            get
            {
                return d3dEffect;
            }
        }

        /// <summary>
        /// Constructor - loads effect and setups parameters
        /// </summary>
        /// <param name="filename">File to laoad</param>
        public Effect(string filename)
        {
            string errMsg = null;

            Logger.Send("Compiling effect " + filename);

            try
            {
                // Compiles against the device held by GameServices.videoDriver, so the video
                // driver must exist before any Effect is built; errMsg receives the compiler's
                // message text.
                d3dEffect = Microsoft.DirectX.Direct3D.Effect.FromFile(GameServices.videoDriver.GDevice, filename, null, null, ShaderFlags.None, null, out errMsg);
            }
            catch (Exception ex)
            {
                if (errMsg == null || errMsg.Length == 0)
                    errMsg = ex.Message;	//On some failures errMsg is broken, uses exception description instead

                // The thrown exception carries only a generic text, so the compiler's detailed
                // message reaches only the log written here.
                Logger.Send("Effect compilation failed: \n" + errMsg.Normalize());
                throw new ZennerixException("Effect compilation failed");	//Throw up my own exception
            }

            if (errMsg.Length != 0)
            {	//Sometimes exception didn't catched but there is an error string
                Logger.Send("Effect compilation failed: \n" + errMsg.Normalize());
                throw new ZennerixException("Effect compilation failed");
            }

            //Select first possible technique; the search from null starts at technique 0 itself
            technique = d3dEffect.GetTechnique(0);
            // If no technique validates on this device the handle is null and technique 0 is kept
            // anyway, so construction still succeeds with a technique that may not run.
            EffectHandle handle = d3dEffect.FindNextValidTechnique(null);

            if (handle != null)
                technique = handle;

            d3dEffect.Technique = technique;
            // The description of the chosen technique gives both the name logged below and the
            // pass count Render uses.
            TechniqueDescription techDescription = d3dEffect.GetTechniqueDescription(technique);

            Logger.Send("Technique " + techDescription.Name + " selected");

            passes = techDescription.Passes;

            parameters = new Dictionary<string, EffectHandle>();		//Cached parameters
        }

        /// <summary>
        /// Caches effect parameter, for fast access
        /// </summary>
        /// <param name="name">Parameter name</param>
        public void PreLoadParameter(string name)
        {
            // A null parent handle looks the name up among the effect's top-level parameters.
            EffectHandle par = d3dEffect.GetParameter(null, name);
            // Dictionary.Add throws ArgumentException when the name is already cached, so
            // preloading one name twice fails; GetParameter avoids this by checking the cache
            // first.
            parameters.Add(name, par);
        }

        /// <summary>
        /// Caches array of effect parameters
        /// </summary>
        /// <param name="names">Array of parameter names</param>
        public void PreLoadParameters(string[] names)
        {
            foreach (string pName in names)
                PreLoadParameter(pName);
        }

        /// <summary>
        /// Retrieves effect parameter
        /// </summary>
        /// <param name="name">Name of parameter</param>
        /// <returns>Effect parameter</returns>
        public EffectHandle GetParameter(string name)
        {
            // On a miss the handle is loaded and stored, then read back, so each name goes through
            // the Direct3D lookup only once.
            if (parameters.ContainsKey(name))
                return parameters[name];

            PreLoadParameter(name);
            return parameters[name];
        }

        /// <summary>
        /// Begins effect execution
        /// </summary>
        public void Begin()
        {
            // The technique is set again on each Begin because D3DEffect exposes the wrapped
            // effect, and code using it can switch techniques between frames.
            d3dEffect.Technique = technique;
            d3dEffect.Begin(FX.None);
        }

        /// <summary>
        /// Renders specified mesh
        /// </summary>
        /// <param name="mesh">Mesh to render</param>
        public void Render(Mesh mesh)
        {
            // Each pass is begun and ended around one draw of the mesh; Begin must come before the
            // first Render and End after the last. With 2 passes a mesh is drawn twice, once under
            // each pass's state.
            for (int i = 0; i < passes; ++i)
            {
                d3dEffect.BeginPass(i);
                mesh.Render();
                d3dEffect.EndPass();
            }
        }

        /// <summary>
        /// Ends rendering process
        /// </summary>
        public void End()
        {
            d3dEffect.End();
        }

        #region SetValue chains

        /// <summary>
        /// The string overloads resolve the name through GetParameter, caching it on first use,
        /// then forward the value to the Direct3D effect.
        /// </summary>
        public void SetValue(string parameter, BaseTexture texture)
        {
            d3dEffect.SetValue(GetParameter(parameter), texture);
        }

        public void SetValue(string parameter, bool b)
        {
            d3dEffect.SetValue(GetParameter(parameter), b);
        }

        public void SetValue(string parameter, bool[] b)
        {
            d3dEffect.SetValue(GetParameter(parameter), b);
        }

        public void SetValue(string parameter, ColorValue c)
        {
            d3dEffect.SetValue(GetParameter(parameter), c);
        }

        public void SetValue(string parameter, ColorValue[] color)
        {
            d3dEffect.SetValue(GetParameter(parameter), color);
        }

        public void SetValue(string parameter, float f)
        {
            d3dEffect.SetValue(GetParameter(parameter), f);
        }

        public void SetValue(string parameter, float[] f)
        {
            d3dEffect.SetValue(GetParameter(parameter), f);
        }

        public void SetValue(string parameter, int n)
        {
            d3dEffect.SetValue(GetParameter(parameter), n);
        }

        public void SetValue(string parameter, int[] n)
        {
            d3dEffect.SetValue(GetParameter(parameter), n);
        }

        public void SetValue(string parameter, Matrix matrix)
        {
            d3dEffect.SetValue(GetParameter(parameter), matrix);
        }

        public void SetValue(string parameter, Matrix[] matrix)
        {
            d3dEffect.SetValue(GetParameter(parameter), matrix);
        }

        public void SetValue(string parameter, Vector4 vec)
        {
            d3dEffect.SetValue(GetParameter(parameter), vec);
        }

        public void SetValue(string parameter, Vector4[] vec)
        {
            d3dEffect.SetValue(GetParameter(parameter), vec);
        }

        /// <summary>
        /// The handle overloads pass a handle straight through, for callers that kept one from
        /// GetParameter and want to skip the per-call dictionary lookup.
        /// </summary>
        public void SetValue(EffectHandle parameter, BaseTexture texture)
        {
            d3dEffect.SetValue(parameter, texture);
        }

        public void SetValue(EffectHandle parameter, bool b)
        {
            d3dEffect.SetValue(parameter, b);
        }

        public void SetValue(EffectHandle parameter, bool[] b)
        {
            d3dEffect.SetValue(parameter, b);
        }

        public void SetValue(EffectHandle parameter, ColorValue c)
        {
            d3dEffect.SetValue(parameter, c);
        }

        public void SetValue(EffectHandle parameter, ColorValue[] color)
        {
            d3dEffect.SetValue(parameter, color);
        }

        public void SetValue(EffectHandle parameter, float f)
        {
            d3dEffect.SetValue(parameter, f);
        }

        public void SetValue(EffectHandle parameter, float[] f)
        {
            d3dEffect.SetValue(parameter, f);
        }

        public void SetValue(EffectHandle parameter, int n)
        {
            d3dEffect.SetValue(parameter, n);
        }

        public void SetValue(EffectHandle parameter, int[] n)
        {
            d3dEffect.SetValue(parameter, n);
        }

        public void SetValue(EffectHandle parameter, Matrix matrix)
        {
            d3dEffect.SetValue(parameter, matrix);
        }

        public void SetValue(EffectHandle parameter, Matrix[] matrix)
        {
            d3dEffect.SetValue(parameter, matrix);
        }

        public void SetValue(EffectHandle parameter, Vector4 vec)
        {
            d3dEffect.SetValue(parameter, vec);
        }

        public void SetValue(EffectHandle parameter, Vector4[] vec)
        {
            d3dEffect.SetValue(parameter, vec);
        }

        #endregion
    }
}
