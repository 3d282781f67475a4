/*
 * Exposes the local player's clan competition to the UI. Every call looks up the competition and
 * inventory components again through the authenticated player's FedId. The static InfoChanged
 * notification is passed on as BoardChanged for as long as the bridge lives, and task actions are
 * handed on to the component by unwrapping each view object's Info.
 */
using System;
using Game.Components.PlayerProfile;
using Game.Components.Social;
using Game.Utils.Extensions;
using UserInterface.Bridges.ClanCompetition;
using UserInterface.Managers;
using Game.Utils;
using EngineOnline.Engine;

using Game.Data;


namespace UserInterface.Bridges
{
    class ClanCompetitionBridge : Bridge
    {
        public event ClanCompetitionComponent.DefaultHandler BoardChanged;

        /// <summary>
        /// Re-resolved on every access, so it follows the current authentication and needs Stage to
        /// still be set, which is no longer true after Destroy.
        /// </summary>
        private ClanCompetitionComponent ClanCompetition => this.Stage.World.GetProfileComponent<ClanCompetitionComponent>(
             this.Stage.World.GetAuthentication().FedId);

        private InventoryComponent LocalInventory => Stage.World.GetProfileComponent<InventoryComponent>(
            Stage.World.GetAuthentication().FedId);

        public ClanCompetitionBridge(RootManager root) : base(root) 
        {
            // InfoChanged is static, so it keeps this bridge reachable until Destroy removes the
            // handler.
            ClanCompetitionComponent.InfoChanged += OnBoardChanged;
        }

        public override void Destroy()
        {
            ClanCompetitionComponent.InfoChanged -= OnBoardChanged;
            base.Destroy();
        }

        private void OnBoardChanged()
        {
            BoardChanged?.Invoke();
        }

        /// <summary>
        /// Checks the loader's client rather than going through Stage.World, unlike the other
        /// queries.
        /// </summary>
        public bool IsAvailable() => ClanCompetitionComponent.SafeLoader.Client != null;

        public bool IsEventOver() => ClanCompetition.IsPaused;

        /// <summary>
        /// Zero while the competition is paused; otherwise EndTime minus server time, passed
        /// through SmartTime.
        /// </summary>
        public TimeSpan GetTimeUntilEventEnd() => IsEventOver() ? TimeSpan.Zero : (ClanCompetition.EndTime - ServerTime.Now).SmartTime();

        /// <summary>
        /// Mirrors the method above: while paused, the same EndTime is measured as the wait until
        /// the start; otherwise zero.
        /// </summary>
        public TimeSpan GetTimeUntilEventStarts() => IsEventOver() ? (ClanCompetition.EndTime - ServerTime.Now).SmartTime() : TimeSpan.Zero;

        public string GetLeaderboardId() => ClanCompetition.Leaderboard;

        public BoardVO GetBoard() => new BoardVO(
                    ClanCompetition, 
                    LocalInventory.GetToken(Token.PrimaryLevelToken),
                    (string)Stage.World.GetAuthentication().FedId
        );

        /// <summary>
        /// A null view object passes a null Info on to the component.
        /// </summary>
        public void DeleteTask(TaskVO vo) => ClanCompetition.DeleteTask(vo?.Info);

        public Game.Utils.TokenTables.ITokenTable GetSkipCost(TaskVO vo) => ClanCompetition.GetSkipCostFor(vo?.Info);

        public void SkipTaskWait(TaskVO vo) => ClanCompetition.HurryTask(vo?.Info);

        public void StartTask(TaskVO vo) => ClanCompetition.PickTask(vo?.Info);

        public void DeleteMyActiveTask() => ClanCompetition.CancelMyTask();

        public void FinishMyActiveTask() => ClanCompetition.CompleteMyTask();
    }
}
