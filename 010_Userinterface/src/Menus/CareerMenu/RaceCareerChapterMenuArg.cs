/*
 * Holds the data handed to the race career chapter menu: the progression, the current campaign and
 * race, the chapter list, and a complete-rewards flag.
 */
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using UserInterface.Widgets;
using System.Collections.Generic;

namespace UserInterface.Menus.CareerMenu
{
    class RaceCareerChapterMenuArg
    {
        public RacingProgression RacingProgression;
        public RaceCampaign CurrentCampaign;
        public Race Race;
        public List<RaceChapter> Chapters = new List<RaceChapter>();
        public bool HasCompleteRewards = false;
    }
}
