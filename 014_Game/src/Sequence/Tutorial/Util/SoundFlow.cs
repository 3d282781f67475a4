/*
 * Tutorial sequence blocks that send audio commands, either setting a state variable or starting
 * an action, to the world's AudioGlobalActorComponent. SoundFlow creates the in, done and error
 * ports and an errors result. Its Run marks the block Completed and reports Success on done in the
 * same run, without waiting. Each subclass calls base.Run and then issues its command once per
 * block instance, guarded by _DoAction.
 */
using System;
using static Game.GameDll;
using Ixtarex.VSS;

using Ixtarex.Engine;
using Ixtarex.Sequences;
using Game.Menus.Debug;


namespace Game.Sequence.Tutorial.Util
{
    public abstract class SoundFlow : TutorialBlock
    {
        public const string CategoryPath = "Tutorial/Utils";

        /// <summary>
        /// The only member is none. toErrorString lists each other set flag on its own line, and
        /// returns "none" when no other flag is set.
        /// </summary>
        [Flags]
        public enum Errors
        {
            none = 0,
        }
        protected String toErrorString(Errors errors)
        {
            var str = String.Empty;
            foreach (Errors e in Enum.GetValues(typeof(Errors)))
            {
                // Skipping none is needed because HasFlag(0) is true for every value.
                if (e == Errors.none) continue;
                if (errors.HasFlag(e))
                {
                    str = str + e.ToString() + '\n';
                }
            }
            if (String.IsNullOrEmpty(str)) str = Errors.none.ToString();
            return str;
        }

        Connection inConnection, error, errors;

        //outputs
        protected Connection completed;

        protected SoundFlow()
        {
            this.completed = AddOutput("done");

            this.inConnection = AddInput("in");

            this.error = AddOutput("error");

            this.errors = AddResult("errors", typeof(String));
        }

        /// <summary>
        /// Cleared after the command is sent, so later runs of the same instance send nothing.
        /// </summary>
        protected bool _DoAction = true;
        protected Errors ErrorLog { get; set; } = Errors.none;

        [BlockPropertyAttribute]
        public bool Completed { get; protected set; } = false;

        [BlockPropertyAttribute]
        public bool Skipped { get; protected set; } = false;

        /// <summary>
        /// A sound block never waits: it takes "done" at once, and the subclass sends its sound in
        /// the same run.
        /// </summary>
        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);
            // Completed and the done result are set before the subclass sends its command in the
            // same Run.
            Completed = true;
            r.Set(completed, BehaviorTreeFlowResult.Success);
        }

    }

    [SequenceBlockAttribute("SetSfxState", SoundFlow.CategoryPath)]
    public class SetSfxState : SoundFlow
    {
        /// <summary>
        /// Both default to an empty string and are evaluated against the script context each time
        /// the command is sent.
        /// </summary>
        public SequenceProperty<string> SetState_variableLabel { get; }
        public SequenceProperty<string> SetState_value { get; }

        public SetSfxState() : base()
        {
            this.SetState_variableLabel = AddProperty<string>("SetState_variableLabel", true, true, "");
            this.SetState_value = AddProperty<string>("SetState_value", true, true, "");

            this._DoAction = true;
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);
            // Order: base.Run first sets done, and then the state is sent.
            _Running_SetState(input, context, r);
        }

        //Action blocks execute only once, on first frame
        void _Running_SetState(Connection input, IScriptContext context, RunResult r)
        {
            if (this._DoAction)
            {
                // The label and value come from the context at run time, so bound variables take
                // their current values.
                GameDll.World.GetGlobalComponent<AudioGlobalActorComponent>().SetState(this.SetState_variableLabel.Evaluate(context), this.SetState_value.Evaluate(context));

                this._DoAction = false;
            }
        }

    }

    [SequenceBlockAttribute("StartSfxAction", SoundFlow.CategoryPath)]
    public class StartSfxAction : SoundFlow
    {
        public SequenceProperty<string> StartAction_actionLabel { get; }

        public StartSfxAction() : base()
        {
            this._DoAction = true;
            this.StartAction_actionLabel = AddProperty<string>("StartAction_actionLabel", true, true, "");
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);
            _Running_StartAction(input, context, r);
        }

        void _Running_StartAction(Connection input, IScriptContext context, RunResult r)
        {
            if (this._DoAction)
            {
                // The action label is evaluated at run time, and the action is started at most
                // once per block instance.
                GameDll.World.GetGlobalComponent<AudioGlobalActorComponent>().StartAction(this.StartAction_actionLabel.Evaluate(context));

                this._DoAction = false;
            }
        }
    }
}
