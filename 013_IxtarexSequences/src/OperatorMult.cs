/*
 * Binary * for two decimals, or a decimal and a vector in either order, which scales the vector.
 * Two vectors, strings or booleans throw SequenceException. Priority 11 puts it above + and -, so
 * 'a+b*c' becomes a b c * +.
 */
using System;
using System.Xml.Serialization;
using Ixtarex.Util;
using Ixtarex.Logs;
using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
	[Operator("*")]
	public class OperatorMult : OperatorToken
	{
		public OperatorMult()
		{
			Type = OperatorType.Decimal;
		}

		public ValueToken Eval(ValueToken left, ValueToken right)
		{
			if (left is DecimalToken && right is DecimalToken)
				return (DecimalToken)left * (DecimalToken)right;
			if (left is DecimalToken && right is Vector3Token)
				return (DecimalToken)left * (Vector3Token)right;
			if (left is Vector3Token && right is DecimalToken)
				return (Vector3Token)left * (DecimalToken)right;
			throw new SequenceException("Do not support multiplication between types " + left.GetType().ToString() + " and " + right.GetType().ToString());
		}

		public OperatorType Type { get; private set; }

		private const int priority = 11;
		public int Priority { get { return priority; } }
	}
}
