using System;
using Ixtarex.Util.MetaFileLite;
using System.Collections.Generic;

namespace Ixtarex.Engine.Text
{
    /// <summary>
    /// Represent a single font in a game.
    /// Provide features to know which character are available in a font, whether they're ignored or not, and much more.
    /// </summary>
    /// <remarks>
    /// Font does not handle the scaling in it self it is the reponsibility of the <see cref="TextRenderer"/> or the code using the adaptor to do so
    /// </remarks>
    public class Font
    {
        /// <summary>
        /// Callback delegate used internally to notify <see cref="TextRenderer"/> when the font changes
        /// </summary>
        /// <param name="font"></param>
        public delegate void ChangedDelegate(Font font);
        /// <summary>
        /// Event called when the font is updated. A font is consider updated when the <see cref="FilePath"/> is updated
        /// </summary>
        public event ChangedDelegate OnChanged;

        /// <summary>
        /// Each assignment to FilePath, even with the same value, reloads the meta file and raises
        /// OnChanged.
        /// </summary>
        string _FilePath;
        /// <summary>
        /// The path of the Font. The meta file has to be located right next to the font file
        /// </summary>
        public string FilePath
        {
            get
            {
                return _FilePath;
            }
            set
            {
                _FilePath = value;
                // The lookup table is rebuilt before listeners run, so handlers see the new glyph
                // data.
                UpdateLookupTable();
                if (OnChanged != null)
                    OnChanged(this);
            }
        }

        /// <summary>
        /// Create an empty font
        /// </summary>
        public Font() { }
        /// <summary>
        /// Create a font controller that load the specific file
        /// </summary>
        public Font(string filepath)
        {
            FilePath = filepath;
        }

        /// <summary>
        /// Ignored characters are kept across FilePath changes, because reloading only replaces the
        /// meta data.
        /// </summary>
        HashSet<char> IgnoredCharacters = new HashSet<char>();

        /// <summary>
        /// If the character is ignored (ignored character by definition have no glyph)
        /// </summary>
        /// <param name="chr">the character to verify</param>
        /// <returns></returns>
        public bool IsGlyphIgnored(char chr)
        {
            return IgnoredCharacters.Contains(chr);
        }

        /// <summary>
        /// Get if the font has a lookup table (meta file with no errors)
        /// If there is no lookup table the character verification system will always return false
        /// </summary>
        public bool HasLookupTable => MetaFileData != null;

        /// <summary>
        /// Ignored the glyph based on the character. (ignored character by definition have no glyph)
        /// </summary>
        /// <param name="chr"></param>
        public void AddIgnoredCharacter(char chr)
        {
            IgnoredCharacters.Add(chr);
        }
        /// <summary>
        /// Remove an ignored glyph
        /// </summary>
        /// <param name="chr"></param>
        public void RemovedIgnoredCharacter(char chr)
        {
            if (IsGlyphIgnored(chr))
            {
                IgnoredCharacters.Remove(chr);
            }
        }

        /// <summary>
        /// Verify if the font has a specific glyph
        /// Check if the character is not ignored
        /// 
        ///    -- If <see cref="HasLookupTable"/> is false
        /// Always return false
        /// 
        ///    -- If <see cref="HasLookupTable"/> is true
        /// Return true if the glyph is in the font related meta file, false if not
        /// </summary>
        /// <param name="chr"></param>
        /// <returns></returns>
        public bool HasGlyph(char chr)
        {
            // Ignored characters win over the meta file, so an ignored glyph reports false even
            // when the font contains it.
            if (IsGlyphIgnored(chr))
                return false;

            if (!HasLookupTable)
                return false;

            return MetaFileData.IsCharInFont(chr);
        }

        /// <summary>
        /// Private - Load the meta file
        /// </summary>
        void UpdateLookupTable()
        {
            // Cleared first, so a missing, unopenable or unreadable meta file leaves the font with
            // no lookup table instead of the previous file's one.
            MetaFileData = null;
            // For example, "fonts/arial.ttf" looks for "fonts/arial.ttf.meta".
            string metafile = FilePath + ".meta";
            if (TalrolinStream.Exists(metafile))
            {
                FontMetaFileReader reader = new FontMetaFileReader();
                using (var stream = AssetStream.OpenRead(TalrolinStream.ResolvePath(metafile, TalrolinStream_private.LocationType.Asset)))
                {
                    if (!stream.IsOpen)
                        return;

                    if (!stream.CanRead)
                        return;

                    try
                    {
                        // Meta files are read as little-endian. A read that throws leaves the font
                        // without a lookup table.
                        MetaFileData = reader.ReadFile(stream, Endianess.Little);
                    }
                    catch (Exception)
                    {
                        MetaFileData = null;
                    }
                }
            }
        }

        /// <summary>
        /// Private - meta data of the font. Used by glyph to get their render information.
        /// </summary>
        IFontMetaFile MetaFileData { get; set; }
    }
}
