/*
 * Unary minus and logical not, which the tokenizer pushes itself because they have no
 * OperatorAttribute. Their UnaryDecimal type makes ExecuteTokens pop one operand, passed as left,
 * with right null.
 */
using System;
using System.Xml.Serialization;
using Ixtarex.Util;
using Ixtarex.Logs;
using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
	//######################################
	public class OperatorUnaryMinus : OperatorToken
	{
		public OperatorUnaryMinus()
		{
			Type = OperatorType.UnaryDecimal;
		}

		public ValueToken Eval(ValueToken left, ValueToken right)
		{
			if (left is DecimalToken)
				return new DecimalToken(-(float)((DecimalToken)left).Value);
			if (left is Vector3Token)
				return new Vector3Token(-(Vector3)((Vector3Token)left).Value);

			throw new SequenceException("Do not support OperatorUnaryMinus on type " + left.GetType().ToString());
		}

		public OperatorType Type { get; private set; }

		/// <summary>
		/// Priority 100 is above every binary operator, so the sign applies to the nearest operand:
		/// '-a*b' is (-a)*b.
		/// </summary>
		private const int priority = 100;
		public int Priority { get { return priority; } }
	}

	//######################################
	public class OperatorUnaryNot : OperatorToken
	{
		public OperatorUnaryNot()
		{
			Type = OperatorType.UnaryDecimal;
		}

		public ValueToken Eval(ValueToken left, ValueToken right)
		{
			return new BoolToken(!(bool)((BoolToken)left).Value);
		}

		public OperatorType Type { get; private set; }

		private const int priority = 100;
		public int Priority { get { return priority; } }
	}
}
