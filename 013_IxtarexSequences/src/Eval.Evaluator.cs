/*
 * Evaluates text expressions in two passes. TokenizeExpression scans the string with a TextParser
 * and uses an operator stack to reorder the tokens into postfix order. ExecuteTokens then runs
 * that list on a value stack, and Execute chains the two. Binary operators come from TokenFactory
 * by their text, while unary minus and not are created here directly. Variables stay as names
 * until ExecuteTokens asks the ProcessSymbol handler for their values and wraps each value in a
 * typed token; syntax errors are thrown as EvalException with the parser position where they were
 * found.
 */
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Ixtarex.Sequences
{
	//-------------------------------
	public class Eval
	{
		//-------------------------------
		protected enum State { None, Operand, Operator, Quote, UnaryOperator }

		//-------------------------------
		public Eval()
		{
		}

		//-------------------------------
		public delegate void ProcessSymbolHandler(object sender, SymbolEventArgs e);
		/// <summary>
		/// Raised once for each variable during ExecuteTokens. The handler sets Result and may set
		/// Status; if it leaves Status at the preset OK, the name counts as defined.
		/// </summary>
		public event ProcessSymbolHandler ProcessSymbol;

		//-------------------------------
		public delegate void ProcessFunctionHandler(object sender, FunctionEventArgs e);
		/// <summary>
		/// Raised by EvaluateFunction with the name and the already evaluated parameters. The
		/// handler fills Result and may set Status to report an undefined function or a wrong
		/// parameter count.
		/// </summary>
		public event ProcessFunctionHandler ProcessFunction;

		//-------------------------------
		protected string ErrInvalidOperand = "Invalid operand";
		protected string ErrOperandExpected = "Operand expected";
		protected string ErrOperatorExpected = "Operator expected";
		protected string ErrUnmatchedClosingParen = "Closing parenthesis without matching open parenthesis";
		protected string ErrQuoteNotClosed = "Quote not closed";
		protected string ErrMultipleDecimalPoints = "Operand contains multiple decimal points";
		protected string ErrUnexpectedCharacter = "Unexpected character encountered \"{0}\"";
		protected string ErrUndefinedSymbol = "Undefined symbol \"{0}\"";
		protected string ErrUndefinedFunction = "Undefined function \"{0}\"";
		protected string ErrClosingParenExpected = "Closing parenthesis expected";
		protected string ErrWrongParamCount = "Wrong number of function parameters";
		protected string ErrLogicalWithNumerical = "Cannot mixt logical operator and numerical operator";
		protected string ErrNoneBooleanValue = "Logical expression has none boolean value";

		//-------------------------------
		public object Execute(string expression, IScriptContext context)
		{
			// Tokenizing runs to completion first, so a syntax error anywhere is thrown before any
			// symbol handler is raised.
			List<Token> tokens = TokenizeExpression(expression);
			return ExecuteTokens(tokens, context);
		}

		//-------------------------------
		public List<Token> TokenizeExpression(string expression)
		{
			// output receives tokens in postfix order. stack holds pending operators and '('
			// markers until precedence or a closing parenthesis releases them.
			List<Token> output = new List<Token>();
			Stack<Token> stack = new Stack<Token>();
			// After an operand only an operator or ')' may follow. At the start, or after an
			// operator, only an operand, '(' or a unary sign may follow.
			State state = State.None;
			int parenCnt = 0;
			TextParser parser = new TextParser(expression);
			while (!parser.EndOfText)
			{
				if (Char.IsWhiteSpace(parser.Peek()))
				{
					parser.MoveAhead();
					continue;
				}

				if (parser.Peek() == '(')
				{   // Expression.
					// '(' may not follow an operand, so 'a (b)' fails here.
					if (state == State.Operand)
					{
						throw new EvalException(ErrOperatorExpected, parser.Position);
					}
					// After a unary sign the group is its operand, so '-(a+b)' keeps the minus on
					// the stack below the '(' marker and emits it after the whole group.
					if (state == State.UnaryOperator)
					{
						state = State.Operator;
					}
					stack.Push(new GenericToken(parser.Peek().ToString()));
					++parenCnt;
				}
				else if (parser.Peek() == ')')
				{
					// A closing parenthesis must follow an operand, which also rejects an empty
					// group such as '()'.
					if (state != State.Operand)
					{
						throw new EvalException(ErrOperandExpected, parser.Position);
					}
					if (parenCnt == 0)
					{
						throw new EvalException(ErrUnmatchedClosingParen, parser.Position);
					}
					// Moves operators to output up to the matching '(' marker, which is dropped.
					// The state stays Operand, since the group as a whole is one value.
					Token token = stack.Pop();
					while (!(token is GenericToken && ((GenericToken)token).Name == "("))
					{
						output.Add(token);
						token = stack.Pop();
					}
					--parenCnt;
				}
				else if (parser.Peek() == '\"')
				{   // Quote.
					// Characters are copied as they are up to the next double quote, with no
					// escape sequence. The loop stops on the closing quote, and the MoveAhead at
					// the end of the outer loop steps past it.
					string str = "";
					parser.MoveAhead();
					while (true)
					{
						char curChar = parser.Peek();
						// Peek returns (char)0 at the end, so the end check has to come before the
						// character is used.
						if (parser.EndOfText)
						{
							throw new EvalException(ErrQuoteNotClosed, parser.Position);
						}
						else if (curChar == '\"')
						{
							break;
						}
						else
						{
							str += curChar.ToString();
						}
						parser.MoveAhead();
					}
					output.Add(new StringToken(str));
					state = State.Operand;
				}
				else if ("+-*/%!&|=<>".Contains(parser.Peek()))
				{   //Operator. 
					// An operator after an operand is binary. ReadOperator takes the whole run of
					// operator characters, so '<=' and '&&' are looked up as one name. It leaves
					// the cursor on the last character for the MoveAhead below.
					if (state == State.Operand)
					{
						Token token = TokenFactory.FromName(parser.ReadOperator()).CreateToken();
						int priority = ((OperatorToken)token).Priority;
						// Pops pending operators of equal or higher priority and stops at a '('
						// marker. The >= makes each priority level left-associative: 'a-b-c'
						// becomes a b - c -. Unary operators at priority 100 always pop here, so
						// '-a*b' becomes a, minus, b, *.
						while (stack.Count > 0 && !(stack.Peek() is GenericToken) && ((OperatorToken)stack.Peek()).Priority >= priority)
						{
							output.Add(stack.Pop());
						}

						// A logical operator may only join comparisons or other logical results.
						// If the last emitted token is an operator of any other type, such as the
						// + in 'a+b && c', the expression is rejected. A plain operand passes, as
						// in 'a && b'.
						if (((OperatorToken)token).Type == OperatorType.Logical)
						{
							Token prev = output.ElementAtOrDefault(output.Count - 1);
							if (prev is OperatorToken && ((OperatorToken)prev).Type != OperatorType.Comparison && ((OperatorToken)prev).Type != OperatorType.Logical)
							{
								throw new EvalException(ErrLogicalWithNumerical, parser.Position);
							}
						}
						stack.Push(token);
						state = State.Operator;
					}
					else
					{
						// In operand position only -, + and ! are unary, and only one at a time,
						// so '--a' and '-!a' throw.
						if (state == State.UnaryOperator)
						{
							throw new EvalException(ErrOperandExpected, parser.Position);
						}
						if (parser.Peek() == '-')
						{
							stack.Push(new OperatorUnaryMinus());
							state = State.UnaryOperator;
						}
						else if (parser.Peek() == '+')
						{
							// Unary plus emits no token; it only changes the state.
							state = State.UnaryOperator;
						}
						else if (parser.Peek() == '!')
						{
							stack.Push(new OperatorUnaryNot());
							state = State.UnaryOperator;
						}
						else
						{
							throw new EvalException(ErrOperandExpected, parser.Position);
						}
					}
				}
				else if (Char.IsDigit(parser.Peek()))
				{   // Number.
					if (state == State.Operand)
					{
						throw new EvalException(ErrOperatorExpected, parser.Position);
					}

					// ParseNumberToken leaves the cursor on the first character after the number.
					// The continue therefore skips the MoveAhead at the end of the loop; the
					// symbol branch works the same way.
					Token numToken = ParseNumberToken(parser);
					output.Add(numToken);
					state = State.Operand;
					continue;
				}
				else
				{   // Token: variable name.
					if (state == State.Operand)
					{
						throw new EvalException(ErrOperatorExpected, parser.Position);
					}
					// Names must start with a letter or '_'. Any other character, such as a comma
					// or a leading '.', is reported with its position.
					if (!Char.IsLetter(parser.Peek()) && parser.Peek() != '_')
					{
						throw new EvalException(String.Format(ErrUnexpectedCharacter, parser.Peek()), parser.Position);
					}
					Token symbol = ParseSymbolToken(parser);
					parser.MovePastWhitespace();
					output.Add(symbol);
					state = State.Operand;
					continue;
				}
				parser.MoveAhead();
			}

			// The text must end on an operand, so 'a+' or a lone '-' fails here.
			if (state == State.Operator || state == State.UnaryOperator)
			{
				throw new EvalException(ErrOperandExpected, parser.Position);
			}

			// Any '(' still counted has no closing parenthesis.
			if (parenCnt > 0)
			{
				throw new EvalException(ErrClosingParenExpected, parser.Position);
			}

			// Pending operators are emitted last-pushed first.
			while (stack.Count > 0)
			{
				output.Add(stack.Pop());
			}

			return output;
		}

		//-------------------------------
		protected Token ParseNumberToken(TextParser parser)
		{
			// Reads digits and at most one '.', as in '12.5' or '3.'. A second '.' throws at its
			// own position.
			bool decimalSeparatorFound = false;
			int start = parser.Position;
			while (Char.IsDigit(parser.Peek()) || parser.Peek() == '.')
			{
				if (parser.Peek() == '.')
				{
					if (decimalSeparatorFound)
					{
						throw new EvalException(ErrMultipleDecimalPoints, parser.Position);
					}
					decimalSeparatorFound = true;
				}
				parser.MoveAhead();
			}

			// Numbers are simple floating-point values. No currency, no
			// exponential notation, no thousands separators, and the
			// period is always the decimal separator.
			string strNumber = parser.Extract(start, parser.Position);
			if (strNumber == ".")
			{
				throw new EvalException(ErrInvalidOperand, parser.Position - 1);
			}

			// Parsed as a double with the invariant culture and then stored as a float, so
			// 16777217 becomes 16777216.
			return new DecimalToken((float)double.Parse(strNumber, CultureInfo.InvariantCulture.NumberFormat));
		}

		//-------------------------------
		protected Token ParseSymbolToken(TextParser parser)
		{
			// Read a symbol name.
			int start = parser.Position;
			// Names may contain letters, digits, '_', '.' and ':', so 'obj.pos' or 'ns:var' reach
			// the ProcessSymbol handler as one name.
			while (Char.IsLetterOrDigit(parser.Peek()) || parser.Peek() == '_' || parser.Peek() == '.' || parser.Peek() == ':')
			{
				parser.MoveAhead();
			}

			string symbol = parser.Extract(start, parser.Position);
			return new VariableToken(symbol);
		}

		//-------------------------------
		protected float EvaluateFunction(TextParser parser, string name, int pos)
		{
			// Parses the parameter list at the cursor, then asks the ProcessFunction handler. With
			// no handler, the status stays UndefinedFunction and the call throws; pos is used only
			// in error reports.
			float res = 0;
			List<object> parameters = ParseParameters(parser);
			FunctionStatus status = FunctionStatus.UndefinedFunction;
			if (ProcessFunction != null)
			{
				FunctionEventArgs args = new FunctionEventArgs();
				args.Name = name;
				args.Parameters = parameters;
				args.Result = res;
				args.Status = FunctionStatus.OK;
				ProcessFunction(this, args);
				res = args.Result;
				status = args.Status;
			}

			if (status == FunctionStatus.UndefinedFunction)
			{
				throw new EvalException(String.Format(ErrUndefinedFunction, name), pos);
			}
			else if (status == FunctionStatus.WrongParameterCount)
			{
				throw new EvalException(ErrWrongParamCount, pos);
			}

			return res;
		}

		//-------------------------------
		protected List<object> ParseParameters(TextParser parser)
		{
			// Parameter list is expected to be in the format: (param1, param2, ..., paramN)
			// Each parameter is an expression.
			parser.MoveAhead();
			// The cursor must be on the '(' that the MoveAhead above skips. Top-level commas end
			// parameters, and the ')' that brings cntOpenParen to 0 ends the last one. Thus '(a,
			// f(b, c))' gives two parameters, and '()' gives an empty list.
			List<object> parameters = new List<object>();
			parser.MovePastWhitespace();
			if (parser.Peek() != ')')
			{
				int start = parser.Position;
				int cntOpenParen = 1;
				while (!parser.EndOfText)
				{
					if (parser.Peek() == ',' && cntOpenParen == 1)
					{
						parameters.Add(EvaluateParameter(parser, start));
						// The next parameter starts just after the comma.
						start = parser.Position + 1;
					}

					if (parser.Peek() == ')')
					{
						--cntOpenParen;
						if (cntOpenParen == 0)
						{
							parameters.Add(EvaluateParameter(parser, start));
							break;
						}
					}

					if (parser.Peek() == '(')
						++cntOpenParen;

					parser.MoveAhead();
				}
			}
			// If the text ends before the list closes, Peek returns (char)0 and this check throws.
			if (parser.Peek() != ')')
			{
				throw new EvalException(ErrClosingParenExpected, parser.Position);
			}
			parser.MoveAhead();
			return parameters;
		}

		//-------------------------------
		protected object EvaluateParameter(TextParser parser, int paramStart)
		{
			try
			{
				// The parameter runs from paramStart up to the comma or ')' under the cursor. It
				// is evaluated as a separate expression with no context.
				string expression = parser.Extract(paramStart, parser.Position);
				return Execute(expression, null);
			}
			catch (EvalException ex)
			{
				// Columns from the sub-expression count from its own start. An error at column 2
				// of a parameter starting at 10 is therefore reported at 12.
				ex.Column += paramStart;
				throw ex;
			}
		}

		//-------------------------------
		protected object EvaluateSymbol(string name, int pos, IScriptContext context)
		{
			// The status starts at UndefinedSymbol for the no-handler case. A handler gets OK
			// preset, so it only sets Status to reject a name; Result stays null unless the
			// handler sets it.
			object res = null;
			SymbolStatus status = SymbolStatus.UndefinedSymbol;

			if (ProcessSymbol != null)
			{
				SymbolEventArgs args = new SymbolEventArgs();
				args.Context = context;
				args.Name = name;
				args.Result = res;
				args.Status = SymbolStatus.OK;
				ProcessSymbol(this, args);
				res = args.Result;
				status = args.Status;
			}
			if (status == SymbolStatus.UndefinedSymbol)
			{
				throw new EvalException(String.Format(ErrUndefinedSymbol, name), pos);
			}

			return res;
		}
		
		public object ExecuteTokens(List<Token> tokens, IScriptContext context)
		{
			// Postfix evaluation: values are pushed, and each operator pops its operands and
			// pushes its result. Binary operators pop the right operand first, while unary ones
			// leave o2 null. With a=5 and b=2, 'a b -' calls OperatorSub.Eval(5, 2) and pushes 3.
			Stack<Token> stack = new Stack<Token>();
			Token o1 = null;
			Token o2 = null;
			foreach (Token curToken in tokens)
			{
				if (curToken is OperatorToken)
				{
					OperatorToken optoken = curToken as OperatorToken;
					if (optoken.Type == OperatorType.UnaryDecimal)
						o2 = null;
					else
						o2 = stack.Pop();
					o1 = stack.Pop();
					stack.Push(optoken.Eval((ValueToken)o1, (ValueToken)o2));
				}
				else if (curToken is VariableToken)
				{
					// Values are fetched at evaluation time. Position 0 is passed because tokens
					// keep no position.
					object value = EvaluateSymbol(((VariableToken)curToken).Name, 0, context);

					if (value is float)
					{
						o1 = new DecimalToken((float)value);
					}
					else if (value is int)
					{
						// int values become float DecimalTokens.
						o1 = new DecimalToken((int)value);
					}
					else if (value is bool)
					{
						o1 = new BoolToken((bool)value);
					}
					else if (value is string)
					{
						o1 = new StringToken((string)value);
					}
					else if (value is Vector3)
					{
						o1 = new Vector3Token((Vector3)value);
					}
					else if (value is Enum)
					{
						o1 = new EnumToken(value);
					}
					else
					{ 						
						// Any other type ends evaluation here, including a null Result left by the
						// handler.
						throw new Exception("Unsupported type");
					}

					stack.Push(o1);
				}
				else
				{
					stack.Push(curToken);
				}
			}
			// The result is the value token left on top, unwrapped. An empty expression yields no
			// tokens, so this Pop throws InvalidOperationException.
			return ((ValueToken)stack.Pop()).Value;
		}
	}

	/// <summary>
	/// Gives an operator class the text TokenFactory registers it under. The unary operators carry
	/// none.
	/// </summary>
	[System.AttributeUsage(System.AttributeTargets.Class)]
	public class OperatorAttribute : Attribute
	{
		public string Name { get; private set; }

		public OperatorAttribute(string displayName)
		{
			this.Name = displayName;
		}
	}

	//-------------------------------
	// Token marking an opening parenthesis.
	public class GenericToken : Token
	{
		//-------------------------------
		public GenericToken(string name)
		{
			Name = name;
		}

		//-------------------------------
		public string Name { get; private set; }
	}
}
