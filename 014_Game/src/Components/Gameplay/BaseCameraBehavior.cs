/*
 * Camera component that creates named input actions, binds them to keyboard, mouse and touch
 * sources in a preset named "Camera", and moves or zooms the camera on its own game object unless
 * interaction is locked. The constructor builds the actions and the preset. OnPostStart and
 * OnActivate hand that preset to the world's global input manager, and OnStop and OnDeactivate
 * take it back; each step is skipped when no manager exists. Scripts read pan and magnification
 * through small getters. A token table lets each member be read or written by number, and a level
 * above zero is passed on to the base class.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.Input;
using static Ixtarex.Engine.Keyboard;
using Ixtarex.Sequences;
using static Game.Inputs.FlashDevice;
using Binding = Game.Inputs.FlashDevice.Binding;
using Game.Camera;
using Game.Utils;
using Game.Components.Gameplay.Utils;

namespace Game.Components.Gameplay
{
	/// <summary>
	/// Carries a pan X, pan Z and zoom value for the two touch events. The properties have public
	/// setters, so a handler may change them after construction.
	/// </summary>
	public class CameraEventArgs : EventArgs
	{
		public CameraEventArgs(float panvalueX, float panvalueZ, float zoomvalue)
		{
			PanX = panvalueX;
			PanZ = panvalueZ;
			Zoom = zoomvalue;
		}

		public float PanX { get; set; }
		public float PanZ { get; set; }
		public float Zoom { get; set; }
	}

	[Component("Camera/", true), Scriptable, KeepInHeadlessMode(false)]
	public class BaseCameraBehavior : GameInputComponent, IFastAccess
	{
		// The HUD's handler on it is no part of the level: a saved level keeps none.
		[Ixtarex.Templates.TemplateIgnore]
		public OnChangedHandler OnFocusChanged;

		[Scriptable]
		public event EventHandler<CameraEventArgs> CameraTouchHandle;

		/// <summary>
		/// Protected so subclasses raise the event. The null check makes raising it with no
		/// subscribers a no-op.
		/// </summary>
		protected void InvokeCameraTouchHandle(CameraEventArgs arg)
		{
			if (CameraTouchHandle != null)
				CameraTouchHandle(this, arg);
		}

		[Scriptable]
		public event EventHandler<CameraEventArgs> CameraTouchEnd;

		/// <summary>
		/// Same pattern as InvokeCameraTouchHandle: does nothing when no handler is attached.
		/// </summary>
		protected void InvokeCameraTouchEnd(CameraEventArgs arg)
		{
			if (CameraTouchEnd != null)
				CameraTouchEnd(this, arg);
		}

		/// <summary>
		/// Reads ParentCamera, which stays null until OnCreate or OnPostStart assigns it, or until
		/// token 7 sets it.
		/// </summary>
		[Scriptable]
		public float GetMagnification()
		{
			return ParentCamera.Magnification;
		}

		/// <summary>
		/// Reads the game object's local X, the same position AddMoveZoom adds to; SetMoveZoom
		/// writes the world position instead.
		/// </summary>
		[Scriptable]
		public float GetPanX()
		{
			return GameObject.LocalPosition.X;
		}

		[Scriptable]
		public float GetPanZ()
		{
			return GameObject.LocalPosition.Z;
		}

		/// <summary>
		/// Each instance gets its own transition objects; fast-access tokens 4 to 6 can replace
		/// them.
		/// </summary>
		public CameraTransition cameraPanXTransition = new CameraTransition();
		public CameraTransition cameraPanZTransition = new CameraTransition();
        public CameraTransition cameraZoomTransition = new CameraTransition();

        /// <summary>
        /// Defaults: factor 0.001, range 0.05 to 10 and exponent 0. Tokens 35 to 38 read and write
        /// them through the property accessors.
        /// </summary>
        public float MagnificationFactor { get; set; } = 0.001f;
        public float MagnificationMax { get; set; } = 10f;
        public float MagnificationMin { get; set; } = 0.05f;
        public float MagnificationExponent { get; set; } = 0f;

		/// <summary>
		/// Looked up in OnCreate and again in OnPostStart. SetMoveZoom and AddMoveZoom move this
		/// camera's game object.
		/// </summary>
		public CameraComponent ParentCamera;
		/// <summary>
		/// Filled in the constructor and passed to the input manager each time input is bound.
		/// </summary>
		protected GameInputPreset cameraPreset = new GameInputPreset("Camera");

		/// <summary>
		/// Each action is created under a name in the constructor. AddBinding attaches a source by
		/// that same name, so a renamed action loses its binding unless both strings change
		/// together.
		/// </summary>
		public InputAction Key_Left;
		public InputAction Key_Right;
		public InputAction Key_Up;
		public InputAction Key_Down;
		public InputAction Key_NumPlus;
		public InputAction Key_NumMinus;
		public InputAction Zoom;
		public InputAction ZoomDown;
		public InputAction Touch;
		public InputAction Touch2;
		public InputAction MoveX;
		public InputAction MoveY;
		public InputAction MoveX2;
		public InputAction MoveY2;
		public InputAction PosX;
		public InputAction PosY;
		public InputAction PosX2;
		public InputAction PosY2;

		/// <summary>
		/// The creation order here has no effect on token numbers, which come only from the map in
		/// GetFastAccessToken.
		/// </summary>
		public BaseCameraBehavior()
		{
			Key_Left = CreateInputAction("Key_Left");
			Key_Right = CreateInputAction("Key_Right");
			Key_Up = CreateInputAction("Key_Up");
			Key_Down = CreateInputAction("Key_Down");
			Key_NumPlus = CreateInputAction("Key_NumPlus");
			Key_NumMinus = CreateInputAction("Key_NumMinus");
			Zoom = CreateInputAction("Zoom");
			ZoomDown = CreateInputAction("ZoomDown");
			Touch = CreateInputAction("Touch");
			MoveX = CreateInputAction("MoveX");
			MoveY = CreateInputAction("MoveY");
			Touch2 = CreateInputAction("Touch2");
			MoveX2 = CreateInputAction("MoveX2");
			MoveY2 = CreateInputAction("MoveY2");
			PosX = CreateInputAction("PosX");
			PosY = CreateInputAction("PosY");
			PosX2 = CreateInputAction("PosX2");
			PosY2 = CreateInputAction("PosY2");
			cameraPreset.AddBinding("Key_Left", Key.Left);
			cameraPreset.AddBinding("Key_Right", Key.Right);
			cameraPreset.AddBinding("Key_Up", Key.Up);
			cameraPreset.AddBinding("Key_Down", Key.Down);
			cameraPreset.AddBinding("Key_NumPlus", Key.NumpadPlus);
			cameraPreset.AddBinding("Key_NumMinus", Key.NumpadMinus);
			// The mouse wheel drives Zoom and the middle mouse button drives ZoomDown.
			cameraPreset.AddBinding("Zoom", Ixtarex.Engine.Mouse.InputSource.Wheel);
			cameraPreset.AddBinding("ZoomDown", Ixtarex.Engine.Mouse.InputSource.MiddleButton);
			cameraPreset.AddBinding("Touch", new Binding(InputSource.Touch0));
			cameraPreset.AddBinding("MoveX", new Binding(InputSource.Touch0DeltaX));
			cameraPreset.AddBinding("MoveY", new Binding(InputSource.Touch0DeltaY));
			cameraPreset.AddBinding("Touch2", new Binding(InputSource.Touch1));
			// Touch2 gets a second binding, so either the second touch point or the Numpad3 key
			// drives it.
			cameraPreset.AddBinding("Touch2", Key.Numpad3);
			cameraPreset.AddBinding("MoveX2", new Binding(InputSource.Touch1DeltaX));
			cameraPreset.AddBinding("MoveY2", new Binding(InputSource.Touch1DeltaY));
			cameraPreset.AddBinding("PosX", new Binding(InputSource.Touch0AbsX));
			cameraPreset.AddBinding("PosY", new Binding(InputSource.Touch0AbsY));
			cameraPreset.AddBinding("PosX2", new Binding(InputSource.Touch1AbsX));
			cameraPreset.AddBinding("PosY2", new Binding(InputSource.Touch1AbsY));
		}

		/// <summary>
		/// Near and Far are set right after the lookup, so a CameraComponent must already be on the
		/// object when OnCreate runs. The clip range becomes 1 to 500.
		/// </summary>
		protected override void OnCreate()
		{
			base.OnCreate();
			ParentCamera = GameObject.GetComponent<CameraComponent>();
			ParentCamera.Near = 1f;
			ParentCamera.Far = 500f;
		}

		public override void OnPostStart()
		{
			base.OnPostStart();
			// The lookup is repeated here, so a ParentCamera replaced through token 7 before start
			// is set back to the sibling camera.
			ParentCamera = GameObject.GetComponent<CameraComponent>();
			// Without a global input manager, binding is skipped and this camera gets no input,
			// with no error.
			GameInputManagerComponent gimc = World.GetGlobalComponent<GameInputManagerComponent>();
			if (gimc != null)
				gimc.BindGameInput(this, cameraPreset);
		}

		/// <summary>
		/// Unbinds before base.OnStop runs. OnDeactivate unbinds after its base call.
		/// </summary>
		public override void OnStop()
		{
			GameInputManagerComponent gimc = World.GetGlobalComponent<GameInputManagerComponent>();
			if (gimc != null)
				gimc.UnbindGameInput(this);
			base.OnStop();
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
			GameInputManagerComponent gimc = World.GetGlobalComponent<GameInputManagerComponent>();
			if (gimc != null)
				gimc.UnbindGameInput(this);
		}

		/// <summary>
		/// Binds the same preset object again, so a deactivate and activate pair gives back the
		/// same bindings.
		/// </summary>
		public override void OnActivate()
		{
			base.OnActivate();
			GameInputManagerComponent gimc = World.GetGlobalComponent<GameInputManagerComponent>();
			if (gimc != null)
				gimc.BindGameInput(this, cameraPreset);
		}

		/// <summary>
		/// Protected state for subclasses, reachable here only through tokens 27 to 34. Each of the
		/// three CircularBuffered is constructed with 3.
		/// </summary>
		protected float lastZoomLength;
		protected float desiredX = 0;
		protected float desiredZ = 0;
		protected float desiredTime = 0;
		protected float curTime = 0;
		protected CircularBuffered lastX = new CircularBuffered(3);
		protected CircularBuffered lastZ = new CircularBuffered(3);
		protected CircularBuffered lastZoom = new CircularBuffered(3);

		/// <summary>
		/// Sets an absolute position and magnification, and does nothing while
		/// InteractableComponent.InteractionLocked is set. Example: a camera at world (5, 20, 5)
		/// given SetMoveZoom(10, 3, 2) ends at (10, 20, 3) with magnification 2.
		/// </summary>
		public void SetMoveZoom(float x, float z, float zoom)
		{
			if (!InteractableComponent.InteractionLocked)
			{
				// Height is taken from the camera's current world Y, so only X and Z change.
				Vector3 pos = new Vector3(x, ParentCamera.GameObject.WorldPosition.Y, z);
				ParentCamera.GameObject.WorldPosition = pos;
				ParentCamera.Magnification = zoom;
			}
		}

		/// <summary>
		/// Relative form: adds to the local position and to the magnification, again only while
		/// interaction is unlocked. The zero Y keeps the height. Example: local (10, 20, 3) with
		/// magnification 2, given AddMoveZoom(1, -1, 0.5), becomes (11, 20, 2) with magnification
		/// 2.5.
		/// </summary>
		public void AddMoveZoom(float x, float z, float zoom)
		{
			if (!InteractableComponent.InteractionLocked)
			{
				Vector3 pos = new Vector3(x, 0, z);
				ParentCamera.GameObject.LocalPosition += pos;
				ParentCamera.Magnification += zoom;
			}
		}

		// The table is reached through the protected accessors below, so a subclass's own table hands its
		// base levels to this one, not to Component's.
		void IFastAccess.SetFastValue(int token, int level, object value) => SetFastValueAtLevel(token, level, value);
		/// <summary>
		/// Values come back as object, so the float members arrive boxed.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level) => GetFastValueAtLevel(token, level);

		/// <summary>
		/// Level 0 selects this class's own members. A higher level is reduced by one and passed to
		/// the base, so token 3 at level 1 becomes token 3 at level 0 there. The casts are direct,
		/// so a value of the wrong type throws. Float tokens need a boxed float exactly, because a
		/// boxed int or double fails to unbox.
		/// </summary>
		protected new void SetFastValueAtLevel(int token, int level, object value)
		{
			if (level == 0)
				switch (token)
				{
					case 1:
						OnFocusChanged = (OnChangedHandler)value;
						break;
					case 2:
						// Assigning the event from inside the class replaces the whole handler
						// list rather than adding one handler.
						CameraTouchHandle = (EventHandler<CameraEventArgs>)value;
						break;
					case 3:
						CameraTouchEnd = (EventHandler<CameraEventArgs>)value;
						break;
					case 4:
						cameraPanXTransition = (CameraTransition)value;
						break;
					case 5:
						cameraPanZTransition = (CameraTransition)value;
						break;
					case 6:
						cameraZoomTransition = (CameraTransition)value;
						break;
					case 7:
						ParentCamera = (CameraComponent)value;
						break;
					case 8:
						cameraPreset = (GameInputPreset)value;
						break;
					case 9:
						Key_Left = (InputAction)value;
						break;
					case 10:
						Key_Right = (InputAction)value;
						break;
					case 11:
						Key_Up = (InputAction)value;
						break;
					case 12:
						Key_Down = (InputAction)value;
						break;
					case 13:
						Key_NumPlus = (InputAction)value;
						break;
					case 14:
						Key_NumMinus = (InputAction)value;
						break;
					case 15:
						Zoom = (InputAction)value;
						break;
					case 16:
						ZoomDown = (InputAction)value;
						break;
					case 17:
						Touch = (InputAction)value;
						break;
					case 18:
						Touch2 = (InputAction)value;
						break;
					case 19:
						MoveX = (InputAction)value;
						break;
					case 20:
						MoveY = (InputAction)value;
						break;
					case 21:
						MoveX2 = (InputAction)value;
						break;
					case 22:
						MoveY2 = (InputAction)value;
						break;
					case 23:
						PosX = (InputAction)value;
						break;
					case 24:
						PosY = (InputAction)value;
						break;
					case 25:
						PosX2 = (InputAction)value;
						break;
					case 26:
						PosY2 = (InputAction)value;
						break;
					case 27:
						lastZoomLength = (float)value;
						break;
					case 28:
						desiredX = (float)value;
						break;
					case 29:
						desiredZ = (float)value;
						break;
					case 30:
						desiredTime = (float)value;
						break;
					case 31:
						curTime = (float)value;
						break;
					case 32:
						lastX = (CircularBuffered)value;
						break;
					case 33:
						lastZ = (CircularBuffered)value;
						break;
					case 34:
						lastZoom = (CircularBuffered)value;
						break;
					case 35:
						// Goes through the property setter, as do tokens 36 to 38.
						MagnificationFactor = (float)value;
						break;
					case 36:
						MagnificationMax = (float)value;
						break;
					case 37:
						MagnificationMin = (float)value;
						break;
					case 38:
						MagnificationExponent = (float)value;
						break;
					default:
						// Any token outside 1 to 38 at level 0 fails here rather than falling
						// through to the base.
						throw new FastAccessException(token);
				}
			else
				base.SetFastValueAtLevel(token, level - 1, value);
		}

		/// <summary>
		/// Read side of the fast-access table. Its case numbers must stay in step with SetFastValue
		/// and with the map in GetFastAccessToken, or a token reads a different member than it writes.
		/// </summary>
		protected new object GetFastValueAtLevel(int token, int level)
		{
			if (level == 0)
				switch (token)
				{
					case 1:
						return OnFocusChanged;
					case 2:
						return CameraTouchHandle;
					case 3:
						return CameraTouchEnd;
					case 4:
						return cameraPanXTransition;
					case 5:
						return cameraPanZTransition;
					case 6:
						return cameraZoomTransition;
					case 7:
						return ParentCamera;
					case 8:
						return cameraPreset;
					case 9:
						return Key_Left;
					case 10:
						return Key_Right;
					case 11:
						return Key_Up;
					case 12:
						return Key_Down;
					case 13:
						return Key_NumPlus;
					case 14:
						return Key_NumMinus;
					case 15:
						return Zoom;
					case 16:
						return ZoomDown;
					case 17:
						return Touch;
					case 18:
						return Touch2;
					case 19:
						return MoveX;
					case 20:
						return MoveY;
					case 21:
						return MoveX2;
					case 22:
						return MoveY2;
					case 23:
						return PosX;
					case 24:
						return PosY;
					case 25:
						return PosX2;
					case 26:
						return PosY2;
					case 27:
						// Returned boxed; a caller must unbox it as float.
						return lastZoomLength;
					case 28:
						return desiredX;
					case 29:
						return desiredZ;
					case 30:
						return desiredTime;
					case 31:
						return curTime;
					case 32:
						return lastX;
					case 33:
						return lastZ;
					case 34:
						return lastZoom;
                    case 35:
                        return MagnificationFactor;
                    case 36:
                        return MagnificationMax;
                    case 37:
                        return MagnificationMin;
                    case 38:
						return MagnificationExponent;
                    default:
						throw new FastAccessException(token);
				}
			else
				return base.GetFastValueAtLevel(token, level - 1);
		}

		/// <summary>
		/// Static, so one map is shared by all instances. It is built on the first call to
		/// GetFastAccessToken. Each key pairs the assembly and type name with a member name.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// Synchronized on a static method locks on the type, so two threads cannot build the map
		/// at the same time.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
		{
			// Capacity 38 matches the number of entries, tokens 1 to 38.
			if (__FastAccessMap == null)
				__FastAccessMap = new Dictionary<FastTokenKey, int>(38)
				{
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "OnFocusChanged"), 1 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "CameraTouchHandle"), 2 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "CameraTouchEnd"), 3 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "cameraPanXTransition"), 4 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "cameraPanZTransition"), 5 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "cameraZoomTransition"), 6 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "ParentCamera"), 7 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "cameraPreset"), 8 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "Key_Left"), 9 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "Key_Right"), 10 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "Key_Up"), 11 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "Key_Down"), 12 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "Key_NumPlus"), 13 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "Key_NumMinus"), 14 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "Zoom"), 15 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "ZoomDown"), 16 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "Touch"), 17 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "Touch2"), 18 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "MoveX"), 19 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "MoveY"), 20 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "MoveX2"), 21 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "MoveY2"), 22 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "PosX"), 23 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "PosY"), 24 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "PosX2"), 25 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "PosY2"), 26 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "lastZoomLength"), 27 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "desiredX"), 28 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "desiredZ"), 29 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "desiredTime"), 30 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "curTime"), 31 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "lastX"), 32 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "lastZ"), 33 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "lastZoom"), 34 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "MagnificationFactor"), 35 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "MagnificationMax"), 36 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "MagnificationMin"), 37 },
					{ new FastTokenKey("[Game.dll]Game.Components.Gameplay.BaseCameraBehavior", "MagnificationExponent"), 38 },
				};

			int token;
			// A key not found here goes to GameInputComponent.GetFastTokenAtLevel with level + 1.
			// A key found here keeps its member number in the low bits and gets the level shifted
			// into bit 24 and up. Example: Zoom (15) at level 2 gives 15 | (2 << 24) = 33554447.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
				token = GameInputComponent.GetFastTokenAtLevel(fastTokenKey, level + 1);
			else
				token |= (level << 24);
			return token;
		}

		/// <summary>
		/// Handler type for OnFocusChanged; it receives the new focus state as a bool.
		/// </summary>
		public delegate void OnChangedHandler(bool focus);
	}

	/// <summary>
	/// Carries the seconds left as a settable float.
	/// </summary>
	public class CameraTransitionEventArgs : EventArgs
	{
		public CameraTransitionEventArgs(float timeleft)
		{
			TimeLeftSec = timeleft;
		}

		public float TimeLeftSec { get; set; }
	}
}
