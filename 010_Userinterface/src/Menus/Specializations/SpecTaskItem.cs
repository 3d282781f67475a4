/*
 * Builds one row of a task list, showing a task's message, its progress count and its rewards,
 * plus a claim button, a find button or a checkmark depending on the task's state. The constructor
 * creates every child once, sized against a hidden reference rectangle. SetContent can then be
 * called any number of times: it resets visibility, applies the task's state, lays the texts out
 * again and rebuilds the reward icons. Data stays null until the first SetContent call.
 */
using UserInterface.Utilities;
using Game;
using Game.Data;
using Game.Progression;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Logs;
using System;
using UserInterface;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Widgets;

namespace UserInterface.Menus.Specializations
{
    [AspectOptions(Cache = TokenCache.Case)]
    public class SpecTaskItem : Sprite
    {
        public FancyButton ButtonClaim => _buttonClaim;

        public BitmapBase _separator;

        /// <summary>
        /// Hidden rectangle, 735 wide and as tall as the constructor's height. Its Width and Height
        /// position the background, buttons, separator and checkbox.
        /// </summary>
        Sprite bounds;
        NineSliceSprite _bg;
        BitmapBase _checkBox;
        TextBase _message;
        TextBase _progressText;
        TextBase _rewardsLabel;
        Sprite _rewardsContainer;
        FancyButton _buttonClaim;
        FancyButton _buttonFind;

        float _height;

        /// <summary>
        /// Null until SetContent runs. SetRewards reads RewardTable from it, so SetRewards must
        /// only run after it is assigned.
        /// </summary>
        ITask _data;
        public ITask Data => _data;

        public SpecTaskItem(float height) : base()
        {
            _height = height;
            Init();
        }

        void Init()
        {
            //Reference container
            bounds = new Sprite();
            // The filled rectangle gives the sprite a measurable size. Visible is turned off
            // afterwards, but its Width and Height are still read for layout below.
            bounds.Graphics.BeginFill();
            bounds.Graphics.DrawRect(0, 0, 735, _height);
            bounds.Graphics.EndFill();

            bounds.Visible = false;
            AddChild(bounds);

            //Static bg
            _bg = new NineSliceSprite("./Menus/assets/png/" + common.panel_bg, bounds.Width, bounds.Height, 0, 0, 0, 0);
            AddChild(_bg);
            
            // The background is tinted and then hidden, and nothing in this class makes it visible
            // again.
            Colorize.Tint(_bg, 0x434343, 1);

            _bg.Visible = false;

            //Check BOX
            _checkBox = new BitmapBase();
            AddChild(_checkBox);

            //Message
            _message = new TextBase()
            {
                Name = "_message",
                Width = 550,
                FontName = "rajdhani_semibold",
                Align = TextFormatAlign.LEFT,
                AntiSpillType = AntiSpillType.None,
                Text = "BRUH",
                FontSize = 50,
                TextColor = 0xecf0f3
            };

            AddChild(_message);

            //Progress Text
            _progressText = new TextBase()
            {
                Name = "_progressText",
                Width = 490,
                FontName = "rajdhani_semibold",
                Align = TextFormatAlign.LEFT,
                TextColor = 0x84eeea,
                Text = "BRUH",
                FontSize = 50
            };

            AddChild(_progressText);

            _rewardsLabel = new TextBase()
            {
                Name = "_rewardsLabel",
                Width = 490,
                FontName = "roboto_regular",
                Align = TextFormatAlign.LEFT,
                TextColor = 0xacb4c2,
                Text = "//Rewards:",
                FontSize = 30
            };

            AddChild(_rewardsLabel);

            //CLAIM Button
            _buttonClaim = CreateButton(220, 80, 52, "menu.CLAIM".LocString(), 0x8DFFFD);
            // Anchors the claim button to the bottom-right corner with a 20 px margin. With a
            // 220-wide button, X = 0 + 735 - 220 - 20 = 495, and Y = height - 80 - 20.
            _buttonClaim.X = bounds.X + bounds.Width - _buttonClaim.Width - 20;
            _buttonClaim.Y = bounds.Y + bounds.Height - _buttonClaim.Height - 20;
            AddChild(_buttonClaim);

            // The find button sits exactly where the claim button is and starts hidden, because
            // SetContent shows only one of the two at a time.
            _buttonFind = CreateButtonWiIco(220, 80, 52, "menu.FIND_BUTTON".LocString(), 0xFFFFFF, common.icon_find);
            _buttonFind.X = bounds.X + bounds.Width - _buttonFind.Width - 20;
            _buttonFind.Y = bounds.Y + bounds.Height - _buttonFind.Height - 20;
            AddChild(_buttonFind);
            _buttonFind.Visible = false;

            //Horizontal separator
            _separator = new BitmapBase();
            _separator.Img = specializations.separator_horizontal;
            _separator.Height = 5;
            // The separator spans 95% of the row and is centred on it. Width 698.25 gives X =
            // 367.5 - 349.125 = 18.375. It sits on the bottom edge of the row.
            _separator.Width = bounds.Width * 0.95f;
            _separator.X = bounds.Width * .5f - _separator.Width * .5f;
            _separator.Y = bounds.Y + bounds.Height - _separator.Height;
            AddChild(_separator);
            Colorize.Tint(_separator, 0x5A5F73, 1);

            //Container for rewards
            _rewardsContainer = new Sprite();
            AddChild(_rewardsContainer);
        }

        /// <summary>
        /// Handles three states. A completed and claimed task shows a checkmark and a dimmed
        /// message. An incomplete task shows the find button. A completed but unclaimed task keeps
        /// the defaults set first, with an active claim button.
        /// </summary>
        public void SetContent(ITask task)
        {
            _data = task;
            _message.Text = task.Message;

            // Every flag is reset first so a row reused for a different task doesn't keep the
            // previous task's state.
            _checkBox.Visible = false;
            _buttonClaim.interactable = true;

            _buttonClaim.Visible = true;
            _progressText.Visible = true;
            _rewardsLabel.Visible = true;
            _rewardsContainer.Visible = true;
            _message.Alpha = 1;
            _buttonFind.Visible = false;

            if (task.IsCompleted && task.IsClaimed)
            {
                _buttonClaim.Visible = false;
                _message.Alpha = .5f;
                _progressText.Visible = false;
                _buttonClaim.interactable = false;

                _progressText.Visible = false;
                _rewardsLabel.Visible = false;
                _rewardsContainer.Visible = false;

                _checkBox.Visible = true;
                _checkBox.Img = common.checkmark;
            }

            // This check runs after the claimed branch. A task with IsClaimed set but IsCompleted
            // false still lands here and shows the find button.
            if (!task.IsCompleted)
            {
                _buttonClaim.Visible = false;
                _buttonFind.Visible = true;
            }

            // Layout runs after the message text is assigned because it reads _message.TextHeight.
            // It runs before the progress text is updated, so _progressText.TextHeight comes from
            // the text that was there before.
            ResizeImage();

            // Formats progress as, for example, "(3/10)" for 3 done out of 10.
            _progressText.Text = "(" + task.CurrentAmount.ToString() + "/" + task.TotalAmount.ToString() + ")";
            SetRewards();
        }

        void SetRewards()
        {
            // Clears the previous icons so that calling SetContent again doesn't stack rewards.
            _rewardsContainer.RemoveAllChildren();
            for (int i = 0; i < _data.Data.RewardTable.Count; i++)
            {
                TaskReward reward = new TaskReward();
                reward.SetContent(_data.Data.RewardTable[i]);
                // Lays icons out left to right with a 10 px gap. With 60-wide icons, X is 0, 70
                // and 140.
                reward.X = i * (reward.Width + 10);
                _rewardsContainer.AddChild(reward);
            }
        }

        void ResizeImage()
        {

            // Fixes the height at 107, then copies ScaleY into ScaleX so the checkmark keeps its
            // aspect ratio.
            _checkBox.Height = 107;
            _checkBox.ScaleX = _checkBox.ScaleY;
            _checkBox.X = bounds.X + bounds.Width - _checkBox.Width - 45;
            // Centres the checkbox vertically, then shifts it 10 px down. It sits 45 px in from
            // the right edge.
            _checkBox.Y = bounds.Y + bounds.Height * .5f - _checkBox.Height * .5f + 10;

            _message.X = 20;
            _message.Y = bounds.Y + 15;

            _progressText.X = _message.X;
            // The -13 pulls the progress line up against the message's text block.
            _progressText.Y = _message.Y + _message.TextHeight - 13;

            _rewardsLabel.X = _message.X;
            _rewardsLabel.Y = _progressText.Y + _progressText.TextHeight;

            // The reward icons start 10 px after the end of the label text, on the same line.
            _rewardsContainer.X = _rewardsLabel.X + _rewardsLabel.TextWidth + 10;
            _rewardsContainer.Y = _rewardsLabel.Y;
        }

        /// <summary>
        /// Builds separate default and hover sprites, each with its own background and icon copy,
        /// because a display object can only have one parent. The default sprite is passed as both
        /// the first and third visual state.
        /// </summary>
        FancyButton CreateButtonWiIco(float width, float height, int fontSize, string text, uint color, string icoPath)
        {
            Sprite defaultSprite = new Sprite();

            BitmapBase bg = new BitmapBase(specializations.btn_green);
            bg.Name = "Bg";
            bg.Width = width;
            bg.Height = height;
            Colorize.Tint(bg, color, 0.95f);
            defaultSprite.AddChild(bg);

            BitmapBase icoBitmap1 = new BitmapBase();
            icoBitmap1.Img = icoPath;
            icoBitmap1.X = 5;
            // Centres the icon vertically in the 80 px button and places it 5 px from the left
            // edge.
            icoBitmap1.Y = bg.Height * .5f - icoBitmap1.Height * .5f;
            defaultSprite.AddChild(icoBitmap1);

            Sprite hoverSprite = new Sprite();

            BitmapBase hoverBg = new BitmapBase(specializations.btn_green);
            Colorize.Tint(hoverBg, color, 0.95f);
            // The second tint is applied on top of the colour tint to darken the hover background.
            Colorize.Tint(hoverBg, 0x8e9197, 0.75f);
            hoverBg.Width = width;
            hoverBg.Height = height;
            hoverSprite.AddChild(hoverBg);

            BitmapBase icoBitmap2 = new BitmapBase();
            icoBitmap2.Img = icoPath;
            icoBitmap2.X = 5;
            icoBitmap2.Y = bg.Height * .5f - icoBitmap2.Height * .5f;
            hoverSprite.AddChild(icoBitmap2);


            FancyButton _button = new FancyButton(defaultSprite.Width, defaultSprite.Height, defaultSprite, hoverSprite, defaultSprite);

            Textfield _buttonText = new Textfield()
            {
                FontName = "rajdhani_semibold",
                TextColor = 0x3A3532,
                Name = "buttonText",
                Align = TextFormatAlign.LEFT,
                VAlign = TextFormatVAlign.CENTER,
                FontSize = fontSize
            };

            // Leaves room for the icon plus a 5 px gap. The left-aligned label starts just right
            // of the icon.
            _buttonText.Width = _button.AnchorBounds.Width - 5 - icoBitmap2.Width;
            _buttonText.Height = _button.AnchorBounds.Height;
            _buttonText.AntiSpillType = AntiSpillType.None;
            _buttonText.X = icoBitmap2.Width + 5;
            _buttonText.Text = text;
            _button.AddChild(_buttonText);

            return _button;
        }

        /// <summary>
        /// Same construction without an icon. The label spans the whole button and is centred in
        /// both directions.
        /// </summary>
        FancyButton CreateButton(float width, float height, int fontSize, string text, uint color)
        {
            BitmapBase bg = new BitmapBase(specializations.btn_green);
            bg.Name = "Bg";
            bg.Width = width;
            bg.Height = height;
            Colorize.Tint(bg, color, 0.95f);

            BitmapBase hoverBg = new BitmapBase(specializations.btn_green);
            Colorize.Tint(hoverBg, color, 0.95f);
            Colorize.Tint(hoverBg, 0x8e9197, 0.75f);
            hoverBg.Width = width;
            hoverBg.Height = height;

            FancyButton _button = new FancyButton(bg.Width, bg.Height, bg, hoverBg, bg, 0);
            Textfield _buttonText = new Textfield()
            {
                FontName = "rajdhani_semibold",
                TextColor = 0x3A3532,
                Name = "buttonText",
                Align = TextFormatAlign.CENTER,
                VAlign = TextFormatVAlign.CENTER,
                FontSize = fontSize,
                Width = _button.AnchorBounds.Width,
                Height = _button.AnchorBounds.Height,
                Text = text,
            };

            _button.AddChild(_buttonText);

            return _button;
        }

    }

}
