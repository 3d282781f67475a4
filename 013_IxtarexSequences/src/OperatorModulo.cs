/*
 * Binary % for two decimals, or a vector and a decimal, both through ExpressionHelper.CustomModulo
 * with truncation. So 7.9 % 3 gives 1, and any divisor below 1 gives 0. Other pairs throw
 * SequenceException.
 */
using System;
using System.Xml.Serialization;
using Ixtarex.Util;
using Ixtarex.Logs;
using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
	//######################################
	[Operator("%")]
	public class OperatorModulo : OperatorToken
	{
		public OperatorModulo()
		{
			Type = OperatorType.Decimal;
		}

		public ValueToken Eval(ValueToken left, ValueToken right)
		{
			if (left is DecimalToken && right is DecimalToken)
				return (DecimalToken)left % (DecimalToken)right;
			if (left is Vector3Token && right is DecimalToken)
				return (Vector3Token)left % (DecimalToken)right;
			throw new SequenceException("Do not support modulo between types " + left.GetType().ToString() + " and " + right.GetType().ToString());
		}

		public OperatorType Type { get; private set; }

		private const int priority = 11;
		public int Priority { get { return priority; } }
	}
}
