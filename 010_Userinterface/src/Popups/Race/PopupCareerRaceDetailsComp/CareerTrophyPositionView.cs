/*
 * Builds a fixed-size trophy card that shows one trophy tier's goal for a career race. The card
 * has a trophy image above a skewed footer, a one-line label inside the footer, and a checkmark
 * that stays hidden until the tier is earned. SetContent first runs SetMode, which picks a
 * localization key prefix from the racing mode and tier and stores it in _prefix. It then writes
 * the goal time through SetText, which reads that prefix. If the player's race progress shows the
 * tier earned, the image swaps and the checkmark appears. The IFastAccess members expose the five
 * fields by numeric token and pass other levels to the base container.
 */
using Game;
using Game.Components.Gameplay;
using static Game.Components.Gameplay.MiniGames.racing.RacingProgression;
using Game.Data;
using Game.Data.Generic;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Popups.Race.PopupCareerRaceDetailsComp
{
  internal class CareerTrophyPositionView : ContainerControl, IFastAccess
  {
    private SkewedMask _footerBg;
    private BitmapBase _trophyImg;
    private TextBase _positionLabel;
    private string _prefix;
    private BitmapBase _checkmarkIcon;
    /// <summary>
    /// Built lazily by GetCareerTrophyPositionViewFastToken and shared by all instances; it maps
    /// type-and-field keys to tokens 1 to 5.
    /// </summary>
    private static Dictionary<FastTokenKey, int> __FastAccessMap;

    public CareerTrophyPositionView() => this.Init();

    private void Init()
    {
      // All layout below derives from this 286 by 402 box: the footer sits at the bottom, the
      // trophy above it, and the label and checkmark inside it.
      this.AnchorBounds = new Rectangle(0.0f, 0.0f, 286f, 402f);
      this._footerBg = new SkewedMask(this.AnchorBounds.Width, 85f, 20f, false, 335156U, false, 0, 335156U);
      // Pins the footer to the bottom edge; with its requested height of 85 this gives Y = 402 -
      // 85 = 317.
      this._footerBg.Y = this.AnchorBounds.Height - this._footerBg.Height;
      this.AddChild((DisplayObject) this._footerBg);
      this._trophyImg = new BitmapBase("Menus/assets/png/" + Assets.tle.icon_trophy, false, 50f, 50f);
      this._trophyImg.Height = 115f;
      // Setting Height changes only the vertical scale; copying that scale to ScaleX keeps the
      // image's proportions.
      this._trophyImg.ScaleX = this._trophyImg.ScaleY;
      this._trophyImg.X = (float) (this.AnchorBounds.Width * 0.5 - this._trophyImg.Width * 0.5);
      // Raises the trophy by 90% of its 115 height, so with footer Y 317 it sits at 213.5 and its
      // lowest 11.5 units overlap the footer; it is added after the footer, so it draws over that
      // overlap.
      this._trophyImg.Y = this._footerBg.Y - this._trophyImg.Height * 0.9f;
      this.AddChild((DisplayObject) this._trophyImg);
      this._positionLabel = new TextBase();
      this._positionLabel.Name = "_amountTrophyLabel";
      this._positionLabel.FontSize = 35;
      this._positionLabel.Width = this._footerBg.Width;
      this._positionLabel.Height = this._footerBg.Height;
      this._positionLabel.FontName = "rajdhani_semibold";
      this._positionLabel.TextColor = 12120575U;
      this._positionLabel.Filters = TextColors.LightBlueShadow;
      this._positionLabel.Align = TextFormatAlign.CENTER;
      this._positionLabel.VAlign = TextFormatVAlign.MIDDLE;
      this._positionLabel.Multiline = false;
      this._positionLabel.MouseEnabled = false;
      // Placeholder text that remains if SetContent never runs or the race has no trophy
      // conditions.
      this._positionLabel.Text = "FINISH 1ST";
      // The label spans the footer's full width and height and uses center and middle alignment,
      // so the text is centered in the footer.
      this._positionLabel.Y = this._footerBg.Y;
      this.AddChild((DisplayObject) this._positionLabel);
      this._checkmarkIcon = new BitmapBase("Menus/assets/png/" + Assets.common.checkmark, false, 50f, 50f);
      this._checkmarkIcon.Height = 60f;
      this._checkmarkIcon.ScaleX = this._checkmarkIcon.ScaleY;
      this._checkmarkIcon.X = 10f;
      // Centers the 60-high icon in the footer: 317 + (42.5 - 30) = 329.5.
      this._checkmarkIcon.Y = this._footerBg.Y + (float) (this._footerBg.Height * 0.5 - this._checkmarkIcon.Height * 0.5);
      // Stays hidden until SetContent finds the tier earned.
      this._checkmarkIcon.Visible = false;
      this.AddChild((DisplayObject) this._checkmarkIcon);
    }

    public void SetContent(
      RaceChapter chapter,
      Game.Data.Race race,
      RaceProg.RaceTrophy trophy)
    {
      // This must come first, because SetText and the prefix checks below read the _prefix that
      // SetMode sets.
      this.SetMode(race.RacingMode, trophy);
      // Null when the chapter has no progression or the race index has no entry; isEarned then
      // stays false.
      RaceProg raceProgress = GameExt.GetRacingProgression(GameDll.World).GetRaceProgression(chapter)?.GetRaceProgress(((BaseData) race).Index);
      bool isEarned = false;
      // Without trophy conditions the label keeps its previous text and no tier can count as
      // earned.
      if (race.ListTrophyConditions != null)
      {
        switch (trophy)
        {
          case RaceProg.RaceTrophy.Bronze:
            // The condition is a number of seconds turned into a timer string; when a prefix is
            // set, SetText inserts it into the localized goal text.
            this.SetText(TextUtilities.GetMachineTimer(Time.FromSeconds(race.ListTrophyConditions.Bronze), TextUtilities.TimeType.Days, false));
            // For modes without a goal prefix, this replaces the formatted time that SetText just
            // wrote with the fixed finish-position text.
            if (this._prefix == "")
              this._positionLabel.Text = "FINISH 3RD";
            isEarned = raceProgress?.HasBronze ?? false;
            break;
          case RaceProg.RaceTrophy.Silver:
            this.SetText(TextUtilities.GetMachineTimer(Time.FromSeconds(race.ListTrophyConditions.Silver), TextUtilities.TimeType.Days, false));
            if (this._prefix == "")
              this._positionLabel.Text = "FINISH 2ND";
            isEarned = raceProgress?.HasSilver ?? false;
            break;
          case RaceProg.RaceTrophy.Gold:
            this.SetText(TextUtilities.GetMachineTimer(Time.FromSeconds(race.ListTrophyConditions.Gold), TextUtilities.TimeType.Days, false));
            if (this._prefix == "")
              this._positionLabel.Text = "FINISH 1ST";
            isEarned = raceProgress?.HasGold ?? false;
            break;
        }
      }
      // Unearned tiers keep the default trophy image and the hidden checkmark.
      if (!isEarned)
        return;
      // Every earned tier, whatever its grade, switches to the same gold image.
      this._trophyImg.Img = "Menus/assets/png/" + Assets.tle.img_trophy_gold;
      // Re-applies the height and proportional scale so the new image fills the same 115-high
      // slot.
      this._trophyImg.Height = 115f;
      this._trophyImg.ScaleX = this._trophyImg.ScaleY;
      this._checkmarkIcon.Visible = true;
    }

    public void SetMode(RacingMode raceMode, RaceProg.RaceTrophy trophy)
    {
      // Overrides the label color set in Init on every call.
      this._positionLabel.TextColor = 9036787U;
      // Reset first so that unmatched modes, and the four cases with empty bodies, leave the
      // prefix empty; SetContent then shows the fixed finish-position text.
      this._prefix = "";
      switch (raceMode)
      {
        case RacingMode.RM_ClassicRace:
          switch (trophy)
          {
            case RaceProg.RaceTrophy.Bronze:
              this._prefix = "menu.CLASSIC_VICTORYCONDITION_BRONZE";
              break;
            case RaceProg.RaceTrophy.Silver:
              this._prefix = "menu.CLASSIC_VICTORYCONDITION_SILVER";
              break;
            case RaceProg.RaceTrophy.Gold:
              this._prefix = "menu.CLASSIC_VICTORYCONDITION_GOLD";
              break;
          }
          break;
        case RacingMode.RM_Displacement:
          break;
        case RacingMode.TickingClock:
          switch (trophy)
          {
            case RaceProg.RaceTrophy.Bronze:
              this._prefix = "menu.TICKINGCLOCK_VICTORYCONDITION_BRONZE";
              break;
            case RaceProg.RaceTrophy.Silver:
              this._prefix = "menu.TICKINGCLOCK_VICTORYCONDITION_SILVER";
              break;
            case RaceProg.RaceTrophy.Gold:
              this._prefix = "menu.TICKINGCLOCK_VICTORYCONDITION_GOLD";
              break;
          }
          break;
        case RacingMode.CatchUp:
          switch (trophy)
          {
            case RaceProg.RaceTrophy.Bronze:
              this._prefix = "menu.CATCHUP_VICTORYCONDITION_BRONZE";
              break;
            case RaceProg.RaceTrophy.Silver:
              this._prefix = "menu.CATCHUP_VICTORYCONDITION_SILVER";
              break;
            case RaceProg.RaceTrophy.Gold:
              this._prefix = "menu.CATCHUP_VICTORYCONDITION_GOLD";
              break;
          }
          break;
        case RacingMode.RM_1v1_1m_Sprint:
          break;
        case RacingMode.RM_Duel:
          break;
        case RacingMode.DragRace:
          switch (trophy)
          {
            case RaceProg.RaceTrophy.Bronze:
              this._prefix = "menu.DRAGRACE_VICTORYCONDITION_BRONZE";
              break;
            case RaceProg.RaceTrophy.Silver:
              this._prefix = "menu.DRAGRACE_VICTORYCONDITION_SILVER";
              break;
            case RaceProg.RaceTrophy.Gold:
              this._prefix = "menu.DRAGRACE_VICTORYCONDITION_GOLD";
              break;
          }
          break;
        case RacingMode.RM_TimeAttack:
          break;
      }
    }

    public void SetText(string text)
    {
      // With a prefix, the key is localized with text as its argument and the result is
      // upper-cased; without one, the text itself is upper-cased. For example, a Gold tier in a
      // classic race formats its goal time into menu.CLASSIC_VICTORYCONDITION_GOLD.
      this._positionLabel.Text = this._prefix != "" ? LocStringExtensions.ToLocalUpper(LocStringExtensions.LocString(this._prefix, (object) text)) : LocStringExtensions.ToLocalUpper(text);
    }

    void IFastAccess.SetFastValue(int token, int level, object value)
    {
      // A nonzero level addresses a field of a base type, so the level is decremented and the call
      // handed to the base container.
      if (level != 0)
      {
        this.SetFastValueAtLevel(token, level - 1, value);
      }
      else
      {
        switch (token)
        {
          case 1:
            this._footerBg = (SkewedMask) value;
            break;
          case 2:
            this._trophyImg = (BitmapBase) value;
            break;
          case 3:
            this._positionLabel = (TextBase) value;
            break;
          case 4:
            this._prefix = (string) value;
            break;
          case 5:
            this._checkmarkIcon = (BitmapBase) value;
            break;
          default:
            // Tokens outside 1 to 5 at this level are not fields of this class.
            throw new FastAccessException(token);
        }
      }
    }

    /// <summary>
    /// Tokens 1 to 5 match the fields in the same order as the map in GetCareerTrophyPositionViewFastToken; any other token throws.
    /// </summary>
    object IFastAccess.GetFastValue(int token, int level) => level != 0 ? this.GetFastValueAtLevel(token, level - 1) : (token == 1 ? (object) this._footerBg : (token == 2 ? (object) this._trophyImg : (token == 3 ? (object) this._positionLabel : (token == 4 ? (object) this._prefix : (token == 5 ? (object) this._checkmarkIcon : throw new FastAccessException(token))))));

    /// <summary>
    /// Synchronized so that concurrent first calls cannot build the shared map twice.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    protected static int GetCareerTrophyPositionViewFastToken(FastTokenKey fastTokenKey, int level)
    {
      if (CareerTrophyPositionView.__FastAccessMap == null)
        CareerTrophyPositionView.__FastAccessMap = new Dictionary<FastTokenKey, int>(5)
        {
          [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.Race.PopupCareerRaceDetailsComp.CareerTrophyPositionView", "_footerBg")] = 1,
          [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.Race.PopupCareerRaceDetailsComp.CareerTrophyPositionView", "_trophyImg")] = 2,
          [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.Race.PopupCareerRaceDetailsComp.CareerTrophyPositionView", "_positionLabel")] = 3,
          [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.Race.PopupCareerRaceDetailsComp.CareerTrophyPositionView", "_prefix")] = 4,
          [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.Race.PopupCareerRaceDetailsComp.CareerTrophyPositionView", "_checkmarkIcon")] = 5
        };
      int token;
      // Keys not found here belong to a base type and are resolved one level further up. Found
      // tokens get the level packed from bit 24 upward, so _prefix at level 1 returns 4 | (1 <<
      // 24) = 16777220.
      if (!CareerTrophyPositionView.__FastAccessMap.TryGetValue(fastTokenKey, out token))
        token = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
      else
        token |= level << 24;
      return token;
    }
  }
}
