using System;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Controls;
using UserInterface.Assets;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Game.Data;
using UserInterface.Managers;
using Ixtarex.Aspects;

namespace UserInterface.Menus.Racing
{
    public class SeriesRaceEntryView : ContainerControl, IFastAccess
    {

        /// <summary>
        /// Must be set before any instance is built, because Init reads it once to size the entry;
        /// later changes do not resize existing entries.
        /// </summary>
        public static float ItemWidth;

        private BitmapBase _rewardIco;

        private TextBase _rewardQuantity;

        private TextBase _recommandedPR;

        private Race Data;

        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

        public SeriesRaceEntryView()
        {
            Init();
        }

        public void SetContent(Race race, int index)
        {
            Data = race;

            _rewardQuantity.Text = "500";
            _recommandedPR.Text = "Recommanded PR :";
        }

        private void Init()
        {
            // All child positions below are derived from these 200 units of height and the shared
            // item width.
            base.AnchorBounds = new Rectangle(0f, 0f, ItemWidth, 200f);

            _rewardIco = new BitmapBase();
            _rewardIco.Img = currencies.icon_coin;
            AddChild(_rewardIco);
            // The icon height is set first and its X scale is then copied from Y, so the bitmap
            // keeps its aspect ratio at 160 units tall (200 - 40).
            _rewardIco.Height = base.AnchorBounds.Height - 40f;
            _rewardIco.ScaleX = _rewardIco.ScaleY;
            // Centering uses the icon width after scaling, so it must come after the scale copy.
            _rewardIco.X = base.AnchorBounds.Width * 0.5f - _rewardIco.Width * 0.5f;
            _rewardIco.Y = base.AnchorBounds.Height * 0.5f - _rewardIco.Height * 0.5f;

            _rewardQuantity = new TextBase();
            _rewardQuantity.FontName = "rajdhani_semibold";
            _rewardQuantity.TextColor = 3814706u;
            _rewardQuantity.Name = "_rewardQuantity";
            _rewardQuantity.VAlign = TextFormatVAlign.BOTTOM;
            _rewardQuantity.Align = TextFormatAlign.CENTER;
            _rewardQuantity.Width = base.AnchorBounds.Width;
            _rewardQuantity.FontSize = 65;
            _rewardQuantity.Height = 75.0f;
            _rewardQuantity.AntiSpillType = AntiSpillType.None;
            _rewardQuantity.HtmlText = "X300";
            AddChild(_rewardQuantity);
            // Y is computed from TextHeight after the text and font size are set, so the label
            // sits 20 units above the bottom of the entry.
            _rewardQuantity.Y = base.AnchorBounds.Height - _rewardQuantity.TextHeight - 20f;

            _recommandedPR = new TextBase();
            _recommandedPR.FontName = "rajdhani_semibold";
            _recommandedPR.TextColor = 3814706u;
            _recommandedPR.Name = "_recommandedPR";
            _recommandedPR.VAlign = TextFormatVAlign.BOTTOM;
            _recommandedPR.Align = TextFormatAlign.CENTER;
            _recommandedPR.Width = base.AnchorBounds.Width;
            _recommandedPR.FontSize = 30;
            _recommandedPR.Height = 75.0f;
            _recommandedPR.AntiSpillType = AntiSpillType.None;
            _recommandedPR.HtmlText = "X300";
            AddChild(_recommandedPR);
            // Placed 10 units above the bottom, below the reward amount, using the height of its
            // own 30-point text.
            _recommandedPR.Y = base.AnchorBounds.Height - _recommandedPR.TextHeight - 10f;
        }

        #region fast access mechanism
        /// <summary>
        /// Sets the value of a field that is identified through a token. DO NOT USE THIS METHOD DIRECTLY!!!
        /// </summary>
        /// <param name="token">the unique token that identifies a field in a class</param>
        /// <param name="level">the level in the type hierarchy</param>
        /// <param name="value">the value of the field that will be set</param>
        void IFastAccess.SetFastValue(int token, int level, Object value)
        {
            // A non-zero level means the field belongs to a base class; the call is passed down
            // with level reduced by one until it reaches the class that declares it.
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return;
            }

            switch(token)
            {
                // Tokens 1 to 4 must match the numbers assigned in GetSeriesRaceEntryViewFastToken; renaming a field without
                // updating its key there breaks the lookup.
                case 1 : _rewardIco = (BitmapBase)value; return;
                case 2 : _rewardQuantity = (TextBase)value; return;
                case 3 : _recommandedPR = (TextBase)value; return;
                case 4 : Data = (Race)value; return;
                // An unknown token at level zero is an error rather than being ignored.
                default : throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Gets the value of a field that is identified through a token. DO NOT USE THIS METHOD DIRECTLY!!!
        /// </summary>
        /// <param name="token">the unique token that identifies a field in a class</param>
        /// <param name="level">the level in the type hierarchy</param>
        /// <returns>the value of the field identified by the given token</returns>
        Object IFastAccess.GetFastValue(int token, int level)
        {
            // Getting follows the same level rule as setting: zero means this class, otherwise the
            // base class.
            if (level != 0)
            {
                return base.GetFastValueAtLevel(token, level - 1);
            }

            switch(token)
            {
                case 1 : return _rewardIco;
                case 2 : return _rewardQuantity;
                case 3 : return _recommandedPR;
                case 4 : return Data;
                default : throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Retrieves the unique token associated to the field defined by the given {@link FastTokenKey}
        /// DO NOT USE THIS METHOD DYRECTLY!!!
        /// </summary>
        /// <param name="fastTokenKey">an instance of {@link FastTokenKey}</param>
        /// <param name="level">the "super" level</param>
        /// <returns> - the token associated to the field as it is defined by <tt>fastTokenKey</tt> if found any
        ///         - a negative number if no token was found for the given field 
        /// </returns> 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetSeriesRaceEntryViewFastToken(FastTokenKey fastTokenKey, int level)
        {
            // The map is built on first lookup only; the method is synchronized, so two threads
            // cannot both build it.
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(4)
                {
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Racing.SeriesRaceEntryView", "_rewardIco")] = 1,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Racing.SeriesRaceEntryView", "_rewardQuantity")] = 2,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Racing.SeriesRaceEntryView", "_recommandedPR")] = 3,
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Racing.SeriesRaceEntryView", "Data")] = 4
                };
            }

            Int32 x;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out x))
            {
                // A key not declared here is looked up in the base class with level raised by one,
                // so a match there comes back tagged with that deeper level.
                return ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
            }

            // The returned token packs the hierarchy level into the bits from 24 up and the field
            // number into the low bits, e.g. field 3 found one level up gives 3 | (1 << 24) =
            // 16777219.
            return x | (level << 24);
        }
        #endregion
    }
}
