using System;

namespace Ixtarex.Sequences
{
    /// <summary>
    /// Token interface
    /// </summary>
	public interface OperatorToken : Token
    {
        /// <summary>
        /// Evaluates the operator
        /// </summary>
        /// <param name="left">Left token</param>
        /// <param name="right">Right token</param>
        /// <returns>The result of the operator</returns>
        ValueToken Eval(ValueToken left, ValueToken right);

        /// <summary>
        /// Type of operator
        /// </summary>
        /// <value>Type of operator</value>
        OperatorType Type { get; }
        /// <summary>
        /// Operator precedence, used to decide evaluation order between operators in an expression.
        /// </summary>
        int Priority { get; }
    }

    /// <summary>
    /// Operator types
    /// </summary>
    public enum OperatorType
    {
        /// <summary>
        /// Comparison operator
        /// </summary>
        Comparison,

        /// <summary>
        /// Logical Operator
        /// </summary>
        Logical,

        /// <summary>
        /// Decimal operator
        /// </summary>
        Decimal,

        /// <summary>
        /// Unary Decimal operator
        /// </summary>
        UnaryDecimal
    }
}
