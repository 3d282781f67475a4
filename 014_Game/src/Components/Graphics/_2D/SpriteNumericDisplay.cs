/*
 * Shows an integer through the SpriteDigitDisplay components found under the game object when it
 * is created, writing the least significant digit first. Setting NumberToDisplay redraws only when
 * the value changes and the component has been created. Fast-access tokens expose the fields, with
 * MaxNumDigits read only.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using Game.Utils.Extensions;
using Ixtarex.Templates;

namespace Game.Components.Graphics._2D
{

    [KeepInHeadlessMode(false)]
    public class SpriteNumericDisplay : Component, IFastAccess
    {
        [TemplateIgnoreAttribute(useProperty: true)]
        public int NumberToDisplay
        {
            get { 
                return _numberToDisplay; 
            }
            set {
                // Assigning the same value skips the redraw. Before creation the value is only
                // stored.
                if (value != _numberToDisplay)
                {
                    _numberToDisplay = value;

                    if (Created)
                    {
                        RefreshVisual();
                    }
                }
            }
        }
        public bool IsUsingUnlit { get; set; } = true;

        private int _numberToDisplay = 0;
        private List<SpriteDigitDisplay> Digits = null;
        
        /// <summary>
        /// Stays 0 until OnCreate fills Digits.
        /// </summary>
        private int MaxNumDigits { get => Digits?.Count ?? 0; }

        protected override void OnCreate()
        {
            base.OnCreate();
            // The order returned here fixes the digit positions: index 0 shows the units digit.
            Digits =GameObject.FindComponents<SpriteDigitDisplay>(GameExt.FindDirection.Leaf).ToList();
        }

        [Verb]
        public void RefreshVisual()
        {
            if (Digits == null) return;
            int val = NumberToDisplay;

            for (int i = 0; i < MaxNumDigits; i++)
            {
                SpriteDigitDisplay Digit = Digits[i];

                // The test runs before dividing. For 42 on four digits, positions 0 and 1 show 2
                // and 4 lit, and positions 2 and 3 show 0 unlit. A value of 0 leaves even the
                // units digit unlit.
                Digit.IsUnlit = (IsUsingUnlit && val == 0);

                // Extra high digits are dropped, so 12345 on four digits shows 2345. A negative
                // value gives negative remainders, since C# keeps the sign of the dividend.
                int j = val % 10;
                val = val / 10;
                Digit.DigitToDisplay = j;
                Digit.RefreshVisual();
            }
        }

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); return; }
            switch (token)
            {
                // MaxNumDigits is derived from Digits, so writes to token 5 are ignored.
                case 5:break;
                // Token 1 sets the field without redrawing. Token 3 goes through the setter and
                // redraws.
                case 1: _numberToDisplay = (int)value; break;
                case 2: Digits = (System.Collections.Generic.List<SpriteDigitDisplay>)value; break;
                case 3: NumberToDisplay = (int)value; break;
                case 4: IsUsingUnlit = (bool)value; break;
                default: throw new FastAccessException(token);
            }
        }

        object IFastAccess.GetFastValue(int token,int level)
        {
            if (level != 0) return base.GetFastValueAtLevel(token, level - 1);
            switch (token)
            {
                case 1: return _numberToDisplay;
                case 2: return Digits;
                case 3: return NumberToDisplay;
                case 4: return IsUsingUnlit;
                case 5: return MaxNumDigits;
                default: throw new FastAccessException(token);
            }
        }

        static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
        {
            // Tokens 1 to 5 carry the level in bits 24 and up. Unknown keys go to Component with
            // level + 1.
            if (__FastAccessMap == null)
                __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(5)
                {
                    [new FastTokenKey("[Game.dll]Game.Components.Graphics._2D.SpriteNumericDisplay", "_numberToDisplay")] = 1,
                    [new FastTokenKey("[Game.dll]Game.Components.Graphics._2D.SpriteNumericDisplay", "Digits")] = 2,
                    [new FastTokenKey("[Game.dll]Game.Components.Graphics._2D.SpriteNumericDisplay", "NumberToDisplay")] = 3,
                    [new FastTokenKey("[Game.dll]Game.Components.Graphics._2D.SpriteNumericDisplay", "IsUsingUnlit")] = 4,
                    [new FastTokenKey("[Game.dll]Game.Components.Graphics._2D.SpriteNumericDisplay", "MaxNumDigits")] = 5,
                };
            int token;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else token |= level << 24;
            return token;
        }
    }
}
