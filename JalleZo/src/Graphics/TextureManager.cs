using System.Collections.Generic;
using System.IO;
using Microsoft.DirectX.Direct3D;
using JalleZo.Common;

namespace JalleZo.Graphics
{
    /// <summary>
    /// Loads textures, one per name
    /// </summary>
    public class TextureManager
    {
        private Device device;					///< Device textures are made on
        private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();	///< Loaded textures

        public TextureManager(Device device)
        {
            this.device = device;
        }

        /// <summary>
        /// Loads texture in its own size, or gives the one loaded under this name
        /// </summary>
        public Texture Load(string name, string file)
        {
            return Load(name, file, 0, 0);
        }

        /// <summary>
        /// Loads texture in specified size, or gives the one loaded under this name
        /// </summary>
        public Texture Load(string name, string file, int width, int height)
        {
            Texture texture;
            if (!textures.TryGetValue(name, out texture))
            {
                Logger.Send("Loading texture " + file);
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
                    texture = TextureLoader.FromStream(device, stream, width, height);
                textures.Add(name, texture);
            }
            return texture;
        }
    }
}
