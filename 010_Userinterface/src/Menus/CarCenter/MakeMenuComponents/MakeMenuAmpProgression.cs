/*
 * Builds a fixed 1270 by 360 panel with a translucent skewed background, a header and a footer.
 * The header holds a title label, three full and three empty star bitmaps, and a countdown label
 * on a tinted backdrop. The footer holds a large amount text, a progress bar and three reward
 * flags. The constructor builds everything through Init, which must create the header before the
 * footer because the footer's layout reads header sizes. StartTimerUpdate sets NeedsAdvance, and
 * Advance then re-renders the countdown on each call while _timeLeft is still ahead of the current
 * time. The IFastAccess members read and write the fields by integer token.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Game.Utils;
using Game.Utils.Extensions;
using System.Collections.Generic;
using System;
using UserInterface.Assets;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.CarCenter.MakeMenuComponents
{
    public class MakeMenuAmpProgression : ContainerControl, IFastAccess
    {
        #region IXTAREX START GENERATED REGION 1 0

        private ContainerControl _header = default(global::Ixtarex.Engine.UI.Controls.ContainerControl);

        private TextBase _ampLabel = default(global::UserInterface.Controls.TextBase);

        private ContainerControl _starContainer = default(global::Ixtarex.Engine.UI.Controls.ContainerControl);

        private TextBase _timeLabel = default(global::UserInterface.Controls.TextBase);

        private TextBase _currentAmpAmount = default(global::UserInterface.Controls.TextBase);

        private ContainerControl _footer = default(global::Ixtarex.Engine.UI.Controls.ContainerControl);

        private LabeledProgressBar _footerProgressBar = default(global::UserInterface.Widgets.LabeledProgressBar);

        private List<ProgressBarRewardFlag> _flagList = default(global::System.Collections.Generic.List<global::UserInterface.Menus.CarCenter.MakeMenuComponents.ProgressBarRewardFlag>);

        /// <summary>
        /// Holds a point in time, not a duration: RefreshTimer subtracts ServerTime.Now from it,
        /// and Advance stops the countdown once it is no longer in the future.
        /// </summary>
        private DateTime _timeLeft = default(global::System.DateTime);

        /// <summary>
        /// Index i here and in _starListEmpty refers to the same star slot, since
        /// CreateStarContainer fills both lists in one loop.
        /// </summary>
        private List<BitmapBase> _starList = default(global::System.Collections.Generic.List<global::UserInterface.Controls.BitmapBase>);

        private List<BitmapBase> _starListEmpty = default(global::System.Collections.Generic.List<global::UserInterface.Controls.BitmapBase>);

        /// <summary>
        /// Shared by every instance and built lazily on the first token lookup; each key pairs the
        /// assembly-qualified type name with a field name.
        /// </summary>
        private static Dictionary<global::Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap = null;

        /// <summary>
        /// Level 0 addresses this class's own fields; any higher level goes to the base class with
        /// the level reduced by one. The value is cast to the field's type, so a wrong type throws
        /// InvalidCastException, and null for _timeLeft cannot be unboxed to DateTime.
        /// </summary>
        void global::Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return;
            }

            // Token numbers must match the ones given out by the map in GetMakeMenuAmpProgressionFastToken; an unknown token
            // throws rather than being ignored.
            switch (token)
            {
                case 1:
                    this._header = (global::Ixtarex.Engine.UI.Controls.ContainerControl)value;
                    break;

                case 2:
                    this._ampLabel = (global::UserInterface.Controls.TextBase)value;
                    break;

                case 3:
                    this._starContainer = (global::Ixtarex.Engine.UI.Controls.ContainerControl)value;
                    break;

                case 4:
                    this._timeLabel = (global::UserInterface.Controls.TextBase)value;
                    break;

                case 5:
                    this._currentAmpAmount = (global::UserInterface.Controls.TextBase)value;
                    break;

                case 6:
                    this._footer = (global::Ixtarex.Engine.UI.Controls.ContainerControl)value;
                    break;

                case 7:
                    this._footerProgressBar = (global::UserInterface.Widgets.LabeledProgressBar)value;
                    break;

                case 8:
                    this._flagList = (global::System.Collections.Generic.List<global::UserInterface.Menus.CarCenter.MakeMenuComponents.ProgressBarRewardFlag>)value;
                    break;

                case 9:
                    this._timeLeft = (global::System.DateTime)value;
                    break;

                case 10:
                    this._starList = (global::System.Collections.Generic.List<global::UserInterface.Controls.BitmapBase>)value;
                    break;

                case 11:
                    this._starListEmpty = (global::System.Collections.Generic.List<global::UserInterface.Controls.BitmapBase>)value;
                    break;

                default: throw new global::Ixtarex.Aspects.FastAccessException(token);
            }
        }

        /// <summary>
        /// Mirrors SetFastValue with the same token numbers; _timeLeft comes back boxed as a
        /// DateTime.
        /// </summary>
        object global::Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0) return base.GetFastValueAtLevel(token, level - 1);

            switch (token)
            {
                case 1:
                    return this._header;

                case 2:
                    return this._ampLabel;

                case 3:
                    return this._starContainer;

                case 4:
                    return this._timeLabel;

                case 5:
                    return this._currentAmpAmount;

                case 6:
                    return this._footer;

                case 7:
                    return this._footerProgressBar;

                case 8:
                    return this._flagList;

                case 9:
                    return this._timeLeft;

                case 10:
                    return this._starList;

                case 11:
                    return this._starListEmpty;

                default: throw new global::Ixtarex.Aspects.FastAccessException(token);
            }
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so concurrent first callers cannot
        /// build the map twice.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetMakeMenuAmpProgressionFastToken(global::Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<global::Ixtarex.Aspects.FastTokenKey, int>() {{new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuAmpProgression", "_header"), 1}, {new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuAmpProgression", "_ampLabel"), 2}, {new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuAmpProgression", "_starContainer"), 3}, {new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuAmpProgression", "_timeLabel"), 4}, {new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuAmpProgression", "_currentAmpAmount"), 5}, {new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuAmpProgression", "_footer"), 6}, {new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuAmpProgression", "_footerProgressBar"), 7}, {new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuAmpProgression", "_flagList"), 8}, {new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuAmpProgression", "_timeLeft"), 9}, {new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuAmpProgression", "_starList"), 10}, {new global::Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.CarCenter.MakeMenuComponents.MakeMenuAmpProgression", "_starListEmpty"), 11}};
            int ret;
            // A name this class does not own is looked up in ContainerControl one level further
            // up, so the token returned carries that class's level.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out ret)) ret = global::Ixtarex.Engine.UI.Controls.ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else ret |= level << 24;
            // A token found here has the level packed into bits 24 and up. For example, _footer
            // (6) requested at level 2 gives 6 | (2 << 24) = 33554438.
            return ret;
        }

        #endregion IXTAREX END GENERATED REGION 1 0

        /// <summary>
        /// All children are created here once; nothing in this class rebuilds them later.
        /// </summary>
        public MakeMenuAmpProgression()
        {
            Init();
        }

        /// <summary>
        /// Only raises the flag; Advance then keeps the countdown going by setting or clearing
        /// NeedsAdvance on each call.
        /// </summary>
        private void StartTimerUpdate()
        {
            NeedsAdvance = true;
        }

        public override void Advance(ref TimeSpan dt)
        {
            // The base class advances first, so its children update before the timer text is
            // rewritten.
            base.Advance(ref dt);
            // IsFutur decides between refreshing again and stopping. Once the deadline passes, the
            // label keeps the last text it was given.
            if (_timeLeft.IsFutur())
            {
                RefreshTimer();
                NeedsAdvance = true;
            }
            else
            {
                NeedsAdvance = false;
            }
        }

        private void RefreshTimer()
        {
            // A deadline 90 seconds after ServerTime.Now yields a 90-second TimeSpan, which
            // FormatTime turns into the displayed string.
            TimeSpan time = _timeLeft - ServerTime.Now;
            // The localized prefix and the formatted time are joined with one space.
            _timeLabel.Text = "menu.BONUS_ENDS".LocString() + " " + TextUtilities.FormatTime(time);
        }

        private void Init()
        {
            // Set first because the background, header and footer sizes are all derived from these
            // bounds.
            AnchorBounds = new Rectangle(0, 0, 1270f, 360);
            // Width is 1270 − 75 = 1195, reduced by the same 75 passed as the third argument; the
            // header masks repeat this pattern with 15 and 10.
            SkewedMask defaultBg = new SkewedMask(AnchorBounds.Width - 75f, AnchorBounds.Height, 75f);
            defaultBg.Alpha = 0.2f;
            AddChild(defaultBg);

            #region Header

            // The header must exist before CreateFooter, which uses _header.AnchorBounds.Height
            // for the footer height and the amount text height.
            CreateHeader();

            #endregion Header

            #region Footer

            CreateFooter();

            #endregion Footer
        }

        private void CreateHeader()
        {
            _header = new ContainerControl();
            // Width 1270 − 62 = 1208, shifted right by 62 so the header's right edge meets the
            // panel's right edge.
            _header.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width - 62f, 70f);
            _header.X = 62f;
            AddChild(_header);
            SkewedMask headerBg = new SkewedMask(_header.AnchorBounds.Width - 15f, _header.AnchorBounds.Height, 15f);
            headerBg.Alpha = 0.2f;
            _header.AddChild(headerBg);
            _ampLabel = new TextBase();
            _ampLabel.Name = "_ampLabel";
            _ampLabel.FontSize = 40;
            _ampLabel.Width = _header.AnchorBounds.Width;
            _ampLabel.Height = _header.AnchorBounds.Height;
            _ampLabel.FontName = "Raleway_SemiBoldItalic";
            _ampLabel.TextColor = 0xD9E9F6;
            _ampLabel.Align = TextFormatAlign.Left;
            _ampLabel.VAlign = TextFormatVAlign.Center;
            _ampLabel.MouseEnabled = false;
            _ampLabel.Text = "menu.AUTOMAKER_PONTS".LocString();
            _ampLabel.X = 25f;
            _header.AddChild(_ampLabel);
            // Runs after _ampLabel's text is set, because the star row is placed from
            // _ampLabel.TextWidth.
            CreateStarContainer();
            SkewedMask timerBackground = new SkewedMask(570f, 50f, 10f);
            timerBackground.Tint(0xEE2D50);
            _header.AddChild(timerBackground);
            // Right-aligned inside the header with a 10-pixel gap and centred vertically: X = 1208
            // − 570 − 10 = 628, Y = 35 − 25 = 10.
            timerBackground.X = _header.AnchorBounds.Width - timerBackground.Width - 10f;
            timerBackground.Y = _header.AnchorBounds.Height * 0.5f - timerBackground.Height * 0.5f;
            _timeLabel = new TextBase();
            _timeLabel.Name = "_timeLabel";
            _timeLabel.FontSize = 35;
            // The label is 550 wide and right-aligned over the backdrop, so its text ends 20
            // pixels before the backdrop's right edge.
            _timeLabel.Width = timerBackground.Width - 20f;
            _timeLabel.Height = timerBackground.Height;
            _timeLabel.FontName = "rajdhani_semibold";
            _timeLabel.TextColor = 0xD9E9F6;
            _timeLabel.Align = TextFormatAlign.Right;
            _timeLabel.VAlign = TextFormatVAlign.Center;
            _timeLabel.MouseEnabled = false;
            // This text is shown until RefreshTimer first runs.
            _timeLabel.Text = "menu.BONUS_ENDS".LocString() + "NO TIME";
            _timeLabel.X = timerBackground.X;
            _timeLabel.Y = timerBackground.Y;
            _header.AddChild(_timeLabel);
        }

        private void CreateStarContainer()
        {
            _starContainer = new ContainerControl();
            _starContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, 27);
            // Starts 50 pixels past the end of the rendered title text.
            _starContainer.X = _ampLabel.X + _ampLabel.TextWidth + 50f;
            // Centred on the header's midline and raised 10 pixels: 35 − 13.5 − 10 = 11.5.
            _starContainer.Y = (_header.AnchorBounds.Height * 0.5f) - (_starContainer.AnchorBounds.Height * 0.5f) - 10f;
            // Added to the panel rather than to _header, so X and Y are read in panel coordinates.
            AddChild(_starContainer);
            _starList = new List<BitmapBase>();
            _starListEmpty = new List<BitmapBase>();
            // Three slots spaced 40 apart. Each full star sits 20 left of and 14 above its slot,
            // and each empty star sits at the slot itself, 5 down. For slot 1, the full star is at
            // (45, −14) and the empty star at (65, 5).
            List<float> starPos = new List<float>() { 25f, 65f, 105f };
            // The count of 3 must match the number of entries in starPos, or starPos[i] goes out
            // of range.
            for (int i = 0; i < 3; i++)
            {
                BitmapBase star = new BitmapBase();
                star.Name = "star_" + i;
                star.Img = "Menus/assets/png/" + amp.icn_star_full;
                star.X = starPos[i] - 20f;
                star.Y = -14f;
                _starList.Add(star);
                _starContainer.AddChild(star);
                BitmapBase starEmpty = new BitmapBase();
                starEmpty.Name = "starÈmpty_" + i;
                starEmpty.Img = "Menus/assets/png/" + amp.icn_star_empty;
                starEmpty.X = starPos[i];
                starEmpty.Y = 5f;
                _starListEmpty.Add(starEmpty);
                _starContainer.AddChild(starEmpty);
            }
        }

        private void CreateFooter()
        {
            _footer = new ContainerControl();
            // Height 360 − 70 = 290. Bottom-left anchoring to the parent places the footer
            // directly under the header.
            _footer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, AnchorBounds.Height - _header.AnchorBounds.Height);
            _footer.AnchorReference = AnchorReference.Parent;
            _footer.HAnchor = HorizontalAnchor.Left;
            _footer.VAnchor = VerticalAnchor.Bottom;
            AddChild(_footer);
            //CurrentAMP Style Sheet
            StyleSheet sheet = new StyleSheet();
            TextFormat tf = new TextFormat();
            tf.FontSize = 60;
            sheet.SetStyle("smaller", tf);
            _currentAmpAmount = new TextBase();
            _currentAmpAmount.Name = "_currentAmpAmounts";
            _currentAmpAmount.FontSize = 120;
            _currentAmpAmount.Width = _footer.AnchorBounds.Width - 20f;
            _currentAmpAmount.Height = _header.AnchorBounds.Height;
            _currentAmpAmount.FontName = "rajdhani_semibold";
            _currentAmpAmount.TextColor = 0xD9E9F6;
            _currentAmpAmount.Align = TextFormatAlign.Left;
            _currentAmpAmount.VAlign = TextFormatVAlign.Center;
            _currentAmpAmount.MouseEnabled = false;
            _currentAmpAmount.StyleSheet = sheet;
            _currentAmpAmount.X = 75f;
            _currentAmpAmount.Y = 20f;
            _footer.AddChild(_currentAmpAmount);
            // The number renders at size 120, followed by a paragraph using the "smaller" style at
            // size 60.
            _currentAmpAmount.Text = "23" + "<p class='smaller'>" + "AMP" + "</p>";
            int progressOffset = 250;
            // Both rectangles are 1270 − 250 = 1020 wide; their heights differ by 10 (40 and 30),
            // and both images use the same border values.
            _footerProgressBar = new LabeledProgressBar(
                "Menus/assets/png/" + common.img_skewed,
                "Menus/assets/png/" + common.img_skewed,
                 new Rectangle(0, 0, _footer.AnchorBounds.Width - progressOffset, 40),
                 new Rectangle(0, 0, _footer.AnchorBounds.Width - progressOffset, 30),
                 new Borders(0, 11, 0, 11),
                 new Borders(0, 11, 0, 11));
            _footerProgressBar.Name = "_footerProgressBar";
            _footer.AddChild(_footerProgressBar);
            // The bar starts half full; nothing in this class changes the value afterwards.
            _footerProgressBar.CurrentValue = 0.50f;
            _footerProgressBar.Fill.Tint(0xBAFF00);
            _footerProgressBar.Bg.Tint(0x587786);
            // An offset of 5 on each axis is half the 10-pixel height difference between the two
            // rectangles passed to the constructor.
            _footerProgressBar.Fill.X = 5;
            _footerProgressBar.Fill.Y = 5;
            // Centred in the footer and moved 50 to the left. With a 1020-wide bar this gives 635
            // − 510 − 50 = 75, the same X as the amount text.
            _footerProgressBar.X = (_footer.AnchorBounds.Width * 0.5f) - (_footerProgressBar.AnchorBounds.Width * 0.5f) - 50f;
            // Centred vertically and moved 40 down; with a 40-high bar this gives 145 − 20 + 40 =
            // 165.
            _footerProgressBar.Y = (_footer.AnchorBounds.Height * 0.5f) - (_footerProgressBar.AnchorBounds.Height * 0.5f) + 40f;
            _flagList = new List<ProgressBarRewardFlag>();
            for (int i = 0; i < 3; i++)
            {
                ProgressBarRewardFlag flag = new ProgressBarRewardFlag();
                _footer.AddChild(flag);
                // Each flag's vertical centre is aligned with the bar's vertical centre.
                flag.Y = _footerProgressBar.Y + (_footerProgressBar.AnchorBounds.Height * 0.5f) - (flag.AnchorBounds.Height * 0.5f);
                // Flags are laid out from the footer's left edge, not from the bar's, at 0, w + 10
                // and 2w + 20 for a flag width w.
                flag.X = (flag.AnchorBounds.Width + 10f) * i;
                _flagList.Add(flag);
            }
        }
    }
}
