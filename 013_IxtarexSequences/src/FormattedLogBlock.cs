/*
 * A debug block that logs string.Format(format, args) at the configured level. The args are the
 * values of a growing list of "arg N" parameters, kept with exactly one spare at the end: linking
 * the last argument adds a new spare, and removing links trims trailing unconnected ones. Detached
 * connections stay in connectionPool and are reattached as the list grows again.
 */
using Ixtarex.Logs;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Sequences
{
	[SequenceBlock("Formatted Log", "Debug")]
	class FormattedLogBlock : ActionBlock
	{
		/// <summary>
		/// Every argument connection ever created, indexed by position. parameters[i] is always
		/// connectionPool[i], and the pool never shrinks.
		/// </summary>
		private List<Connection> connectionPool;

		//! Input and output connections
		private Connection inConnection;
		private Connection outConnection;

		//! Parameter that must be printed
		private List<Connection> parameters;

		//! Properties of the object
		SequenceProperty<string> formatProperty;
		SequenceProperty<LogLevel> logLevelProperty;

		//! Gets the last argument connection
		private Connection LastConnection
		{
			get
			{
				return (parameters.Count >= 1) ? parameters[parameters.Count - 1] : null;
			}
		}

		//! Gets the number of arguments
		public UInt32 ArgumentCount
		{
			get
			{
				return (UInt32)parameters.Count;
			}
		}

		//! Gets the text of the node
		public override string Text
		{
			get
			{
				return "Formatted Log";
			}
		}

		public FormattedLogBlock() :
			base()
		{
			parameters = new List<Connection>();
			connectionPool = new List<Connection>();

			inConnection = this.AddInput("in");
			outConnection = this.AddOutput("out");

			formatProperty = AddProperty<string>("format", true, true);
			logLevelProperty = AddProperty<LogLevel>("level", false, false);

			CreateArgument();
		}

		//! Initializes a new connection
		private void CreateArgument()
		{
			//! Get new parameter connection
			Connection param = null;
			if (parameters.Count >= connectionPool.Count)
			{
				param = this.CreateConnection(string.Format("arg {0}", parameters.Count), ConnectionType.Parameter, typeof(object), true);
				connectionPool.Add(param);
			}
			else
			{
				param = connectionPool[parameters.Count];
			}

			this.AddExistingConnection(param);
			parameters.Add(param);
			LastConnection.LinkAdded += OnAddLink;
			LastConnection.LinkRemoved += OnRemoveLink;
		}

		//! Removes the last connection
		private void DeleteLastArgument()
		{
			LastConnection.LinkAdded -= OnAddLink;
			LastConnection.LinkRemoved -= OnRemoveLink;
			RemoveConnection(LastConnection);
			parameters.RemoveAt(parameters.Count - 1);
		}

		//! Resizes the block when a new connection appears
		void OnAddLink(object sender, EventArgs e)
		{
			if ((sender as Connection) == LastConnection)
			{
				CreateArgument();
				NeedsResize = true;
				OnChanged();
			}
		}

		//! Resizes the block when a connection is deleted
		void OnRemoveLink(object sender, EventArgs e)
		{
			// For arg0..arg3 with only arg0 and arg1 connected, i is 1 and end is 2, so one
			// argument is removed and arg2 becomes the spare. With none connected, i is -1. If the
			// last argument is still connected, end - i is -1: nothing is removed, but OnChanged
			// still fires.
			int i = this.parameters.FindLastIndex(co => co.Connected);
			int end = this.parameters.Count - 2;

			if (i != end)
			{
				for (int j = 0; j < end - i; ++j)
				{
					DeleteLastArgument();
				}

				OnChanged();
			}
		}

		/// <summary>
		/// Adds value - 1 arguments on top of the existing ones. On a block holding only its
		/// constructor-made argument this gives value arguments; for example, 3 gives arg 0 to arg
		/// 2.
		/// </summary>
		internal void SetConnectionCount(int value)
		{
			for (int count = 1; count < value; ++count)
				CreateArgument();

			OnChanged();
		}

		//! Run the node
		//! @param context the script context
		public override void Run(Connection input, IScriptContext context, RunResult result)
		{
			string format = formatProperty.Evaluate(context);

			// The list includes the trailing spare. string.Format ignores values the format never
			// references, and it throws FormatException when the format references an index beyond
			// the list.
			var arguments = new List<object>(this.parameters.Select(param => param.GetValue(context)));

			try
			{
				Log.AddEntry(logLevelProperty.Evaluate(context), string.Format(format, arguments.ToArray()));
			}
			catch (FormatException)
			{
				Log.AddEntry(LogLevel.Error, "Formatted log block raised a 'FormatException'. Check the format string and the the number of arguments passed to the block");
			}

			result.Set(outConnection, BehaviorTreeFlowResult.Undefined, true, fireAndForget: false);
		}
	}
}
