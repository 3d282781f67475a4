/*
 * Action block that takes an input Vector3, overwrites each of its X, Y or Z components whose
 * property evaluates to a value, and writes the vector out. Components whose property is null keep
 * the input's value, so with input (1, 2, 3) and only y set to 5 the result is (1, 5, 3). The
 * result is written only when its connection is wired or public, and flow then continues to the
 * out connection.
 */
using System;
using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
    [SequenceBlock("Change Vector3", "Action/Vector3 Operations")]
    class ChangeVector3Block : ActionBlock
    {
        public override string Text
        {
            get
            {
                return "Change";
            }
        }
        public ChangeVector3Block()
        {
            inConnection = AddInput("in");
            outConnection = AddOutput("out");

            vector3Connection = AddParameter("vector3", typeof(Vector3), false);
            resultConnection = AddResult("result", typeof(Vector3));

            modifiedX = AddProperty<float?>("x", true, true, "", 0);
            modifiedY = AddProperty<float?>("y", true, true, "", 1);
            modifiedZ = AddProperty<float?>("z", true, true, "", 2);

        }

        public override void Run(Connection input, IScriptContext context, RunResult result)
        {
            Vector3 vector3 = (Vector3)vector3Connection.GetValue(context);

            // Each component is evaluated against the context on every run, and a null result
            // means "leave this component unchanged" rather than zero.
            float? x = modifiedX.Evaluate(context);
            if(x != null)
            {
                vector3.X = x.Value;
            }
            float? y = modifiedY.Evaluate(context);
            if (y != null)
            {
                vector3.Y = y.Value;
            }
            float? z = modifiedZ.Evaluate(context);
            if (z != null)
            {
                vector3.Z = z.Value;
            }

            if (resultConnection.Connected || resultConnection.IsPublic)
            {
                resultConnection.SetValue(vector3, context);
            }
            
            result.Set(outConnection, BehaviorTreeFlowResult.Undefined, true);
        }

        private SequenceProperty<float?> modifiedX;
        private SequenceProperty<float?> modifiedY;
        private SequenceProperty<float?> modifiedZ;
        
        private Connection inConnection;
        private Connection outConnection;
        private Connection vector3Connection;
        private Connection resultConnection;
    }
}
