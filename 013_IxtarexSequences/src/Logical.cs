/*
 * Logical && and || operators, registered by their text through OperatorAttribute. Both operands
 * are already evaluated when Eval runs, and each must be a BoolToken or the cast throws.
 */
using System;
using System.Xml.Serialization;
using Ixtarex.Util;
using Ixtarex.Logs;
using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
	//######################################
	[Operator("&&")]
	public class OperatorAnd : OperatorToken
	{
		public OperatorAnd()
		{
			Type = OperatorType.Logical;
		}

		public ValueToken Eval(ValueToken left, ValueToken right)
		{
			return new BoolToken((bool)((BoolToken)left).Value & (bool)((BoolToken)right).Value);
		}

		public OperatorType Type { get; private set; }

		/// <summary>
		/// &amp;&amp; at 2 binds tighter than || at 1, so 'a || b &amp;&amp; c' is a || (b
		/// &amp;&amp; c). Both sit below the comparisons at 3.
		/// </summary>
		private const int priority = 2;
		public int Priority { get { return priority; } }
	}

	//######################################
	[Operator("||")]
	public class OperatorOr : OperatorToken
	{
		public OperatorOr()
		{
			Type = OperatorType.Logical;
		}

		public ValueToken Eval(ValueToken left, ValueToken right)
		{
			return new BoolToken((bool)((BoolToken)left).Value | (bool)((BoolToken)right).Value);
		}

		public OperatorType Type { get; private set; }

		private const int priority = 1;
		public int Priority { get { return priority; } }
	}
}
