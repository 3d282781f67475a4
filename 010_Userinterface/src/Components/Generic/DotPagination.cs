/*
 * A centred horizontal row of Dot controls that marks the current page. Setting Count rebuilds the
 * row and reapplies the current index; setting Index only updates which dot is lit.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Aspects;
using Ixtarex.Logs;
using UserInterface.Controls;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;

namespace UserInterface.Components.Generic
{
    public class DotPagination : ContainerControl
    {
        private int _count = 0;

        private int _index = 0;

        public int Count
        {
            get
            {
                return _count;
            }

            set
            {
                _count = value;
                // Dots are rebuilt first so that SetDots marks the new set.
                InitDots();
                SetDots();
            }
        }

        public int Index
        {
            get
            {
                return _index;
            }

            set
            {
                // Index is not clamped; any value outside 0 to Count minus 1 leaves every dot off.
                _index = value;
                SetDots();
            }
        }

        private void InitDots()
        {
            // Clears every child, including any added by other code, and SetDots then treats each
            // child as a Dot.
            RemoveAllChildren();
            for (int i = 0; i < _count; ++i)
            {
                Dot dot = DisplayObject.Create<Dot>();
                AddChild(dot);
            }

            // The layout is replaced on every rebuild, spacing the dots 24 apart around the
            // centre.
            HorizontalLayout layout = new HorizontalLayout();
            layout.HAnchor = HorizontalAnchor.Center;
            layout.VAnchor = VerticalAnchor.Center;
            layout.HSpacing = 24f;
            Layout = layout;
        }

        private void SetDots()
        {
            for (int i = 0; i < NumChildren; ++i)
            {
                Dot dot = GetChildAt(i) as Dot;
                // With Count 4 and Index 2, only the third dot is on.
                dot.SetIsOn(_index == i);
            }
        }
    }
}
