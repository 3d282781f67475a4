/*
 * Plain structs that carry hit-test results and edit-text definitions across the P/Invoke
 * boundary. C# structs are laid out sequentially by default, so the order of their fields sets the
 * native layout.
 */
using System.Runtime.InteropServices;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

namespace Ixtarex.Engine.UI.Flash
{
    public struct HitTestData
    {
        public int characterID;
        public float x;
        public float y;
    }

    #region Text

    /// <summary>
    /// Struct used to pass definition data through the P/Invoke layer.
    /// </summary>
    public struct EditTextDefinitionData
    {
        /// <summary>
        /// Marshaled as a UTF-16 wide string, while font and restrictPattern below go as
        /// single-byte ANSI strings.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)] public string text;
        [MarshalAs(UnmanagedType.LPStr)] public string font;
        [MarshalAs(UnmanagedType.LPStr)] public string restrictPattern;
        public Color32 color;
        public float x;
        public float y;
        public float width;
        public float height;
        public float leftMargin;
        public float rightMargin;
        public float indent;
        public float leading;
        public float letterSpacing;
        public int fontSize;
        public int maxLength;
        public int maxLines;
        /// <summary>
        /// These enums have no declared base type, so each marshals as an int.
        /// </summary>
        public TextFormatAlign align;
        public TextFormatVAlign valign;
        public GridFitType gridFitType;
        /// <summary>
        /// U1 makes each flag a single byte instead of the default four-byte Win32 BOOL.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)] public bool wordWrap;
        [MarshalAs(UnmanagedType.U1)] public bool multiline;
        [MarshalAs(UnmanagedType.U1)] public bool password;
        [MarshalAs(UnmanagedType.U1)] public bool readOnly;
        [MarshalAs(UnmanagedType.U1)] public bool hasBorder;
        [MarshalAs(UnmanagedType.U1)] public bool isHtml;
        /// <summary>
        /// Private, yet still part of the marshaled layout, so these fields keep their byte
        /// positions.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)] private bool bold;
        [MarshalAs(UnmanagedType.U1)] private bool italic;
    }

    #endregion
}
