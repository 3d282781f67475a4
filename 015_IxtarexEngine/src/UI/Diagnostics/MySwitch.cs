/*
 * Builds a debug-menu switch in code on top of Switch: a black 70 by 40 box at x 300 holding a
 * 30-pixel square that is green when checked and red when not. Its IFastAccess members add no
 * tokens of their own, so a level-0 token throws and every other request goes to Switch one level
 * down.
 */
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Diagnostics
{
    public class MySwitch : Switch, IFastAccess
    {
        public MySwitch()
        {
            bg = new MovieClip();
            bg.Graphics.BeginFill(Color32.Black);
            bg.Graphics.DrawRect(0, 0, 70, 40);
            bg.Graphics.EndFill();
            bg.X = 300f;
            bg.Y = 5f;
            this.AddChild(bg);

            check = new MovieClip();
            DrawCheckGraphic();
            // The 5-pixel offset leaves equal margins above and below the 30-pixel square in the
            // 40-high box.
            check.X = bg.X + 5f;
            check.Y = bg.Y + 5f;
            this.AddChild(check);

        }

        /// <summary>
        /// Clearing first makes a redraw replace the old square rather than paint over it; the
        /// shown callers run it after setting Checked.
        /// </summary>
        public void DrawCheckGraphic()
        {
            check.Graphics.Clear();
            check.Graphics.BeginFill(Checked ? Color32.Green : Color32.Red);
            check.Graphics.DrawRect(0, 0, 30, 30);
            check.Graphics.EndFill();
        }

        private new static Dictionary<FastTokenKey, int> __FastAccessMap;

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level == 0)
            {
                switch (token)
                {
                    default:
                        throw new FastAccessException(token);
                }
            }
            else
                base.SetFastValueAtLevel(token, (level - 1), value);
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level == 0)
            {
                switch (token)
                {
                    default:
                        throw new FastAccessException(token);
                }
            }
            else
                return base.GetFastValueAtLevel(token, (level - 1));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected new static int GetMySwitchFastToken(FastTokenKey fastTokenKey, int level)
        {
            // The table is empty, so TryGetValue never succeeds and every key is resolved by
            // Switch at level + 1.
            if ((__FastAccessMap == null))
                __FastAccessMap = new Dictionary<FastTokenKey, int>(0)
        {
        };
            int fastToken;
            if ((__FastAccessMap.TryGetValue(fastTokenKey, out fastToken) == false))
                fastToken = Switch.GetFastTokenAtLevel(fastTokenKey, (level + 1));
            else
                fastToken |= level << 24;
            return fastToken;
        }
    }
}
