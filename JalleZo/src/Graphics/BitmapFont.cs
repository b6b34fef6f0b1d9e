using System;
using System.IO;
using System.Xml;
using JalleZo.Common;
using JalleZo.Game;
using Microsoft.DirectX.Direct3D;
using System.Drawing;

namespace JalleZo.Graphics
{
    /// <summary>
    /// Bitmap font (Angel BMFonts) driver for Zennerix (MDX)
    /// </summary>
    public class BitmapFont
    {
        /// <summary>
        /// Structure describes one font char. Used to unify access to chars
        /// via internal array
        /// </summary>
        private struct Char
        {
            public char id;			///< Id of char
            public Rectangle source;	///< Source area inside original texture
            public int xoffset;		///< Offset to current rendering position. Could be negative
            public int yoffset;		///< Same as xoffset
            public int xadvance;		///< Advance cursor after rendering this char

            /// <summary>
            /// Just a constructor
            /// </summary>
            public Char(char id, int x, int y, int width, int height, int xoffset, int yoffset, int xadvance)
            {
                this.id = id;
                source = new Rectangle(x, y, width, height);
                this.xoffset = xoffset;
                this.yoffset = yoffset;
                this.xadvance = xadvance;
            }
        }

        private XmlDocument font;			///< Configuration of font
        private XmlTextReader fontReader;		///< Reader for configuration
        private StreamReader streamReader;		///< Stream reader for configurations
        private Texture fontTexture;			///< Texture with font itself
        /// <summary>
        /// A separate sprite batch lets the font begin and end alpha rendering independently of
        /// other sprites.
        /// </summary>
        private SpriteBatch fontSprite;			///< For 2d rendering. Gets own instance, since font is per-layered (than first Render)
        private Char[] chars;				///< Internal array with infomation about all chars
        private UPoint cursor;			///< Cursor position. Used when rendering font
        private URect destination;		///< Destination rectangle. Used when rendering font
        private UPoint getSizeResult;	///< Result UPoint cached and returned. To avoid GC collecting

        /// <summary>
        /// Starts at int.MinValue so any char height replaces it; with no chars it stays there and
        /// becomes the text height.
        /// </summary>
        private int maxHeight = int.MinValue;	///< Maximal height (in pixels) for chars of this font

        /// <summary>
        /// Loads font from file
        /// </summary>
        /// <param name="filename">Font configuration file name</param>
        public BitmapFont(string filename)
        {
            Logger.Send("Loading font " + filename);
            streamReader = new StreamReader(filename);
            fontReader = new XmlTextReader(streamReader);
            // No resolver, so external references in the font file are not fetched.
            fontReader.XmlResolver = null;
            font = new XmlDocument();
            try
            {
                font.Load(fontReader);
            }
            finally
            {
                // Closing the XML reader closes the stream reader and the file under it.
                fontReader.Close();
            }

            // Expects exactly one node before <font>; a file starting directly with <font> fails
            // this check.
            if (font.FirstChild.NextSibling.Name != "font")	//FirstChild is <!--blabla-->, so next is <font>
                throw new ZennerixException("Error in parsing font " + filename);

            bool isTextureLoaded = false;	//For safety purposes
            bool isCharsLoaded = false;
            string textureName = "";

            foreach (XmlNode cur in font.FirstChild.NextSibling.ChildNodes)
            {	//<font> childs to check. Exludaecd <common> and <info>
                if (cur.Name == "pages")
                {	//Comming file
                    // Only the first page is read; a font with several pages still uses one
                    // texture.
                    XmlNode page = cur.FirstChild;	//Only one page. Should be.
                    foreach (XmlAttribute attr in page.Attributes)
                    {
                        if (attr.Name == "file")
                        {
                            isTextureLoaded = true;
                            textureName = attr.Value;
                        }
                    }
                }

                if (cur.Name == "chars")
                {
                    BuildChars(cur);
                    isCharsLoaded = true;
                }

                //Kerning isn't supported and sure would be
                //totally ignored
            }

            if (!(isTextureLoaded && isCharsLoaded))
                throw new ZennerixException("Error in parsing font " + filename);

            // The texture name up to its first dot is used as the cache key; a name without a dot
            // throws.
            fontTexture = GameServices.videoDriver.TextureMgr.Load(textureName.Substring(0, textureName.IndexOf('.')), textureName);
            fontSprite = GameServices.videoDriver.CreateSpriteBatch();

            cursor = new UPoint(0, 0);
            destination = new URect(0, 0, 0, 0);
            // The height is fixed here from maxHeight; GetTextSize only updates the width.
            getSizeResult = new UPoint(0, maxHeight);
        }

        /// <summary>
        /// Builds chars array
        /// </summary>
        /// <param name="charsNode">XmlNode with <chars> tag</param>
        private void BuildChars(XmlNode charsNode)
        {
            // 256 slots indexed by char code; an id of 256 or more throws
            // IndexOutOfRangeException.
            chars = new Char[256];

            foreach (XmlNode curChar in charsNode.ChildNodes)
            {	//<char> nodes to retrieve info from
                char id = '\0';
                int x = 0;
                int y = 0;
                int width = 0;
                int height = 0;
                int xoffset = 0;
                int yoffset = 0;
                int xadvance = 0;

                foreach (XmlAttribute attr in curChar.Attributes)
                {
                    switch (attr.Name)
                    {
                        case "id":
                            id = (char)int.Parse(attr.Value);
                            break;
                        case "x":
                            x = int.Parse(attr.Value);
                            break;
                        case "y":
                            y = int.Parse(attr.Value);
                            break;
                        case "width":
                            width = int.Parse(attr.Value);
                            break;
                        case "height":
                            height = int.Parse(attr.Value);
                            break;
                        case "xoffset":
                            xoffset = int.Parse(attr.Value);
                            break;
                        case "yoffset":
                            yoffset = int.Parse(attr.Value);
                            break;
                        case "xadvance":
                            xadvance = int.Parse(attr.Value);
                            break;
                    }
                }

                chars[id] = new Char(id, x, y, width, height, xoffset, yoffset, xadvance);

                if (height > maxHeight)
                    maxHeight = height;
            }
        }

        /// <summary>
        /// Begins rendering of this font
        /// </summary>
        public void Begin()
        {
            fontSprite.BeginAlpha();
        }

        /// <summary>
        /// Ends rendering of this font
        /// </summary>
        public void End()
        {
            fontSprite.End();
        }

        /// <summary>
        /// Renders text at specified position with shpecified color
        /// </summary>
        /// <param name="position">Position to render text</param>
        /// <param name="text">Text to render</param>
        /// <param name="color">Color</param>
        public void Render(UPoint position, string text, Color color)
        {
            cursor.X = position.X;
            cursor.Y = position.Y;

            for (int i = 0; i < text.Length; ++i)
            {	//Don't care about kerning
                char cur = text[i];
                //Rending only valid symbols
                if (cur >= 20 && cur <= 255)
                {
                    // Codes with no <char> entry hold a zeroed struct and draw nothing and advance
                    // nothing.
                    Char curChar = chars[cur];

                    destination.pos.X = (int)(cursor.X + curChar.xoffset);
                    destination.pos.Y = (int)(cursor.Y + curChar.yoffset);
                    destination.size.X = curChar.source.Width;
                    destination.size.Y = curChar.source.Height;

                    fontSprite.Draw(fontTexture, curChar.source, destination, color);
                    // Advance uses xadvance, not the glyph width, so offsets and spacing follow
                    // the font data.
                    cursor.X += curChar.xadvance;
                }
            }
        }

        /// <summary>
        /// Retrieves text size
        /// </summary>
        /// <param name="text">Text to check</param>
        /// <returns>Text size</returns>
        public UPoint GetTextSize(string text)
        {
            getSizeResult.X = 0;

            for (int i = 0; i < text.Length; ++i)
            {
                char cur = text[i];

                if (cur >= 20 && cur <= 255)
                {
                    Char curChar = chars[cur];
                    getSizeResult.X += curChar.xadvance;
                }
            }

            // Returns the same cached instance each time; copy the values before the next call if
            // they must be kept.
            return getSizeResult;
        }
    }
}
