using System;
using System.Collections.Generic;

namespace Game.Utils.Calculator
{
    /// <summary>
    /// Base node of a formula tree: evaluates to a float from a list of context objects.
    /// </summary>
    public abstract class Calculator
    {
        public enum CalculatorType
        {
            CT_STATICVAL,
            CT_ROUNDVAL,
            CT_CLAMP,
            CT_IFCONDITION,
            CT_PROPERTY,
            CT_PROPERTYUNCHECK,
            CT_RANDOM,
            CT_OPERATOR,
            CT_ADVANCEOPERATOR2
        }

        public CalculatorType type { get; private set; }

        protected Calculator(CalculatorType calcType)
        {
            type = calcType;
        }

        public abstract float Calc(List<Object> objs);

        /// <summary>
        /// The object at objIndex when it is of the given type, otherwise null.
        /// </summary>
        protected static Object GetInstance(List<Object> objs, Type classType, int objIndex)
        {
            if (objs == null || objIndex < 0 || objIndex >= objs.Count)
                return null;

            Object obj = objs[objIndex];
            return classType.IsInstanceOfType(obj) ? obj : null;
        }
    }

    /// <summary>
    /// n-ary + - * /, applied left to right over calcValues: [a,b,c] with BO_SUBSTRACT gives a-b-c.
    /// </summary>
    public class CalculatorBasicOperator : Calculator
    {
        public enum BasicOperator
        {
            BO_ADDITION,
            BO_SUBSTRACT,
            BO_MULTIPLY,
            BO_DIVIDE
        }

        public BasicOperator calcOperator { get; set; } = BasicOperator.BO_ADDITION;
        public List<Calculator> calcValues { get; set; } = new List<Calculator>();

        public CalculatorBasicOperator() : base(CalculatorType.CT_OPERATOR) { }

        public override float Calc(List<Object> objs)
        {
            if (calcValues.Count == 0)
                return 0.0f;

            float result = calcValues[0]?.Calc(objs) ?? 0.0f;
            for (int i = 1; i < calcValues.Count; ++i)
            {
                float val = calcValues[i]?.Calc(objs) ?? 0.0f;
                switch (calcOperator)
                {
                    case BasicOperator.BO_ADDITION: result += val; break;
                    case BasicOperator.BO_SUBSTRACT: result -= val; break;
                    case BasicOperator.BO_MULTIPLY: result *= val; break;
                    case BasicOperator.BO_DIVIDE: result /= val; break;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// pow(base,exponent), root(value,base) and log(value,base). A missing exponent or root base
    /// counts as 2 and a missing log base as 10.
    /// </summary>
    public class CalculatorAdvanceOperator2 : Calculator
    {
        public enum AdvanceOperator
        {
            AO_POWER,
            AO_ROOT,
            AO_LOG
        }

        public AdvanceOperator calcOperator { get; set; } = AdvanceOperator.AO_POWER;
        public Calculator baseV { get; set; } = null;
        public Calculator value { get; set; } = null;

        public CalculatorAdvanceOperator2() : base(CalculatorType.CT_ADVANCEOPERATOR2) { }

        public override float Calc(List<Object> objs)
        {
            switch (calcOperator)
            {
                case AdvanceOperator.AO_POWER:
                    return (float)Math.Pow(baseV?.Calc(objs) ?? 0.0f, value?.Calc(objs) ?? 2.0f);
                case AdvanceOperator.AO_ROOT:
                    return (float)Math.Pow(value?.Calc(objs) ?? 0.0f, 1.0 / (baseV?.Calc(objs) ?? 2.0f));
                case AdvanceOperator.AO_LOG:
                    return (float)Math.Log(value?.Calc(objs) ?? 0.0f, baseV?.Calc(objs) ?? 10.0f);
            }

            return 0.0f;
        }
    }

    /// <summary>
    /// Keeps a formula's text and builds its calculator on first use; a formula that does not
    /// parse evaluates to 0.
    /// </summary>
    public class CalculatorAutoGenerateFromString
    {
        public string formula { get; private set; }

        private Calculator _calculator;
        private bool _generated;

        public CalculatorAutoGenerateFromString(string formula)
        {
            this.formula = formula;
        }

        public float Calc(List<Object> objs)
        {
            if (!_generated)
            {
                _calculator = string.IsNullOrEmpty(formula) ? null : CalculatorParser.ParseString(formula);
                _generated = true;
            }

            return _calculator?.Calc(objs) ?? 0.0f;
        }
    }
}
