/*
 * Holds a vertex buffer and an index buffer and draws them as an indexed triangle list on the
 * shared video device. Save writes both buffers to a binary file. The file-loading constructor
 * reads the same layout back and builds new buffers through the video driver's buffer manager. The
 * layout is a 12-byte header (magic, vertex part offset, index part offset), then a vertex part
 * with format flags, texture-coordinate count, stride, vertex count and raw bytes, then an
 * optional index part with a 16-bit flag, index count and raw bytes. Save patches the index offset
 * into the header once it is known, and an offset of 0 tells the loader there is no index part.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.IO;
using JalleZo.Common;
using JalleZo.Game;

namespace JalleZo.Graphics
{
    /// <summary>
    /// Wraps vertex and index buffers into one object
    /// </summary>
    public class Mesh
    {
        protected IndexBuffer indices;		///< Mesh indices
        protected VertexBuffer vertices;	///< Mesh vertices
        /// <summary>
        /// Bytes per vertex; Render and Save divide the vertex buffer size by it to get the vertex
        /// count.
        /// </summary>
        protected int vertexStride;		///< Size of one vertex

        /// <summary>
        /// Written first by Save and compared first by the loader, which rejects any file whose
        /// first int differs.
        /// </summary>
        protected static int magic = 21384515;	///< File format magic

        /// <summary>
        /// Default constructor. Initializes internal variables with specified mesh parameters
        /// </summary>
        /// <param name="indicies">Mesh indices</param>
        /// <param name="verticies">Mesh vertices</param>
        /// <param name="vertexStride">Size of one vertex</param>
        public Mesh(IndexBuffer indicies, VertexBuffer verticies, int vertexStride)
        {
            indices = indicies;
            vertices = verticies;
            this.vertexStride = vertexStride;
        }

        /// <summary>
        /// Renders whole mesh
        /// </summary>
        public void Render()
        {
            GameServices.videoDriver.GDevice.SetStreamSource(0, vertices, 0, vertexStride);
            GameServices.videoDriver.GDevice.VertexFormat = vertices.Description.VertexFormat;
            GameServices.videoDriver.GDevice.Indices = indices;
            // Vertex count is buffer bytes over stride. The triangle count is index bytes over
            // bytes per triangle: three 2-byte indices make 6, three 4-byte indices make 12. For
            // example, 36 16-bit indices occupy 72 bytes, giving 12 triangles.
            GameServices.videoDriver.GDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertices.SizeInBytes / vertexStride, 0, indices.Description.Is16BitIndices ? indices.SizeInBytes / 6 : indices.SizeInBytes / 12);
        }

        /// <summary>
        /// Saves mesh in CMF (ZennerixMeshFormat) format
        /// </summary>
        /// <param name="filename">File name</param>
        public void Save(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(fs);

            // The header is three ints: magic at byte 0, vertex offset at 4, and index offset at
            // 8; the last is a placeholder rewritten further down.
            writer.Write(magic);
            writer.Write(12);		//Vertex part starts at 12 offset
            int indicesOffset = 0;	//Indices are 0, since file is empty
            writer.Write(indicesOffset);

            //Vertex format
            bool position = !((vertices.Description.VertexFormat & VertexFormats.Position) == 0);
            bool colors = !((vertices.Description.VertexFormat & VertexFormats.Diffuse) == 0);
            bool normals = !((vertices.Description.VertexFormat & VertexFormats.Normal) == 0);
            bool transformed = !((vertices.Description.VertexFormat & VertexFormats.Transformed) == 0);
            // BinaryWriter writes each bool as one byte, which the loader reads back with
            // ReadByte, treating any nonzero value as set.
            writer.Write(position);
            writer.Write(colors);
            writer.Write(normals);
            writer.Write(transformed);

            byte texCoordsCount = 0;
            // The texture flags are counts packed in one field, not single bits, so the whole field
            // is compared, giving a count from 1 to 8, or 0 when none is set.
            VertexFormats textureFormat = vertices.Description.VertexFormat & VertexFormats.TextureCountMask;
            if (textureFormat == VertexFormats.Texture1)
                texCoordsCount = 1;
            else if (textureFormat == VertexFormats.Texture2)
                texCoordsCount = 2;
            else if (textureFormat == VertexFormats.Texture3)
                texCoordsCount = 3;
            else if (textureFormat == VertexFormats.Texture4)
                texCoordsCount = 4;
            else if (textureFormat == VertexFormats.Texture5)
                texCoordsCount = 5;
            else if (textureFormat == VertexFormats.Texture6)
                texCoordsCount = 6;
            else if (textureFormat == VertexFormats.Texture7)
                texCoordsCount = 7;
            else if (textureFormat == VertexFormats.Texture8)
                texCoordsCount = 8;

            writer.Write(texCoordsCount);

            // The stride is stored in a single byte, so only strides below 256 survive the round
            // trip; the loader reads it back with ReadByte.
            writer.Write((byte)vertexStride);

            int verticesCount = vertices.SizeInBytes / vertexStride;

            writer.Write(verticesCount);

            //Read raw data out of VB
            GraphicsStream stream = vertices.Lock(0, 0, LockFlags.None);
            // Locking with offset 0 and size 0 maps the whole buffer; the bytes are copied out and
            // the buffer unlocked before anything is written to the file.
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, (int)stream.Length);
            vertices.Unlock();
            stream.Dispose();

            //write this data into file
            writer.Write(buffer);

            // With no index buffer the header offset stays 0, which the loader takes to mean the
            // file has no index part.
            if (indices != null)
            {
                //Write indices offset
                indicesOffset = (int)(writer.BaseStream.Length);
                // The index part starts at the current end of the file. Seeking to byte 8
                // overwrites the header placeholder, then seeking back to the end resumes writing.
                // Example: stride 32 with 4 vertices gives 12 header bytes, 6 format bytes, 4
                // count bytes and 128 data bytes, so the index part starts at 150.
                writer.Seek(8, SeekOrigin.Begin);
                writer.Write(indicesOffset);
                writer.Seek(0, SeekOrigin.End);

                bool is16Bit = indices.Description.Is16BitIndices;

                writer.Write(is16Bit);
                // The value written is a count of indices, not bytes: the bytes are divided by 2
                // or 4 according to the flag.
                writer.Write(is16Bit ? indices.SizeInBytes / 2 : indices.SizeInBytes / 4);

                stream = indices.Lock(0, 0, LockFlags.None);
                buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                indices.Unlock();
                stream.Dispose();

                writer.Write(buffer);
            }

            writer.Close();
            fs.Dispose();
        }

        /// <summary>
        /// Constructor from saved file
        /// </summary>
        /// <param name="filename">File name to load</param>
        public Mesh(string filename)
        {
            Logger.Send("Loading mesh " + filename + ":");
            FileStream fs = new FileStream(filename, FileMode.Open);
            BinaryReader reader = new BinaryReader(fs);

            //Read magic
            if (reader.ReadInt32() != magic)
            {
                // The reader is closed before throwing so the file is not left open.
                reader.Close();
                throw new ZennerixException("Not a cmf file!");
            }

            int vertexOffset = reader.ReadInt32();	//Vertex part offset
            int indicesOffset = reader.ReadInt32();	//Indices part offset

            // The loader follows the stored offset rather than assuming 12, so the vertex part is
            // found wherever the header points.
            reader.BaseStream.Seek(vertexOffset, SeekOrigin.Begin);

            //Read vertex format
            VertexFormats vertexFormat = 0;
            if (reader.ReadByte() > 0) vertexFormat |= VertexFormats.Position;
            if (reader.ReadByte() > 0) vertexFormat |= VertexFormats.Diffuse;
            if (reader.ReadByte() > 0) vertexFormat |= VertexFormats.Normal;
            if (reader.ReadByte() > 0) vertexFormat |= VertexFormats.Transformed;
            // A count of 0, or any value outside 1 to 8, matches no case below and adds no texture
            // flag.
            int textureCount = reader.ReadByte();

            switch (textureCount)
            {
                case 1:
                    vertexFormat |= VertexFormats.Texture1;
                    break;
                case 2:
                    vertexFormat |= VertexFormats.Texture2;
                    break;
                case 3:
                    vertexFormat |= VertexFormats.Texture3;
                    break;
                case 4:
                    vertexFormat |= VertexFormats.Texture4;
                    break;
                case 5:
                    vertexFormat |= VertexFormats.Texture5;
                    break;
                case 6:
                    vertexFormat |= VertexFormats.Texture6;
                    break;
                case 7:
                    vertexFormat |= VertexFormats.Texture7;
                    break;
                case 8:
                    vertexFormat |= VertexFormats.Texture8;
                    break;
            }

            //read raw data and copy it into buffers
            int byteStride = reader.ReadByte();
            int verticesCount = reader.ReadInt32();
            // The vertex bytes are read as stride times count; ReadBytes returns fewer bytes if
            // the file ends early.
            byte[] buffer = reader.ReadBytes(byteStride * verticesCount);

            bool is16Bit = false;
            int indicesCount = 0;
            byte[] indexBuffer = new byte[] {0};
            // A zero offset means Save had no index buffer, so the defaults above stay in place.
            if (indicesOffset != 0)
            {
                reader.BaseStream.Seek(indicesOffset, SeekOrigin.Begin);
                is16Bit = reader.ReadByte() > 0;
                indicesCount = reader.ReadInt32();
                indexBuffer = reader.ReadBytes(is16Bit ? indicesCount * 2 : indicesCount * 4);
            }
            reader.Close();

            // The name given to the buffer manager is the path without its last extension; a path
            // with no dot makes LastIndexOf return -1, and Substring then throws.
            string mainname = filename.Substring(0, filename.LastIndexOf('.'));
            VertexBuffer vb = GameServices.videoDriver.BufferMgr.CreateVertexBuffer(mainname, byteStride * verticesCount, vertexFormat);
            IndexBuffer ib = GameServices.videoDriver.BufferMgr.CreateIndexBuffer(mainname,is16Bit ? indicesCount * 2 : indicesCount * 4, is16Bit);

            // The raw bytes go in at offset 0, in the same layout Save copied out of the locked
            // buffers, so no conversion is needed.
            vb.SetData(buffer, 0, LockFlags.None);
            ib.SetData(indexBuffer, 0, LockFlags.None);
            indices = ib;
            vertices = vb;
            vertexStride = byteStride;
        }
    }
}
