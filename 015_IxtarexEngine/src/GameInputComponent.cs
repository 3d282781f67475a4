/*
 * Gives a component its own private input-action set and forwards action creation, commit, reset
 * and value-setter lookup to that instance, so subclasses build actions through the protected
 * helpers.
 */
using System;
using Ixtarex.Engine.Input;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
	[Component("Input/Game Input", true)]
	public class GameInputComponent : Component, IBindableInput
	{
		protected InputAction CreateInputAction(string name)
		{
			return gameInput.CreateInputAction(name);
		}

		protected InputActionAxis CreateInputAxisAction(InputAction negative, InputAction positive)
		{
			return gameInput.CreateInputAxisAction(negative, positive);
		}

		protected InputActionDoubleAxis CreateInputDoubleAxisAction(InputAction xNegative, InputAction xPositive, InputAction yNegative, InputAction yPositive)
		{
			return gameInput.CreateInputDoubleAxisAction(xNegative, xPositive, yNegative, yPositive);
		}

		public virtual void Commit()
		{
			gameInput.Commit();
		}

		public void Reset()
		{
			gameInput.Reset();
		}

		/// <summary>
		/// The returned setter comes from the wrapped input set, so calling it affects only this
		/// component's actions.
		/// </summary>
		public Action<float> GetValueSetter(string valueName)
		{
			return gameInput.GetValueSetter(valueName);
		}

		/// <summary>
		/// Created with the component, so each instance keeps separate action state.
		/// </summary>
		private readonly GameInput gameInput = new GameInput();
	}
}
