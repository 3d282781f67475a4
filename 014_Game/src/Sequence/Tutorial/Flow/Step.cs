/*
 * Abstract base for tutorial flow steps, each with an "in" input, an evaluable Name, an "error"
 * output and an "errors" string result. Run gives a blank name the tutorial's name, checks the
 * name and publishes accumulated errors as text. It routes to "error" when there is still no name
 * or no flow; otherwise it sets no pin, leaving derived steps to route.
 */
using System;

using Game.Tutorial;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Game.Components;
using Game.Menus.Debug;
using Ixtarex.Util;

namespace Game.Sequence.Tutorial.Flow
{
    public abstract class Step : TutorialBlock
    {
        public const string CategoryPath = "Tutorial/Flow";

        /// <summary>
        /// Flag values, so several errors can be combined in ErrorLog with |.
        /// </summary>
        public enum Errors
        {
            none = 0,
            no_step_name = 1 << 0,
            no_step_content = 1 << 1,
            onComplete_not_connected = 1 << 2,
            onSkip_not_connected = 1 << 3,
        }
        protected Errors ErrorLog { get; set; } = Errors.none;

        /// <summary>
        /// Lists the name of each set flag, one per line, and returns "none" when no flag is set.
        /// Example: no_step_name | onSkip_not_connected (1 | 8 = 9) gives
        /// "no_step_name\nonSkip_not_connected\n".
        /// </summary>
        protected string toErrorString(Errors errors)
        {
            string err = string.Empty;

            foreach(Errors e in Enum.GetValues(typeof(Errors)))
            {
                if (e == Errors.none) continue;
                if (errors.HasFlag(e)) err += e.ToString() + "\n";
            }
            if (string.IsNullOrEmpty(err)) err = Errors.none.ToString();
            return err;
        }

        /// <summary>
        /// True when the flow reports a step with this block's evaluated name as running, checked
        /// with no extra flags.
        /// </summary>
        public bool InStep(IScriptContext context)
        {
            return this.Flow.IsRunning(this.Name.Evaluate(context), TutorialComponent.TutoFlags.NoneFlag);
        }

        private void CheckStepName(IScriptContext context)
        {
            if (!string.IsNullOrWhiteSpace(this.Name.Evaluate(context)))
            {
                this.Text = this.Name.Evaluate(context) + " Step";
            }
            else
            {
                // ErrorLog is only OR-ed in this class and never cleared by it, so the flag stays
                // set on later runs.
                this.ErrorLog |= Errors.no_step_name;
            }
        }

        [BlockProperty]
        public bool Completed { get; protected set; } = false;

        [BlockProperty]
        public bool Skipped { get; protected set; } = false;


        public SequenceProperty<string> Name;

        protected Connection inConnection;
        protected Connection error;
        protected Connection errors;

        protected Step()
        {
            this.inConnection = base.AddInput("in");
            Name = AddProperty<string>("Name", true, true, "");
            this.error = base.AddOutput("error");
            this.errors = base.AddResult("errors", typeof(string));
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            if (Sequence != null)
            {
                if (string.IsNullOrWhiteSpace(Name.Evaluate(context)))
                {
                    // A blank name falls back to the tutorial's name; the connection is used only
                    // if one is wired, otherwise the immediate value applies.
                    Name.ImmediateValue = Sequence.Tutorial;
                    Name.UseConnection = Name.Connection != null;
                }
            }

            CheckStepName(context);

            errors.SetValue(toErrorString(ErrorLog), context);

            if ( string.IsNullOrWhiteSpace(Name.Evaluate(context)) || Flow == null)
            {
                r.Set(error, BehaviorTreeFlowResult.Failure);
            }
        }
    }
}
