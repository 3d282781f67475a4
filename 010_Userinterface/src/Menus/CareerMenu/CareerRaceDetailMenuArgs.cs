/*
 * Holds a campaign, chapter, race and racing progression together as four public fields with no
 * logic of their own. Nothing here sets or checks them, so each field stays null until the code
 * that builds the object assigns it.
 */
namespace UserInterface.Menus.CareerMenu
{
  using Ixtarex.Aspects;
  using Ixtarex.Engine.UI.Flash.Display;
  using Ixtarex.Engine.UI.Flash.Geom;
  using Ixtarex.Engine.UI.Flash.Text;
  using Ixtarex.Engine.UI.Controls;
  using Ixtarex.Engine.UI.Layout;
  using Game.Components;
  using Game.Components.Gameplay.MiniGames;
  using Game.Components.Gameplay.MiniGames.racing;
  using Game.Data;
  using Game.Data.Generic;
  using Ixtarex.Util;
  using UserInterface.Controls;
  using Game.Components.Gameplay;
  using Game;
  using UserInterface.Assets;

    public class CareerRaceDetailMenuArgs
    {
      ////////////////////////////
      #region PUBLIC MEMBERS

      public RaceCampaign campaign;
      public RaceChapter  chapter;
      public Race         race;
      public RacingProgression racingProgress;

      #endregion
      ////////////////////////////
    };
}
