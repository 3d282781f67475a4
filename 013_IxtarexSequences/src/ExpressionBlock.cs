/*
 * Action block that evaluates an expression held as text and writes the value to its result
 * connection. Init tokenizes the string once, falling back to an empty expression if tokenizing
 * throws, and creates one parameter connection for each distinct variable name. During Run, the
 * resolver's ProcessSymbol callback reads each variable from its matching connection. Every change
 * to the expression re-runs Init, while RenameParam updates the string, the connection and the
 * cached tokens together without tokenizing again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Util;

namespace Ixtarex.Sequences
{
	[SequenceBlock("Expression", "Action")]
	public class ExpressionBlock : ActionBlock
	{
		#region private fields

		private String expressionString = "";

		private Connection resultConnection;

		private Connection inConnection;

		private Connection outConnection;

		// Cache available connections for parameters
		private Dictionary<String, Connection> parameterConnections;

		// Expression resolver
		private Eval expressionResolver;

		// Cache the result of expression parsing
		private List<Token> tokenizedExpression;

		#endregion

		public ExpressionBlock()
		{
			inConnection = AddInput("in");
			outConnection = AddOutput("out");
			resultConnection = AddResult("result", null);

			expressionResolver = new Eval();

			expressionResolver.ProcessSymbol += expressionResolver_ProcessSymbol;

			Changed += ExpressionBlock_Changed;
		}

		public override void Init()
		{
			base.Init();

			if (ExpressionString == null)
			{
				ExpressionString = "";
			}

			Text = ExpressionString;

			try
			{
				tokenizedExpression = expressionResolver.TokenizeExpression(ExpressionString);
			}
			catch (Exception)
			{
				// In case this fails, revert back to empty expression - i.e. upon version change
				// expression string might not be parse able
				ExpressionString = "";
				Text = ExpressionString;
				tokenizedExpression = expressionResolver.TokenizeExpression(ExpressionString);
			}

			List<Connection> oldConnections = new List<Connection>()
			{
				InfoConnection,
				inConnection,
				outConnection,
				resultConnection
			};

			foreach (Token token in tokenizedExpression)
			{
				if ((token as VariableToken) != null)
				{
					// add all used variables as parameters
					var variableToken = (token as VariableToken);
					// Each distinct variable name adds only one parameter, however often it
					// appears.
					if (!oldConnections.Any( x=>x.Name == variableToken.Name))
						oldConnections.Add(new Connection(variableToken.Name, this, ConnectionType.Parameter));
				}
			}

			RefreshConnections(oldConnections);

			// Rebuilt from the live connections after the refresh, so lookups use the connection
			// objects actually on the block.
			parameterConnections = Connections.Where(x => x.Type == ConnectionType.Parameter).ToDictionary(x => x.Name, x => x);
		}

		public override void Init(IScriptContext init)
		{
			base.Init(init);
		}

		/// <summary>
		/// Detaching the change handler keeps the ExpressionString assignment below from re-running
		/// Init, which would tokenize again and rebuild connections in the middle of the rename;
		/// the finally block restores the handler even when the rename throws.
		/// </summary>
		public void RenameParam(string paramName, string newParamName)
		{
			this.Changed -= this.ExpressionBlock_Changed;

			try
			{
				// Throws KeyNotFoundException for an unknown name before anything has changed.
				Connection connection = parameterConnections[paramName];
				if (newParamName != paramName && parameterConnections.ContainsKey(newParamName))
					throw new ArgumentException("Parameter already exists.", "newParamName");

				// Replaces the name in the raw text; the connection and the cached tokens are then
				// updated to match, without tokenizing again.
				this.ExpressionString = this.ExpressionString.Replace(paramName, newParamName);

				parameterConnections.Remove(paramName);
				// Renames the existing connection object rather than creating a new one, and the
				// dictionary entry is re-keyed around it.
				connection.Name = newParamName;
				parameterConnections.Add(newParamName, connection);

				foreach (Token token in tokenizedExpression)
				{
					if ((token as VariableToken) != null)
					{
						var variableToken = (token as VariableToken);
						if (variableToken.Name == paramName)
							variableToken.Name = newParamName;
					}
				}
			}
			finally
			{
				this.Changed += this.ExpressionBlock_Changed;
			}
		}

		private void ExpressionBlock_Changed(object sender, EventArgs e)
		{
			Changed -= ExpressionBlock_Changed;

			Init();

			Changed += ExpressionBlock_Changed;
		}

		public event EventHandler<EventArgs> ExpressionChanged;
		protected virtual void OnExpressionChanged()
		{
			if (ExpressionChanged != null)
			{
				ExpressionChanged(this, EventArgs.Empty);
			}
			OnChanged();
		}

		/// <summary>
		/// Every symbol is reported OK; a name with no matching parameter resolves to null rather
		/// than failing.
		/// </summary>
		private void expressionResolver_ProcessSymbol(object sender, SymbolEventArgs e)
		{
			e.Status = SymbolStatus.OK;

			object symbolValue = null;

			Connection connection;
			if (parameterConnections.TryGetValue(e.Name, out connection))
			{
				symbolValue = connection.GetValue(e.Context);
			}

			e.Result = symbolValue;
		}

		public override void Run(Connection input, IScriptContext context, RunResult result)
		{
			// Runs the cached tokens, and symbol values are pulled through
			// expressionResolver_ProcessSymbol with this context.
			object expressionValue = expressionResolver.ExecuteTokens(tokenizedExpression, context);

			resultConnection.SetValue(expressionValue, context);

			result.Set(OutConnection, BehaviorTreeFlowResult.Undefined, true);

		}

		/// <summary>
		/// Returns null for an unknown name instead of throwing.
		/// </summary>
		public Connection FindParameter(string name)
		{
			return parameterConnections.GetValueOrDefault(name);
		}

		[BlockProperty()]
		public String ExpressionString
		{
			get
			{
				return expressionString;
			}
			set
			{
				expressionString = value;
				OnExpressionChanged();
			}
		}

		public Connection InConnection
		{
			get
			{
				return inConnection;
			}
		}

		public Connection OutConnection
		{
			get
			{
				return outConnection;
			}
		}

		public Connection ResultConnection
		{
			get
			{
				return resultConnection;
			}
		}
	}
}
