/*
 * Abstract block kinds used by scripts. ScriptBlock adds a context-aware Init. ActionBlock adds
 * Run, which by default only terminates the result. FlowBlock adds result hooks that return
 * Undefined, plus an editable Description. ValueBlock adds Get and Set, a scope, and parsing of
 * literal text into ints, floats, booleans, vectors, strings or lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Sequences
{
	public abstract class ScriptBlock : Block
	{
		public virtual void Init(IScriptContext context)
		{
		}
	}

	public abstract class ActionBlock : ScriptBlock
	{
		public virtual void Run(Connection input, IScriptContext context, RunResult result)
		{
			// Without an override, running an action just marks the result as terminated.
			result.setTerminate();
		}
	}

	public abstract class FlowBlock : ActionBlock
	{       
		/// <summary>
		/// Subclasses override these hooks, and Undefined is returned when they do not.
		/// </summary>
		public virtual BehaviorTreeFlowResult ProcessResult(BehaviorTreeFlowResult flowResult, IScriptContext context)
		{
			return BehaviorTreeFlowResult.Undefined;
		}

		public virtual BehaviorTreeFlowResult DefaultResult(IScriptContext context)
		{
			return BehaviorTreeFlowResult.Undefined;
		}
        private string description;
        [BlockProperty]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;                
                OnChanged();
            }
        }
        
        public FlowBlock()
        {
        }

        public override void Init()
        {            
            base.Init();
        }
	}

	public abstract class ValueBlock : ScriptBlock
	{
		public enum ScopeEnum
		{
			Private,
			Public,
		}

		/// <summary>
		/// Defaults to Private, the enum's first value.
		/// </summary>
		[BlockProperty]
		public ScopeEnum Scope { get; set; }

		public virtual void Set(IScriptContext context, object value)
		{
		}

		public virtual object Get(IScriptContext context)
		{
			return null;
		}

		/// <summary>
		/// Values are read-only unless a subclass overrides this, and the base setter ignores
		/// assignments.
		/// </summary>
		public virtual bool CanWrite
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public virtual Type DataType
		{
			get
			{
				return typeof(object);
			}
		}

		string trimValue(string value)
		{
			// Strips surrounding whitespace and turns each \" back into a plain quote.
			return value.Trim().Replace("\\\"", "\"");
		}

		/// <summary>
		/// Splits at commas outside quotes and converts each piece. Example: 1, "a,b", [1;2] gives
		/// the list [1, "a,b", Vector2(1,2)]. A single piece is returned by itself rather than as a
		/// list.
		/// </summary>
		protected object processValue(string value)
		{
			var values = new List<object>();

			int param_start = 0;
			bool in_string = false;
			for (int i = 0; i < value.Length; i++)
			{
				if (value[i] == ',' && !in_string)
				{
					values.Add(convertValue(trimValue(value.Substring(param_start, i - param_start))));
					param_start = i + 1;
				}
				else if (value[i] == '"')
				{
					// A quote preceded by a backslash does not toggle string mode. The i == 0
					// check avoids reading before the start.
					if (i == 0 || (i - 1 >= 0 && value[i - 1] != '\\'))
						in_string = !in_string;
				}
			}

			// The last piece is always added, so empty input yields an empty string.
			values.Add(convertValue(trimValue(value.Substring(param_start))));

			if (values.Count == 1)
				return values.First();

			return values;
		}

		object convertValue(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			bool has_quotes = false;
			if (value[0] == '\"' && value[value.Length - 1] == '\"')
			{
				has_quotes = true;
				// Trim removes every leading and trailing quote, not just one pair. has_quotes
				// keeps quoted numbers and booleans as text, e.g. "5" in quotes stays the string
				// 5.
				value = value.Trim(new Char[] { '\"' });

				if (value.Length == 0)
				{
					return value;
				}
			}

			// Parts are split on ';' and unparsable parts become 0. Two or three parts give a
			// vector even when the text was quoted. Other counts fall through and end as plain
			// text.
			if (value[0] == '[' && value[value.Length - 1] == ']')
			{
				var floats = value.Substring(1, value.Length - 2).Split(';').Select(x => { double ret = 0; double.TryParse(x.Trim(' '), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ret); return (float)ret; }).ToArray();

				switch (floats.Length)
				{
					case 2:
						{
							return new Ixtarex.Engine.Vector2(floats[0], floats[1]);
						}
					case 3:
						{
							return new Ixtarex.Engine.Vector3(floats[0], floats[1], floats[2]);
						}
				}
			}

			int int_val;
			// Integers are tried before floats, so "3" gives int 3 while "3.5" gives 3.5f.
			// Invariant culture means only '.' is accepted as the decimal mark.
			if (int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int_val))
			{
				if (has_quotes) return value; else return int_val;
			}

			double double_val;
			if (double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double_val))
			{
				if (has_quotes) return value; else return (float)double_val;
			}

			// Only these two spellings count as booleans, so "TRUE" stays a string.
			if (value == "True" || value == "true")
			{
				if (has_quotes) return value; else return true;
			}

			if (value == "False" || value == "false")
			{
				if (has_quotes) return value; else return false;
			}

			return value;
		}
	}

	public abstract class InfoBlock : Block
	{
	}
}
