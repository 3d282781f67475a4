/*
 * Sequence block that marks tutorial section boundaries on the world's game CRM component. Its
 * Action property, picked from the enter, pause and exit choices, decides the call: enter calls
 * EnterSection and exit calls ExitSection, both with SectionId. The block then always continues
 * through out.
 */
#region Using Directives

using Game.Data;
using Game.Sequence.Tutorial.Util;
using Game.Tutorial;
using Ixtarex.Sequences;
using Game.Utils.Extensions;
using Game.Components.Gameplay;
using System.Collections.Generic;
using Ixtarex.Util;
using Ixtarex;

#endregion

namespace Game.Sequence.Tutorial.Util
{
    [SequenceBlock("PointcutSection", "Tutorial/Utils")]
    public class PointcutSectionBlock: TutorialBlock
    {
        protected ITutorialUtils Utils => Owner?.GetComponent<TutorialSequence>()?.Utils;

        private Connection inPin = null;
        private Connection outPin = null;

        /// <summary>
        /// Choice list for Action; the keys are shown in the editor, and the values are the strings
        /// that the switch in Run matches.
        /// </summary>
        private Dictionary<string, object> section_action{ get; set; } = new Dictionary<string, object>
        {
            {"enter", "enter"},
            {"pause", "pause"},
            {"exit", "exit"},
        };

        [BlockProperty, Choice("section_action")]
        public string Action { get; set; } = "enter";

        [BlockProperty]
        public string SectionId { get; set; }


        public override string Text => "PointcutSection";

        public PointcutSectionBlock()
        {
            inPin = AddInput("in");
            outPin = AddOutput("out");
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);
            
            // The CRM component is fetched from the world on every Run rather than kept by the
            // block.
            GameCrmComponent crm = Sequence.World.GetGameCRM();
            switch (Action)
            {
                case "enter":   crm.EnterSection(SectionId);    break;
                case "exit":    crm.ExitSection(SectionId);     break;
            }
            r.Set(outPin);
        }
    }

}
