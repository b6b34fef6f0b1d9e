/*
 * Creates Direct3D vertex and index buffers on one device and caches them by name. The two kinds
 * are kept in separate dictionaries, so one name can hold a vertex buffer and an index buffer at
 * the same time.
 */
using System.Collections.Generic;
using Microsoft.DirectX.Direct3D;

namespace JalleZo.Graphics
{
    /// <summary>
    /// Creates vertex and index buffers, one of each per name
    /// </summary>
    public class BufferManager
    {
        private Device device;		///< Device buffers are made on
        private Dictionary<string, VertexBuffer> vertexBuffers = new Dictionary<string, VertexBuffer>();
        private Dictionary<string, IndexBuffer> indexBuffers = new Dictionary<string, IndexBuffer>();

        public BufferManager(Device device)
        {
            this.device = device;
        }

        public VertexBuffer CreateVertexBuffer(string name, int sizeInBytes, VertexFormats format)
        {
            VertexBuffer buffer;
            // A repeated name returns the cached buffer unchanged, even when the size or format
            // differ. For example, asking for "quad" with 96 bytes and then with 200 bytes gives
            // the 96-byte buffer both times.
            if (!vertexBuffers.TryGetValue(name, out buffer))
            {
                buffer = new VertexBuffer(device, sizeInBytes, format);
                vertexBuffers.Add(name, buffer);
            }
            return buffer;
        }

        public IndexBuffer CreateIndexBuffer(string name, int sizeInBytes, bool is16Bit)
        {
            IndexBuffer buffer;
            if (!indexBuffers.TryGetValue(name, out buffer))
            {
                buffer = new IndexBuffer(device, sizeInBytes, is16Bit);
                indexBuffers.Add(name, buffer);
            }
            return buffer;
        }
    }
}
