/*
 * Base for behaviour-tree action nodes, whose default label is "Action".
 */
using System;

namespace Ixtarex.Sequences
{
	public class BT_ActionBlock : BT_NodeBlock
	{
		public BT_ActionBlock() 
        {
            DefaultName = "Action";
        }
	}
}
