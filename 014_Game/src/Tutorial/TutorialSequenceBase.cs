/*
 * Sequence component holding the checks that decide whether a tutorial sequence may run: which
 * kind of map the client is on, whether a tutorial utils component is present and enabled, whether
 * a sequence file is set and whether every ancestor object is enabled. Initialized is cleared by
 * the tutorial component's pass when it tears a sequence down.
 */
using System.ComponentModel;
using EngineOnline.Engine;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;

using Game.Online;


namespace Game.Tutorial
{
    public class TutorialSequenceBase : SequenceComponent
    {
        public bool Initialized = false;

        public bool SequenceCompleted = false;

        #region Initialisation
        private GameClientComponent ClientComponent { get { return World.GetClient() as GameClientComponent; } }

        public bool IsTycoonMap { get { return ClientComponent?.IsTycoon ?? false; } }
        public bool IsVisiting { get { return ClientComponent?.VisitedPlayer ?? false; } }
        public bool IsVisitingAIFriend { get { return IsVisiting && (ClientComponent?.VisitAI ?? false); } }
        /// <summary>
        /// True on the own map or on a visit to an AI friend; false on a visit to a real player.
        /// </summary>
        private bool IsTutorialAllowedOnThisMap { get { return !IsVisiting || IsVisitingAIFriend; } }
        private bool HasTutorialUtilsComponent
        {
            get { return GameObject.FindComponent(TutorialComponent.UtilsPath) != null && GameObject.FindComponent(TutorialComponent.UtilsPath).Enabled; }
        }

        private bool HasSequenceFile
        {
            get { return !string.IsNullOrWhiteSpace(SequencePath); }
        }

        [Browsable(true)]
        public string Tutorial { get; set; } = string.Empty;

        [Browsable(true)]
        public bool SkipTutorialUtilsRequirement
        {
            get { return KeepInHeadless; }
        }

        [Browsable(true)]
        public bool Disabled
        {
            get
            {
                // Disabled when neither an enabled utils component nor KeepInHeadless allows it,
                // when SequencePath is blank, when the static switch is on, or when any ancestor
                // is disabled.
                return !((this.HasTutorialUtilsComponent || this.SkipTutorialUtilsRequirement) && (this.HasSequenceFile && !ForceDisableTutorial)) || !IsParentEnabled(GameObject);
            }
        }

        /// <summary>
        /// Walks up the parents until it reaches a direct child of World.Root. Returns false at the
        /// first disabled object, or when the chain ends at null before reaching the root.
        /// </summary>
        public bool IsParentEnabled(GameObject parent)
            {
                if (parent == null)
                    return false;
                else if (parent.Parent == World.Root)
                    return parent.Enabled;
                else if (parent.Enabled == false)
                    return false;
                return IsParentEnabled(parent.Parent);

            }

        [Browsable(false)]
        [Debug("Tutorial")]
        public static bool ForceDisableTutorial { get; set; }

        public ITutorialUtils Utils { get { return GameObject.FindComponent(TutorialComponent.UtilsPath) as ITutorialUtils; } }
        #endregion
    }
}
