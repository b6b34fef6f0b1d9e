// STAND-IN for Managed DirectX 9 (Microsoft.DirectX.Direct3D), which is Windows-only. It holds only the
// members that JalleZo and CLines call. The device keeps its back buffer as a bitmap, Clear fills it,
// sprites draw into it and Present draws it onto the window; the 3D calls are accepted and draw nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware = 1 }
    [Flags] public enum CreateFlags { SoftwareVertexProcessing = 0x20 }
    public enum SwapEffect { Discard = 1 }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
    public enum PrimitiveType { TriangleList = 4 }
    public enum LockFlags { None = 0 }
    [Flags] public enum SpriteFlags { None = 0, AlphaBlend = 16 }
    public enum ShaderFlags { None = 0 }
    public enum FX { None = 0 }
    public enum ResultCode { DeviceLost = -2005530520, DeviceNotReset = -2005530519 }

    [Flags]
    public enum VertexFormats
    {
        Position = 0x2, Transformed = 0x4, Normal = 0x10, Diffuse = 0x40,
        Texture1 = 0x100, Texture2 = 0x200, Texture3 = 0x300, Texture4 = 0x400,
        Texture5 = 0x500, Texture6 = 0x600, Texture7 = 0x700, Texture8 = 0x800, TextureCountMask = 0xF00
    }

    public class PresentParameters
    {
        public bool Windowed;
        public SwapEffect SwapEffect;
        public int BackBufferWidth;
        public int BackBufferHeight;
    }

    public class Device : IDisposable
    {
        private Control target;
        private Bitmap backBuffer;
        private bool lost;

        /// <summary>The back buffer the scene is drawn into</summary>
        public Bitmap BackBuffer { get { return backBuffer; } }
        public VertexFormats VertexFormat { get; set; }
        public IndexBuffer Indices { get; set; }

        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags,
            PresentParameters presentationParameters)
        {
            target = renderWindow;
            Reset(presentationParameters);
        }

        public void Reset(PresentParameters presentationParameters)
        {
            if (backBuffer != null)
                backBuffer.Dispose();
            backBuffer = new Bitmap(presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight,
                PixelFormat.Format32bppArgb);
            lost = false;
        }

        /// <summary>
        /// Like a real device, this one is lost while its window is minimized and wants a Reset after it
        /// </summary>
        public bool CheckCooperativeLevel(out int result)
        {
            Form form = target.FindForm();
            bool minimized = form != null && form.WindowState == FormWindowState.Minimized;
            lost |= minimized;
            result = !lost ? 0 : (int)(minimized ? ResultCode.DeviceLost : ResultCode.DeviceNotReset);
            return !lost;
        }

        /// <summary>
        /// Only the Target flag has an effect here. With no depth or stencil buffer, ZBuffer,
        /// zdepth and stencil are ignored, whereas Direct3D clears those too.
        /// </summary>
        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
        {
            if ((flags & ClearFlags.Target) != 0)
                using (Graphics graphics = Graphics.FromImage(backBuffer))
                    graphics.Clear(color);
        }

        public void BeginScene() { }
        public void EndScene() { }

        public void Present()
        {
            using (Graphics graphics = target.CreateGraphics())
                graphics.DrawImage(backBuffer, target.ClientRectangle);
        }

        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes, int stride) { }
        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex,
            int numVertices, int startIndex, int primCount) { }

        public void Dispose()
        {
            backBuffer.Dispose();
        }
    }

    public class BaseTexture { }

    public struct SurfaceDescription
    {
        public int Width;
        public int Height;
    }

    public class Texture : BaseTexture
    {
        internal Bitmap bitmap;

        public Texture(Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        public SurfaceDescription GetLevelDescription(int level)
        {
            SurfaceDescription description;
            description.Width = bitmap.Width;
            description.Height = bitmap.Height;
            return description;
        }
    }

    public static class TextureLoader
    {
        /// <summary>Loads an image; a width or height of 0 keeps the image's own</summary>
        public static Texture FromStream(Device device, Stream stream, int width, int height)
        {
            using (Image image = Image.FromStream(stream))
                return new Texture(new Bitmap(image, width == 0 ? image.Width : width, height == 0 ? image.Height : height));
        }
    }

    public class Sprite : IDisposable
    {
        private Device device;
        private Graphics graphics;

        public Sprite(Device device)
        {
            this.device = device;
        }

        /// <summary>
        /// The flags are ignored, and GDI+ always blends by alpha here, whereas a Direct3D sprite
        /// blends only when begun with AlphaBlend.
        /// </summary>
        public void Begin(SpriteFlags flags)
        {
            graphics = Graphics.FromImage(device.BackBuffer);
        }

        public void End()
        {
            graphics.Dispose();
        }

        /// <summary>Draws the source rectangle (Empty: the whole texture) tinted by the colour, alpha included</summary>
        public void Draw2D(Texture srcTexture, Rectangle srcRectangle, SizeF destinationSize, PointF position, Color color)
        {
            Bitmap bitmap = srcTexture.bitmap;
            Rectangle src = srcRectangle.IsEmpty ? new Rectangle(Point.Empty, bitmap.Size) : srcRectangle;
            Rectangle dest = Rectangle.Round(new RectangleF(position, destinationSize));
            ColorMatrix tint = new ColorMatrix();
            tint.Matrix00 = color.R / 255f;
            tint.Matrix11 = color.G / 255f;
            tint.Matrix22 = color.B / 255f;
            tint.Matrix33 = color.A / 255f;
            using (ImageAttributes attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(tint);
                graphics.DrawImage(bitmap, dest, src.X, src.Y, src.Width, src.Height, GraphicsUnit.Pixel, attributes);
            }
        }

        public void OnLostDevice() { }
        public void OnResetDevice() { }
        public void Dispose() { }
    }

    /// <summary>The bytes of a vertex or index buffer</summary>
    public class Resource
    {
        private byte[] data;

        public Resource(int sizeInBytes)
        {
            data = new byte[sizeInBytes];
        }

        public int SizeInBytes { get { return data.Length; } }

        public void SetData(object data, int lockAtOffset, LockFlags flags)
        {
            byte[] bytes = (byte[])data;
            Array.Copy(bytes, 0, this.data, lockAtOffset, Math.Min(bytes.Length, this.data.Length - lockAtOffset));
        }

        /// <summary>A stream over the bytes; a size of 0 locks to the end</summary>
        public GraphicsStream Lock(int offsetToLock, int sizeToLock, LockFlags flags)
        {
            return new GraphicsStream(data, offsetToLock, sizeToLock == 0 ? data.Length - offsetToLock : sizeToLock);
        }

        public void Unlock() { }
    }

    public struct VertexBufferDescription
    {
        public VertexFormats VertexFormat;
    }

    public class VertexBuffer : Resource
    {
        public VertexBufferDescription Description;

        public VertexBuffer(Device device, int sizeInBytes, VertexFormats vertexFormat) : base(sizeInBytes)
        {
            Description.VertexFormat = vertexFormat;
        }
    }

    public struct IndexBufferDescription
    {
        public bool Is16BitIndices;
    }

    public class IndexBuffer : Resource
    {
        public IndexBufferDescription Description;

        public IndexBuffer(Device device, int sizeInBytes, bool sixteenBitIndices) : base(sizeInBytes)
        {
            Description.Is16BitIndices = sixteenBitIndices;
        }
    }

    public struct ColorValue
    {
        public float Red, Green, Blue, Alpha;

        /// <summary>From 0 to 255 components, opaque</summary>
        public ColorValue(int r, int g, int b)
        {
            Red = r / 255f;
            Green = g / 255f;
            Blue = b / 255f;
            Alpha = 1f;
        }
    }

    public class EffectHandle
    {
        internal string name;
        internal int passes;

        internal EffectHandle(string name, int passes)
        {
            this.name = name;
            this.passes = passes;
        }
    }

    public struct TechniqueDescription
    {
        public string Name;
        public int Passes;
    }

    /// <summary>
    /// Reads an .fx file's parameters (declarations outside any braces or brackets) and its techniques with
    /// their pass counts; compiles no shader.
    /// </summary>
    public class Effect
    {
        private List<EffectHandle> techniques = new List<EffectHandle>();
        private Dictionary<string, EffectHandle> parameters = new Dictionary<string, EffectHandle>();
        private Dictionary<EffectHandle, object> values = new Dictionary<EffectHandle, object>();

        public EffectHandle Technique { get; set; }

        public static Effect FromFile(Device device, string sourceDataFile, object preprocessorDefines, object includeFile,
            ShaderFlags flags, object pool, out string compilationErrors)
        {
            string source = Regex.Replace(File.ReadAllText(sourceDataFile), @"//[^\n]*|/\*.*?\*/", "", RegexOptions.Singleline);
            Effect effect = new Effect();
            foreach (Match technique in Regex.Matches(source, @"\btechnique\w*\s+(\w+)\s*\{"))
            {
                string body = source.Substring(technique.Index + technique.Length, Closing(source, technique.Index + technique.Length - 1) - technique.Index - technique.Length);
                effect.techniques.Add(new EffectHandle(technique.Groups[1].Value, Regex.Matches(body, @"\bpass\b").Count));
            }

            string topLevel = "";
            for (int i = 0; i < source.Length; i++)
            {
                if (source[i] == '{' || source[i] == '(')
                    i = Closing(source, i);
                else
                    topLevel += source[i];
            }
            foreach (Match declaration in Regex.Matches(topLevel, @"\b(?!struct\b|return\b)\w+\s+(\w+)\s*(\[\d*\]\s*)?(:\s*\w+\s*)?(=[^;]*)?;"))
                effect.parameters[declaration.Groups[1].Value] = new EffectHandle(declaration.Groups[1].Value, 0);

            compilationErrors = effect.techniques.Count == 0 ? sourceDataFile + ": no technique found" : "";
            return effect;
        }

        /// <summary>Index of the bracket that closes the one at open</summary>
        private static int Closing(string source, int open)
        {
            int depth = 0;
            for (int i = open; i < source.Length; i++)
            {
                if (source[i] == '{' || source[i] == '(')
                    depth++;
                else if ((source[i] == '}' || source[i] == ')') && --depth == 0)
                    return i;
            }
            return source.Length;
        }

        public EffectHandle GetTechnique(int index)
        {
            return techniques[index];
        }

        /// <summary>The next technique after the given one, null after the last</summary>
        public EffectHandle FindNextValidTechnique(EffectHandle technique)
        {
            int next = techniques.IndexOf(technique) + 1;
            return next < techniques.Count ? techniques[next] : null;
        }

        public TechniqueDescription GetTechniqueDescription(EffectHandle technique)
        {
            TechniqueDescription description;
            description.Name = technique.name;
            description.Passes = technique.passes;
            return description;
        }

        /// <summary>The parameter of that name, null where the effect has none</summary>
        public EffectHandle GetParameter(EffectHandle parent, string name)
        {
            EffectHandle parameter;
            parameters.TryGetValue(name, out parameter);
            return parameter;
        }

        public void SetValue(EffectHandle parameter, object value)
        {
            values[parameter] = value;
        }

        public object GetValue(EffectHandle parameter)
        {
            return values[parameter];
        }

        public int Begin(FX flags)
        {
            return Technique.passes;
        }

        public void BeginPass(int pass) { }
        public void EndPass() { }
        public void End() { }
    }
}
