/*
 * Comparison operators, all of type Comparison at priority 3. That places them between arithmetic
 * (10 and 11) and logic (1 and 2), so 'a+1 < b && c' computes the sum, then the comparison, then
 * the &&. The four ordering operators cast both sides to DecimalToken, so a string, bool or vector
 * operand throws InvalidCastException. == and != accept pairs of booleans, decimals, strings,
 * vectors or enums, and throw SequenceException for a mixed pair. Being left-associative, 'a < b
 * == c' compares the boolean result of a < b with c.
 */
using System;
using System.Xml.Serialization;
using Ixtarex.Util;
using Ixtarex.Logs;
using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
	//######################################
	[Operator("<")]
	public class OperatorSmallerThan : OperatorToken
	{
		public OperatorSmallerThan()
		{
			Type = OperatorType.Comparison;
		}

		public ValueToken Eval(ValueToken left, ValueToken right)
		{
			// Compares the two stored floats; the result is always a new BoolToken.
			return new BoolToken(((float)((DecimalToken)left).Value < (float)((DecimalToken)right).Value));
		}

		public OperatorType Type { get; private set; }

		private const int priority = 3;
		public int Priority { get { return 3; } }
	}

	//######################################
	[Operator("<=")]
	public class OperatorSmallerEQThan : OperatorToken
	{
		public OperatorSmallerEQThan()
		{
			Type = OperatorType.Comparison;
		}

		public ValueToken Eval(ValueToken left, ValueToken right)
		{
			return new BoolToken(((float)((DecimalToken)left).Value <= (float)((DecimalToken)right).Value));
		}

		public OperatorType Type { get; private set; }

		private const int priority = 3;
		public int Priority { get { return 3; } }
	}

	//######################################
	[Operator(">")]
	public class OperatorGreaterThan : OperatorToken
	{
		public OperatorGreaterThan()
		{
			Type = OperatorType.Comparison;
		}

		public ValueToken Eval(ValueToken left, ValueToken right)
		{
			return new BoolToken(((float)((DecimalToken)left).Value > (float)((DecimalToken)right).Value));
		}

		public OperatorType Type { get; private set; }

		private const int priority = 3;
		public int Priority { get { return 3; } }
	}

	//######################################
	[Operator(">=")]
	public class OperatorGreaterEQThan : OperatorToken
	{
		public OperatorGreaterEQThan()
		{
			Type = OperatorType.Comparison;
		}

		public ValueToken Eval(ValueToken left, ValueToken right)
		{
			return new BoolToken(((float)((DecimalToken)left).Value >= (float)((DecimalToken)right).Value));
		}

		public OperatorType Type { get; private set; }

		private const int priority = 3;
		public int Priority { get { return 3; } }
	}

	//######################################
	[Operator("==")]
	public class OperatorEQ : OperatorToken
	{
		public OperatorEQ()
		{
			Type = OperatorType.Comparison;
		}


		/// <summary>
		/// Overload resolution is static. ExecuteTokens passes operands cast to ValueToken, so its
		/// calls resolve to the ValueToken overload below, not to these typed ones.
		/// </summary>
		public ValueToken Eval(StringToken left, StringToken right)
		{
			return new BoolToken((string)left.Value == (string)right.Value);
		}
		public ValueToken Eval(DecimalToken left, DecimalToken right)
		{
			// Exact equality on the stored floats, with no tolerance.
			return new BoolToken((float)left.Value == (float)right.Value);
		}
		/// <summary>
		/// Tries each supported pair in turn; both sides must have the same token type.
		/// </summary>
		public ValueToken Eval(ValueToken left, ValueToken right)
		{
			if (left is BoolToken && right is BoolToken)
				return new BoolToken((bool)((BoolToken)left).Value == (bool)((BoolToken)right).Value);
			if (left is DecimalToken && right is DecimalToken)
				return new BoolToken((float)((DecimalToken)left).Value == (float)((DecimalToken)right).Value);
			if (left is StringToken && right is StringToken)
				return new BoolToken((string)((StringToken)left).Value == (string)((StringToken)right).Value);
			// Vector3Token's == already returns a BoolToken, which is returned as is.
			if (left is Vector3Token && right is Vector3Token)
				return (Vector3Token)left == (Vector3Token)right;
			// Enum values compare with Equals, which is false for values of different enum types
			// even when their numbers match.
			if (left is EnumToken && right is EnumToken)
				return new BoolToken(((EnumToken)left).Value.Equals(((EnumToken)right).Value));

			throw new SequenceException("Do not support comparison between types " + left.GetType().ToString() + " and " + right.GetType().ToString());
		}

		public OperatorType Type { get; private set; }

		private const int priority = 3;
		public int Priority { get { return 3; } }
	}

	//######################################
	[Operator("!=")]
	public class OperatorNEQ : OperatorToken
	{
		public OperatorNEQ()
		{
			Type = OperatorType.Comparison;
		}
		
		public ValueToken Eval(ValueToken left, ValueToken right)
		{
			// Each branch negates the matching OperatorEQ branch.
			if (left is BoolToken && right is BoolToken)
				return new BoolToken(!((bool)((BoolToken)left).Value == (bool)((BoolToken)right).Value));
			if (left is DecimalToken && right is DecimalToken)
				return new BoolToken(!((float)((DecimalToken)left).Value == (float)((DecimalToken)right).Value));
			if (left is StringToken && right is StringToken)
				return new BoolToken((string)((StringToken)left).Value != (string)((StringToken)right).Value);
			if (left is Vector3Token && right is Vector3Token)
				return (Vector3Token)left != (Vector3Token)right;
			if (left is EnumToken && right is EnumToken)
				return new BoolToken(!((EnumToken)left).Value.Equals(((EnumToken)right).Value));

			throw new SequenceException("Do not support comparison between types " + left.GetType().ToString() + " and " + right.GetType().ToString());
		}

		public OperatorType Type { get; private set; }

		private const int priority = 3;
		public int Priority { get { return 3; } }
	}
}
