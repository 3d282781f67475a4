/*
 * Builds the tiles of the racing menus, one per campaign, chapter, race or car. Each tile is a
 * grey backing sprite with a centred title and, when something is locked, a red second line saying
 * what is missing. Each subclass's SetContent stores its data, works out _missingRequirementStr
 * from the racing progression, then calls the shared Init. Init removes the previous children and
 * rebuilds them from GetItemWidth, GetItemHeight and GetTitle. Since Init reads the subclass's
 * static ItemWidth, that width has to be set before SetContent is called.
 */
using System;
using System.Linq;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Controls;
using Game.Data;
using Game.Data.Cars;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Aspects;

namespace UserInterface.Menus.Racing
{
    [FastComponent]
    public abstract class EntryView : ContainerControl
    {
        protected Sprite _btnBack;
        protected TextBase _title;        
        protected TextBase _missingRequirement;

        protected string _missingRequirementStr = null;

        protected bool _isEnabled = true;
        /// <summary>
        /// The setter acts only on a real change. It repaints the backing and then switches mouse
        /// input on or off for the tile, its backing, its title and, if present, the requirement
        /// text.
        /// </summary>
        protected bool isEnabled
        {
            get => _isEnabled;
            set 
            {
                if (value != _isEnabled)
                {
                    _btnBack.Graphics.Clear();
                    // The colour is picked from the old state before it is overwritten. Going from
                    // enabled to disabled paints 0xFF808080, and going from disabled to enabled
                    // paints 0xFFB0B0B0.
                    _btnBack.Graphics.BeginFill((_isEnabled ? Ixtarex.Engine.Color32.FromARGB(0xFF808080): Ixtarex.Engine.Color32.FromARGB(0xFFB0B0B0)));
                    _btnBack.Graphics.DrawRect(0, 0, AnchorBounds.Width, AnchorBounds.Height);
                    _btnBack.Graphics.EndFill();

                    MouseEnabled = _btnBack.MouseEnabled = _title.MouseEnabled = _isEnabled = value;
                    if (_missingRequirement != null)
                        _missingRequirement.MouseEnabled = value;
                }
            }
        }

        public EntryView()
        { }

        /// <summary>
        /// Can run again on an already built tile, because it first takes out the children of the
        /// previous build. The subclasses rely on this so one view can be refilled through
        /// SetContent.
        /// </summary>
        protected virtual void Init()
        {
            // placeholder box 
            AnchorBounds = new Rectangle(0, 0, GetItemWidth(), GetItemHeight());

            // Without these removals, each repeated SetContent would stack another backing and
            // title on top of the old ones.
            if (_btnBack != null)
                RemoveChild(_btnBack);
            if (_title != null)
                RemoveChild(_title);
            if (_missingRequirement != null)
            {
                RemoveChild(_missingRequirement);
                _missingRequirement = null;
            }

            // The backing is added before the texts so it draws behind them. It stays blank until
            // the isEnabled setter at the end of Init paints it.
            _btnBack = new Sprite();
            AddChild(_btnBack);
			
            // -------------------------
            // content section
            // -------------------------
            bool hasMissingRequirement = _missingRequirementStr != null;

            // With a requirement line, the height is split between two texts. For a height of 100
            // the font is 33 and each text box is (100-30)/2 = 35, against font 60 and box 80 when
            // there is no second line. For the race height of 140 the figures are 46/55 and
            // 84/120.
            int txtSize = hasMissingRequirement ? (int)(GetItemHeight() / 3) : (int)(GetItemHeight() * 0.6f);
            int txtH = hasMissingRequirement ? (int)((GetItemHeight() - 30) / 2)  : (int)GetItemHeight()-20;
            _title = new TextBase();
            _title.FontName = "rajdhani_semibold";
            _title.TextColor = 0x3A3532u;
            _title.Name = "_title";
            _title.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center;
            _title.Width = AnchorBounds.Width;
            _title.FontSize = txtSize;
            _title.Height = txtH;
            _title.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            // Whatever GetTitle returns is set as HTML text, not plain text.
            _title.HtmlText = GetTitle();           
            _title.Y = 10;
            AddChild(_title);


            if (hasMissingRequirement)
            {
                _missingRequirement = new TextBase();
                _missingRequirement.FontName = "rajdhani_semibold";
                _missingRequirement.TextColor = 0xFF0000u;
                _missingRequirement.Name = "_missingRequirement";
                _missingRequirement.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center;
                _missingRequirement.Width = AnchorBounds.Width;
                _missingRequirement.FontSize = txtSize;
                _missingRequirement.Height = txtH;
                _missingRequirement.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
                _missingRequirement.HtmlText = _missingRequirementStr;
                _missingRequirement.X = 0;
                _missingRequirement.Y = _title.Y + _title.Height + 10;
                AddChild(_missingRequirement);
            }
            else if (_missingRequirement != null)
            {
                RemoveChild(_missingRequirement);
                _missingRequirement = null;
            }

            // _isEnabled is first set to the opposite of the wanted state, so the setter's change
            // check always passes and the backing is always painted. With a missing requirement
            // the tile ends disabled with the darker fill. Without one it ends enabled with the
            // lighter fill.
            _isEnabled = _missingRequirementStr != null;
            isEnabled = !_isEnabled;
        }


        protected abstract float GetItemWidth();

        protected abstract float GetItemHeight();

        protected abstract string GetTitle();
    } 

    [FastComponent]
    public class CampaignEntryView : EntryView
    {
        /// <summary>
        /// Static, so one width is shared by every campaign tile and is read each time Init runs.
        /// </summary>
        public static float ItemWidth;

        RaceCampaign Data;
        public void SetContent(RaceCampaign campaign, Game.Components.Gameplay.MiniGames.racing.RacingProgression racingProgression)
        {
            Data = campaign;

            // Cleared first so a reused view does not keep the lock message from its previous
            // campaign.
            _missingRequirementStr = null;
            // The campaign is open when it names no player car, or when Cars.Table holds a car
            // with that ID that the progression reports as unlocked. A null car info counts as
            // locked.
            bool d1 = string.IsNullOrEmpty(campaign.PlayerCarID) || 
                    Cars.Table.Where(c => c.CarID == campaign.PlayerCarID && racingProgression.GetCarInfo(c.CarID)?.IsUnlocked == true).FirstOrDefault() != null;
            if (!d1)
            {
                _missingRequirementStr = "Missing car " + campaign.PlayerCarID;
            }
           
            Init();
        }

        protected override string GetTitle()
        {
            return Data?.Name ?? "";
        }

        protected override float GetItemWidth()
        {
            return ItemWidth;
        }

        protected override float GetItemHeight()
        {
            return 100;
        }
    }

    [FastComponent]
    public class ChapterEntryView : EntryView
    {
        public static float ItemWidth;

        RaceChapter Data;
        public void SetContent(RaceChapter chapter, Game.Components.Gameplay.MiniGames.racing.RacingProgression racingProgression)
        {
            Data = chapter;

            _missingRequirementStr = null;            

            // Only campaigns with more than one chapter can lock a chapter. The first chapter
            // (index 0) is always open. A chapter not found in its campaign's list is treated as
            // locked.
            if(chapter.campaign.ChaptersList.Count > 1)
            {
                var chapterIndex = chapter.campaign.ChaptersList.IndexOf(chapter);
                if (chapterIndex < 0)
                {
                    _missingRequirementStr = "finish previous chapter";
                }
                else if (chapterIndex>0)
                {
                    var prevChapter = chapter.campaign.ChaptersList[chapterIndex - 1];
                    var lastRaceIndex = prevChapter.RaceList.Count - 1;
                    // Opens the chapter only when the previous chapter's last race has progress.
                    // For a previous chapter of 5 races that is index 4. Because of the != true
                    // test, a missing progression entry also keeps the chapter locked.
                    if (racingProgression.GetRaceProgression(prevChapter)?.HasRaceProgress(lastRaceIndex) != true)
                        _missingRequirementStr = "finish previous chapter";      
                }
            }

            Init();
        }

        protected override string GetTitle()
        {
            return Data?.Name ?? "";
        }

        protected override float GetItemWidth()
        {
            return ItemWidth;
        }

        protected override float GetItemHeight()
        {
            return 100;
        }
    }

    [FastComponent]
    public class RaceEntryView : EntryView
    {
        public static float ItemWidth;

        Race Data;
        int trophyCnt;
        public void SetContent(Race race, Game.Components.Gameplay.MiniGames.racing.RacingProgression racingProgression, RaceChapter chapter)
        {
            Data = race;

            _missingRequirementStr = null;

            // Any reason not listed below leaves the message null, so the race tile is built
            // enabled.
            switch (race.ValidateRequirement(chapter, racingProgression))
            {
                case Race.EInvalidRaceReason.MissingCar:
                    // Prefers the race's own required car ID and falls back to the chapter's
                    // player car when that is null or empty.
                    _missingRequirementStr = "Missing car " + (!string.IsNullOrEmpty(race.CarIdRequired) ? race.CarIdRequired : chapter.PlayerCarID);
                    break;
                case Race.EInvalidRaceReason.InvalidCarClass:
                    _missingRequirementStr = "No car for class " + race.CarClassRequired;
                    break;
                case Race.EInvalidRaceReason.MissingTrophies:
                    // Shows the player's total trophies against the race's threshold, for example
                    // "missing trophy 2 / 5".
                    _missingRequirementStr = "missing trophy " + racingProgression.GetNbTrophies() + " / " + race.TrophyRequired;
                    break;
                case Race.EInvalidRaceReason.NeedFinishPreviousMap:
                    _missingRequirementStr = "need to finish previous mission";
                    break;
                case Race.EInvalidRaceReason.InsuffisantPP:
                    _missingRequirementStr = "not enough PP";
                    break;
            }
            

            // A chapter or race with no progression yet counts as 0 trophies.
            var raceProg = racingProgression.GetRaceProgression(chapter)?.GetRaceProgress(race.Index);
            trophyCnt = raceProg == null ? 0 : raceProg.trophiesCnt;

            Init();
        }

        protected override string GetTitle()
        {
            // For a race with Id "R1" and 2 trophies this gives "R1 trophies: 2/3".
            return Data==null? "" :Data.Id+" trophies: "+ trophyCnt + "/3";
        }

        protected override float GetItemWidth()
        {
            return ItemWidth;
        }

        protected override float GetItemHeight()
        {
            return 140;
        }
    }



    [FastComponent]
    public class CarEntryView : EntryView
    {
        public static float ItemWidth;

        Car Data;
        public void SetContent(Car car)
        {
            // Never assigns _missingRequirementStr, so while it keeps its initial null the car
            // tile is built enabled with no requirement line.
            Data = car;

            Init();
        }

        protected override string GetTitle()
        {
            return Data?.Id ?? "";
        }

        protected override float GetItemWidth()
        {
            return ItemWidth;
        }

        protected override float GetItemHeight()
        {
            return 100;
        }
    }

}
