/*
 * Defines node types for a tree of numeric expressions that is evaluated against a list of context
 * objects. Each node's Calc takes the same objs list and passes it down to its child calculators,
 * so evaluating the root evaluates the whole tree recursively. A separate condition hierarchy
 * returns booleans, which CalculatorIf uses to pick a branch. The leaf nodes are constants, values
 * read by reflection from an object in the list, and random draws. The inner nodes round, clamp or
 * branch. Most missing children give 0, except clamp bounds, where a missing bound means no limit
 * on that side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Game.Utils.Calculator
{
    public class CalculatorStaticValue : Calculator
    {
        public float value { get; set; } = 0.0f;

        public CalculatorStaticValue() : base( CalculatorType.CT_STATICVAL ) { }

        /// <summary>
        /// Ignores objs, so the result does not depend on the context.
        /// </summary>
        public override float Calc(List<Object> objs) { return value; }
    }

    public class CalculatorRoundValue : Calculator
    {
        public enum RoundType
        {
            RT_NORMAL,
            RT_FLOOR,
            RT_CEIL
        }

        public RoundType roundType { get; set; } = RoundType.RT_NORMAL;
        public Calculator value { get; set; } = null;

        public CalculatorRoundValue() : base(CalculatorType.CT_ROUNDVAL) { }

        public override float Calc(List<Object> objs)
        {
            // A missing child gives 0 without calling any rounding function.
            if (value == null)
                return 0.0f;

            switch(roundType)
            {
                case RoundType.RT_FLOOR: return Ixtarex.Engine.GameMath.Floor(value.Calc(objs));
                case RoundType.RT_CEIL: return Ixtarex.Engine.GameMath.Ceil(value.Calc(objs));
                case RoundType.RT_NORMAL:
                // RT_NORMAL and any unlisted enum value both fall through to Round.
                default: return Ixtarex.Engine.GameMath.Round(value.Calc(objs));
            }
        }
    }

    public class CalculatorClamp : Calculator
    {
        public enum ClampType
        {
            CLT_CLAMP,
            CLT_MIN,
            CLT_MAX
        }

        /// <summary>
        /// CLT_MIN combines the value with maxVal through Min, and CLT_MAX combines it with minVal
        /// through Max, so each of these modes applies one bound only.
        /// </summary>
        public ClampType clampType { get; set; } = ClampType.CLT_CLAMP;
        public Calculator value { get; set; } = null;
        public Calculator minVal { get; set; } = null;
        public Calculator maxVal { get; set; } = null;

        public CalculatorClamp() : base( CalculatorType.CT_CLAMP ) { }

        public override float Calc(List<Object> objs)
        {
            if (value == null)
                return 0.0f;

            float val = value.Calc(objs);

            switch (clampType)
            {
                // A null bound is replaced by float.MinValue or float.MaxValue. For example, val 5
                // with minVal null and maxVal 3 becomes Clamp(5, float.MinValue, 3).
                case ClampType.CLT_CLAMP: return Ixtarex.Engine.GameMath.Clamp(val, minVal == null ? float.MinValue : minVal.Calc(objs), maxVal == null ? float.MaxValue : maxVal.Calc(objs));
                // With no maxVal, the value passes through unchanged.
                case ClampType.CLT_MIN: return maxVal == null ? val : Ixtarex.Engine.GameMath.Min(val, maxVal.Calc(objs));
                case ClampType.CLT_MAX: return minVal == null ? val : Ixtarex.Engine.GameMath.Max(val, minVal.Calc(objs));
            }

            // Reached only for enum values outside the three cases.
            return val;
        }
    }

    public class CalculatorConditionBase
    {
        public enum ConditionType
        {
            CC_AndOr,
            CC_Simple
        }

        /// <summary>
        /// Set once by the subclass constructor; the private setter keeps it fixed afterwards.
        /// </summary>
        public ConditionType type { get; private set; } = ConditionType.CC_Simple;

        public CalculatorConditionBase(ConditionType condType)
        {
            type = condType;
        }

        /// <summary>
        /// The base version always returns false; subclasses override it.
        /// </summary>
        public virtual bool TestCondition(List<Object> objs)
        {
            return false;
        }
    }

    public class CalculatorConditionSimple : CalculatorConditionBase
    {
        public enum ConditionCheckType
        {
            CCT_Smaller,
            CCT_SmallerOrEqual,
            CCT_GreaterOrEqual,
            CCT_Greater,
            CCT_Different,
            CCT_Same
        }

        public ConditionCheckType checkType { get; set; } = ConditionCheckType.CCT_Same;
        public Calculator value1 { get; set; } = null;
        public Calculator value2 { get; set; } = null;

        public CalculatorConditionSimple() : base(ConditionType.CC_Simple) { }

        public override bool TestCondition(List<Object> objs)
        {
            // Any null operand gives false, even for CCT_Different.
            if (value1 == null || value2 == null)
                return false;

            // Both operands are evaluated before the comparison, whichever check type is chosen.
            float val1 = value1.Calc(objs);
            float val2 = value2.Calc(objs);

            switch (checkType)
            {
                case ConditionCheckType.CCT_Smaller: return val1 < val2;
                case ConditionCheckType.CCT_SmallerOrEqual: return val1 <= val2;
                case ConditionCheckType.CCT_GreaterOrEqual: return val1 >= val2;
                case ConditionCheckType.CCT_Greater: return val1 > val2;
                // Compares exact float values, so a NaN operand makes CCT_Same false and
                // CCT_Different true.
                case ConditionCheckType.CCT_Different: return val1 != val2;
                case ConditionCheckType.CCT_Same: return val1 == val2;
            }

            return false;
        }
    }

    public class CalculatorConditionAndOr : CalculatorConditionBase
    {
        public enum BinaryOperation
        {
            BI_And,
            BI_Or
        }

        /// <summary>
        /// Evaluated in list order. Entries may themselves be CalculatorConditionAndOr, which
        /// allows nesting.
        /// </summary>
        public List<CalculatorConditionBase> conditions { get; set; } = new List<CalculatorConditionBase>();
        public BinaryOperation operation { get; set; } = BinaryOperation.BI_And;

        public CalculatorConditionAndOr() : base(ConditionType.CC_AndOr) { }

        public override bool TestCondition(List<Object> objs)
        {
            // Short-circuits: And stops at the first false and Or at the first true, so later
            // conditions are never evaluated.
            foreach(CalculatorConditionBase condition in conditions)
            {
                bool result = condition.TestCondition(objs);

                if (result && operation == BinaryOperation.BI_Or)
                    return true;
                if (!result && operation == BinaryOperation.BI_And)
                    return false;
            }

            // Reached with an empty list or with no early exit. And gives true and Or gives false;
            // for example, Or over [false, false] gives false.
            return operation == BinaryOperation.BI_And;
        }
    }

    public class CalculatorIf : Calculator
    {
        /// <summary>
        /// A null condition gives 0 whatever the branches hold.
        /// </summary>
        public CalculatorConditionBase condition { get; set; } = null;
        public Calculator valueTrue { get; set; } = null;
        public Calculator valueFalse { get; set; } = null;

        public CalculatorIf() : base( CalculatorType.CT_IFCONDITION ) { }

        public override float Calc(List<Object> objs)
        {
            if (condition == null)
                return 0.0f;

            // Only the chosen branch is evaluated.
            if (condition.TestCondition(objs))
            {
                return valueTrue == null ? 0.0f : valueTrue.Calc(objs);
            }

            return valueFalse == null ? 0.0f : valueFalse.Calc(objs);
        }
    }

    public class CalculatorProperty : Calculator
    {
        /// <summary>
        /// Passed to GetInstance together with classType to pick the starting object from objs.
        /// </summary>
        public int objIndex { get; set; } = 0;

        public Type classType = null;
        /// <summary>
        /// A chain of properties: each one is read from the value returned by the one before it.
        /// </summary>
        public List<PropertyInfo> properties = new List<PropertyInfo>();

        public CalculatorProperty() : base(CalculatorType.CT_PROPERTY) { }
        public CalculatorProperty(CalculatorType type) : base(type) { }

        public override float Calc(List<Object> objs)
        {
            // The list, the chain and classType must all be present; otherwise the result is 0.
            if (objs.Count > 0 && properties.Count > 0 && classType != null)
            {
                Object obj = GetInstance(objs, classType, objIndex);

                if (obj != null)
                {
                    // Stops early if an intermediate value is null, which then gives 0.
                    for (int i = 0; i < properties.Count && obj != null; ++i)
                    {
                        // The final property must have a primitive type, or the result is 0 before
                        // it is read. For example, int Health is read, but a class-typed, string
                        // or decimal final property gives 0.
                        if (i == properties.Count - 1 && !properties[i].PropertyType.IsPrimitive)
                            return 0.0f;

                        obj = properties[i].GetValue(obj);
                    }

                    // Converts the primitive to a float; for example, int 42 becomes 42f and bool
                    // true becomes 1f.
                    return obj == null ? 0.0f : Convert.ToSingle(obj);
                }
            }

            return 0.0f;
        }
    }

    public class CalculatorPropertyUncheck : CalculatorProperty
    {
        /// <summary>
        /// The reflection is resolved on the first successful Calc only. Later calls reuse the
        /// chain even if objs[objIndex] has a different type.
        /// </summary>
        private bool wasChecked = false;

        /// <summary>
        /// Dot-separated property names, such as "Stats.Health".
        /// </summary>
        public string path = "";

        public CalculatorPropertyUncheck() : base(CalculatorType.CT_PROPERTYUNCHECK) { }

        public void UpdateReflection(List<object> objs)
        {
            // With the index out of range, wasChecked stays false, so the next Calc tries again.
            if (objs.Count <= objIndex)
                return;

            object instance = objs[objIndex];
            // Uses the runtime type of the instance, not its declared type.
            classType = instance.GetType();

            string[] levels = path.Split('.');
            int level = 0;
            Type currentType = classType;
            properties.Clear();

            while (level < levels.Length)
            {
                // Each segment is looked up as a public instance property of the previous
                // property's declared type.
                PropertyInfo prop = currentType.GetProperty(levels[level++], BindingFlags.Public | BindingFlags.Instance );

                if (prop == null)
                {
                    // The walk ends at the first name that does not resolve, keeping the resolved
                    // prefix. For example, "Stats.Typo" keeps only Stats, which gives 0 if Stats
                    // is non-primitive.
                    break;
                }

                properties.Add(prop);

                currentType = prop.PropertyType;
            }

            // Set even when some segments failed, so a bad path is not looked up again.
            wasChecked = true;
        }

        public override float Calc(List<Object> objs)
        {
            // An empty list gives 0 without resolving reflection, and leaves wasChecked false.
            if (objs.Count == 0)
                return 0.0f;

            if (!wasChecked)
                UpdateReflection(objs);

            return base.Calc(objs);
        }
    }

    public class CalculatorRand : Calculator
    {
        /// <summary>
        /// Static, so every CalculatorRand instance shares one generator.
        /// </summary>
        static Ixtarex.Engine.FastRandom rand = new Ixtarex.Engine.FastRandom();

        public Calculator minValue { get; set;} = null;
        public Calculator maxValue { get; set;} = null;

        public CalculatorRand() : base(CalculatorType.CT_RANDOM) { }

        public override float Calc(List<object> objs)
        {
            // maxValue is required; a missing minValue counts as 0.
            if (maxValue == null)
                return 0.0f;

            float min = minValue == null ? 0.0f : minValue.Calc(objs);
            // With a draw r, the result is min + r*diff; for example, min 2, max 5 and r 0.5 give
            // 3.5. If max is below min, diff is negative.
            float diff = maxValue.Calc(objs) - min;

            return min + (float)rand.NextDouble() * diff;
        }
    }
}
