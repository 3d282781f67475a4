/*
 * Base tutorial component that forwards running, completion and step queries to a
 * TutorialProgression and looks up characters by id. When the tutorial profile for this
 * component's FedId is a different component, the progression is taken from that profile, so both
 * components share its state.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;

using Game.Components;
using Game.Components.PlayerProfile;
using Game.Data.Tutorial;


namespace Game.Tutorial
{
    [Component("Tutorial/Tutorial", false)]
    public class TutorialComponent : GameComponent
    {
        public enum TutoFlags { NoneFlag, ServerFlag, ClientFlag};
        #region Characters

        /// <summary>
        /// Rebuilt from Characters.Table on every access; ToDictionary throws if two rows share an
        /// Id.
        /// </summary>
        private static Dictionary<string, Character> _characters { get { return Characters.Table.ToDictionary(t => t.Id, t => t); } }

        /// <summary>
        /// Returns null when the id is not in the table.
        /// </summary>
        public Character FindCharacter(string id)
        {
            Character c;
            _characters.TryGetValue(id, out c);
            return c;
        }

        #endregion

        public bool IsRunning(string name, TutoFlags source = TutoFlags.NoneFlag)
        {
            source = TutoFlags.ClientFlag;
            return Progression.IsRunning(name, source);
        }
        public bool IsCompleted(string name, TutoFlags source = TutoFlags.NoneFlag)
        {
            source = TutoFlags.ClientFlag;
            return Progression.IsCompleted(name, source);
        }
        public bool ExecuteStep(string condition_name)
        {
            return Progression.ExecuteStep(condition_name);
        }
        public void ProgressionTracking__dbg(ProgressionState state, TutorialSequence seq, Block element)
        {
            Progression.ProgressionTracking__dbg(state, seq, element);
        }
        public static string UtilsPath = "/Tutorials/Utils:TutorialUtils";
        TutorialProgression progression_ = null;
        public TutorialProgression Progression
        {
            get
            {
                // Order: the cached instance; else the Progression of another component registered
                // as the profile for FedId, which is not cached; else a new progression built on
                // that profile, which is cached here.
                return progression_ ?? (World?.GetTutorialProfile(FedId) != null && World?.GetTutorialProfile(FedId) != this ? World?.GetTutorialProfile(FedId)?.Progression : null) ?? (progression_ = new TutorialProgression(World.GetTutorialProfile(FedId)));
            }
        }

        public static string LocalizationTableName = "tutorial";
    }
}
