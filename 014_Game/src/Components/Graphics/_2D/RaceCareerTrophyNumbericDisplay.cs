/*
 * Shows a trophy count through the inherited digit display, picking the source from context. A
 * visit to an AI uses the configurable NPCNumberOfTrophy. A visit to another player reads
 * "PlayerThrophies" from that player's JSON. Otherwise it uses the current player's racing
 * progression. OnStart subscribes to the post-reward event so every collected race reward
 * refreshes the count, and OnStop removes that handler. The fast-access members expose
 * NPCNumberOfTrophy for read and write, and IsNPC for read only.
 */
using EngineOnline.Engine;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.PlayerProfile;
using Game.Online;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace Game.Components.Graphics._2D
{

    [KeepInHeadlessMode(false)]
    public class RaceCareerTrophyNumbericDisplay : SpriteNumericDisplay, IFastAccess
    {
        private bool IsNPC
        {
            // False when there is no world or client, or when the client is not a
            // GameClientComponent.
            get { return (this.World?.GetClient() as GameClientComponent)?.VisitAI ?? false; }
        }

        public int NPCNumberOfTrophy { get; set; } = 32645;
        public override void OnStart()
        {
            base.OnStart();

            // The setter redraws only on a change, so RefreshVisual is called explicitly to draw
            // the zeroed digits with the unlit setting.
            NumberToDisplay = 0;

            IsUsingUnlit = true;
            RefreshVisual();

            RacingProgression rProgression = World?.GetRacingProgression();
            // Without a racing progression, nothing subscribes and the display stays at 0.
            if (rProgression != null)
            {
                rProgression.OnPostCollectRaceReward += OnTrophyEarned;
                RefreshTrophies();
            }
        }
        public override void OnStop()
        {
            base.OnStop();

            RacingProgression rProgression = World?.GetRacingProgression();
            if (rProgression != null)
            {
                rProgression.OnPostCollectRaceReward -= OnTrophyEarned;
            }
        }



        private void OnTrophyEarned(InventoryComponent.OperationResult result)
        {
            RefreshTrophies();
        }

        [Verb]
        private void RefreshTrophies()
        {
            // The checks run in order, and the NPC case wins even when the visited-player flag is
            // also set.
            if (IsNPC)
            {
                NumberToDisplay = NPCNumberOfTrophy;
                return;
            }

            GameClientComponent visitedPlayer = World.GetClient() as GameClientComponent;
            if (visitedPlayer?.VisitedPlayer == true)
            {
                JObject remoteCareer = visitedPlayer.CurrentMatchers;
                // A missing key, or no JSON at all, shows 0.
                NumberToDisplay = remoteCareer?.SafeGetInt("PlayerThrophies", 0) ?? 0;
                return;
            }

            RacingProgression rProgression = World?.GetCurrentPlayerRacingProgression();
            NumberToDisplay = rProgression.GetNbTrophies();
        }

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Nonzero levels belong to base classes and are forwarded one level down. Token 2
            // (IsNPC) is computed, so writes to it are ignored.
            if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); return; }
            switch (token)
            {
                case 2: break;
                case 1: NPCNumberOfTrophy = (int)value; break;
                default: throw new FastAccessException(token);
            }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0) return base.GetFastValueAtLevel(token, level - 1);
            switch (token)
            {
                case 1: return NPCNumberOfTrophy;
                case 2: return IsNPC;
                default: throw new FastAccessException(token);
            }
        }

        static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
        {
            // A matching key returns its token with the level in bits 24 and up. For example,
            // NPCNumberOfTrophy at level 2 gives 1 | (2 << 24) = 33554433. Unknown keys are passed
            // to SpriteNumericDisplay with level + 1.
            if (__FastAccessMap == null)
                __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(2)
                {
                    [new FastTokenKey("[Game.dll]Game.Components.Graphics._2D.RaceCareerTrophyNumbericDisplay", "NPCNumberOfTrophy")] = 1,
                    [new FastTokenKey("[Game.dll]Game.Components.Graphics._2D.RaceCareerTrophyNumbericDisplay", "IsNPC")] = 2,
                };
            int token;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = SpriteNumericDisplay.GetFastAccessToken(fastTokenKey, level + 1);
            else token |= level << 24;
            return token;
        }

    }
}
