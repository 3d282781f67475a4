/*
 * Binary - for two decimals or two vectors; other pairs throw SequenceException. It shares
 * priority 10 with +, and equal priorities pop first, so 'a-b+c' evaluates as (a-b)+c.
 */
using System;
using System.Xml.Serialization;
using Ixtarex.Util;
using Ixtarex.Logs;
using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
	//######################################
	[Operator("-")]
	public class OperatorSub : OperatorToken
	{
		public OperatorSub()
		{
			Type = OperatorType.Decimal;
		}

		public ValueToken Eval(ValueToken left, ValueToken right)
		{
			if (left is DecimalToken && right is DecimalToken)
				return (DecimalToken)left - (DecimalToken)right;
			if (left is Vector3Token && right is Vector3Token)
				return (Vector3Token)left - (Vector3Token)right;
			throw new SequenceException("Do not support substraction between types " + left.GetType().ToString() + " and " + right.GetType().ToString());
		}

		public OperatorType Type { get; private set; }

		private const int priority = 10;
		public int Priority { get { return priority; } }
	}
}
