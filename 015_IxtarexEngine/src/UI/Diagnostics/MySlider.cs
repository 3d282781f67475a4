/*
 * Builds a debug-menu slider in code on top of ScrollBar: label and current-value texts in a top
 * row, min and max texts below, a gray 300-pixel slot and a round handle. Through IFastAccess each
 * member gets an integer token: GetMySliderFastToken maps a type-and-member key to a token
 * carrying the class level in its high bits, and SetFastValue and GetFastValue serve level 0
 * themselves and pass any other level to ScrollBar with the level reduced by one.
 */
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

namespace Ixtarex.Engine.UI.Diagnostics
{
    public class MySlider : ScrollBar, IFastAccess
    {
        /// <summary>
        /// Read-only views of the inherited handle and slot sprites; these are what tokens 5 and 6
        /// return.
        /// </summary>
        public Sprite mc_handle { get { return handle; } }
        public Sprite mc_slot { get { return slot; } }
        public Textfield tf_label;
        public Textfield tf_currentValue;
        public Textfield tf_minValue;
        public Textfield tf_maxValue;

        public MySlider()
        {
            tf_label = new Textfield();
            tf_label.Name = "tf_label";
            tf_label.Width = 300;
            tf_label.Height = 50;
            tf_label.TextFormat = DebugMenu.GetTextFormat();
            tf_label.MouseEnabled = false;
            AddChild(tf_label);

            tf_currentValue = new Textfield();
            tf_currentValue.Name = "tf_currentValue";
            // Sits right after the 300-wide label.
            tf_currentValue.X = 300;
            tf_currentValue.Width = 100;
            tf_currentValue.Height = 50;
            tf_currentValue.TextFormat = DebugMenu.GetTextFormat();
            tf_currentValue.MouseEnabled = false;
            AddChild(tf_currentValue);

            tf_minValue = new Textfield();
            tf_minValue.Name = "tf_minValue";
            // The second row starts at y 50, below the 50-high top row; the min text sits left of
            // the slot and the max text at x 350, just past its end.
            tf_minValue.Y = 50;
            tf_minValue.Width = 50;
            tf_minValue.Height = 50;
            tf_minValue.TextFormat = DebugMenu.GetTextFormat();
            tf_minValue.MouseEnabled = false;
            AddChild(tf_minValue);

            tf_maxValue = new Textfield();
            tf_maxValue.Name = "tf_maxValue";
            tf_maxValue.X = 350;
            tf_maxValue.Y = 50;
            tf_maxValue.Width = 50;
            tf_maxValue.Height = 50;
            tf_maxValue.MouseEnabled = false;
            tf_maxValue.TextFormat = DebugMenu.GetTextFormat();
            AddChild(tf_maxValue);

            slot = new Sprite();
            slot.Name = "slot";
            slot.Graphics.BeginFill(Color32.Gray);
            slot.Graphics.DrawRect(0, 0, 300, 4);
            slot.Graphics.EndFill();
            // The slot runs from x 50 to 350, between the min and max texts.
            slot.X = 50f;
            slot.Y = 77f;
            AddChild(slot);


            handle = new Sprite();
            handle.Name = "handle";
            handle.Graphics.BeginFill(Color32.LightSilver);
            handle.Graphics.DrawCircle(0, 0, 8);
            handle.Graphics.EndFill();
            // x 200 is the slot's midpoint (50 + 300 / 2), and y 79 centers the handle on the
            // 4-pixel slot that starts at y 77.
            handle.X = 200f;
            handle.Y = 79f;
            AddChild(handle);
        }

        /// <summary>
        /// Hides the base class map so each class in the chain keeps its own token table, filled
        /// lazily by GetMySliderFastToken.
        /// </summary>
        private new static Dictionary<FastTokenKey, int> __FastAccessMap;

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Level 0 means the token belongs to this class; each higher level steps one class up
            // the chain.
            if (level == 0)
            {
                switch (token)
                {
                    // Tokens 5 and 6 are accepted but change nothing, since the handle and slot
                    // members only have getters.
                    case 5:
                        break;
                    case 6:
                        break;
                    case 1:
                        this.tf_label = ((Textfield)(value));
                        break;
                    case 2:
                        this.tf_currentValue = ((Textfield)(value));
                        break;
                    case 3:
                        this.tf_minValue = ((Textfield)(value));
                        break;
                    case 4:
                        this.tf_maxValue = ((Textfield)(value));
                        break;
                    default:
                        throw new FastAccessException(token);
                }
            }
            else
                base.SetFastValueAtLevel(token, (level - 1), value);
        }

        /// <summary>
        /// Token numbers here must match the ones registered in GetMySliderFastToken.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level == 0)
            {
                switch (token)
                {
                    case 1:
                        return this.tf_label;
                    case 2:
                        return this.tf_currentValue;
                    case 3:
                        return this.tf_minValue;
                    case 4:
                        return this.tf_maxValue;
                    case 5:
                        return this.mc_handle;
                    case 6:
                        return this.mc_slot;
                    default:
                        throw new FastAccessException(token);
                }
            }
            else
                return base.GetFastValueAtLevel(token, (level - 1));
        }

        /// <summary>
        /// Synchronized so concurrent first calls build the static map only once.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected new static int GetMySliderFastToken(FastTokenKey fastTokenKey, int level)
        {
            if ((__FastAccessMap == null))
                __FastAccessMap = new Dictionary<FastTokenKey, int>(6)
        {
            {
                new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Diagnostics.MySlider", "tf_label"),
                1},
            {
                new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Diagnostics.MySlider", "tf_currentValue"),
                2},
            {
                new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Diagnostics.MySlider", "tf_minValue"),
                3},
            {
                new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Diagnostics.MySlider", "tf_maxValue"),
                4},
            {
                new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Diagnostics.MySlider", "mc_handle"),
                5},
            {
                new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Diagnostics.MySlider", "mc_slot"),
                6}};
            int fastToken;
            // A key missing here is resolved by ScrollBar with level + 1; a hit gets the level in
            // bits 24 and up, e.g. tf_minValue at level 2 gives 3 | (2 << 24) = 33554435.
            if ((__FastAccessMap.TryGetValue(fastTokenKey, out fastToken) == false))
                fastToken = ScrollBar.GetFastTokenAtLevel(fastTokenKey, (level + 1));
            else
                fastToken |= level << 24;
            return fastToken;
        }
    }
}
