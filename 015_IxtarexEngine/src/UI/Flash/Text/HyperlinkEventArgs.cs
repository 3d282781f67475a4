/*
 * Event data carrying a hyperlink string, set at construction and read-only afterwards.
 */
using System;

namespace Ixtarex.Engine.UI.Flash.Text
{
    public class HyperlinkEventArgs : EventArgs
    {
        public string Hyperlink { get; private set; }

        public HyperlinkEventArgs(string hyperlink)
        {
            Hyperlink = hyperlink;
        }
    }
}
