/*
 * Turns a text formula into a tree of Calculator nodes. ParseString strips whitespace, reads an
 * optional "[alias:Type,...]" header into a map and hands one shared character enumerator to
 * recursive-descent methods. ParseCalculator gathers operands and + - * / into flat lists and
 * folds them by precedence, while ParseCalculatorSimpleOperator picks one operand by its first
 * character. Specialised methods handle functions, if conditions and reflected property paths.
 * Each method consumes its own characters and leaves the enumerator on the next one, nested calls
 * receive the characters that must end them, such as ")" or ",", and syntax errors found by the
 * checks return null up the chain.
 */
using Ixtarex.Sequences;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Game.Utils.Calculator
{
    public class CalculatorParser
    {
        /// <summary>
        /// Lazily created shared instance. The parser keeps no per-parse fields, so all parse state
        /// travels in the enumerator and class-map arguments, and one instance serves every call.
        /// </summary>
        static CalculatorParser instance = null;

        public static CalculatorParser Instance
        {
            get
            {
                if (instance == null)
                    instance = new CalculatorParser();

                return instance;
            }
        }

        public CalculatorParser()
        {
        }

        /// <summary>
        /// Strips spaces and tabs, reads the optional class-map header, then parses the rest as a
        /// single expression. It returns null for empty input or any syntax error the checks catch.
        /// </summary>
        public static Calculator ParseString( string expression)
        {
            expression = expression.Replace(" ", "");
            expression = expression.Replace("\t", "");

            MyCharEnumerator e = new MyCharEnumerator(expression.GetEnumerator());
            // MoveNext positions the enumerator on the first character, so input that was empty or
            // only whitespace returns null here.
            if (e.MoveNext() == false)
                return null;

            Dictionary<string, Type> dict = new Dictionary<string, Type>();
            // The header must come first; a malformed header fails the whole parse before the body
            // is read.
            if (Instance.GetClassMapping(e, dict) == false)
            {
                return null;
            }

            // With no end characters the body must run to the end of the input, so trailing text
            // such as an unmatched ")" in "1)" makes this return null.
            Calculator mainCalculator = Instance.ParseCalculator(e, dict);

            return mainCalculator;
        }

        /// <summary>
        /// Reads operand, operator, operand, ... into two parallel lists until an end character,
        /// then folds them into one tree. The calculators list always holds one more entry than
        /// operators while folding. A single operand is returned unchanged, and no operands at all
        /// gives null.
        /// </summary>
        Calculator ParseCalculator(MyCharEnumerator expression, Dictionary<string, Type> classMap, string endExpression = "" )
        {
            List<Calculator> calculators = new List<Calculator>();
            List<CalculatorBasicOperator.BasicOperator> operators = new List<CalculatorBasicOperator.BasicOperator>();


            // With no end set, parsing runs to the end of input or a '\0' character. Otherwise it
            // stops before any character listed in endExpression, leaving that character for the
            // caller to check and consume.
            while ((endExpression.Length == 0)?(expression.Ended==false && expression.Current !='\0'): ( expression.Ended == false && endExpression.IndexOf( expression.Current) == -1))
            {
                Calculator calc = ParseCalculatorSimpleOperator(expression, classMap);
                if (calc == null)
                    return null;

                calculators.Add(calc);

                // After an operator is recorded and skipped, the next loop round must find another
                // operand. A leading '-' on that operand is read as a negative literal, as in
                // "2*-3".
                if (expression.Ended == false && ( '+' == expression.Current  || '-' == expression.Current || '*' == expression.Current || '/' == expression.Current))
                {
                    operators.Add(('+' == expression.Current) ? CalculatorBasicOperator.BasicOperator.BO_ADDITION :
                                  ('-' == expression.Current) ? CalculatorBasicOperator.BasicOperator.BO_SUBSTRACT :
                                  ('*' == expression.Current) ? CalculatorBasicOperator.BasicOperator.BO_MULTIPLY :
                                                                CalculatorBasicOperator.BasicOperator.BO_DIVIDE);
                    expression.MoveNext();
                    
                }
                else
                {
                    // An operand not followed by an operator must sit at an end character.
                    // Anything else, as in "2x" or "3(4)", fails the whole parse.
                    if ( (endExpression.Length==0) ? (expression.Ended == false && expression.Current != '\0'):(expression.Ended==false && endExpression.IndexOf( expression.Current) == -1))
                    {
                        return null;
                    }
                }
            }

            if (operators.Count == 0)
            {
                return (calculators.Count == 0) ? null : calculators[0];
            }

            // Operators are folded in two left-to-right passes: pass 1 handles * and /, pass 2
            // handles + and -. For "1+2*3-4", the lists [1,2,3,4] and [+,*,-] first become
            // [1,*(2,3),4] with [+,-]. They then become [+(1,*(2,3)),4] with [-], and finally
            // -(+(1,*(2,3)),4).
            int currentParsingOperator = 1;
            while (operators.Count != 0)
            {
                for (int i = 0; i < operators.Count;)
                {
                    if ( (currentParsingOperator == 1 && (operators[i] == CalculatorBasicOperator.BasicOperator.BO_MULTIPLY || operators[i] == CalculatorBasicOperator.BasicOperator.BO_DIVIDE)) || (currentParsingOperator == 2 && (operators[i] == CalculatorBasicOperator.BasicOperator.BO_ADDITION || operators[i] == CalculatorBasicOperator.BasicOperator.BO_SUBSTRACT)))
                    {
                        // When the left operand is already a node for the same operator, the right
                        // operand is appended to that node. For example, "1+2+3" yields one
                        // +(1,2,3) node instead of +(+(1,2),3).
                        if (calculators[i].type == Calculator.CalculatorType.CT_OPERATOR && ((CalculatorBasicOperator)calculators[i]).calcOperator == operators[i])
                        {   
                            ((CalculatorBasicOperator)calculators[i]).calcValues.Add(calculators[i + 1]);
                            operators.RemoveAt(i);
                            calculators.RemoveAt(i + 1);
                        }
                        else
                        {
                            // Otherwise a new two-operand node replaces the pair: the left slot is
                            // removed and the right slot overwritten. The node then sits at index
                            // i, ready to be the left operand of the next operator.
                            CalculatorBasicOperator calcOperator = new CalculatorBasicOperator();
                            calcOperator.calcOperator = operators[i];
                            calcOperator.calcValues.Add(calculators[i]);
                            calcOperator.calcValues.Add(calculators[i + 1]);
                            operators.RemoveAt(i);
                            calculators.RemoveAt(i);
                            calculators[i] = calcOperator;
                        }
                        continue;
                    }

                    ++i;
                }
                ++currentParsingOperator;
            }

            return calculators[0];
        }


        /// <summary>
        /// Reads an optional header such as "[a:TypeName,b:OtherType]", mapping each key to a type
        /// found by SequenceReflection. Without a leading '[' it returns true and the body parse
        /// starts at the first character. A missing ':', an empty key, an unknown type or hitting
        /// the end inside an entry returns false. A repeated key keeps the type given last.
        /// </summary>
        bool GetClassMapping(MyCharEnumerator expression, Dictionary<string, Type> dict)
        {
            if (expression.CheckCurrentAndMoveNextIfValid("[") == false)
                return true;

            while (expression.Current != ']' && expression.Ended == false)
            {
                string dictKey = "";
                while (expression.Ended == false && expression.Current != ':')
                {
                    dictKey += expression.Current;
                    if (expression.MoveNext() == false)
                        return false;
                }

                // An entry beginning with ':' has an empty key and is rejected.
                if (dictKey.Length == 0)
                    return false;

                if (expression.CheckCurrentAndMoveNextIfValid(":") == false)
                    return false;

                string dictValue = "";
                while (expression.Ended == false && expression.Current != ',' && expression.Current != ']')
                {
                    dictValue += expression.Current;
                    if (expression.MoveNext() == false)
                        return false;
                }
                // Running out of input inside a value means no ',' or ']' closed the entry.
                if (expression.Ended)
                    return false;

                if (expression.Current == ',')
                    expression.MoveNext();

                // Types are resolved immediately, so a misspelled type name fails the parse
                // instead of failing later during evaluation.
                Type t = SequenceReflection.Instance.GetType(dictValue);
                if (t == null)
                    return false;
                dict[dictKey] = t;
            }
            expression.CheckCurrentAndMoveNextIfValid("]");
            return true;
        }


        /// <summary>
        /// Parses one operand and picks the kind by its first character: '(' opens a nested
        /// expression, a digit or '-' starts a number, and anything else is read as a lowercase
        /// word naming a function or a property prefix. Each branch leaves the enumerator just past
        /// the operand for ParseCalculator to look for an operator.
        /// </summary>
        Calculator ParseCalculatorSimpleOperator(MyCharEnumerator expression, Dictionary<string, Type> classMap)
        {
            if (expression.Current == '(')
            {
                expression.MoveNext();
                // The nested expression stops before ")", and the following MoveNext consumes that
                // character.
                Calculator valueBase = ParseCalculator( expression, classMap, ")");
                if (valueBase == null)
                    return null;

                expression.MoveNext();
                return valueBase;
            }
            else if ((expression.Current >= '0' && expression.Current <= '9') || expression.Current == '-')
            {
                return ParseCalculatorFloat(expression, classMap);
            }
            else
            {
                // Only 'a' to 'z' build the word, so uppercase words are not recognised. Reaching
                // the end of input mid-word fails, since every accepted word needs a '(' or ':'
                // after it.
                string type = "";
                while (expression.Ended == false && expression.Current >= 'a' && expression.Current <= 'z')
                {
                    type += expression.Current;
                    if (expression.MoveNext() == false)
                        return null;
                }

                // Function words need '(' straight after them, which works because spaces were
                // stripped earlier. round, ceil and floor share one parser that records which
                // rounding applies.
                if ( (type == "round" || type == "ceil" || type=="floor") && expression.Current == '(' )
                {
                    if (expression.CheckCurrentAndMoveNextIfValid("(") == false)
                        return null;

                    return ParseCalculatorRounding( expression, type, classMap);
                }
                else if ((type == "clamp" || type == "min" || type == "max") && expression.Current == '(')
                {
                    if (expression.CheckCurrentAndMoveNextIfValid("(") == false)
                        return null;

                    return ParseCalculatorClamping(expression, type, classMap);
                }
                else if ((type == "pow" || type == "log" || type == "root") && expression.Current == '(')
                {
                    if (expression.CheckCurrentAndMoveNextIfValid("(") == false)
                        return null;

                    return ParseCalculatorAdvanceOperator2(expression, type, classMap);
                }
                else if (type == "rand" && expression.Current == '(')
                {
                    if (expression.CheckCurrentAndMoveNextIfValid("(") == false)
                        return null;

                    return ParseCalculatorRandom(expression, classMap);
                }
                else if (type == "if")
                {
                    // Unlike the other words, "if" is not tested for '(' in the branch condition,
                    // so this check is what rejects "if" without it.
                    if (expression.CheckCurrentAndMoveNextIfValid("(") == false)
                        return null;

                    return ParseCalculatorIf(expression, classMap);
                }
                else if (type == "p" && expression.Current == ':')
                {
                    // "p:" resolves its property path by reflection during parsing, while "pu:"
                    // below stores the path as text without resolving it.
                    if (expression.CheckCurrentAndMoveNextIfValid(":") == false)
                        return null;

                    return ParseCalculatorProperty(expression, classMap);
                }
                else if (type == "pu" && expression.Current == ':')
                {
                    if (expression.CheckCurrentAndMoveNextIfValid(":") == false)
                        return null;

                    return ParseCalculatorPropertyUncheck(expression, classMap);
                }

            }

            // An unknown word, an empty word, or a known word without its '(' or ':' ends here
            // with null. An empty word appears, for example, when ',' or ')' stands where an
            // operand was expected.
            return null;
        }


        /// <summary>
        /// Reads digits, dots and one leading '-', then parses with the invariant culture so '.' is
        /// always the decimal separator. A lone "-" or "1.2.3" returns null.
        /// </summary>
        CalculatorStaticValue ParseCalculatorFloat(MyCharEnumerator expression, Dictionary<string, Type> classMap)
        {
            string value = "";
            // The '-' is accepted only as the first character, so in "1-2" the number stops at
            // '-', and ParseCalculator then reads that '-' as subtraction.
            while ((expression.Current >= '0' && expression.Current <= '9') || expression.Current == '.' || (value.Length == 0 && expression.Current == '-'))
            {
                value += expression.Current;
                if (expression.MoveNext() == false)
                    break;
            }

            CalculatorStaticValue ret = new CalculatorStaticValue();

            float flV;
            if (float.TryParse(value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out flV) == false)
                return null;
            ret.value = flV;
            return ret;
        }


        /// <summary>
        /// Handles round(x), ceil(x) and floor(x) after the '(' has been consumed. It parses the
        /// single argument up to ")" and requires that character before consuming it.
        /// </summary>
        CalculatorRoundValue ParseCalculatorRounding(MyCharEnumerator expression, string roundType, Dictionary<string, Type> classMap)
        {
            CalculatorRoundValue.RoundType rt = CalculatorRoundValue.RoundType.RT_NORMAL;

            if ("round" == roundType)
            {
                rt = CalculatorRoundValue.RoundType.RT_NORMAL;
            }
            else if ("ceil" == roundType)
            {
                rt = CalculatorRoundValue.RoundType.RT_CEIL;
            }
            else if ("floor" == roundType)
            {
                rt = CalculatorRoundValue.RoundType.RT_FLOOR;
            }
            else
            {
                return null;
            }

            Calculator calc = ParseCalculator( expression, classMap, ")");
            // ParseCalculator also stops at end of input, so this check rejects an unclosed call
            // such as "round(2".
            if (calc == null || expression.Current != ')')
                return null;
            expression.MoveNext();

            CalculatorRoundValue CalcRound = new CalculatorRoundValue();
            CalcRound.roundType = rt;
            CalcRound.value = calc;

            return CalcRound;
        }


        /// <summary>
        /// Handles clamp(x,lo,hi), min(x,m) and max(x,m) after the '(' has been consumed. The first
        /// argument must end at ','. The second ends at ',' for clamp and at ')' for min and max.
        /// </summary>
        CalculatorClamp ParseCalculatorClamping(MyCharEnumerator expression, string clampType, Dictionary<string, Type> classMap)
        {
            CalculatorClamp.ClampType ct = CalculatorClamp.ClampType.CLT_CLAMP;
            if ("clamp" == clampType)
                ct = CalculatorClamp.ClampType.CLT_CLAMP;
            else if ("min" == clampType)
                ct = CalculatorClamp.ClampType.CLT_MIN;
            else if ("max" == clampType)
                ct = CalculatorClamp.ClampType.CLT_MAX;

            Calculator calc = ParseCalculator(expression, classMap, ",");
            if (calc == null || expression.Current != ',')
                return null;
            expression.MoveNext();

            // A second ',' inside min or max is not an end character here, so "min(1,2,3)" fails
            // when ParseCalculator meets it.
            Calculator minCalc = ParseCalculator(expression, classMap, (ct == CalculatorClamp.ClampType.CLT_CLAMP) ? "," : ")");
            if (minCalc == null)
                return null;

            Calculator maxCalc = null;
            if (ct == CalculatorClamp.ClampType.CLT_CLAMP)
            {
                if (expression.CheckCurrentAndMoveNextIfValid(",") == false)
                    return null;

                maxCalc = ParseCalculator(expression, classMap, ")");
                if (maxCalc == null)
                    return null;
            }

            CalculatorClamp CalcClamp = new CalculatorClamp();
            CalcClamp.clampType = ct;
            CalcClamp.value = calc;

            // min keeps m as the upper bound only and max keeps m as the lower bound only, leaving
            // the other bound null. For example, min(5,3) stores value 5 with maxVal 3, and
            // max(5,3) stores value 5 with minVal 3.
            if (ct == CalculatorClamp.ClampType.CLT_CLAMP)
            {
                CalcClamp.minVal = minCalc;
                CalcClamp.maxVal = maxCalc;
            }
            else if (ct == CalculatorClamp.ClampType.CLT_MIN)
            {
                CalcClamp.maxVal = minCalc;
            }
            else
            {
                CalcClamp.minVal = minCalc;
            }

            // Every form must close with ')', and this check consumes it.
            if (expression.CheckCurrentAndMoveNextIfValid(")") == false)
                return null;

            return CalcClamp;
        }

        /// <summary>
        /// Handles pow, log and root with one or two arguments. The first argument ends at ',' or
        /// ')', and a second is parsed only when a ',' follows.
        /// </summary>
        CalculatorAdvanceOperator2 ParseCalculatorAdvanceOperator2(MyCharEnumerator expression, string operatorType, Dictionary<string, Type> classMap)
        {
            CalculatorAdvanceOperator2.AdvanceOperator ct = CalculatorAdvanceOperator2.AdvanceOperator.AO_POWER;
            if ("pow" == operatorType)
                ct = CalculatorAdvanceOperator2.AdvanceOperator.AO_POWER;
            else if ("root" == operatorType)
                ct = CalculatorAdvanceOperator2.AdvanceOperator.AO_ROOT;
            else if ("log" == operatorType)
                ct = CalculatorAdvanceOperator2.AdvanceOperator.AO_LOG;

            Calculator calc = ParseCalculator(expression, classMap, ",)");
            if (calc == null)
                return null;

            
            Calculator secondaryCalc = null;
            if (expression.Current == ',')
            {
                expression.MoveNext();

                secondaryCalc = ParseCalculator(expression, classMap, ")");
                if (secondaryCalc == null)
                    return null;
            }

            CalculatorAdvanceOperator2 CalcAdvOp = new CalculatorAdvanceOperator2();
            CalcAdvOp.calcOperator = ct;
            // The argument order differs by operator: pow(2,3) sets baseV 2 and value 3, while
            // log(8,2) and root(8,2) set value 8 and baseV 2. With a single argument the second
            // slot stays null, so root(9) has baseV null and pow(2) has value null.
            if (ct == CalculatorAdvanceOperator2.AdvanceOperator.AO_POWER)
            {
                CalcAdvOp.baseV = calc;
                CalcAdvOp.value = secondaryCalc;
            }
            else
            {
                CalcAdvOp.value = calc;
                CalcAdvOp.baseV = secondaryCalc;
            }

            // Consumes the ')' at which the last argument parse stopped.
            expression.MoveNext();

            return CalcAdvOp;
        }

        /// <summary>
        /// Handles rand(max) and rand(min,max). The first argument ends at ',' or ')', and a second
        /// is read only after a ','.
        /// </summary>
        CalculatorRand ParseCalculatorRandom(MyCharEnumerator expression, Dictionary<string, Type> classMap)
        {
            Calculator minV = ParseCalculator(expression, classMap, ",)");
            if (minV == null)
                return null;

            Calculator maxV = null;
            if (expression.Current == ',')
            {
                expression.MoveNext();

                maxV = ParseCalculator(expression, classMap, ")");
                if (maxV == null)
                    return null;
            }

            CalculatorRand calcRand = new CalculatorRand();
            // A single argument becomes maxValue with minValue null, so rand(5) stores null and 5,
            // while rand(2,5) stores 2 and 5.
            calcRand.minValue = (maxV == null) ? null : minV;
            calcRand.maxValue = (maxV == null) ? minV : maxV;

            expression.MoveNext();
            return calcRand;
        }


        /// <summary>
        /// Parses comparisons joined by &amp;&amp; and || into a condition tree, stopping before a
        /// character of endExpression, which defaults to ',' for the first argument of if. Each
        /// comparison is a left operand, one of &lt;, &lt;=, &gt;, &gt;=, == or !=, then a right
        /// operand. A bracket holding a whole condition becomes a nested group, and the flat lists
        /// are folded like ParseCalculator's, with &amp;&amp; before ||.
        /// </summary>
        CalculatorConditionBase ParseCalculatorCondition(MyCharEnumerator expression, Dictionary<string, Type> classMap, string endExpression = ",")
        {
            List<CalculatorConditionBase> conditions = new List<CalculatorConditionBase>();
            List<CalculatorConditionAndOr.BinaryOperation> operators = new List<CalculatorConditionAndOr.BinaryOperation>();

            Calculator value1 = null;
            Calculator value2 = null;


            while ((endExpression.Length == 0) ? (expression.Ended == false && expression.Current != '\0') : (expression.Ended == false && endExpression.IndexOf(expression.Current) == -1))
            {
                // A bracket is a condition group only if it parses as one on a copy; otherwise,
                // as in "(a+b)*2>c", it starts the left operand and is parsed below.
                MyCharEnumerator group = (MyCharEnumerator)expression.Clone();
                if ('(' == expression.Current && group.MoveNext() && ParseCalculatorCondition(group, classMap, ")") != null)
                {
                    expression.MoveNext();
                    // A bracketed group becomes one condition; the matching ')' is consumed
                    // without being checked.
                    CalculatorConditionBase cond = ParseCalculatorCondition(expression, classMap, ")");
                    conditions.Add(cond);
                    expression.MoveNext();
                }
                else
                {
                    // The left operand stops at the first comparison character, so one of those
                    // characters must follow it. Anything else returns null below.
                    value1 = ParseCalculator(expression, classMap, "><!=");
                    if (value1 == null)
                        return null;

                    CalculatorConditionSimple.ConditionCheckType check;

                    // A '<' or '>' is checked for a following '=' to choose between the strict and
                    // inclusive forms, so "a<=b" is one comparison, not '<' followed by '=b'.
                    if ('<' == expression.Current)
                    {
                        expression.MoveNext();
                        if ('=' == expression.Current)
                        {
                            expression.MoveNext();
                            check = CalculatorConditionSimple.ConditionCheckType.CCT_SmallerOrEqual;
                        }
                        else
                        {
                            check = CalculatorConditionSimple.ConditionCheckType.CCT_Smaller;
                        }
                    }
                    else if ('>' == expression.Current)
                    {

                        expression.MoveNext();
                        if ('=' == expression.Current)
                        {
                            expression.MoveNext();
                            check = CalculatorConditionSimple.ConditionCheckType.CCT_GreaterOrEqual;
                        }
                        else
                        {
                            check = CalculatorConditionSimple.ConditionCheckType.CCT_Greater;
                        }
                    }
                    else if ('=' == expression.Current)
                    {
                        // Equality needs "==" and inequality "!=". A single '=', or a '!' without
                        // '=', fails the parse.
                        expression.MoveNext();
                        if (expression.CheckCurrentAndMoveNextIfValid("=") == false)
                            return null;

                        check = CalculatorConditionSimple.ConditionCheckType.CCT_Same;
                    }
                    else if ('!' == expression.Current)
                    {
                        expression.MoveNext();
                        if (expression.CheckCurrentAndMoveNextIfValid("=") == false)
                            return null;

                        check = CalculatorConditionSimple.ConditionCheckType.CCT_Different;
                    }
                    else
                    {
                        return null;
                    }


                    // The right operand may end at ',', at an '&' or '|' that starts a join, or at
                    // any character of endExpression, such as ')' inside a group.
                    string possibleExpressions = ",&|";
                    possibleExpressions += endExpression;
                    value2 = ParseCalculator(expression, classMap, possibleExpressions);
                    if (value2 == null)
                        return null;


                    CalculatorConditionSimple cond = new CalculatorConditionSimple();
                    cond.value1 = value1;
                    cond.value2 = value2;
                    cond.checkType = check;

                    conditions.Add(cond);
                }

                // Both branches just return to the loop test, which stops on characters in
                // endExpression. With the default "," the condition ends there, and if consumes
                // the ','.
                if (',' == expression.Current)
                {
                    continue;
                }
                else if (endExpression.IndexOf(expression.Current) != -1)
                {
                    continue;
                }
                else if ('&' == expression.Current)
                {
                    // "&&" and "||" each need both characters; a single '&' or '|' fails, and so
                    // does any other character after a comparison.
                    if (expression.CheckCurrentAndMoveNextIfValid("&") == false)
                        return null;

                    if (expression.CheckCurrentAndMoveNextIfValid("&") == false)
                        return null;

                    operators.Add(CalculatorConditionAndOr.BinaryOperation.BI_And);
                }
                else if ('|' == expression.Current)
                {
                    if (expression.CheckCurrentAndMoveNextIfValid("|") == false)
                        return null;

                    if (expression.CheckCurrentAndMoveNextIfValid("|") == false)
                        return null;

                    operators.Add(CalculatorConditionAndOr.BinaryOperation.BI_Or);
                }
                else
                {
                    return null;
                }
            }

            // An empty condition such as "if(,1,0)" stops at once on the ',' and yields null.
            if (conditions.Count == 0)
                return null;

            if (operators.Count == 0)
            {
                return conditions[0];
            }

            // Uses the same two-pass fold as arithmetic: pass 1 joins && pairs and pass 2 joins ||
            // pairs, merging into an existing node of the same operation. For c1||c2&&c3, the
            // lists [c1,c2,c3] and [||,&&] become [c1,&&(c2,c3)] and then ||(c1,&&(c2,c3)).
            int currentParsingOperator = 1;
            while (operators.Count != 0)
            {
                for (int i = 0; i < operators.Count;)
                {
                    if ((currentParsingOperator == 1 && (operators[i] == CalculatorConditionAndOr.BinaryOperation.BI_And)) || (currentParsingOperator == 2 && (operators[i] == CalculatorConditionAndOr.BinaryOperation.BI_Or)))
                    {
                        if (conditions[i].type == CalculatorConditionBase.ConditionType.CC_AndOr && ((CalculatorConditionAndOr)conditions[i]).operation == operators[i])
                        {
                            ((CalculatorConditionAndOr)conditions[i]).conditions.Add(conditions[i + 1]);
                            operators.RemoveAt(i);
                            conditions.RemoveAt(i + 1);
                        }
                        else
                        {
                            CalculatorConditionAndOr conditionOperator = new CalculatorConditionAndOr();
                            conditionOperator.operation = operators[i];
                            conditionOperator.conditions.Add(conditions[i]);
                            conditionOperator.conditions.Add(conditions[i + 1]);
                            operators.RemoveAt(i);
                            conditions.RemoveAt(i);
                            conditions[i] = conditionOperator;
                        }
                        continue;
                    }

                    ++i;
                }
                ++currentParsingOperator;
            }

            return conditions[0];
        }


        /// <summary>
        /// Handles if(condition,whenTrue,whenFalse) after the '(' has been consumed. The condition
        /// stops at its ending ',', each ',' is checked and consumed, and the false branch runs up
        /// to ')'.
        /// </summary>
        CalculatorIf ParseCalculatorIf(MyCharEnumerator expression, Dictionary<string, Type> classMap)
        {

            CalculatorConditionBase cond = ParseCalculatorCondition(expression, classMap);
            if (cond == null)
                return null;

            if (expression.CheckCurrentAndMoveNextIfValid(",") == false)
                return null;

            Calculator valueTrue = ParseCalculator(expression, classMap, ",");
            if (valueTrue == null)
                return null;

            if (expression.CheckCurrentAndMoveNextIfValid(",") == false)
                return null;

            Calculator valueFalse = ParseCalculator(expression, classMap, ")");
            if (valueFalse == null)
                return null;
            // Consumes the ')' at which the false-branch parse stopped.
            expression.MoveNext();


            CalculatorIf calcIf = new CalculatorIf();
            calcIf.condition = cond;
            calcIf.valueTrue = valueTrue;
            calcIf.valueFalse = valueFalse;
            return calcIf;
        }


        /// <summary>
        /// Handles p:[index,]Type.Prop.Prop. An optional decimal index goes to objIndex and
        /// defaults to 0. A dotted path is then split into a type and a chain of public instance
        /// properties, all checked by reflection now, so a wrong name fails the parse.
        /// </summary>
        CalculatorProperty ParseCalculatorProperty(MyCharEnumerator expression, Dictionary<string, Type> classMap)
        {

            string paramIndexString = "";
            int index = 0;
            while (expression.Current >= '0' && expression.Current <= '9')
            {
                paramIndexString += expression.Current;
                if (expression.MoveNext() == false)
                {
                    break;
                }
            }

            // When digits were read they must be followed by ','; without digits objIndex stays 0
            // and no ',' is expected. int.TryParse rejects an index too large for an int.
            if (paramIndexString.Length > 0)
            {
                if (int.TryParse(paramIndexString, out index) == false)
                {
                    return null;
                }

                if (expression.CheckCurrentAndMoveNextIfValid(",") == false)
                    return null;
            }


            string properyPath = "";
            // Path characters are ASCII letters, '.' and '_'. A digit ends the path, so names
            // containing digits cannot be written.
            while ((expression.Current >= 'a' && expression.Current <= 'z') || (expression.Current >= 'A' && expression.Current <= 'Z') || expression.Current == '.' || expression.Current == '_')
            {
                properyPath += expression.Current;
                if (expression.MoveNext() == false)
                {
                    break;
                }
            }


            string[] classPath = properyPath.Split(new char[] { '.' });
            // A type and at least one property are required, so a path without a '.' fails.
            if (classPath.Length < 2)
                return null;

            int currentSplitIndex = 0;

            string classPropery = classPath[currentSplitIndex++];
            Type propertyType = null;

            // The type is either an alias from the class map, checked only for the first segment,
            // or a dotted type name found by growing the prefix one segment at a time. For
            // "A.B.C.D" it tries "A", "A.B" and then "A.B.C", and the remaining segments become
            // properties.
            while (propertyType == null && currentSplitIndex < classPath.Length)
            {
                if (classMap != null && currentSplitIndex == 1 && classMap.ContainsKey(classPropery))
                {
                    propertyType = classMap[classPropery];
                }
                else
                {
                    propertyType = SequenceReflection.Instance.GetType(classPropery);
                    if (propertyType == null)
                        classPropery += "." + classPath[currentSplitIndex++];
                }
            }

            // The parse fails when no prefix names a type, or when the type would take every
            // segment and leave no property.
            if (propertyType == null || currentSplitIndex == classPath.Length)
            {
                return null;
            }

            Type lastType = propertyType;
            List<PropertyInfo> ilis = new List<PropertyInfo>();
            // Each remaining segment is looked up on the previous property's type, so A.B.C needs
            // B on A's type and C on B's type. The list keeps these properties in path order.
            while (currentSplitIndex < classPath.Length)
            {
                PropertyInfo propInfo = lastType.GetProperty(classPath[currentSplitIndex], BindingFlags.Instance | BindingFlags.Public);
                ++currentSplitIndex;

                if (propInfo == null)
                {
                    return null;
                }

                ilis.Add(propInfo);
                lastType = propInfo.PropertyType;
            }

            CalculatorProperty calcProp = new CalculatorProperty();
            calcProp.classType = propertyType;
            calcProp.properties = ilis;
            calcProp.objIndex = index;

            return calcProp;
        }


        /// <summary>
        /// Uses the same syntax as p:, but the path is kept as raw text. Nothing is resolved, the
        /// class map is not consulted, and an empty or one-segment path is accepted.
        /// </summary>
        CalculatorPropertyUncheck ParseCalculatorPropertyUncheck(MyCharEnumerator expression, Dictionary<string, Type> classMap)
        {

            string paramIndexString = "";
            int index = 0;
            while (expression.Current >= '0' && expression.Current <= '9')
            {
                paramIndexString += expression.Current;
                if (expression.MoveNext() == false)
                {
                    break;
                }
            }

            if (paramIndexString.Length > 0)
            {
                if (int.TryParse(paramIndexString, out index) == false)
                {
                    return null;
                }

                if (expression.CheckCurrentAndMoveNextIfValid(",") == false)
                    return null;
            }
           
            string properyPath = "";
            while ((expression.Current >= 'a' && expression.Current <= 'z') || (expression.Current >= 'A' && expression.Current <= 'Z') || expression.Current == '.' || expression.Current == '_')
            {
                properyPath += expression.Current;
                if (expression.MoveNext() == false)
                {
                    break;
                }
            }

            CalculatorPropertyUncheck ret = new CalculatorPropertyUncheck();
            ret.path = properyPath;
            ret.objIndex = index;

            return ret;
        }
    }
}
