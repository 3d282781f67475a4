/*
 * Shows a horizontally scrolling achievements menu in which each entry of the economy groups table
 * becomes an AchievementGroupInfo row, drawn by an AchievementGroupView. Init builds the window,
 * background, character panel and scrolling list. OnPush loads one image per group, takes the
 * progression component from the push parameter and calls Refresh(true). On first show, unseen
 * unlocked groups are walked one at a time: scroll to the group, play its unlock animation, mark
 * it seen, move on. Input stays off until none remain. Claiming a reward locks input until the
 * item's collect animation ends and then refreshes. The character panel follows the list at half
 * its scroll position and hides while a dialog popup is current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.VSS;
using EngineOnline.Engine;
using Game.Data.Generic.Extensions;
using Game.Utils;
using UserInterface.Bridges;
using UserInterface.Controls;

namespace UserInterface.Menus.Achievements
{
  public class AchievementsMenu : MenuBase
  {

    private UserInterface.Widgets.FlatGrey.TopBarWindow _window;
    private Ixtarex.Engine.UI.Flash.Display.Sprite _charContainer;
    private Ixtarex.Engine.UI.Sprites.RectangleSprite _blocker;
    /// <summary>
    /// Negative horizontal spacing makes neighbouring group views overlap by 180 units in the list
    /// layout.
    /// </summary>
    private float _itemsSpacing = -180f;
    private Ixtarex.Engine.UI.Animation.Tween _charContainernAnim;
    private UserInterface.Controls.BitmapBase _charImage;
    private UserInterface.Controls.BitmapBase _bgImage;
    private Ixtarex.Engine.UI.Controls.ScrollingList _achievementGroupListView;
    private AchievementView _currentItem;
    private Game.Components.PlayerProfile.PlayerProgressionComponent _progressionComponent;
    private System.Collections.Generic.IEnumerable<Game.Components.PlayerProfile.PlayerProgressionComponent.IAchievement> _achivementsList;
    private System.Collections.Generic.List<AchievementGroupInfo> _achivementsGroupInfoList;
    private UserInterface.Bridges.PlayerProfile.PlayerProfileBridge _playerBridgeInstance;
    private int _playerLevel;
    /// <summary>
    /// Index into _achivementsGroupInfoList of the group whose unlock animation is playing or
    /// queued next; stays -1 until Refresh(true) finds an unseen unlocked group.
    /// </summary>
    private int _currentUnlock = -1;
    /// <summary>
    /// Group images keyed by the group's Index, filled in OnPush and handed to each view through
    /// GetImageByIndex.
    /// </summary>
    private System.Collections.Generic.Dictionary<int, UserInterface.Controls.BitmapBase> _imageDict;
    private UserInterface.Widgets.FancyButton _GPGSButton;
    private UserInterface.Controls.TextBase _GPGSText;
    private Game.Social.GameSocialComponent _social;
    private UserInterface.Bridges.MenuInteractions Interactions => Root?.GetBridge<MenuInteractions>();

    public AchievementsMenu()
    {
      IsKeepingBelowVisible = true;
    }

    protected override void Init()
    {
      base.Init();
      _imageDict = new System.Collections.Generic.Dictionary<int, UserInterface.Controls.BitmapBase>();
      Ixtarex.Engine.UI.Flash.Geom.Rectangle localViewport = LocalViewport;
      _blocker = new Ixtarex.Engine.UI.Sprites.RectangleSprite(localViewport, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1f);
      // The alpha is tiny but not zero, so this full-viewport blocker is practically invisible;
      // its TouchTap, hooked in RegisterBaseListeners, pops the menu.
      _blocker.Alpha = 9.999999974752427E-07f;
      AddChild(_blocker);
      Ixtarex.Engine.UI.Controls.ContainerControl menuContent = new Ixtarex.Engine.UI.Controls.ContainerControl();
      // The content area starts below the HUD top bar: its height is reduced and its Y is offset
      // by the same topBarHeight.
      menuContent.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, localViewport.Width, localViewport.Height - UserInterface.Menus.HUD.HUD.topBarHeight);
      menuContent.X = localViewport.X;
      menuContent.Y = localViewport.Y + UserInterface.Menus.HUD.HUD.topBarHeight;
      menuContent.MouseEnabled = false;
      AddChild(menuContent);
      Ixtarex.Engine.Vector2 size = UserInterface.Utilities.MenuUtils.GetMenuSize(localViewport);
      _window = new UserInterface.Widgets.FlatGrey.TopBarWindow(size.X, size.Y, (("menu.ACHIEVEMENTS").LocString()), UserInterface.Widgets.FlatGrey.TopBarWindow.Style.LargeMenu);
      _window.AnchorReference = Ixtarex.Engine.UI.Layout.AnchorReference.Parent;
      _window.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Center;
      _window.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.Center;
      menuContent.AddChild(_window);
      _bgImage = new UserInterface.Controls.BitmapBase();
      _bgImage.Img = UserInterface.Assets.achievements.bg_city_tile;
      _bgImage.Width = 1920f;
      _bgImage.Height = 920f;
      _bgImage.Y = -60f;
      _window.content.AddChild(_bgImage);
      // One rectangle the size of the window content serves as the mask for both the background
      // and the character container.
      Ixtarex.Engine.UI.Flash.Display.Sprite maskClip = UserInterface.Utilities.Draw.DrawRectangle(_window.content.AnchorBounds, 0, null);
      _window.content.AddChild(maskClip);
      _bgImage.Mask = maskClip;
      _charContainer = new Ixtarex.Engine.UI.Flash.Display.Sprite();
      _charImage = new UserInterface.Controls.BitmapBase();
      _charImage.Img = UserInterface.Assets.tutorial.menuchar_gwen;
      _charContainer.AddChild(_charImage);
      _charContainer.Y = -26f;
      // The character is sized to the content height plus 36, and ScaleX then copies ScaleY so the
      // image keeps its aspect ratio.
      _charImage.Height = _window.content.AnchorBounds.Height + 36f;
      _charImage.ScaleX = _charImage.ScaleY;
      _charContainer.Mask = maskClip;
      _GPGSButton = UserInterface.Utilities.MenuUtils.CreateNineSliceButton(450f, 100f, "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_green, "G.Play Achievements", 40, 0x3A3532, Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center, ((UserInterface.Assets.common.btn_achievement)), 20f, 0f, 50, true);
      // The button sits 35 units above the bottom of the character container and is centred on the
      // character image's width.
      _GPGSButton.Y = _charContainer.Y + _charContainer.Height - _GPGSButton.Height - 35;
      _GPGSButton.X = (_charImage.Width - _GPGSButton.Width) / 2f;
      // Hidden and disabled by default; only the Android branch below reveals it.
      _GPGSButton.interactable = false;
      _GPGSButton.Visible = false;
      _GPGSButton.onClick += ShowGPGSMenu;
      _charContainer.AddChild(_GPGSButton);
      _GPGSText = new UserInterface.Controls.TextBase();
      _GPGSText.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center;
      _GPGSText.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Center;
      _GPGSText.TextFilter = UserInterface.Config.Constants.TextFilters.BlackShadow;
      _GPGSText.Name = "GPGSRequirement";
      _GPGSText.FontSize = 30;
      _GPGSText.Width = 400;
      _GPGSText.Multiline = true;
      _GPGSText.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
      _GPGSText.X = (_charContainer.Width - _GPGSText.Width) / 2f;
      _GPGSText.Y = _GPGSButton.Y + 5;
      _GPGSText.HtmlText = ("menu.GPGS_REQUIREMENT").LocString();
      _GPGSText.Visible = false;
      _charContainer.AddChild(_GPGSText);
      var achievement = Stage.World.GetAuthentication().FedId;
      // On Android with a valid federated id, the button is shown but can be tapped only when
      // connected to Google Play Games; otherwise the requirement text is shown, placed 5 units
      // below the button's top.
      if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android && achievement.IsValid)
      {
        _social = Root.Stage.World.GetSocial().GetUserComponent<Game.Social.GameSocialComponent>(achievement);
        var isConnectedToGooglePlayGames = _social.ConnectedToGooglePlayGames();
        _GPGSButton.interactable = isConnectedToGooglePlayGames;
        _GPGSButton.Visible = true;
        _GPGSText.Visible = !isConnectedToGooglePlayGames;
      }

      // The list starts 20 units before the right edge of the character image. Example: content
      // width 1800 and image width 620 give spacePos 600, so the inner bounds are 1200 wide and
      // the outer bounds span from -1200 to 1800, letting items scroll under the character area.
      var spacePos = (_charImage.Width - 20);
      var itemlayout = new Ixtarex.Engine.UI.Layout.HorizontalLayout
      {
        HSpacing = _itemsSpacing,
        HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Left,
        VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.Top
      };

      var viewsRect = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _window.content.AnchorBounds.Width - spacePos, _window.content.AnchorBounds.Height);
      var outBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(-spacePos * 2, 0, _window.content.AnchorBounds.Width + spacePos * 2, _window.content.AnchorBounds.Height);

      // wrap a view around list
      var OuterBoundsView = new Ixtarex.Engine.UI.Sprites.RectangleSprite(new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height), Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1f);
      // The mask sprite takes no input, so touches reach the list instead.
      OuterBoundsView.MouseEnabled = OuterBoundsView.MouseChildren = false;

      _achievementGroupListView = new Ixtarex.Engine.UI.Controls.ScrollingList(typeof(AchievementGroupView))
      {
        Layout = itemlayout,
        InnerBounds = viewsRect,
        OuterBounds = outBounds,
        Mask = OuterBoundsView
      };
      _achievementGroupListView.X = spacePos;
      _achievementGroupListView.Y = 43f;
      // Move drives the character parallax, and ItemData fills each view the list displays.
      _achievementGroupListView.Move += OnListMove;

      _achievementGroupListView.ItemData += OnItemData;

      _window.content.AddChild(OuterBoundsView);
      _window.content.AddChild(_achievementGroupListView);
      _window.closeButton.TouchTap += OnClose;

      // Added last so the character panel draws above the list.
      _window.content.AddChild(_charContainer);
    }


    private void ShowGPGSMenu()
    {
      // _social is set only on the Android branch of Init, so elsewhere a tap does nothing.
      _social?.ShowAchievement();
    }

    private void OnListMove(object sender, Ixtarex.Engine.UI.Input.MoveEventArgs e)
    {
      // The character moves at half the list position; a list Position of -400 puts it at X -200.
      _charContainer.X = _achievementGroupListView.Position * 0.5f;
    }

    private void OnClose(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
    {
      MenuStack.Pop();
    }

    protected override void OnPush(object sender, Ixtarex.Engine.UI.Controls.MenuEventArgs e)
    {
      base.OnPush(sender, e);

      // One image per group, keyed by the group's Index; Dictionary.Add throws if that key is
      // already present.
      for (int i = 0; i < Game.Data.Economy.Achievements.GroupsTable.Count(); i++)
      {
        var img = new UserInterface.Controls.BitmapBase();
        img.Img = Game.Data.Economy.Achievements.GroupsTable.ElementAt(i).UnlockBuilding.DraggableShopImagePath;
        img.X = 104.49045f;
        img.Y = 231.71213f;
        _imageDict.Add(Game.Data.Economy.Achievements.GroupsTable.ElementAt(i).Index, img);
      }

      _achivementsGroupInfoList = new System.Collections.Generic.List<AchievementGroupInfo>();

      _playerBridgeInstance = Root.GetBridge<UserInterface.Bridges.PlayerProfile.PlayerProfileBridge>();

      // The push parameter must be a PlayerProgressionComponent; with anything else, as yields
      // null and the next line throws.
      _progressionComponent = e.Param as Game.Components.PlayerProfile.PlayerProgressionComponent;
      _achivementsList = _progressionComponent.Achievements;
      // Refresh runs after the bridge and component are set, because it returns early without the
      // bridge.
      Refresh(true);
      Interactions?.StateChanged(Game.Tutorial.MenusTypes.AchievementsMenu, MenuInteractions.MenuStates.Shown);
    }

    private UserInterface.Controls.BitmapBase GetImageByIndex(int index)
    {
      return _imageDict[index];
    }

    protected override void RegisterBaseListeners()
    {
      base.RegisterBaseListeners();
      Root.PopupManager.OnPopupQueueChange += OnPopupQueueChange;
      Root.PopupManager.OnPopupPostShown += OnPopupShown;
      _blocker.TouchTap += CloseWindow;
    }

    protected override void UnregisterBaseListeners()
    {
      base.UnregisterBaseListeners();
      UserInterface.Managers.RootManager root = Root;
      if (root != null)
      {
        root.PopupManager.OnPopupQueueChange -= OnPopupQueueChange;
        root.PopupManager.OnPopupPostShown -= OnPopupShown;
      }
      _blocker.TouchTap -= CloseWindow;
    }

    private void CloseWindow(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
    {
      MenuStack.Pop();
    }

    private void OnPopupQueueChange()
    {
      RefreshGwen();
    }

    private void OnPopupShown(UserInterface.Popups.PopupData data)
    {
      RefreshGwen();
    }

    private void RefreshGwen()
    {
      // While a DialogPopup is current the character is hidden; with no popup or any other kind,
      // the character is faded in from alpha 0 to 1 over 420 with a quartic ease-out.
      if (Root.PopupManager.CurrentPopup != null && Root.PopupManager.CurrentPopup is UserInterface.Popups.DialogPopup)
      {
        _charContainer.Visible = false;
      }
      else
      {
        _charContainer.Visible = true;
        _charContainer.Alpha = 0;
        _charContainernAnim = Ixtarex.Engine.UI.Animation.Tween.To(_charContainer, 420f, new Ixtarex.Engine.UI.Animation.TweenProperties(new { Alpha = 1f }, 0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut), null);
      }
    }

    protected override void OnPop(object sender, System.EventArgs e)
    {
      base.OnPop(sender, e);
      // OnMoveEnd can still be hooked if the menu is popped in the middle of the unlock sequence;
      // unhooking it and stopping the list keeps StartAnimUnlock from running after the menu has
      // left.
      _achievementGroupListView.MoveEnd -= OnMoveEnd;
      _achievementGroupListView.StopMoving();
      if (_progressionComponent != null)
      {
        _progressionComponent.OnAchievementsChanged -= OnChange;
      }
      if (_playerBridgeInstance != null)
      {
        _playerBridgeInstance = null;
      }
      Interactions?.StateChanged(Game.Tutorial.MenusTypes.AchievementsMenu, MenuInteractions.MenuStates.Hidden);
      // Disposes the bitmap data of the group images, checking each level of the chain for null
      // first.
      for (int i = 0; i < _imageDict.Count; i++)
      {
        if (_imageDict[i] != null)
        {
          if (_imageDict[i].Bitmap != null)
          {
            if (_imageDict[i].Bitmap.BitmapData != null)
            {
              _imageDict[i].Bitmap.BitmapData.Dispose();
            }
          }
        }
      }
    }
    private void OnChange()
    {
      // Keeps the scroll position across the rebuild.
      var previusPos = _achievementGroupListView.Position;
      Refresh(false);
      _achievementGroupListView.Position = previusPos;
    }

    private void Refresh(bool fromInit = false)
    {
      // Before OnPush sets the bridge, or after OnPop clears it, nothing is rebuilt.
      if (_playerBridgeInstance == null)
      {
        return;
      }

      _achivementsGroupInfoList.Clear();

      _playerLevel = _playerBridgeInstance.GetPlayerInfos().PlayerLevel;

      _achivementsList = _progressionComponent.Achievements;


      var canAck = false;

      // For each group: achievements are filtered by group ID; Seen means all are seen (true for
      // an empty group); Claimable means any task is completed and unclaimed; Locked comes from
      // IsUnlocked. Any unlocked, unseen group sets canAck, which holds back the Ready state.
      foreach (var group in Game.Data.Economy.Achievements.GroupsTable)
      {
        var data = new AchievementGroupInfo();

        var achievementsGroup = _achivementsList.Where(a => a.Data.Group.ID == group.ID).ToList();

        data.Data = group;
        data.AchievementList = achievementsGroup;
        data.Seen = IsSeen(achievementsGroup);
        data.Claimable = IsClaimable(achievementsGroup);
        data.Locked = !group.IsUnlocked(Stage.World);
        if (!data.Seen && !data.Locked)
        {
          canAck = true;
        }

        _achivementsGroupInfoList.Add(data);
      }

      var previusPos = _achievementGroupListView.Position;

      int showUnlock = GetIndexOfLastUnseenAchievement();

      _achievementGroupListView.ItemCount = _achivementsGroupInfoList.Count();
      // On first show with an unseen unlocked group, input is turned off and the list is sent to
      // it. For indices 0 to 2 the animation starts at once; for later ones it waits for MoveEnd,
      // which is hooked before Value is set. Example: seen flags [true, false, …] give showUnlock
      // 1 and an immediate start. Without unseen groups, the list jumps to the last claimable
      // group, or else keeps its position.
      if (fromInit)
      {
        if (showUnlock != -1)
        {
          _currentUnlock = showUnlock;

          if (showUnlock < 3)
          {
            StartAnimUnlock();
          }
          else
          {
            _achievementGroupListView.MoveEnd += OnMoveEnd;
          }
          _achievementGroupListView.MouseEnabled = _achievementGroupListView.MouseChildren = false;
          _achievementGroupListView.Value = showUnlock;
        }
        else
        {
          var index = GetIndexOfLastClaimableAchievement();

          if (index != -1)
          {
            _achievementGroupListView.Value = index;
          }
          else
          {
            _achievementGroupListView.Position = previusPos;
            _charContainer.X = _achievementGroupListView.Position * 0.5f;
          }
        }
      }
      else
      {
        _achievementGroupListView.Position = previusPos;
        _charContainer.X = _achievementGroupListView.Position * 0.5f;
      }

      // Ready is reported here only when no unlocked group is unseen; otherwise OnAnimDone reports
      // it after the last unlock animation.
      if (!canAck)
      {
        Interactions?.StateChanged(Game.Tutorial.MenusTypes.AchievementsMenu, MenuInteractions.MenuStates.Ready);
      }
    }

    void OnMoveEnd(object sender, Ixtarex.Engine.UI.Input.MoveEventArgs e)
    {
      // Unhooked first, so the handler runs once for each scroll it was hooked for.
      _achievementGroupListView.MoveEnd -= OnMoveEnd;
      StartAnimUnlock();
    }

    private void StartAnimUnlock()
    {
      Stage.World.GetGlobalComponent<Ixtarex.VSS.AudioGlobalActorComponent>()?.StartAction("Play_sfx_ui_achievement_unlock");
      // The animation plays and OnAnimDone is hooked only when a displayed AchievementGroupView
      // exists for _currentUnlock.
      var item = _achievementGroupListView.GetItemByDataIndex(_currentUnlock) as AchievementGroupView;
      if (item != null)
      {
        item.StartUnlockAnim();
        item.OnAnimDone += OnAnimDone;
      }
    }

    void OnAnimDone(AchievementGroupView item)
    {
      item.OnAnimDone -= OnAnimDone;
      // Only the local info row is marked seen. With no unseen group left, input comes back,
      // Refresh(false) rebuilds the rows and Ready is reported; otherwise the list scrolls to the
      // next group, and OnMoveEnd starts its animation.
      var detail = _achivementsGroupInfoList[_currentUnlock];
      detail.Seen = true;
      var index = GetIndexOfLastUnseenAchievement();
      if (index == -1)
      {
        _achievementGroupListView.MouseChildren = _achievementGroupListView.MouseEnabled = true;
        Refresh(false);
        Interactions?.StateChanged(Game.Tutorial.MenusTypes.AchievementsMenu, MenuInteractions.MenuStates.Ready);
      }
      else
      {
        _currentUnlock = index;
        _achievementGroupListView.MoveEnd += OnMoveEnd;
        _achievementGroupListView.Value = index;
      }
    }

    /// <summary>
    /// Scans from the first group and returns the lowest unlocked, unseen index, or -1. Example:
    /// [locked and unseen, seen, unseen] returns 2.
    /// </summary>
    private int GetIndexOfLastUnseenAchievement()
    {
      for (int i = 0; i < _achivementsGroupInfoList.Count(); i++)
      {
        if (_achivementsGroupInfoList.ElementAt(i).Locked)
        {
          continue;
        }
        if (!_achivementsGroupInfoList.ElementAt(i).Seen)
        {
          return i;
        }
      }
      return -1;
    }

    /// <summary>
    /// Scans from the end and returns the highest index that is unlocked and claimable, or -1.
    /// </summary>
    private int GetIndexOfLastClaimableAchievement()
    {
      for (int i = (_achivementsGroupInfoList.Count() - 1); i >= 0; i--)
      {
        if (_achivementsGroupInfoList.ElementAt(i).Locked || !_achivementsGroupInfoList.ElementAt(i).Claimable)
        {
          continue;
        }
        return i;
      }
      return -1;
    }

    private void OnItemData(object sender, Ixtarex.Engine.UI.Controls.ListViewItemEventArgs e)
    {
      var achievementGroupItem = e.DisplayItem as AchievementGroupView;
      var achievementGroupData = _achivementsGroupInfoList[e.ItemIndex];

      // Removing before adding means a reused view ends up with exactly one subscription.
      achievementGroupItem.OnWidthChange -= OnItemWidthChange;
      achievementGroupItem.OnWidthChange += OnItemWidthChange;

      // Passes ClaimAchievements as the claim callback, along with the level read in Refresh, the
      // group row, the progression component and the image for this item index.
      achievementGroupItem.SetContent(ClaimAchievements, _playerLevel, achievementGroupData, _progressionComponent, GetImageByIndex(e.ItemIndex));

      // The size is updated after SetContent so layout uses the new content; later width changes
      // come through OnItemWidthChange.
      _achievementGroupListView.UpdateItemSize(achievementGroupItem);
    }

    private void OnItemWidthChange(AchievementGroupView item)
    {
      _achievementGroupListView.UpdateItemSize(item);
    }

    private bool IsSeen(System.Collections.Generic.List<Game.Components.PlayerProfile.PlayerProgressionComponent.IAchievement> achievementsList)
    {
      // An empty list returns true.
      for (int i = 0; i < achievementsList.Count(); i++)
      {
        if (!achievementsList.ElementAt(i).Seen)
        {
          return false;
        }
      }

      return true;
    }

    private bool IsClaimable(System.Collections.Generic.List<Game.Components.PlayerProfile.PlayerProgressionComponent.IAchievement> achievementsList)
    {
      // True as soon as any achievement has a completed, unclaimed task; an empty list or no such
      // task returns false.
      for (int j = 0; j < achievementsList.Count; j++)
      {
        for (int i = 0; i < achievementsList[j].Tasks.Count(); i++)
        {
          if (achievementsList[j].Tasks.ElementAt(i).IsCompleted && !achievementsList[j].Tasks.ElementAt(i).IsClaimed)
          {
            return true;
          }
        }
      }
      return false;
    }

    private void TRACK_ClaimAchievements(AchievementView currentItem, Game.Components.PlayerProfile.PlayerProgressionComponent.IAchievement achievement)
    {

    }

    /// <summary>
    /// Stores the tapped view and hooks its OnAnimOver, disables input on the whole menu, collects
    /// the rewards and reports ButtonPressed. Input comes back only in CollectAnimOver.
    /// </summary>
    private void ClaimAchievements(AchievementView currentItem, Game.Components.PlayerProfile.PlayerProgressionComponent.IAchievement achievement)
    {
      TRACK_ClaimAchievements(currentItem, achievement);

      _currentItem = currentItem;
      _currentItem.OnAnimOver += CollectAnimOver;

      MouseChildren = MouseEnabled = false;
      _progressionComponent?.CollectAchievementTaskRewards(achievement);
      Interactions?.StateChanged(Game.Tutorial.MenusTypes.AchievementsMenu, MenuInteractions.MenuStates.ButtonPressed);
    }

    private void CollectAnimOver(AchievementView item, Game.Components.PlayerProfile.PlayerProgressionComponent.IAchievement data)
    {
      // Unhooks before refreshing; Refresh() defaults to fromInit false, which keeps the current
      // scroll position.
      _currentItem.OnAnimOver -= CollectAnimOver;
      MouseChildren = MouseEnabled = true;
      Refresh();
    }

  }

}
