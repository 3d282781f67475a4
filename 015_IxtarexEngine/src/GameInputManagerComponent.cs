/*
 * Keeps the list of connected input devices and the registered bindable inputs, binding each
 * registered input to every device through its preset. Each connect or disconnect unbinds
 * everything, changes the device list and binds everything again. Every update first clears last
 * frame's key transitions, then polls gamepads, then has each device dispatch and each input
 * commit. A second part mirrors one keyboard's key events into a per-key state array. It serves
 * pressed, down and up queries, and press and release listeners for single keys or ordered key
 * combinations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine.Input;

namespace Ixtarex.Engine
{
  [ComponentSystem(ComponentSystemCreationMode.Required)]
  [Component("Input/Game Input Manager", true)]
  public class GameInputManagerComponent : Component
  {
    #region GameInputsCode

    /// <summary>
    /// Newest bindings sit at the front because BindGameInput inserts at index 0.
    /// </summary>
    [GenerateFastAccess]
    private List<RegisteredInput> registeredInputs = new List<RegisteredInput>();

    /// <summary>
    /// Changed only through OnDeviceConnected and OnDeviceDisconnected, so it always matches what
    /// the registered inputs are bound to.
    /// </summary>
    [GenerateFastAccess]
    private readonly List<IInputDevice> connectedDevices = new List<IInputDevice>();

    public Dictionary<string, GameInputPreset> loadedPresets = new Dictionary<string, GameInputPreset>();

    private InputManager InputManager => GameApplication.Instance.GetSystem<InputManager>();

    /// <summary>
    /// Unbind calls the preset's UnbindAll, so it clears every binding the preset holds, not just
    /// one device's.
    /// </summary>
    private class RegisteredInput
    {
      public readonly IBindableInput BindableInput;
      public readonly GameInputPreset Preset;

      public RegisteredInput(IBindableInput bindableInput, GameInputPreset preset)
      {
        this.BindableInput = bindableInput;
        this.Preset = preset;
      }

      public void Bind(IInputDevice device)
      {
        Preset.BindDevice(device, BindableInput);
      }

      public void Unbind()
      {
        Preset.UnbindAll();
      }
    }

    /// <summary>
    /// The manager refreshes its device list before the handlers are attached. Devices already
    /// present are then added by hand, because no connect event will come for them.
    /// </summary>
    public override void OnStart()
    {
      base.OnStart();
      GameApplication.Instance.GetSystem<InputManager>().CheckConnectedDevices();

      this.InputManager.OnDeviceConnect += OnDeviceConnected;
      this.InputManager.OnDeviceDisconnect += OnDeviceDisconnected;

      foreach (var device in this.InputManager.ConnectedDevices)
        AddDevice(device);
    }

    public void Init(string path)
    {
    }

    /// <summary>
    /// Transition flags are cleared before devices dispatch. A press reported after this clear
    /// stays visible to GetKeyDown until the next update.
    /// </summary>
    public override void OnUpdate()
    {
      base.OnUpdate();

      ClearKeyTransitionalStates();
      GameApplication.Instance.GetSystem<InputManager>().UpdateGamepadState();

      DispatchInputs(World.DeltaTime);
    }

    /// <summary>
    /// Handlers are detached first so the manager's events cannot change the list during the loop.
    /// Removing the last element shrinks the count each pass, which ends the loop. Dropping the
    /// keyboard also releases its held keys.
    /// </summary>
    public override void OnStop()
    {
      base.OnStop();
      this.InputManager.OnDeviceConnect -= OnDeviceConnected;
      this.InputManager.OnDeviceDisconnect -= OnDeviceDisconnected;

      while (connectedDevices.Count > 0)
      {
        RemoveDevice(connectedDevices[connectedDevices.Count - 1]);
      }
    }

    /// <summary>
    /// Any earlier registration of the same input is dropped first, so an input is held once, bound
    /// to the latest preset. A null input does nothing.
    /// </summary>
    public void BindGameInput(IBindableInput gameInput, GameInputPreset preset)
    {
      UnbindGameInput(gameInput);

      if (gameInput != null)
      {
        var input = new RegisteredInput(gameInput, preset);
        registeredInputs.Insert(0, input);
        foreach (var state in connectedDevices)
          input.Bind(state);
      }
    }

    /// <summary>
    /// Every matching entry is unbound before all matches are removed from the list.
    /// </summary>
    public void UnbindGameInput(IBindableInput gameInput)
    {
      if (gameInput != null)
      {
        foreach (var input in registeredInputs)
        {
          if (input.BindableInput == gameInput)
          {
            input.Unbind();
          }
        }
        registeredInputs.RemoveAll(x => x.BindableInput == gameInput);
      }
    }

    private void BindAll()
    {
      foreach (var x in registeredInputs)
      {
        foreach (var device in connectedDevices)
          x.Bind(device);
      }
    }

    private void UnbindAll()
    {
      foreach (var input in registeredInputs)
      {
        input.Unbind();
      }
    }

    /// <summary>
    /// All devices dispatch before any input commits, so each Commit sees this frame's values from
    /// every device.
    /// </summary>
    public void DispatchInputs(Time dt)
    {
      foreach (var state in connectedDevices)
      {
        state.Dispatch(dt);
      }

      foreach (var x in registeredInputs)
      {
        x.BindableInput.Commit();
      }
    }

    /// <summary>
    /// Rebinding all inputs after adding the device binds each input to the whole new list. For
    /// example, two inputs and three devices give six Bind calls. A new keyboard replaces the
    /// tracked one.
    /// </summary>
    private void OnDeviceConnected(IInputDevice device)
    {
      UnbindAll();
      connectedDevices.Add(device);
      BindAll();
      if (device is Keyboard) keyboard = device as Keyboard;
    }

    /// <summary>
    /// Removing a device that is not in the list changes nothing, but the unbind and rebind still
    /// run.
    /// </summary>
    private void OnDeviceDisconnected(IInputDevice device)
    {
      UnbindAll();
      connectedDevices.Remove(device);
      BindAll();
      if (device == keyboard) keyboard = null;
    }

    public void AddDevice(IInputDevice device)
    {
      OnDeviceConnected(device);
    }

    public void RemoveDevice(IInputDevice device)
    {
      OnDeviceDisconnected(device);
    }

    #endregion

    #region KeyboardCode

    private Keyboard _keyboard;

    [GenerateFastAccess]
    private Keyboard keyboard
    {
      get => _keyboard;
      // Clearing the keyboard sets every key to not pressed, which raises ReleaseEvent for held
      // keys. Switching to another keyboard instead reads its current keys, raising PressEvent for
      // each key already down.
      set
      {
        if (_keyboard != null)
        {
          if (value == null)
          {
            for (int i = 0; i < keyboardKeyStates.Length; i++) keyboardKeyStates[i].IsPressed = false;
          }
          _keyboard.KeyChangedEvent -= OnKeyChanged;
        }
        _keyboard = value;
        if (_keyboard != null)
        {
          _keyboard.KeyChangedEvent += OnKeyChanged;
          for (int i = 0; i < keyboardKeyStates.Length; i++)
          {
            keyboardKeyStates[i].IsPressed = _keyboard.IsKeyDown((Keyboard.Key)i);
          }
        }
      }
    }

    public event Action<Keyboard.Key> KeyPressedEvent;
    public event Action<Keyboard.Key> KeyReleasedEvent;

    /// <summary>
    /// Indexing by (int)key relies on key values running from zero up to one less than the number
    /// of enum values.
    /// </summary>
    private readonly KeyState[] keyboardKeyStates = new KeyState[Enum.GetValues(typeof(Keyboard.Key)).Length];

    /// <summary>
    /// A key pressed and released in one frame is queued twice, which clearing handles without
    /// harm.
    /// </summary>
    private readonly Queue<Keyboard.Key> keysWithTransitionalState = new Queue<Keyboard.Key>();

    /// <summary>
    /// Events that repeat the current state are ignored. KeyPressedEvent and KeyReleasedEvent
    /// therefore fire only on real changes, and these also drive the combos.
    /// </summary>
    private void OnKeyChanged(Keyboard.Key key, bool pressed)
    {
      if (keyboardKeyStates[(int)key].IsPressed == pressed)
        return;

      keyboardKeyStates[(int)key].IsPressed = pressed;
      if (pressed)
      {
        keyboardKeyStates[(int)key].WasPressed = true;

        KeyPressedEvent?.Invoke(key);
      }
      else
      {
        keyboardKeyStates[(int)key].WasReleased = true;

        KeyReleasedEvent?.Invoke(key);
      }

      keysWithTransitionalState.Enqueue(key);
    }

    /// <summary>
    /// A struct that is changed in place through the array element. Editing a local copy would
    /// leave the array unchanged.
    /// </summary>
    private struct KeyState
    {
      private bool _pressed;
      public bool WasPressed;
      public bool WasReleased;

      public event Action PressEvent;
      public event Action ReleaseEvent;

      public bool IsPressed
      {
        get => _pressed;
        // PressEvent fires on every true assignment, even if the key is already down. ReleaseEvent
        // fires only on a change from pressed to released.
        set
        {
          if (value)
            PressEvent?.Invoke();
          else if (_pressed)
            ReleaseEvent?.Invoke();

          _pressed = value;
        }
      }
    }

    private void ClearKeyTransitionalStates()
    {
      while (keysWithTransitionalState.Count > 0)
      {
        var key = keysWithTransitionalState.Dequeue();
        keyboardKeyStates[(int)key].WasPressed = false;
        keyboardKeyStates[(int)key].WasReleased = false;
      }
    }

    /// <summary>
    /// GetKey reports the held state. GetKeyDown and GetKeyUp report only transitions since the
    /// last update's clear.
    /// </summary>
    public bool GetKey(Keyboard.Key key)
    {
      return keyboardKeyStates[(int)key].IsPressed;
    }

    public bool GetKeyDown(Keyboard.Key key)
    {
      return keyboardKeyStates[(int)key].WasPressed;
    }

    public bool GetKeyUp(Keyboard.Key key)
    {
      return keyboardKeyStates[(int)key].WasReleased;
    }

    /// <summary>
    /// One key uses that key's own event. Extra keys use a combo matched by exact order. Removing
    /// the listener before adding it stops the same delegate from being subscribed twice.
    /// </summary>
    public void AddKeyPressListener(Action listener, Keyboard.Key key, params Keyboard.Key[] keys)
    {
      if (keys.Length == 0)
      {
        keyboardKeyStates[(int)key].PressEvent -= listener;
        keyboardKeyStates[(int)key].PressEvent += listener;
      }
      else
      {
        var combo = GetComboOrCreate(new[] { key }.Concat(keys).ToArray());

        combo.PressEvent -= listener;
        combo.PressEvent += listener;
      }
    }

    /// <summary>
    /// A combo that loses its last listener is discarded.
    /// </summary>
    public void RemoveKeyPressListener(Action listener, Keyboard.Key key, params Keyboard.Key[] keys)
    {
      if (keys.Length == 0)
      {
        keyboardKeyStates[(int)key].PressEvent -= listener;
      }
      else
      {
        var sequence = new[] { key }.Concat(keys).ToArray();
        var combo = keyCombos.FirstOrDefault(x => x.Keys.SequenceEqual(sequence));
        if (combo != null)
        {
          combo.PressEvent -= listener;
          ReleaseComboIfUnused(combo);
        }
      }
    }

    public void AddKeyReleaseListener(Action listener, Keyboard.Key key, params Keyboard.Key[] keys)
    {
      if (keys.Length == 0)
      {
        keyboardKeyStates[(int)key].ReleaseEvent -= listener;
        keyboardKeyStates[(int)key].ReleaseEvent += listener;
      }
      else
      {
        var combo = GetComboOrCreate(new[] { key }.Concat(keys).ToArray());

        combo.ReleaseEvent -= listener;
        combo.ReleaseEvent += listener;
      }
    }

    public void RemoveKeyReleaseListener(Action listener, Keyboard.Key key, params Keyboard.Key[] keys)
    {
      if (keys.Length == 0)
      {
        keyboardKeyStates[(int)key].ReleaseEvent -= listener;
      }
      else
      {
        var sequence = new[] { key }.Concat(keys).ToArray();
        var combo = keyCombos.FirstOrDefault(x => x.Keys.SequenceEqual(sequence));
        if (combo != null)
        {
          combo.ReleaseEvent -= listener;
          ReleaseComboIfUnused(combo);
        }
      }
    }

    /// <summary>
    /// Press fires only when the last key in Keys goes down while the others are already down. With
    /// Keys [Ctrl, S], pressing Ctrl then S fires, but S then Ctrl does not. Release fires on the
    /// first release received while every key is down.
    /// </summary>
    class KeyCombo
    {
      public readonly Keyboard.Key[] Keys;
      public bool IsPressed = false;
      private readonly bool[] keyState;
      public event Action PressEvent;
      public event Action ReleaseEvent;
      public bool HasEvent => PressEvent != null || ReleaseEvent != null;

      public KeyCombo(Keyboard.Key[] keys)
      {
        this.Keys = keys;
        this.keyState = new bool[keys.Length];
      }

      public void OnKeyPress(Keyboard.Key key)
      {
        var areAllPressed = keyState.All(x => x == true);
        var curKeyIndex = Array.FindIndex(Keys, x => x == key);
        if (curKeyIndex >= 0) keyState[curKeyIndex] = true;

        if (curKeyIndex == Keys.Length - 1 && areAllPressed == false)
        {
          var allPressed = keyState.All(x => x == true);
          if (allPressed)
          {
            IsPressed = true;
            PressEvent?.Invoke();
          }
        }
      }

      public void OnKeyRelease(Keyboard.Key key)
      {
        var areAllPressed = keyState.All(x => x == true);
        var curKeyIndex = Array.FindIndex(Keys, x => x == key);
        if (curKeyIndex >= 0) keyState[curKeyIndex] = false;

        if (areAllPressed)
        {
          IsPressed = false;
          ReleaseEvent?.Invoke();
        }
      }
    }

    private readonly List<KeyCombo> keyCombos = new List<KeyCombo>();

    /// <summary>
    /// A new combo subscribes to the component's global key events so it can follow key changes.
    /// </summary>
    private KeyCombo GetComboOrCreate(Keyboard.Key[] keys)
    {
      var combo = keyCombos.FirstOrDefault(x => x.Keys.SequenceEqual(keys));
      if (combo == null)
      {
        combo = new KeyCombo(keys);
        KeyPressedEvent += combo.OnKeyPress;
        KeyReleasedEvent += combo.OnKeyRelease;
        keyCombos.Add(combo);
      }
      return combo;
    }

    /// <summary>
    /// Once no listeners remain, the combo stops listening and its key state is lost.
    /// </summary>
    private void ReleaseComboIfUnused(KeyCombo combo)
    {
      if (!combo.HasEvent)
      {
        KeyPressedEvent -= combo.OnKeyPress;
        KeyReleasedEvent -= combo.OnKeyRelease;
        keyCombos.Remove(combo);
      }
    }
    #endregion
    
    /// <summary>
    /// Forwards the cursor id to the input manager.
    /// </summary>
    public void SetCursor(int id)
    {
      InputManager.SetCursor(id);
    }
  }
}
