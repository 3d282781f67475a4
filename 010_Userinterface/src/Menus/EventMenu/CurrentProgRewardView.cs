/*
 * Builds an event-menu panel with a row holding an icon and the localized name of the current
 * progression level, a "NEXT REWARD" label, a reward box and a trophy progress bar, all over a
 * tinted nine-slice background. The constructor only stores the size and defers building to the
 * AddedToStage handler Init. Init creates every child once and then positions them through
 * AlignAssets. SetContent fills the bar, the name and the reward box, then recenters the
 * icon-and-name row.
 */
using System;

using UserInterface;
using UserInterface.Assets;
using UserInterface.Controls;

using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;

using Game.Data.Economy;
using Game.Data.MiniGameEvents.Common;
using Game.Utils;
using UserInterface.Utilities;

namespace UserInterface.Menus.EventMenu
{
    public class CurrentProgRewardView : ContainerControl
    {
        NineSliceSprite _bg = null;
        BitmapBase _currentProgIco = null;
        BitmapBase _bgLaurels = null;
        TextBase _currentProgName = null;
        TextBase _nextRewardLabel = null;

        RewardBox _rewardContainer = null;
        TrophyProgBar _trophyBar = null;

        /// <summary>
        /// Held until Init, which turns them into AnchorBounds. Every layout calculation then reads
        /// AnchorBounds rather than these fields.
        /// </summary>
        float _width = 0;
        float _height = 0;

        /// <summary>
        /// Set by SetContent; this class reads it only to get the reward tokens for the box.
        /// </summary>
        EventProgression _data = null;

        public CurrentProgRewardView(float width, float height)
        {
            // NOTE: need to call delayedinit because when you click on another state button
            // it re-renders and will align the assets w/ incorrect values when .Width is NaN
            _width = width;
            _height = height;
            // Init can run on each add to the stage, so its _bg check keeps the children from
            // being built more than once.
            this.AddedToStage += new EventHandler(Init);
        }

        /// <summary>
        /// The children exist only after Init, so calling this before the view is on stage throws a
        /// NullReferenceException.
        /// </summary>
        public void SetContent(EventProgression data, int xp, int xpMax)
        {
            _data = data;

            _trophyBar.SetContent(xp, xpMax);

            // The key ends in the level number, so level 3 gives
            // "event.EVENT_PROGRESSIVE_REWARD_3". The cast throws if data is not a
            // LevelProgression.
            _currentProgName.Text = ("event.EVENT_PROGRESSIVE_REWARD_" + ((LevelProgression)data).Level.ToString()).LocString(false);

            _rewardContainer.SetContent(_data.MenuRewardTokens);

            // A new name changes the text width, so the row is recentered here. Vertical positions
            // from AlignAssets are not recomputed.
            CenterText();
        }

        void Init(object sender, EventArgs e)
        {
            if (_bg != null)
                return;
            AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _width, _height);

            _bg = new NineSliceSprite("Menus/assets/png/" + tle.bg_skew_full, AnchorBounds.Width, AnchorBounds.Height, 0, 235, 0, 235);
            _bg.Alpha = 0.7f;
            AddChild(_bg);

            _bgLaurels = new BitmapBase();
            _bgLaurels.Img = tle.icon_reward;
            AddChild(_bgLaurels);
            Colorize.Tint(_bgLaurels, 0x273F60u, 1f);
            _bgLaurels.Alpha = 0.5f;
            _bgLaurels.Width = 550f;
            // Width is set first, and ScaleY then copies the resulting ScaleX so the aspect ratio
            // is kept.
            _bgLaurels.ScaleY = _bgLaurels.ScaleX; // uniform scaling

            _currentProgIco = new BitmapBase();
            _currentProgIco.Img = tle.icon_reward;
            _currentProgIco.Height = 65;
            // The reverse of the laurels: height drives the scale, and the width follows it.
            _currentProgIco.ScaleX = _currentProgIco.ScaleY; // uniform scaling
            AddChild(_currentProgIco);

            _currentProgName = new TextBase();
            _currentProgName.Name = "_currentProgName";

            _currentProgName.FontSize = 65;
            _currentProgName.Width = _width;
            _currentProgName.Height = 65;
            _currentProgName.FontName = "Raleway_SemiBoldItalic";
            _currentProgName.TextColor = 0xFF9D17;
            _currentProgName.Align = TextFormatAlign.Left;
            _currentProgName.VAlign = TextFormatVAlign.Center;
            _currentProgName.MouseEnabled = false;
            _currentProgName.Text = "BRUH";
            AddChild(_currentProgName);

            _nextRewardLabel = new TextBase();
            _nextRewardLabel.Name = "_nextRewardLabel";
            _nextRewardLabel.FontSize = 36;
            _nextRewardLabel.Width = _width;
            _nextRewardLabel.Height = 45;
            _nextRewardLabel.TextColor = 0xFFFFFF;
            _nextRewardLabel.FontName = "rajdhani_semibold";
            _nextRewardLabel.Align = TextFormatAlign.Right;
            _nextRewardLabel.VAlign = TextFormatVAlign.Center;
            _nextRewardLabel.MouseEnabled = false;
            _nextRewardLabel.Text = "NEXT REWARD";
            AddChild(_nextRewardLabel);

            _rewardContainer = new RewardBox();
            AddChild(_rewardContainer);

            _trophyBar = new TrophyProgBar(450, 125, 390, 15, 0.7f);
            AddChild(_trophyBar);

            AlignAssets();
        }

        void AlignAssets()
        {
            CenterText();

            _currentProgName.Y = 65;
            _currentProgIco.Y = 70;

            // Each element is placed below the one before it: the label 10 under the name, the box
            // 20 under the label, and the bar 20 under the box. This order of assignments matters.
            _nextRewardLabel.Y = _currentProgName.Y + _currentProgName.TextHeight + 10;

            // Centers the box horizontally; a 600-wide panel with a 300-wide box gives X = 150.
            _rewardContainer.X = AnchorBounds.Width * 0.5f - _rewardContainer.AnchorBounds.Width * 0.5f;
            _rewardContainer.Y = _nextRewardLabel.Y + _nextRewardLabel.TextHeight + 20;

            _trophyBar.X = AnchorBounds.Width * 0.5f - _trophyBar.AnchorBounds.Width * 0.5f;
            _trophyBar.Y = _rewardContainer.Y + _rewardContainer.AnchorBounds.Height + 20;

            // Added early, the laurels sit beneath later children; they are centered using their
            // scaled 550 width.
            _bgLaurels.X = AnchorBounds.Width * 0.5f - _bgLaurels.Width * 0.5f;
            _bgLaurels.Y = _currentProgName.Y + _currentProgName.TextHeight + 20;
        }

        void CenterText()
        {
            // For example, a 65-wide icon and 200-wide text give 275; in a 600 panel the icon goes
            // to X = 162.5 and the name to 237.5.
            float totalWidth = _currentProgIco.Width + 10 + _currentProgName.TextWidth;
            _currentProgIco.X = AnchorBounds.Width * 0.5f - totalWidth * 0.5f;
            _currentProgName.X = _currentProgIco.X + _currentProgIco.Width + 10; 
        }
    }
}
