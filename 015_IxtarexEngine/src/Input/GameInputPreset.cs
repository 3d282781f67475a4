/*
 * Holds a named list of action-name to input-source bindings. BindDevice hooks each source on a
 * device to a setter taken from a bindable input, and UnbindAll releases them.
 */
using System;
using System.Collections.Generic;

namespace Ixtarex.Engine.Input
{
	public class GameInputPreset
	{
		public GameInputPreset(string presetName)
		{
			PresetName = presetName;
		}

		public string PresetName
		{
			get;
			private set;
		}

		private class Binding
		{
			public string Action;
			public IInputSourceBinding InputSource;
			public Binding (string actionName, IInputSourceBinding deviceMap)
			{
				Action = actionName;
				InputSource = deviceMap;
			}
		}

		private readonly List<Binding> Bindings = new List<Binding>();

		public void AddBinding(string actionName, IInputSourceBinding map)
		{
			Bindings.Add(new Binding (actionName, map));
		}

		public void AddBinding(string actionName, Keyboard.Key key, params Keyboard.Key[] keys)
		{
			AddBinding (actionName, new Keyboard.Binding (key, keys));
		}

		public void AddBinding(string actionName, Mouse.InputSource mouseInput, params Mouse.InputSource[] mouseInputs)
		{
			AddBinding (actionName, new Mouse.Binding (mouseInput, mouseInputs));
		}

		/// <summary>
		/// Each binding asks for a fresh setter. With GameInput this gives every binding its own
		/// source id, so several keys bound to one action do not overwrite each other.
		/// </summary>
		public void BindDevice (IInputDevice device, IBindableInput bindableInput)
		{
			foreach (var binding in Bindings)
			{
				binding.InputSource.Bind (device, bindableInput.GetValueSetter(binding.Action));
			}
		}

		public void UnbindAll ()
		{
			foreach (var binding in Bindings)
			{
				binding.InputSource.UnbindAll();
			}
		}
	}
}
