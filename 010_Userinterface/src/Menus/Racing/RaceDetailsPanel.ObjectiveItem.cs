/*
 * Builds and fills one objective row of the race details panel: a translucent background, a
 * left-aligned text label, and a right-anchored horizontal row of reward entries followed by a
 * trophy entry. Init creates the children once, and either SetContent overload later refills them.
 * The race overload derives the label from the race's trophy time threshold and looks up earned
 * state in the world's racing progression. The data overload copies text, rewards and trophy state
 * directly. Both clear the rewards container, add new entries, then re-run the layout.
 */
using System;
using System.Linq;
using Game;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Game.Extensions;
using Button = Ixtarex.Engine.UI.Controls.Button;
using GameExt = Game.Utils.Extensions.GameExt;
using TextFormatAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign;

namespace UserInterface.Menus.Racing
{
   internal partial class RaceDetailsPanel : ContainerControl
   {
      public partial class ObjectiveItem : Control
      {
         public bool HasBluePrint { get; private set; }
         
         private float _width;
         private float _height;
         
         private Race _race;
         
         private TextBase _objectiveItemLabel;

         private HorizontalLayout _rewardslayout;
         private ContainerControl _rewardsContainer;
         private string _prefix = "";

         /// <summary>
         /// Size is stored before Init runs, because Init reads _width and _height to build every
         /// child's bounds.
         /// </summary>
         public ObjectiveItem(float width, float height)
         {
            HasBluePrint = false;
            _width = width;
            _height = height;
            Init();
         }
         
         private void Init()
         {
            // AnchorBounds is set first so the background, label and rewards container can all be
            // sized from it.
            AnchorBounds = new Rectangle(0, 0, _width, _height);

            var bg = new RectangleSprite(AnchorBounds, Color32.FromARGB(0xFF021125), Color32.FromARGB(0xFF021125), 1f, -1f, -1f)
            {
               Alpha = 0.8f
            };

            AddChild(bg);

            _objectiveItemLabel = new UserInterface.Controls.TextBase()
            {
               Name = "objectiveItemLabel",
               FontSize = 30,
               Width = AnchorBounds.Width * 0.5f,
               Height = AnchorBounds.Height * 0.5f,
               FontName = "rajdhani_semibold",
               TextColor = 9036787,           
               Align = TextFormatAlign.Left,
               VAlign = TextFormatVAlign.Middle,
               MouseEnabled = false,
               Text = "00:00:00",
               X = 10
            };

            // Centres the half-height label vertically: with a row height of 60 the label is 30
            // high, so Y = (60 - 30) / 2 = 15.
            _objectiveItemLabel.Y = (AnchorBounds.Height - _objectiveItemLabel.Height) / 2;
            _objectiveItemLabel.Filters = TextColors.LightBlueShadow;
            _objectiveItemLabel.MouseEnabled = false;

            AddChild(_objectiveItemLabel);
           
            // Covers the whole row with the same bounds, so right-anchored rewards sit over the
            // right side while the label keeps the left.
            _rewardsContainer = new ContainerControl()
            {
               AnchorBounds = new Rectangle(0, 0, _width,_height),
            };
            
            AddChild(_rewardsContainer);
            
            // The layout only arranges what is already in _rewardsContainer, so UpdateLayout must
            // be called again after children change.
            _rewardslayout = new HorizontalLayout
            {
               HAnchor = HorizontalAnchor.Right,
               VAnchor = VerticalAnchor.Middle,
               HSpacing = 10,
               Container = _rewardsContainer
            };
         }

         /// <summary>
         /// Stores the race, sets the mode for the trophy tier, then clears old rewards before any
         /// new entries are added.
         /// </summary>
         public void SetContent(RaceChapter chapter,Race race,RacingProgression.RaceProg.RaceTrophy trophy)
         {
            _race = race;

            SetMode(race.RacingMode,trophy);
            
            _rewardsContainer.RemoveAllChildren();
            
            var theProgression = GameDll.World.GetRacingProgression().GetRaceProgression(chapter);
            
            // If the chapter has no progression, this is null and the earned flag below stays
            // false.
            var theTrophyProg = theProgression?.GetRaceProgress(race.Index);
            
            var theRaceTrophy = false;
            
            // With no trophy conditions, or a trophy value outside these three cases, this method
            // leaves the label text unchanged and the earned flag false.
            if (race.ListTrophyConditions != null)
            {
               switch (trophy)
               {
                  case RacingProgression.RaceProg.RaceTrophy.Bronze:
                     // The tier's threshold, in seconds, is converted to a Time and formatted as
                     // the row's label.
                     SetText(TextUtilities.GetMachineTimer(Time.FromSeconds(race.ListTrophyConditions.Bronze),TextUtilities.TimeType.Days,false));
                     if (theTrophyProg != null)
                        theRaceTrophy = theTrophyProg.HasBronze;                       
                     else
                        theRaceTrophy = false;
                     
                     break;
                  case RacingProgression.RaceProg.RaceTrophy.Silver:
                     SetText(TextUtilities.GetMachineTimer(Time.FromSeconds(race.ListTrophyConditions.Silver),TextUtilities.TimeType.Days,false));
                     if (theTrophyProg != null)
                        theRaceTrophy = theTrophyProg.HasSilver;
                     else
                        theRaceTrophy = false;
                     break;
                  case RacingProgression.RaceProg.RaceTrophy.Gold:
                     SetText(TextUtilities.GetMachineTimer(Time.FromSeconds(race.ListTrophyConditions.Gold),TextUtilities.TimeType.Days,false));
                     if (theTrophyProg != null)
                        theRaceTrophy = theTrophyProg.HasGold;
                     else
                        theRaceTrophy = false;
                     break;
               }
            }

            // Rewards and the trophy entry are only built when the chapter lists trophies, and
            // race.Index must then be a valid index into that list.
            if (Enumerable.Any<TrophyReward>(chapter.TrophiesList))
            {
            
               SetRewards(chapter.TrophiesList[race.Index]
                  .GetRewards(chapter,race,trophy,(RacingProgression.RacingConfig)null,false));
               
               // The race overload always passes a trophy count of 1.
               var theTrophyContainer = CreateTrophyEntry(theRaceTrophy, 1);
               
               _rewardsContainer.AddChild(theTrophyContainer);
            
               _rewardslayout.UpdateLayout();
            
               // A trophy already earned dims the whole row to half opacity; otherwise it is fully
               // opaque.
               Alpha = theRaceTrophy ? 0.5f : 1.0f;
            }
         }

         public void SetContent(ObjectiveItemData objectiveData)
         {
            // A null item hides the row and returns without clearing its previous children.
            if (objectiveData == null)
            {
               Visible = false;
               return;
            }

            Visible = true;
            
            _objectiveItemLabel.Text = objectiveData.Text;
            
            // Clearing first keeps repeated calls from stacking reward entries.
            _rewardsContainer.RemoveAllChildren();
            
            SetRewards(objectiveData.Rewards);
            
            var theTrophyContainer = CreateTrophyEntry(objectiveData.HasTrophy,objectiveData.TrophiesCount);
            
            _rewardsContainer.AddChild(theTrophyContainer);
            
            _rewardslayout.UpdateLayout();
            
            Alpha = objectiveData.HasTrophy ? 0.5f : 1.0f;
         }
      }
   }
}
