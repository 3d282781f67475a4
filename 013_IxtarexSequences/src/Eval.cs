using System;
using System.Collections.Generic;

namespace Ixtarex.Sequences
{
	/// <summary>
	/// The class stores expected exception that is triggered while evaluating expression
	/// </summary>
	public class EvalException : Exception
	{
		/// <summary>
		/// Location (column) where exception occured.
		/// </summary>
		public int Column { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="EvalException"/> class.
		/// </summary>
		/// <param name="message">Exception message.</param>
		/// <param name="position">Exception location.</param>
		public EvalException(string message, int position)
			: base(message)
		{
			Column = position;
		}

		/// <summary>
		/// Human-readable message that describes exception 
		/// </summary>
		public override string Message
		{
			// Column is zero-based; the message shows it one-based, so position 0 reads as "column
			// 1".
			get { return string.Format("{0} (column {1})", base.Message, Column + 1); }
		}
	}

	/// <summary>
	/// This class stores information about symbol being processed.
	/// </summary>
	public class SymbolEventArgs : EventArgs
	{
		/// <summary>
		/// Name of symbol which is required to process.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Value of processed symbol.
		/// </summary>
		public object Result { get; set; }

		/// <summary>
		/// Status of result.
		/// </summary>
		public SymbolStatus Status { get; set; }

		/// <summary>
		/// Context of script currently being processed, used to evaluate custom symbols
		/// </summary>
		public IScriptContext Context { get; set; }

        public SymbolEventArgs()
		{
		}
	}

	/// <summary>
	/// This class stores information about function being processed.
	/// </summary>
	public class FunctionEventArgs : EventArgs
	{
		/// <summary>
		/// Name of function which is required to process.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Parameters that are passed to function.
		/// </summary>
		public List<object> Parameters { get; set; }

		/// <summary>
		/// Value returned by a function.
		/// </summary>
		public float Result { get; set; }

		/// <summary>
		/// Status of return result.
		/// </summary>
		public FunctionStatus Status { get; set; }

        public FunctionEventArgs()
		{
		}
	}
}
