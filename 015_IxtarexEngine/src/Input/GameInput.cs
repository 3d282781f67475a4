/*
 * Merges input from many bound sources into named actions. Each setter from GetValueSetter carries
 * its own source id and writes into one action's multiplexer. Commit keeps, per action, the value
 * with the largest magnitude, sets it on the action and clears the buffer. It then commits the
 * axis and double-axis actions. Actions must be created before setters are requested for their
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Util;

namespace Ixtarex.Engine.Input
{
	public class GameInput : IBindableInput
	{
		private class InputActionMultiplexer
		{
			private struct SourceValue
			{
				public readonly int SourceId;
				public readonly float Value;

				public SourceValue(int sourceId, float value)
				{
					SourceId = sourceId;
					Value = value;
				}
			}

			public readonly InputAction		InputAction;
			private readonly List<SourceValue> valueBuffer = new List<SourceValue>();

			// Multisource multiplexing
			public InputActionMultiplexer(InputAction action)
			{
				InputAction = action;
			}

			/// <summary>
			/// Keeps at most one entry per source id: a second call from the same source replaces
			/// its earlier value, so a source reporting twice before a commit counts once.
			/// </summary>
			public void AddValue(int sourceId, float value)
			{
				for (int i = 0; i < valueBuffer.Count; ++i)
				{
					if (valueBuffer[i].SourceId == sourceId)
					{
						valueBuffer[i] = new SourceValue(sourceId, value);
						return;
					}
				}

				valueBuffer.Add (new SourceValue (sourceId, value));
			}

			/// <summary>
			/// Example: buffered 0.3 and -0.8 give -0.8, sign kept, since its magnitude is larger.
			/// With an empty buffer SetValue is skipped but InputAction.Commit still runs. Clearing
			/// means a source that stays silent contributes nothing to the next commit.
			/// </summary>
			public void Commit()
			{
				// Select Highest Magnitude Value
				if (valueBuffer.Count > 0)
				{
					var maxVal = valueBuffer.MaxBy(x => GameMath.Abs(x.Value));
					InputAction.SetValue (maxVal.Value);
					valueBuffer.Clear();
				}

				InputAction.Commit();
			}

			public void Reset()
			{
				valueBuffer.Clear();
				InputAction.Reset();
			}
		}

		private readonly List<InputActionMultiplexer>	multiplexedInputActions = new List<InputActionMultiplexer>();
		private readonly List<InputActionAxis>			inputActionAxis = new List<InputActionAxis>();
		private readonly List<InputActionDoubleAxis>	inputActionDoubleAxis = new List<InputActionDoubleAxis>();

		public virtual Action<float> GetValueSetter(string valueName)
		{
			// If no action has this name, inputAction is null and the setter throws when invoked,
			// so create the action first. Pre-increment makes ids start at 1, and the lambda
			// captures this call's id.
			InputActionMultiplexer inputAction = multiplexedInputActions.FirstOrDefault(x => valueName == x.InputAction.Name);
			int id = ++uniqueId;
			return x => inputAction.AddValue(id, x);
		}

		public void Commit()
		{
			foreach (var multiplexedInput in multiplexedInputActions)
			{
				multiplexedInput.Commit();
			}

			foreach (var inputAxis in inputActionAxis)
			{
				inputAxis.Commit();
			}

			foreach (var doubleInputAxis in inputActionDoubleAxis)
			{
				doubleInputAxis.Commit();
			}
		}

		public InputAction CreateInputAction(string name)
		{
			var ia = new InputAction(name);
			multiplexedInputActions.Add(new InputActionMultiplexer(ia));
			return ia;
		}

		public InputActionAxis CreateInputAxisAction(InputAction negative, InputAction positive)
		{
			var iaa = new InputActionAxis(negative, positive);
			inputActionAxis.Add(iaa);
			return iaa;
		}

		public InputActionDoubleAxis CreateInputDoubleAxisAction(
			InputAction xNegative, InputAction xPositive, 
			InputAction yNegative, InputAction yPositive)
		{
			var iaa = new InputActionDoubleAxis(xNegative, xPositive, yNegative, yPositive);
			inputActionDoubleAxis.Add(iaa);
			return iaa;
		}

		public void Reset ()
		{
			foreach (var multiplexedInput in multiplexedInputActions)
			{
				multiplexedInput.Reset();
			}

			foreach (var inputAxis in inputActionAxis)
			{
				inputAxis.Reset();
			}

			foreach (var doubleInputAxis in inputActionDoubleAxis)
			{
				doubleInputAxis.Reset();
			}

		}

		public int uniqueId = 0;
	}
}
