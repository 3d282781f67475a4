/*
 * Builds a texture from a string that names either a solid colour or a file.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.Graphics;
using System;

namespace Game.Utils
{
    public static class TextureUtils
    {
        private static readonly string TexturePrefix = "Texture2D:";
        /// <param name='str'>
        /// Can be either "Texture2D:#HEXCODE", or a file path.
        /// </param>
        public static Texture LoadTextureFromColorOrPath(string str)
        {            
            if (str == null || str == "")
            {
                return null;
            }
            else if (str.StartsWith(TexturePrefix + "#"))
            {
                Color32 color = Color32.Green;
                // The substring starts at the '#', so TryParseHex gets the hex text with its '#'
                // prefix.
                string hex = str.Substring(TexturePrefix.Length);
                Color32.TryParseHex(hex, out color);

                return Texture2D.FromSolidColor(color, PixelFormat.RGBA8);
            }

            // Any other string, including the prefix without '#', is tried as a file path; any
            // exception during loading returns null.
            try
            {
                {
                    return Texture.FromFile(str, 0);
                }
            }
            catch
            {
            }

            return null;
        }
    }
}
