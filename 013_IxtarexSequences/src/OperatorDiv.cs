/*
 * Binary / for two decimals or a vector divided by a decimal; a decimal divided by a vector, or
 * any other pair, throws SequenceException. Decimal division is float division, so dividing by
 * zero yields infinity or NaN rather than an exception.
 */
using System;
using System.Xml.Serialization;
using Ixtarex.Util;
using Ixtarex.Logs;
using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
	[Operator("/")]
	public class OperatorDiv : OperatorToken
	{
		public OperatorDiv()
		{
			Type = OperatorType.Decimal;
		}

		public ValueToken Eval(ValueToken left, ValueToken right)
		{
			if (left is DecimalToken && right is DecimalToken)
				return (DecimalToken)left / (DecimalToken)right;
			if (left is Vector3Token && right is DecimalToken)
				return (Vector3Token)left / (DecimalToken)right;
			throw new SequenceException("Do not support division between types " + left.GetType().ToString() + " and " + right.GetType().ToString());
		}

		public OperatorType Type { get; private set; }

		private const int priority = 11;
		public int Priority { get { return priority; } }
	}
}
