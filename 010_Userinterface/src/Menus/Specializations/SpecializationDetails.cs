using Game;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UserInterface.Bridges;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Utilities;
using UserInterface.Widgets;
using static Game.Components.PlayerProfile.PlayerProgressionComponent;
using static Game.Utils.LocStringExtensions;

namespace UserInterface.Menus.Specializations
{
    /// <summary>
    /// Implements IFastAccess, so the fields below can also be reached through SetFastValue and
    /// GetFastValue by token.
    /// </summary>
    public class SpecializationDetails : Control, IFastAccess
    {
        #region PRIVATE MEMBERS
        /// <summary>
        /// The main background and the right-panel background use the same asset and differ only by
        /// their tint.
        /// </summary>
        private NineSliceSprite _bg;
        private NineSliceSprite _bgRightPanel; 
        private TextBase _rewardsLabel;
        private ContainerControl _rightPanel;

        /// <summary>
        /// Task rows in display order; the index of a row in this list is the index passed to the
        /// task-reward callback.
        /// </summary>
        private List<SpecTaskItem> _taskList;
        private List<SpecDetailRewards> _rewardList;
        /// <summary>
        /// Claim buttons of the task rows in the same order, each named with its row index as a
        /// string.
        /// </summary>
        private List<FancyButton> _taskClaimButton;
        private Sprite _taskContainer;

        private BitmapBase _lockImage;
        private Sprite _rewardContainer;

        /// <summary>
        /// Set by SetContent and invoked without a null check.
        /// </summary>
        private Action<ITodo> _onCollectReward = null;
        private Action<ITodo, int> _onCollectTaskReward = null;

        /// <summary>
        /// Vertical gap between reward slots in CreateRewardItem.
        /// </summary>
        private const float _itemsSpacing = 5;
        private const float _itemOffset = 40;
        private const float _hMargins = 40;
        private const float _vMargins = 25;
        /// <summary>
        /// Also used as the rewards label height, so the reward slots start 10 + 240 = 250 units
        /// down the right panel.
        /// </summary>
        private const float _footerHeight = 240;
        private const float _rewardImageRatio = 1;

        /// <summary>
        /// Width given to the constructor; SetContent writes it back into AnchorBounds before
        /// placing the right panel.
        /// </summary>
        private float _width;

        #endregion PRIVATE MEMBERS

        #region PROPERTIES
        public ITodo data { get; private set; }
        #endregion PROPERTIES

        #region CONSTRUCTORS
        public SpecializationDetails(float width, float height)
        {
            // Set first because the right panel's height and X, and the task row heights, are read
            // from AnchorBounds.
            AnchorBounds = new Rectangle(0, 0, width, height);

            _width = width;

            _bg = new NineSliceSprite("./Menus/assets/png/" + Assets.specializations.background_main, width, height, 0, 0, 0, 0);
            AddChild(_bg);
            Colorize.Tint(_bg, 0x151B27);

            _rightPanel = new ContainerControl();
            _rightPanel.AnchorBounds = new Rectangle(0, 0, 310f, AnchorBounds.Height);
            AddChild(_rightPanel);

            _bgRightPanel = new NineSliceSprite("./Menus/assets/png/" + Assets.specializations.background_main, 310, AnchorBounds.Height, 0, 0, 0, 0);
            _rightPanel.AddChild(_bgRightPanel);
            Colorize.Tint(_bgRightPanel, 0x303646);

            // Right-aligns the panel: with a width of 1000, X = 1000 - 310 = 690.
            _rightPanel.X = AnchorBounds.Width - _rightPanel.Width;

            _lockImage = new BitmapBase();
            _lockImage.Img = Assets.common.icon_lock;
            _lockImage.Height = 80;
            // Setting Height changes ScaleY, and copying it to ScaleX scales the width by the same
            // factor.
            _lockImage.ScaleX = _lockImage.ScaleY;
            AddChild(_lockImage);
            // Starts hidden; SetContent hides it again on every call.
            _lockImage.Visible = false;
            Colorize.Tint(_lockImage, 0x78FEFE);

            _taskContainer = new Sprite();
            AddChild(_taskContainer);

            // Must run after _rightPanel exists, since it adds the reward container to it, and
            // before the container is placed below the label.
            CreateRewardItem();
            _rewardsLabel = new TextBase();
            _rewardsLabel.Name = "_rewardsLabel";
            _rewardsLabel.Width = 270;
            _rewardsLabel.FontName = "roboto_regular";
            _rewardsLabel.Align = TextFormatAlign.Left;
            _rewardsLabel.FontSize = 35;
            _rewardsLabel.AntiSpillType = AntiSpillType.None;
            _rewardsLabel.Height = _footerHeight;


            _rewardsLabel.Multiline = true;
            _rewardsLabel.Text = "//Completion rewards:";
            _rightPanel.AddChild(_rewardsLabel);
            _rewardsLabel.Y = 10;

            // Centres the label in the panel: 310 * 0.5 - 270 * 0.5 = 20.
            _rewardsLabel.X = _rightPanel.AnchorBounds.Width * 0.5f - _rewardsLabel.Width * 0.5f;

            _rewardContainer.X = _rightPanel.AnchorBounds.Width * 0.5f - _rewardContainer.Width * 0.5f;
            // Places the slots under the label's full fixed height, not under its text.
            _rewardContainer.Y = _rewardsLabel.Y + _rewardsLabel.Height;



            // The task rows are deferred to Init, so _taskList stays null until the first
            // AddedToStage.
            AddedToStage += Init;
        }
        #endregion CONSTRUCTORS
        #region PUBLIC METHODS

        /// <summary>
        /// Unsubscribes first so the rows are built only once, even if the control is added to the
        /// stage again.
        /// </summary>
        private void Init(object sender, EventArgs e)
        {
            AddedToStage -= Init;

            CreateTaskItem();
        }

        /// <summary>
        /// Recomputed on each access by walking up from this control, so it is only found while the
        /// control is attached.
        /// </summary>
        private RootManager _root => DisplayObjectUtilities.GetRoot(this);


        /// <summary>
        /// Null when no root is found; the ?. calls that use it then do nothing.
        /// </summary>
        private MenuInteractions _interactions => _root?.GetBridge<MenuInteractions>();

        public void SetContent(ITodo data, Action<ITodo> onCollectReward, Action<ITodo, int> onCollectTaskReward)
        {
            this.data = data;

            _onCollectReward = onCollectReward;
            _onCollectTaskReward = onCollectTaskReward;

            // Slot i shows reward table entry i when there is one and is hidden otherwise; with
            // two entries, slots 0 and 1 show and slot 2 hides, and entries past the third get no
            // slot.
            for (int i = 0; i < _rewardList.Count(); i++)
            {
                if (i < data.Data.RewardTable.Count())
                {
                    _rewardList.ElementAt(i).Visible = true;
                    _rewardList.ElementAt(i).SetContent(data.Data.RewardTable.ElementAt(i));
                }
                else
                {
                    _rewardList.ElementAt(i).Visible = false;
                }

            }

            _taskContainer.Visible = true;

            _rightPanel.Alpha = 1;

            // Restores the constructor width, so the placement below does not depend on earlier
            // changes to AnchorBounds.
            AnchorBounds = new Rectangle(AnchorBounds.X, AnchorBounds.Y, _width, AnchorBounds.Height);
            _lockImage.Visible = false;
            _bg.Visible = true;

            // Each listed state fills the task rows the same way; a state outside these cases
            // skips SetupTaskItem and leaves the rows as they were.
            switch (data.State)
            {
                case ETodoState.Completed:
                    SetupTaskItem();
                    break;
                case ETodoState.Started: case ETodoState.ProgressUpdated:
                case ETodoState.NotStarted: case ETodoState.New:
                    SetupTaskItem();
                    break;
                case ETodoState.Locked:
                    SetupTaskItem();
                    break;
            }

            _rightPanel.X = AnchorBounds.Width - _rightPanel.Width;
            // Centres the lock image in the right panel and sets it 60 above the bottom: with
            // height 600 and an 80-high image, Y = 600 - 80 - 60 = 460.
            _lockImage.X = _rightPanel.X + _rightPanel.AnchorBounds.Width * 0.5f - _lockImage.Width * 0.5f;
            _lockImage.Y = _rightPanel.AnchorBounds.Height - _lockImage.Height - 60;
        }
        #endregion PUBLIC METHODS

        #region PRIVATE METHODS
        /// <summary>
        /// Builds three reward slots in one container, stacked by their own height plus the
        /// spacing; with slots 50 high they sit at Y 0, 55 and 110.
        /// </summary>
        private void CreateRewardItem()
        {

            _rewardContainer = new Sprite();
            _rewardList = new List<SpecDetailRewards>();

            for (int i = 0; i < 3; i++)
            {

                SpecDetailRewards rewardItem = new SpecDetailRewards();
                _rewardContainer.AddChild(rewardItem);
                rewardItem.Y = i * (rewardItem.Height + _itemsSpacing);

                _rewardList.Add(rewardItem);
            }

            _rightPanel.AddChild(_rewardContainer);

        }

        /// <summary>
        /// Builds the three task rows, each one third of the control height, so with height 600 the
        /// rows sit at Y 0, 200 and 400.
        /// </summary>
        private void CreateTaskItem()
        {
            _taskClaimButton = new List<FancyButton>();

            // Drops earlier tutorial registrations for this menu before the new claim buttons are
            // registered below.
            _interactions?.ClearRegisteredControl(Game.Tutorial.MenusTypes.MENU_SPECIALIZATIONS, null);
            _taskList = new List<SpecTaskItem>();

            float height = AnchorBounds.Height / 3.0f;
            for (int i = 0; i < 3; i++)
            {

                SpecTaskItem taskItem = new SpecTaskItem(height);
                _taskContainer.AddChild(taskItem);
                taskItem.Y = i * taskItem.Height;

                if (i == 2)
                {
                    // The last row has no separator under it.
                    taskItem._separator.Visible = false;
                }

                _taskList.Add(taskItem);

                taskItem.ButtonClaim.Name = i.ToString();
                _taskClaimButton.Add(taskItem.ButtonClaim);
                // The tap is handled on the whole row, and OnClickTask reads the row back from
                // CurrentTarget.
                taskItem.TouchTap += OnClickTask;
            }
            if (_taskClaimButton != null)
            {
                _interactions?.RegisterControl<FancyButton>(Game.Tutorial.MenusTypes.MENU_SPECIALIZATIONS, _taskClaimButton.ToArray());
            }
        }

        /// <summary>
        /// Hides every row, then shows one row per task in enumeration order; with no Progress, all
        /// rows stay hidden.
        /// </summary>
        private void SetupTaskItem()
        {
            for (int i = 0; i < _taskList.Count(); i++)
            {

                _taskList.ElementAt(i).Visible = false;
            }

                if (data.Progress != null)
                {
                    int cnt = 0;
                    foreach (var t in data.Progress.Tasks)
                    {
                        _taskList.ElementAt(cnt).Visible = true;
                        _taskList.ElementAt(cnt).SetContent(t);
                        ++cnt;
                    }

                }
        }

        private void OnCollect()
        {
            _onCollectReward(data);
        }


        /// <summary>
        /// A completed, unclaimed task asks for its reward through the callback with its row index.
        /// An unfinished task goes to its Hint menu, or else to the shop at its AltHint. A
        /// completed, claimed task does nothing.
        /// </summary>
        private void OnClickTask(object sender, TouchEventArgs touchEvent)
        {
            SpecTaskItem taskItem = ((Ixtarex.Engine.UI.Flash.Events.Event)touchEvent).CurrentTarget as SpecTaskItem;

            if (taskItem.Data.IsCompleted && !taskItem.Data.IsClaimed)
            {
                // The row index matches the task's position in data.Progress.Tasks, because
                // SetupTaskItem filled the rows in that order.
                int idx = _taskList.IndexOf(taskItem);
                _onCollectTaskReward(data, idx);
            }
            else if (!taskItem.Data.IsCompleted)
            {
                if (taskItem.Data.Hint != null)
                {
                    // Stage is read before the menus above the HUD are popped, since popping may
                    // take this control off the stage.
                    var stage = this.Stage;

                    (_root.MenuStack).PopAllAbove(typeof(UserInterface.Menus.HUD.HUD));
                    Redirector.Redirect(taskItem.Data.Hint.Data.MenuID, taskItem.Data.Hint, stage, false);
                }
                else if (taskItem.Data.AltHint != null)
                {
                    // Back to the HUD, then the shop menu opens at the hinted menu type and item.
                    (_root.MenuStack).PopAllAbove(typeof(UserInterface.Menus.HUD.HUD));
                    _root.MenuStack.Push(typeof(UserInterface.Menus.Shop.ShopMenu), new UserInterface.Menus.Shop.ShopMenuArg { tabID = taskItem.Data.AltHint.MenuTypeID, buildingID = taskItem.Data.AltHint.Id });
                }
            }
        }

        /// <summary>
        /// Builds a claim button from the green asset. The middle state is tinted grey at 0.75, and
        /// a centred, localized label fills the whole button.
        /// </summary>
        private FancyButton CreateCollectButton(float width, float height, int fontSize = 22)
        {
            BitmapBase bg = new BitmapBase(Assets.specializations.btn_green);
            bg.Name = "Bg";
            bg.Width = width;
            bg.Height = height;

            BitmapBase bgEnabled = new BitmapBase(Assets.specializations.btn_green);
            Colorize.Tint(bgEnabled, 0x8E9197, .75f);
            bgEnabled.Width = width;
            bgEnabled.Height = height;

            // The first and third state backgrounds are the same bitmap object.
            FancyButton collectButton = new FancyButton(bg.Width, bg.Height, bg, bgEnabled, bg);

            Textfield btnText = new Textfield();
            btnText.FontName = "rajdhani_semibold";
            btnText.TextColor = 0x3A3532;
            btnText.Name = "buttonText";
            btnText.Align = TextFormatAlign.Center;
            btnText.VAlign = TextFormatVAlign.Middle;
            btnText.FontSize = fontSize;
            // The text field matches the button size, so centre and middle alignment centre the
            // label on the whole button.
            btnText.Width = collectButton.AnchorBounds.Width;
            btnText.Height = collectButton.AnchorBounds.Height;

            btnText.Text = "menu.CLAIM".LocString();
            collectButton.AddChild(btnText);

            return collectButton;
        }

        #endregion PRIVATE METHODS


        /// <summary>
        /// A nonzero level is passed to the base class with one level less. At level 0 the token
        /// picks the field, and an unknown token throws FastAccessException. Tokens 15 and 16 are
        /// accepted and ignored, because _root and _interactions are computed properties with no
        /// backing field.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0) base.SetFastValueAtLevel(token, level-1, value);
            else switch (token)
            {
            case 15: break;


            case 16: break;
case 1:  _bg = (NineSliceSprite) value; break;
case 2:  _bgRightPanel = (NineSliceSprite) value; break;
case 3:  _rewardsLabel = (TextBase) value; break;
case 4:  _rightPanel = (ContainerControl) value; break;
case 5:  _taskList = (List<SpecTaskItem>) value; break;
case 6:  _rewardList = (List<SpecDetailRewards>) value; break;
case 7:  _taskClaimButton = (List<FancyButton>) value; break;
case 8:  _taskContainer = (Sprite) value; break;
case 9:  _lockImage = (BitmapBase) value; break;
case 10:  _rewardContainer = (Sprite) value; break;
case 11:  _onCollectReward = (Action<ITodo>) value; break;
case 12:  _onCollectTaskReward = (Action<ITodo, int>) value; break;
case 13:  _width = (float) value; break;
case 14:  data = (ITodo) value; break;
 default: throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Mirrors SetFastValue. Tokens 15 and 16 return _root and _interactions computed at the
        /// time of the call.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            object returnValue;

            if (level != 0) returnValue = base.GetFastValueAtLevel(token, level-1);
            else switch (token)
            {
            case 1: returnValue = _bg;
 break;
case 2: returnValue = _bgRightPanel;
 break;
case 3: returnValue = _rewardsLabel;
 break;
case 4: returnValue = _rightPanel;
 break;
case 5: returnValue = _taskList;
 break;
case 6: returnValue = _rewardList;
 break;
case 7: returnValue = _taskClaimButton;
 break;
case 8: returnValue = _taskContainer;
 break;
case 9: returnValue = _lockImage;
 break;
case 10: returnValue = _rewardContainer;
 break;
case 11: returnValue = _onCollectReward;
 break;
case 12: returnValue = _onCollectTaskReward;
 break;
case 13: returnValue = _width;
 break;
case 14: returnValue = data;
 break;
case 15: returnValue = _root;
 break;
case 16: returnValue = _interactions;
 break;
 default: throw new FastAccessException(token);
            }

            return returnValue;
        }


        /// <summary>
        /// Built on the first call to the method below and kept for the process, mapping each field
        /// or property name of this class to its token.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Synchronized on a static method locks on the type, so two threads cannot both build the
        /// map.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static new int GetSpecializationDetailsFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>(16) {

                    [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Specializations.SpecializationDetails", "_bg")] = 0x10000001
,[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Specializations.SpecializationDetails", "_bgRightPanel")] = 0x10000002
,[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Specializations.SpecializationDetails", "_rewardsLabel")] = 0x10000003
,[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Specializations.SpecializationDetails", "_rightPanel")] = 0x10000004
,[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Specializations.SpecializationDetails", "_taskList")] = 0x10000005
,[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Specializations.SpecializationDetails", "_rewardList")] = 0x10000006
,[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Specializations.SpecializationDetails", "_taskClaimButton")] = 0x10000007
,[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Specializations.SpecializationDetails", "_taskContainer")] = 0x10000008
,[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Specializations.SpecializationDetails", "_lockImage")] = 0x10000009
,[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Specializations.SpecializationDetails", "_rewardContainer")] = 0x1000000a
,[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Specializations.SpecializationDetails", "_onCollectReward")] = 0x1000000b
,[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Specializations.SpecializationDetails", "_onCollectTaskReward")] = 0x1000000c
,[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Specializations.SpecializationDetails", "_width")] = 0x1000000d
,[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Specializations.SpecializationDetails", "data")] = 0x1000000e
,[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Specializations.SpecializationDetails", "_root")] = 0x1000000f
,[new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Specializations.SpecializationDetails", "_interactions")] = 0x10000010
};

            int token;

            // A name not in this map is looked up at the Control level with level + 1. A name
            // found here gets the level shifted into bits 24 and up of its token.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                token = Control.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                token |= level << 24;

            return token;
        }
    }
}
