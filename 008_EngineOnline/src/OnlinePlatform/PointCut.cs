/*
 * Describes point-cut rules read from JSON: a named rule holds a list of text conditions and an
 * optional ads location, and a limit holds a maximum count over a time interval. Each condition
 * compares a value looked up by name in a JObject against a constant, after converting the
 * constant to the looked-up value's type.
 */
using Newtonsoft.Json.Linq;
using Ixtarex.Util;

namespace EngineOnline.OnlinePlatform
{
	using Ixtarex.Collections;
	using System.Collections.Generic;
	using System;

	public class PointCutLimit
	{
		public PointCutLimit()
		{
			Clear();
		}
	
		public PointCutLimit(JObject jsonLimit)
		{
			Clear();
			// interval is read as whole seconds, and missing keys leave a zero interval and a zero
			// max.
			Interval = TimeSpan.FromSeconds(jsonLimit.SafeGetInt("interval", 0));
			Max = jsonLimit.SafeGetInt("max", 0);
		}
		
		private void Clear()
		{
			Max = 0;
			Interval = TimeSpan.Zero;
		}

		public int Max { get; private set; }
		public TimeSpan Interval { get; private set; }
	}

	public class PointCutCondition
	{
		public PointCutCondition()
		{
			Clear();
		}

		public PointCutCondition(JToken jsonCondition)
		{
            Clear();
            string conditionStr = jsonCondition.ToString();
            // The condition text is split on single spaces into name, operator and constant, so
            // "level >= 5" gives level, >= and 5; words after the third are ignored, and fewer
            // than three parts throw.
            string[] parts = conditionStr.Split(' ');
            if (parts.Length < 3)
            {
                throw new Exception("[PointCutCondition] : The condition string " 
                    + conditionStr + " does not contain 2 spaces and thus cannot be decomposed into 3 parts");
            }
            LValueName = parts[0];
            Op = parts[1];
            RValueStr = parts[2];
		}

		public bool Evaluate(JObject locationValue)
		{
			var LValue = locationValue.SafeGetComparable(LValueName);
			if (LValue == null || RValueStr == null)
				return false;
			// The constant is converted to the runtime type of the looked-up value with the
			// current culture; for a looked-up value 7 and constant "5", CompareTo gives a
			// positive cmp, so ">=" returns true.
			var RValue = ((IConvertible)RValueStr).ToType(LValue.GetType(), null);
			if (RValue == null || RValue.GetType() != LValue.GetType()) {
			    return false;
			}
            var cmp = LValue.CompareTo(RValue);
			// An operator outside the six listed ones makes Evaluate return false.
			switch (Op)
			{
				case "=="   : if (cmp == 0) { return true; } break;
				case "!="   : if (cmp != 0) { return true; } break;
				case ">"    : if (cmp >  0) { return true; } break;
                case ">="   : if (cmp >= 0) { return true; } break;
                case "<"    : if (cmp <  0) { return true; } break;
                case "<="   : if (cmp <= 0) { return true; } break;
			}
			return false;
		}

		private void Clear()
		{
			LValueName = "";
			Op = "";
			RValueStr = "";
        }

		public string LValueName { get; private set; }
		public string Op { get; private set; }
		public string RValueStr { get; private set; }
	}

	public class PointCutActionConditions
	{
		public PointCutActionConditions()
		{
			Clear();
		}

		public PointCutActionConditions(JObject jsonPointCut)
		{
			Clear();
			Name = jsonPointCut.SafeGetString("name", "");
			if (jsonPointCut["conditions"] != null)
			{
				foreach (JToken condition in jsonPointCut["conditions"])
				{
					Conditions.Add(new PointCutCondition(condition));
				}
			}
            // AdsLocation stays null when action_args is absent, since Clear does not set it.
            if (jsonPointCut["action_args"] != null)
            {
                AdsLocation = jsonPointCut["action_args"].SafeGetString("ads_location", "");
            }
		}

        private void Clear()
        {
            Name = "";
            Conditions = new List<PointCutCondition>();
        }

        public List<PointCutCondition> Conditions { get; private set; }
        public string Name { get; private set; }
        public string AdsLocation { get; private set; }
	}
}
