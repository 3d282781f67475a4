/*
 * Provides the base class for tutorial sequence blocks and an IProgress implementation that only
 * writes to the tutorial log. Each TutorialBlock takes its display text from its
 * SequenceBlockAttribute. Init binds the block to its TutorialSequence and owner GameObject. Flow
 * resolves the progress object from the world's tutorial profile and caches it, falling back to
 * the logging object when none is available.
 */
using System.Linq;
using static Game.GameDll;
using Ixtarex.VSS;

using Ixtarex.Engine;
using Ixtarex.Sequences;

using Game.Components.PlayerProfile;
using Game.Tutorial;

namespace Game.Sequence.Tutorial
{
    /// <summary>
    /// Every method only logs through TutorialCheatComponent.Print with condition true. IsRunning
    /// and IsCompleted always return false, and ExecuteStep always returns true.
    /// </summary>
    public class ProgressPlaceholder : IProgress
    {
        const bool DoAsserts = true;
        public void EnterStep(object gameobject, string name, Game.Tutorial.TutorialComponent.TutoFlags source = TutorialComponent.TutoFlags.NoneFlag)
        {
            Game.Menus.Debug.TutorialCheatComponent.Print(Game.Menus.Debug.TutorialCheatComponent.TutorialLogLevels.Info, "Tutorial " + name + " completed.", condition: true);
        }
        public void ExitStep(object gameobject, string name, Game.Tutorial.TutorialComponent.TutoFlags source = TutorialComponent.TutoFlags.NoneFlag)
        {
            Game.Menus.Debug.TutorialCheatComponent.Print(Game.Menus.Debug.TutorialCheatComponent.TutorialLogLevels.Info, "Tutorial " + name + " completed.", condition: true);
        }
        public bool IsRunning(string name, Game.Tutorial.TutorialComponent.TutoFlags source = TutorialComponent.TutoFlags.NoneFlag) { Game.Menus.Debug.TutorialCheatComponent.Print(Game.Menus.Debug.TutorialCheatComponent.TutorialLogLevels.Info, "Tutorial " + name + " NOT running.", condition: true); return false; }
        public bool IsCompleted(string name, Game.Tutorial.TutorialComponent.TutoFlags source = TutorialComponent.TutoFlags.NoneFlag) { Game.Menus.Debug.TutorialCheatComponent.Print(Game.Menus.Debug.TutorialCheatComponent.TutorialLogLevels.Info, "Tutorial " + name + " NOT completed.", condition: true); return false; }
        public bool ExecuteStep(string condition_name) { Game.Menus.Debug.TutorialCheatComponent.Print(Game.Menus.Debug.TutorialCheatComponent.TutorialLogLevels.Info, "Tutorial with condition '" + condition_name + "' EXECUTING.", condition: true); return true; }
        public void ProgressionTracking__dbg(ProgressionState state, TutorialSequence seq, Block element) { Game.Menus.Debug.TutorialCheatComponent.Print(Game.Menus.Debug.TutorialCheatComponent.TutorialLogLevels.Info, "Tutorial " + seq.Tutorial + " ProgressionTracking block=" + element.GetType().Name + " state=" + state.ToString() + ".", condition: true); }
    }

    // ReSharper disable once InconsistentNaming
    public abstract class TutorialBlock : ActionBlock
    {
        public TutorialBlock()
        {
            // Inherited attributes count as well; with no attribute, Text keeps its current value.
            var attr = this.GetType().GetCustomAttributes(typeof(SequenceBlockAttribute), true).FirstOrDefault() as SequenceBlockAttribute;
            this.Text = attr?.Name ?? this.Text;
        }

        /// <summary>
        /// False before Init has set Sequence, or when the sequence has no world.
        /// </summary>
        private bool HasWorld => this.Sequence?.World != null;

        protected TutorialComponent ProgressionOwner
        {
            get
            {
                // The profile is looked up by the sequence's FedId, or by default when there is no
                // sequence; a null Owner or World yields null.
                return Owner?.World?.GetTutorialProfile(this.Sequence?.FedId ?? default);
            }
        }

        protected Game.Tutorial.IProgress TutorialProgression
        {
            get
            {
                if (!HasWorld) return null;
                // In a headless world, the component's Progression object is returned instead of
                // the component itself.
                if (!this.Sequence.World.Headless)
                    return ProgressionOwner as Game.Tutorial.IProgress;
                var headlessCacheOb = ProgressionOwner?.Progression;
                return headlessCacheOb;
            }
        }

        Game.Tutorial.IProgress _flow;
        private readonly Game.Tutorial.IProgress _FlowPlaceholder = new ProgressPlaceholder(); //avoid NullReferenceExceptions during cleanup
        /// <summary>
        /// Only a non-null result is cached. While TutorialProgression is still null, every access
        /// retries it and returns the logging fallback.
        /// </summary>
        public Game.Tutorial.IProgress Flow => _flow ?? (_flow = TutorialProgression) ?? _FlowPlaceholder;

        public GameObject Owner { get; protected set; }
        public TutorialSequence Sequence { get; protected set; }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            // Reads Sequence.SequencePath, so Init must have found a TutorialSequence before Run
            // is called.
            Game.Menus.Debug.TutorialCheatComponent.Print(Game.Menus.Debug.TutorialCheatComponent.TutorialLogLevels.Verbose, "Sequence block " + this.GetType().Name + " in " + this.Sequence.SequencePath + " Running", condition: true);
        }

        public override void Init(IScriptContext context)
        {
            Sequence = context?.GetScriptOwner() as TutorialSequence;
            // The last argument is Print's condition, so this fatal message is logged only when
            // the script owner is not a TutorialSequence.
            Game.Menus.Debug.TutorialCheatComponent.Print(Game.Menus.Debug.TutorialCheatComponent.TutorialLogLevels.Fatal, "ERROR: Block " + this.GetType().Name + " in " + ((context?.GetScriptOwner() as SequenceComponent)?.SequencePath ?? "Unkown sequence") + " can only be used inside a TutorialSequenceComponent. This block will likely crash.", Sequence == null);
            this.Owner = context.GetScriptOwner().GetGameObject() as GameObject;
        }
    }
}
