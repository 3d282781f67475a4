/*
 * Tracks the local player's tutorial progress (finished steps, requirement ids and rewards) and
 * decides which TutorialSequence components in the world get started or torn down. Callers request
 * a pass with InitTutorials, which only sets a flag. OnUpdate turns that flag into one
 * asynchronous pass once no social login is connecting and the world is playing. The pass picks
 * the save-point table, then checks each sequence against the tutorial data, the active map kind
 * and the step and requirement state. Entering and exiting steps record analytics events and
 * forward to the shared progression, and each exit requests a new pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;

using EngineOnline.Engine;

using Ixtarex.Util;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.DeltaDNA;

using Game.Components;
using Game.Components.PlayerProfile;

using Game.Data.Tutorial;
using Game.Online;
using Game.Social;
using Game.Utils;
using Game.Utils.Extensions;

namespace Game.Tutorial
{
    public class SyncTutorialComponent : TutorialComponent, IProgress
    {
        /// <summary>
        /// Pending request for a sequence pass; InitTutorials sets it and OnUpdate clears it when
        /// the pass starts.
        /// </summary>
        private bool _initTutorials = false;

        public static readonly string STEP_FRIEND_SHOP_VISIT = "TUT_FRIEND_SHOP_VISIT";

        #region Init Tutorials

        private SharedTask<bool> InitTutorialsTask = new SharedTask<bool>(false);
        bool _isSNSConnecting = false;

        [Browsable(false)]
        public string TutorialBaseTableName { get; set; } = "";

        [Browsable(false)]
        public Dictionary<string, TutorialStepInfo> Steps { get; set; } = new Dictionary<string, TutorialStepInfo>();

        [Browsable(false)]
        public List<string> Requirements { get; set; } = new List<string>();

        [Browsable(false)]
        public Dictionary<string, int> Rewards { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// The first pass is only requested here and runs on a later update; the login handler is
        /// attached so a connecting login can hold that pass back.
        /// </summary>
        public override void OnPostStart() {
            base.OnPostStart();
            InitTutorials();
            var social = World.GetSocial().GetUserComponent<GameSocialComponent>(World.LocalCredential());
            if (social != null)
                social.LoginEvent += OnSNSLoginEvent;
        }

        public override void OnStop()
        {
            base.OnStop();
            // Looks up the social component the same way as OnPostStart, so the handler removed is
            // the one that was added.
            var social = World.GetSocial().GetUserComponent<GameSocialComponent>(World.LocalCredential());
            if (social != null)
                social.LoginEvent -= OnSNSLoginEvent;
        }

        /// <summary>
        /// Update Tutorial running state, to determine if tutorial_sequences need to be associate with ft_step
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();
            // Runs only after a request is pending, no social login check is in progress and play
            // mode is Playing. The flag is cleared first, so many requests made within one frame
            // start a single pass.
            if (_initTutorials && !_isSNSConnecting && World.PlayMode == PlayMode.Playing)
            {
                _initTutorials = false;
                MoreAsync.FireAndForgetTask(InitTutorialSequence());
            }
        }

        private void OnSNSLoginEvent(object sender, SocialComponent.LoginEventData data)
        {
            // While the login result is Connecting, pending tutorial starts wait. Any other
            // result lets the next update run them.
            _isSNSConnecting = (SnsResult.Connecting == data.Result);
        }

        /// <summary>
        /// Call most often possible, to take new Tutorials that just got riplaced by other full screen UI (i.e. After closing a quest popup)
        /// </summary>
        public void InitTutorials()
        {
            _initTutorials = true;
        }

        public async Task InitTutorialSequence() {
            await InitTutorialsTask.RunTask(InitTutorialSequenceAsync);
        }
        /// <summary>
        /// Waits until the player level is loaded, then returns false without touching any sequence
        /// when this component is not for the local player; otherwise it runs one pass and returns
        /// true.
        /// </summary>
        public async Task<bool> InitTutorialSequenceAsync()
        {
            await (World.GetClient() as GameClientComponent).WaitForPlayerLevelLoadedAsync(CancellationToken);
            if (!IsLocalPlayer)
                return false;

            // Save-point table choice: a CRM override is taken only for a fresh player (no step
            // finished with ClientFlag) with no stored name; a stored name is applied again;
            // otherwise the default name is stored without calling SetBaseTableName.
            if (!Steps.Any(s => s.Value.IsFinished(TutoFlags.ClientFlag)) && string.IsNullOrEmpty(TutorialBaseTableName) && !string.IsNullOrEmpty(this.World.GetGameCRM()?.OverrideFTUESavePoints))
            {
                TutorialBaseTableName = Tutorials.SetBaseTableName(this.World.GetGameCRM().OverrideFTUESavePoints);
            }
            else if (!string.IsNullOrEmpty(TutorialBaseTableName))
            {
                Tutorials.SetBaseTableName(TutorialBaseTableName);
            }
            else if (string.IsNullOrEmpty(TutorialBaseTableName))
            {
                TutorialBaseTableName = Tutorials_Base.SavePointsName;
            }

            // ToList copies the components first, so the loop runs over a snapshot of the
            // TutorialSequence components.
            World.Root.AllComponents.OfType<TutorialSequence>().ToList().ForEach(tutorialSequece =>
            {
                if (string.IsNullOrEmpty(tutorialSequece.Tutorial))
                {
                    if (!string.IsNullOrEmpty(tutorialSequece.SequencePath))
                    {
                        //Migration Server-CRM only supports tutorial_id right now, map SequencePath to tutorial_id
                        var tutorialFromSequenceName = Tutorials.Table.FirstOrDefault(x => x.SequenceID == tutorialSequece.SequencePath);
                        if (tutorialFromSequenceName != null)
                            tutorialSequece.Tutorial = tutorialFromSequenceName.TutorialID;
                    }
                }
                // Sequences without a known tutorial id are left alone, neither started nor torn
                // down.
                if (string.IsNullOrEmpty(tutorialSequece.Tutorial) || !TutorialProgression.TutorialData.ContainsKey(tutorialSequece.Tutorial))
                    return;

                var tutorial = TutorialProgression.TutorialData[tutorialSequece.Tutorial];
                bool validMap = IsValidActiveMap(tutorial, World.GetClient() as GameClientComponent);
                bool stepFinished = Steps.ContainsKey(tutorialSequece.Tutorial) && Steps[tutorialSequece.Tutorial]?.IsFinished(TutoFlags.NoneFlag) == true;

                // Example: a tutorial with RequirementID R1 and DisableID D1 starts when
                // Requirements holds R1 only, and not when it holds both R1 and D1. A requirement
                // change alone does not tear down a sequence that is already initialized; only a
                // finished step or a map mismatch does, below.
                if (validMap && !stepFinished && (string.IsNullOrEmpty(tutorial.RequirementID) || Requirements.Contains(tutorial.RequirementID)) && !Requirements.Contains(tutorial.DisableID))
                {
                    tutorialSequece.InitTutorialSequence();
                }
                // Initialized is cleared before Dispose, so later passes see this sequence as not
                // started.
                if (tutorialSequece.Initialized && (stepFinished || !validMap))
                {
                    tutorialSequece.Initialized = false;
                    tutorialSequece.Dispose();
                }
            });  
            return true;
        }
        #endregion

        #region API Method

        /// <summary>
        /// False for an unknown id; finished is judged with NoneFlag, as in the sequence pass.
        /// </summary>
        public bool IsStepFinished(string stepId)
        {
            return Steps.ContainsKey(stepId) && Steps[stepId].IsFinished(TutoFlags.NoneFlag);
        }

        /// <summary>
        /// Tycoon maps match on the own map (PlayerMap), a friend visit (FriendMap) or an AI visit
        /// (AIMap). Any other client only matches PlayerRace. A null client counts as non-tycoon.
        /// </summary>
        bool IsValidActiveMap(Data.Tutorial.Tutorial data, GameClientComponent client)
        {
            bool isValid = false;
            if (client?.IsTycoon == true)
            {
                isValid |= data.ActiveMapType == MapType.PlayerMap && !client.VisitedPlayer;
                isValid |= data.ActiveMapType == MapType.FriendMap && client.VisitedPlayer;
                // Example: a tycoon client visiting an AI player has VisitedPlayer and VisitAI
                // both true, so FriendMap and AIMap tutorials both match and PlayerMap does not.
                isValid |= data.ActiveMapType == MapType.AIMap && client.VisitedPlayer && client.VisitAI;
            }
            else
            {
                isValid |= data.ActiveMapType == MapType.PlayerRace;
            }
            return isValid;
        }

        internal void ResetProgression()
        {
            // Clears all state, then requests a pass so that sequences are checked again against
            // the emptied step table.
            ResetProgressionCall();
            InitTutorials();
        }

        // For Unit Tests. Does not restart tutorials.
        internal void ResetProgressionCall()
        {
            Steps.Clear();
            Requirements.Clear();
            Rewards.Clear();
        }

        /// <summary>
        /// Only the listed tutorials are reset: their step, reward and disable entries.
        /// RequirementID entries stay, and a null or empty list does nothing, not even a pass
        /// request.
        /// </summary>
        internal void ResetProgression(List<Data.Tutorial.Tutorial> tutorials)
        {
            if (tutorials?.Count > 0)
            {
                tutorials.Where(t => Steps.ContainsKey(t.TutorialID)).ForEach(t => Steps.Remove(t.TutorialID));
                tutorials.Where(t => Rewards.ContainsKey(t.RewardID)).ForEach(t => Rewards.Remove(t.RewardID));
                tutorials.Where(t => Requirements.Contains(t.DisableID)).ForEach(t => Requirements.Remove(t.DisableID));              
                InitTutorials();
            }
        }

        public void EnterStep(object gameobject, string name, TutoFlags source)
        {
            source = TutoFlags.ClientFlag;
            //Send DDNA event tutorial interaction - start tutorial
            if (!string.IsNullOrEmpty(name) && !Progression.IsRunning(name, TutoFlags.NoneFlag))
            {
                var tutorialData = Data.Tutorial.Tutorials.Table.Where(t => t.TutorialID == name).FirstOrDefault();
                var dDNAEvent = new GameEvent("tutorial_interaction")
                           .AddPlayerProgress(this.World.GetPlayerProfile())
                           .AddParam("tutorial_action", "Started")
                           .AddParam("tutorial_step", name)
                           .AddParam("tutorialSavepoints", Tutorials_Base.SavePointsName)
                           .AddParam("tutorial_index", tutorialData?.TutorialIndex);
                DDNA.Instance?.RecordEvent(dDNAEvent);
            }
            Progression.EnterStep(gameobject, name, source);
        }
        public void ExitStep(object gameobject, string name, TutoFlags source)
        {

            // Tracking TID: Tutorial Completion in Player Profile
            ExitStepCall(gameobject, name, source);
            // A finished step can unlock or end other sequences, so a new pass is requested after
            // each exit.
            InitTutorials();
        }
        private void ExitStepCall(object gameobject, string name, TutoFlags source)
        {
            source = TutoFlags.ClientFlag;
            var profile = this.World.GetPlayerProfile(this.FedId); // when viewing another player's map, use that player's tutorial steps
            var tutorial = Tutorials.Table.Where(t => t.TutorialID == name).FirstOrDefault();
            // Only a tutorial flagged as the end of the base tutorial marks the profile complete;
            // the analytics event below is still sent when the profile or the table entry is
            // missing.
            if (profile != null && tutorial != null && tutorial.IsEndOfBaseTutorial)
                profile.IsTutorialCompleted = 1;

            //Send DDNA event tutorial interaction - complete tutorial
            if (!string.IsNullOrEmpty(name))
            {                 
                var dDNAEvent = new GameEvent("tutorial_interaction")
                           .AddPlayerProgress(profile)
                           .AddParam("tutorial_action", "Completed")
                           .AddParam("tutorial_step", name)
                           .AddParam("tutorialSavepoints", Tutorials_Base.SavePointsName)
                           .AddParam("tutorial_index", tutorial?.TutorialIndex);

                DDNA.Instance?.RecordEvent(dDNAEvent);

            }
            Progression.ExitStep(gameobject, name, source);
        }

        #endregion
    }
}
