/*
 * Scales or raises a float for camera sequences, then clamps it to a range. The constructor
 * registers flow in/out, one float parameter and one float result. Run applies the mode chosen by
 * type with exponent or factor n, clamps, stores the result and signals success.
 */
using Ixtarex.Sequences;
using Ixtarex.Engine;

namespace Game.Sequence.Camera
{
    [SequenceBlock("Multiplier", "Action/Camera")]
    public class Multiplier : ActionBlock
    {
        #region Enums
        public enum MultiplierType
        {
            Linear = 0,
            Exponential = 1
        };
        #endregion

        #region Members
        [BlockProperty]
        public MultiplierType type { get; set; } = MultiplierType.Linear;

        [BlockProperty]
        public float n { get; set; } = 1.0f;

        [BlockProperty]
        public float clampMin { get; set; } = 0f;

        [BlockProperty]
        public float clampMax { get; set; } = 1f;

        protected Connection inConnection;
        protected Connection outConnection;
        protected Connection value;
        protected Connection result;
        #endregion

        public Multiplier()
        {
            Text = "Cam Multiplier";

            inConnection = AddInput("in");
            outConnection = AddOutput("out");
            value = AddParameter("Value", typeof(float));
            result = AddResult("Result", typeof(float));
        }

        #region Methods
        public override void Init()
        {
            base.Init();
        }

        public override void Init(IScriptContext context)
        {
        }

        public override void OnStop(IScriptContext context)
        {
            base.OnStop(context);
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            float val = (float)value.GetValue(context);

            // Example with value 0.5 and n 2: Linear gives 1.0, which the clamp keeps at 1;
            // Exponential gives 0.25.
            if (type == MultiplierType.Linear) 
            {
                val = val * n;
            } 
            else 
            {
                // Math.Pow returns NaN for a negative base with a non-integer exponent.
                val = (float)System.Math.Pow(val, n);
            }

            // With the default bounds the result always lands in 0 to 1, so a factor above 1 can
            // saturate.
            val = GameMath.Clamp(val, clampMin, clampMax);

            result.SetValue(val, context);
            r.Set(outConnection, BehaviorTreeFlowResult.Success);
        }
        #endregion
    }
}
