/*
 * Binary + adds two decimals or two vectors and concatenates two strings. Any other pair, such as
 * a number and a string, throws SequenceException. Its priority of 10 matches subtraction and sits
 * below * / % at 11.
 */
using System;
using System.Xml.Serialization;
using Ixtarex.Util;
using Ixtarex.Logs;
using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
	[Operator("+")]
	public class OperatorAdd : OperatorToken
	{
		//-------------------------------
		public OperatorAdd()
		{
			Type = OperatorType.Decimal;
		}

		//-------------------------------
		public ValueToken Eval(ValueToken left, ValueToken right)
		{
			// Checks use the operands' runtime types, and the matching token operator builds a new
			// token.
			if (left is DecimalToken && right is DecimalToken)
				return (DecimalToken)left + (DecimalToken)right;
			if (left is Vector3Token && right is Vector3Token)
				return (Vector3Token)left + (Vector3Token)right;
			if (left is StringToken && right is StringToken)
				return (StringToken)left + (StringToken)right;
			throw new SequenceException("Do not support addition between types "+ left.GetType().ToString() + " and " + right.GetType().ToString());
		}

		//-------------------------------
		public OperatorType Type { get; private set; }

		private const int priority = 10;
		public int Priority { get { return priority; } }
	}
}
