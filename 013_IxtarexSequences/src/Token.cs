/*
 * Typed value tokens for the evaluator's stack, plus VariableToken, which holds only a name until
 * ExecuteTokens resolves it. Each value token wraps one field and exposes it as object through
 * Value. The setter casts, so assigning a value of the wrong type throws InvalidCastException. The
 * operator overloads build new tokens and leave their operands unchanged; the Operator classes
 * check runtime types before calling them.
 */
using Ixtarex.Engine;
using System;

namespace Ixtarex.Sequences
{
	//-------------------------------
	public class StringToken : ValueToken
	{
		private string value;

		//-------------------------------
		public StringToken(string value)
		{
			Value = value;
		}

		//-------------------------------
		public static StringToken operator +(StringToken left, StringToken right)
		{
			return new StringToken((string)left.Value + (string)right.Value);
		}

		//-------------------------------
		public object Value
		{
			get { return value; }
			set { this.value = (string)value;  }
		}
	}

	//-------------------------------
	public class DecimalToken : ValueToken
	{
		/// <summary>
		/// Every number ends up as a float, including int symbol values and parsed literals.
		/// </summary>
		private float value;

		//-------------------------------
		public DecimalToken(float value)
		{
			this.value = value;
		}

		//-------------------------------
		public static DecimalToken operator +(DecimalToken left, DecimalToken right)
		{
			return new DecimalToken((float)left.Value + (float)right.Value);
		}

		//-------------------------------
		public static DecimalToken operator -(DecimalToken left, DecimalToken right)
		{
			return new DecimalToken((float)left.Value - (float)right.Value);
		}

		//-------------------------------
		public static DecimalToken operator *(DecimalToken left, DecimalToken right)
		{
			return new DecimalToken((float)left.Value * (float)right.Value);
		}

		//-------------------------------
		public static DecimalToken operator /(DecimalToken left, DecimalToken right)
		{
			// Float division: x / 0 gives infinity or NaN, not an exception.
			return new DecimalToken((float)left.Value / (float)right.Value);
		}

		//-------------------------------
		public static DecimalToken operator %(DecimalToken left, DecimalToken right)
		{
			// Both sides are truncated before the modulo, so 5.5 % 2 gives 1 and a divisor of 0.5
			// gives 0.
			return new DecimalToken(ExpressionHelper.CustomModulo((float)left.Value, (float)right.Value, true));
		}


		//-------------------------------
		public object Value
		{
			get { return value; }
			set { this.value = (float)value; }
		}
	}

	//-------------------------------
	public class Vector3Token : ValueToken
	{
		/// <summary>
		/// Operators on this field use the Vector3 operators from Ixtarex.Engine.
		/// </summary>
		private Vector3 value;

		//-------------------------------
		public Vector3Token(Vector3 value)
		{
			this.value = value;
		}

		//-------------------------------
		public static Vector3Token operator -(Vector3Token left)
		{
			// Negates the whole vector. OperatorUnaryMinus negates the Vector3 value directly
			// instead of calling this.
			return new Vector3Token(-(Vector3)left.Value);
		}

		//-------------------------------
		public static Vector3Token operator +(Vector3Token left, Vector3Token right)
		{
			return new Vector3Token((Vector3)left.Value + (Vector3)right.Value);
		}

		//-------------------------------
		public static Vector3Token operator -(Vector3Token left, Vector3Token right)
		{
			return new Vector3Token((Vector3)left.Value - (Vector3)right.Value);
		}

		//-------------------------------
		public static Vector3Token operator *(DecimalToken left, Vector3Token right)
		{
			// Both operand orders exist, so OperatorMult can scale a vector from either side.
			return new Vector3Token((float)left.Value * (Vector3)right.Value);
		}

		//-------------------------------
		public static Vector3Token operator *(Vector3Token left, DecimalToken right)
		{
			return new Vector3Token((Vector3)left.Value * (float)right.Value);
		}

		//-------------------------------
		public static Vector3Token operator /(Vector3Token left, DecimalToken right)
		{
			return new Vector3Token((Vector3)left.Value / (float)right.Value);
		}

		//-------------------------------
		public static Vector3Token operator %(Vector3Token left, DecimalToken right)
		{
			// Each component goes through the same modulo as DecimalToken.
			Vector3 vector = (Vector3)left.Value;
			// So (7, -7, 2.5) % 3 gives (1, 2, 2), since -7 floors to a remainder of 2 and 2.5
			// truncates to 2.
			float divisor = (float)right.Value;
			return new Vector3Token(new Vector3(ExpressionHelper.CustomModulo(vector.X, divisor, true), ExpressionHelper.CustomModulo(vector.Y, divisor, true), ExpressionHelper.CustomModulo(vector.Z, divisor, true)));
		}

		//-------------------------------
		public static BoolToken operator ==(Vector3Token left, Vector3Token right)
		{
			// Returns a BoolToken rather than a bool, so == between two Vector3Token values yields
			// a token that OperatorEQ can return unchanged.
			return new BoolToken((Vector3)left.Value == (Vector3)right.Value);
		}

		//-------------------------------
		public static BoolToken operator !=(Vector3Token left, Vector3Token right)
		{
			return new BoolToken((Vector3)left.Value != (Vector3)right.Value);
		}

		//-------------------------------
		public object Value
		{
			get { return value; }
			set { this.value = (Vector3)value; }
		}

		//-------------------------------
		public override bool Equals(object obj)
		{
			// Equality goes by the wrapped vector, matching GetHashCode below, so tokens holding
			// equal vectors hash alike.
			if (obj is Vector3Token)
			{
				return value.Equals(((Vector3Token)obj).value);
			}
			else
			{
				return false;
			}
		}

		public override int GetHashCode()
		{
			return value.GetHashCode();
		}
	}

	//-------------------------------
	public class BoolToken : ValueToken
	{
		private bool value;

		//-------------------------------
		public BoolToken(bool value)
		{
			Value = value;
		}

		//-------------------------------
		public static BoolToken operator &(BoolToken left, BoolToken right)
		{
			// OperatorAnd combines the raw bool values rather than calling this overload.
			return new BoolToken((bool)left.Value && (bool)right.Value);
		}

		//-------------------------------
		public object Value
		{
			get { return value; }
			set { this.value = (bool)value; }
		}
	}

	//-------------------------------
	public class EnumToken : ValueToken
	{
		/// <summary>
		/// Stored as System.Enum, so any enum type fits; the setter throws for a non-enum value.
		/// </summary>
		private Enum value;

		//-------------------------------
		public EnumToken(object value)
		{
			Value = value;
		}

		//-------------------------------
		public object Value
		{
			get { return value; }
			set { this.value = (Enum)value; }
		}
	}

	//-------------------------------
	public class VariableToken : Token
	{
		//-------------------------------
		public VariableToken(string name)
		{
			// Not a ValueToken: ExecuteTokens replaces it with a value token from ProcessSymbol
			// before any operator sees it.
			Name = name;
		}

		//-------------------------------
		public string Name { get; set; }
	}
}
