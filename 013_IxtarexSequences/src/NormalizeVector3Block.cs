/*
 * Action block that reads a Vector3 parameter, writes its normalized form to the result connection
 * and continues on the out connection.
 */
using System;

using Ixtarex.Engine;
using Ixtarex.Util;

namespace Ixtarex.Sequences
{
    [SequenceBlock("Normalize Vector3", "Action/Vector3 Operations")]
    class NormalizeVector3Block : ActionBlock
    {
        Connection inConnection;
        Connection outConnection;
        Connection parameterConnection;
        Connection resultConnection;

        public override string Text
        {
            get { return "Normalize"; }
        }

        public NormalizeVector3Block()
            : base()
        {
            inConnection = AddInput("in");
            outConnection = AddOutput("out");

            parameterConnection = AddParameter("vector3", typeof(Vector3), false);
            resultConnection = AddResult("result", typeof(Vector3));
            Text = "Normalize";
        }

        public override void Run(Connection input, IScriptContext context, RunResult result)
        {
            // The parameter must be wired or public; otherwise running fails with a
            // SequenceException.
            if( !(parameterConnection.Connected || parameterConnection.IsPublic) )
            {
                throw new SequenceException(this, "NormalizeVector3Block must receive a Vector3 parameter.");
            }

            // The value is unboxed straight to Vector3, so any value of another type throws here.
            Vector3 vector3 = (Vector3)parameterConnection.GetValue(context);

            // A zero vector has no direction, so it is passed through unchanged instead of being
            // normalized.
            Vector3 normalized = vector3.IsZero ? vector3 : vector3.GetNormalized();

            if( resultConnection != null )
            {
                resultConnection.SetValue(normalized, context);
            }

            result.Set(outConnection, BehaviorTreeFlowResult.Undefined);
        }
    }
}
