/*
 * Base for behaviour-tree nodes. Each node gets a flow input "in" and an output "out", keeps a
 * default name, and builds its display Text from the user-given Name plus a short description.
 * SetResult reports a flow result on "out".
 */
using Ixtarex.Util;

namespace Ixtarex.Sequences
{
	public class BT_NodeBlock : ActionBlock
	{		
		protected bool bShowDebug;
        private string defaultName;

		protected Connection parentConnection;
		protected Connection outConnection;

		protected string shortDescription; 

		public BT_NodeBlock()
		{
            DefaultName = "Node";
            parentConnection = AddFlowInput("in");
            outConnection = AddOutput("out");
            DebugName = "";
            ShowDebug = false;
         }

		[VisibleIf("ShowDebug")]
        [BlockProperty]
        public string DebugName { get; set; }

        /// <summary>
        /// Subclasses override this to react when the debug flag is toggled, for example to show
        /// extra connections.
        /// </summary>
        protected virtual void showDebugSet(bool value)
        {
            bShowDebug = value;
        }

		[BlockProperty]
		public bool ShowDebug
		{
			get{ return bShowDebug; }
            set{ showDebugSet(value);}
		}

        /// <summary>
        /// Setting the default also sets Text, so the label shows the default until a Name is
        /// assigned.
        /// </summary>
        protected string DefaultName
        {
            get
            {
                return defaultName;
            }
            set
            {
                defaultName = value;
                Text = value;
            }
        }

		[BlockProperty]
		public override string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;

				// Only an empty string falls back to the default. For example, Name "Greet" on an
				// Echo node gives "Greet ECHO", while a null name gives " ECHO".
				if ( value == "" )
				{
					Text = DefaultName;
				}
				else
				{
                    Text = value + " " + shortDescription;
				}

				OnChanged();
			}
		}

		protected void SetResult( RunResult result, BehaviorTreeFlowResult value )
		{
			result.Set( outConnection, value );
		}
	}
}
