using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Components;
using Game.Components.Gameplay;
using Game.Components.Graphics;
using Game.Components.Graphics.MenuRoom;
using Game.Components.Graphics._2D;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Components.PlayerProfile;
using Game.Components.Settings;
using Game.Data.Cars;
using Game.UI;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Logs;
using UserInterface.Controls;
using UserInterface.Menus.CarCenter.ResearchProjectDetailComponents;
using UserInterface.Popups;
using UserInterface.Popups.CarUnlock;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.CarCenter
{
	/// <summary>
	/// Research project screen where the player drags the missing parts onto the car shown in the 3d viewer.
	/// </summary>
	[FastAccess()]
	public class ResearchProjectDetail: MenuBase
	{
		#region Private different sprite & control
		[FastToken()]
		private RectangleSprite _blocker;

		[FastToken()]
		private FancyButton _closeButton;

		[FastToken()]
		private ContainerControl _assemblyContainer;

		[FastToken()]
		private ContainerControl _assemblyListContainer;

		[FastToken()]
		private ContainerControl _viewContainer;

		[FastToken()]
		private TextBase _stageLabel;

		[FastToken()]
		private TextBase _partLabel;

		[FastToken()]
		private TextBase _carMakeName;

		[FastToken()]
		private HorizontalLayout _assemblyPartLayout;

		[FastToken()]
		private List<PlayerProgressionComponent.EAssemblyPart> _listParts;

		[FastToken()]
		private List<ResearchAssemblyPart> _listAssemblyPart;

		[FastToken()]
		private ResearchAssemblyPart _selectedResearchAssemblyPart;

		[FastToken()]
		private BitmapBase _makeLogo;

		[FastToken()]
		private ReseachProjectRightPanel _rightPanel;

		[FastToken()]
		private PlayerProgressionComponent.ICarInfo _currentCarInfo;

		[FastToken()]
		private Car _carData;

		[FastToken()]
		private CarMake _carMake;
		#endregion

		#region Demo Car
		[FastToken()]
		private VisualLoaderComponent.LoadedObject _demoCar;

		[FastToken()]
		private VehicleBlueprintComponent _demoCarBlueprint;

		[FastToken()]
		private VisualLoaderComponent.LoadedObject _partCar;

		[FastToken()]
		private VehicleBlueprintComponent _parCarBlueprint;

		[FastToken()]
		private MeshComponent _partCarMesh;

		[FastToken()]
		private PlayerProgressionComponent.EAssemblyPart _currentPart;

		[FastToken()]
		private PlayerProgressionComponent.EAssemblyPart _assembleStage;

		[FastToken()]
		private float _floorPosition;

		[FastToken()]
		private Vector3 _carBoxOffset;
		#endregion

		#region Animation part

		[FastToken()]
		private Vector2 _lastTouchPosition;

		[FastToken()]
		private Tween _movePartTween;

		[FastToken()]
		private Tween _endGameTween;

		[FastToken()]
		private float _movePartToCar;

		[FastToken()]
		private float _researchEnded;

		[FastToken()]
		private Quaternion _initialMovePartRotation;

		[FastToken()]
		private Vector3 _initialMovePartPosition;

		[FastToken()]
		private float _initialMovePartScale;
		#endregion

		#region 3D Related Field

		[FastToken()]
		private MenuRoomComponent _menuRoom;

		[FastToken()]
		private OrbitCameraController _cameraController;

		//Car's camera
		[FastToken()]
		private OrbitCameraBehavior _orbitCamera;
		#endregion

		private static float factor = 1.0f;

		/// <summary>
		/// Instantiates a new instance of the ResearchProjectDetail class.
		/// </summary>
		public ResearchProjectDetail()
		{
		}

		protected override void Init()
		{
			base.Init();

			// The room is looked up by path; Init later dereferences it without a null check.
			_menuRoom = this.Stage?.World.Root.FindComponent("/MenuRoom:ResearchProjectRoom") as MenuRoomComponent;

			//We need blocker to block all user input event.
			Rectangle viewport = this.LocalViewport;
			// The blocker covers the whole viewport and is almost fully transparent. It keeps hit
			// testing active so it can catch input, while staying invisible. An alpha of exactly 0
			// might be skipped by hit testing.
			_blocker = new RectangleSprite(viewport, Color32.Black, Color32.Black, 1.0f, -1, -1);
			_blocker.Alpha = .000001f;
			_blocker.Name = "blocker";
			this.AddChild(_blocker);

			_orbitCamera = _menuRoom.MenuCamera.GameObject.FindComponents<OrbitCameraBehavior>().FirstOrDefault();
			//Creates camera controller
			_cameraController = new OrbitCameraController(viewport.Width, viewport.Height, GameOptionComponent.OrbitCameraFriction, GameOptionComponent.OrbitCameraSmoothing, GameOptionComponent.MouseWheelFudgeFactor);
			_cameraController.X = viewport.X;
			_cameraController.Y = viewport.Y;
			_cameraController.OrbitCamera = _orbitCamera;
			_cameraController.Visible = false;
			this.AddChild(_cameraController);

			//Creates container holding car details
			_viewContainer = new ContainerControl();
			_viewContainer.AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height);
			_viewContainer.X = viewport.X;
			_viewContainer.Y = viewport.Y;
			_viewContainer.MouseEnabled = false;
			_viewContainer.Name = "CenterContainer";
			this.AddChild(_viewContainer);

			_carMakeName = new TextBase();
			_carMakeName.Name = "carMakeName";
			_carMakeName.Width = viewport.Width;
			_carMakeName.FontName = "Raleway_SemiBoldItalic";
			_carMakeName.X = 360f;
			_carMakeName.Y = 100;
			_carMakeName.Align = TextFormatAlign.Left;
			_carMakeName.Text = "CAR NAME";
			_carMakeName.FontSize = 45;
			_carMakeName.Filters = new Filter[] { new DropShadowFilter(4, (float)Math.PI / 4, 1.0f, false) };
			_carMakeName.TextColor = 0xB8F1FF;
			_viewContainer.AddChild(_carMakeName);

			_makeLogo = new BitmapBase();
			_viewContainer.AddChild(_makeLogo);

			CreateAssemblyContainer();

			_rightPanel = new ReseachProjectRightPanel(655, viewport.Height);
			_rightPanel.AnchorReference = AnchorReference.Viewport;
			_rightPanel.HAnchor = HorizontalAnchor.Right;
			_rightPanel.VAnchor = VerticalAnchor.Center;
			_viewContainer.AddChild(_rightPanel);

			_closeButton = MenuUtils.CreateBitmapButton(129, 80, "Menus/assets/png/" + Assets.common.btn_close, null, null, 20, 0);
			_closeButton.Name = "btn_close";
			_closeButton.X = viewport.X + viewport.Width - _closeButton.AnchorBounds.Width;
			_closeButton.Y = viewport.Y + 25;
			this.AddChild(_closeButton);
		}

		protected override void RegisterBaseListeners()
		{
			base.RegisterBaseListeners();

			_closeButton.TouchTap += OnCloseButton;
		}

		protected override void UnregisterBaseListeners()
		{
			base.UnregisterBaseListeners();

			_closeButton.TouchTap -= OnCloseButton;

			// Also removes the per-frame handler in case the menu closes during a drag.
			EnterFrame -= OnEnterFrame;
		}

		private void OnCloseButton(object sender, TouchEventArgs touchEvent)
		{
			MenuStack.Pop();
		}

		protected override void OnPush(object sender, MenuEventArgs e)
		{
			base.OnPush(sender, e);
			ResearchProjectDetailArgs args = e.Param as ResearchProjectDetailArgs;
			_currentCarInfo = args.CarInfo as PlayerProgressionComponent.ICarInfo;
			_carData = _currentCarInfo.Data;

			RefreshInfo();
			_carMake = (from cm in CarMakes.Table where cm.Id == args.MakeId select cm).FirstOrDefault();

			_makeLogo.Img = _carMake.Img;

			_menuRoom.ShowMenuRoom(new Dictionary<string, string>()
			{
				{ VisualLoaderDefinitions.AnimatedCarLoader, _carData.ModelPath },
				{ VisualLoaderDefinitions.StaticCarLoader, _carData.ModelPath }
			}, "", true);

			VisualLoaderComponent animatedCarLoader = _menuRoom.GetLoaderByName(VisualLoaderDefinitions.AnimatedCarLoader);
			VisualLoaderComponent staticCarLoader = _menuRoom.GetLoaderByName(VisualLoaderDefinitions.StaticCarLoader);
			VisualLoaderComponent backgroundLoader = _menuRoom.GetLoaderByName(VisualLoaderDefinitions.BackgroundLoader);

			animatedCarLoader.OnGameObjectLoaded += OnAnimatedCarLoaded;
			staticCarLoader.OnGameObjectLoaded += OnStaticCarLoaded;
			backgroundLoader.OnGameObjectLoaded += OnBackgroundLoaded;

			//hiding Freemium bar
			Root.LayerFreemiumBar.Visible = false;
		}

		protected override void OnPop(object sender, EventArgs e)
		{
			base.OnPop(sender, e);

			//Stop all tween
			StopMovingTween();

			//unload all the stuff used by the menu room
			if (_menuRoom != null)
			{
				if (_menuRoom.GetLoaderByName(VisualLoaderDefinitions.AnimatedCarLoader) is AnimatedLoaderComponent carLoader)
				{
					// Clearing these tasks before hiding the room detaches the car loads that this
					// menu started.
					carLoader.ExternalAsyncTask = null;
				}

				if (_menuRoom.GetLoaderByName(VisualLoaderDefinitions.StaticCarLoader) is AnimatedLoaderComponent staticCarLoader)
				{
					staticCarLoader.ExternalAsyncTask = null;
				}

				_menuRoom.HideMenuRoom(true);
			}

			//Show Freemium bar
			Root.LayerFreemiumBar.Visible = true;
		}

		private void OnAnimatedCarLoaded(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
		{
			(sender as VisualLoaderComponent).OnGameObjectLoaded -= OnAnimatedCarLoaded;

			_demoCar = e.LoadedObject;

			// The animated car shows every part and highlights selections. The static copy set up
			// below shows only the selected part and stays hidden until a drag starts.
			_demoCarBlueprint = _demoCar.GameObject.AddComponent<VehicleBlueprintComponent>();
			_demoCarBlueprint.HideNonBlueprint = false;

			RefreshCarPart();
		}

		private void OnStaticCarLoaded(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
		{
			(sender as VisualLoaderComponent).OnGameObjectLoaded -= OnStaticCarLoaded;

			_partCar = e.LoadedObject;
			_parCarBlueprint = _partCar.GameObject.AddComponent<VehicleBlueprintComponent>();
			_parCarBlueprint.HideNonBlueprint = true;
			_partCar.GameObject.Enabled = false;
		}
		
		private void OnBackgroundLoaded(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
		{
			(sender as VisualLoaderComponent).OnGameObjectLoaded -= OnBackgroundLoaded;

			// The floor is raised 0.05 above the background origin so a clamped part rests just
			// over the floor surface.
			_floorPosition = (sender as VisualLoaderComponent).GameObject.WorldPosition.Y + 0.05f;
		}

		private void RefreshCarPart()
		{
			if (_demoCarBlueprint != null)
			{
				List<Vector2> list = _demoCarBlueprint.SelectList;
				list[0] = new Vector2(0, 1);

				foreach (ResearchAssemblyPart item in _listAssemblyPart)
				{
					// Slot 0 of the blueprint select list is always set to (0, 1); part slots
					// start at index 1, in the order of _listParts. The X value is -1 for the part
					// being dragged, 1 for a fitted part and 0 for a missing one.
					list[_listParts.IndexOf(item.AssemblyPart) + 1] = new Vector2(_currentPart == item.AssemblyPart ? -1 : item.IsCompleted ? 1 : 0, 1);
				}
				_demoCarBlueprint.SelectList = list;
			}
		}

		private void RefreshInfo()
		{
			if (_assembleStage == PlayerProgressionComponent.EAssemblyPart.Final)
			{
				_rightPanel.Visible = false;
				_cameraController.Visible = false;
				_assemblyContainer.Visible = false;
				_demoCarBlueprint.Enabled = false;
				// The closing sequence starts only once. The close button is unhooked so the
				// player cannot pop the menu while the camera is turning. The zero-length
				// TransitionTo pins the camera at its current angle before the tween starts moving
				// it.
				if (_endGameTween == null)
				{
					_closeButton.TouchTap -= OnCloseButton;
					_orbitCamera.GameObject.WorldRotation.ToYawPitch(out Angle yaw, out Angle pitch);
					_orbitCamera.TransitionTo(yaw, pitch, _orbitCamera.Target.WorldPosition, false, TimeSpan.FromSeconds(0));
					_endGameTween = Tween.To(this, 1500, new TweenProperties()
					{
						FromValues = new { ResearchEnded = 0.0f },
						ToValues = new { ResearchEnded = 1.0f }
					});
				}
			}
			else
			{
				_rightPanel.Visible = false;
				_cameraController.Visible = true;
				_assemblyContainer.Visible = true;
			}
			foreach (ResearchAssemblyPart item in _listAssemblyPart)
			{
				// Completion is rebuilt from the stage bits on every refresh.
				item.IsCompleted = (_assembleStage & item.AssemblyPart) != 0;
			}
			RefreshCarPart();

			_carMakeName.Text = $"{_carData.Year.ToString()} {_carData.Name.ToLocalUpper()}";
			_carMakeName.Visible = true;
		}

		private void CreateAssemblyContainer()
		{
			float _assemblyWidth = 1370;
			_assemblyContainer = new ContainerControl();
			_assemblyContainer.AnchorBounds = new Rectangle(0, 0, _assemblyWidth, 125);
			_assemblyContainer.AnchorReference = AnchorReference.Parent;
			_assemblyContainer.HAnchor = HorizontalAnchor.Left;
			_assemblyContainer.VAnchor = VerticalAnchor.Bottom;

			_viewContainer.AddChild(_assemblyContainer);


			RectangleSprite background = new RectangleSprite(_assemblyContainer.AnchorBounds, Color32.Black, Color32.Black, 0, -1, -1);
			background.Alpha = .5f;
			_assemblyContainer.AddChild(background);

			_partLabel = new TextBase();
			_partLabel.Name = "_partLabel";
			_partLabel.FontSize = 30;
			_partLabel.Width = 200;
			_partLabel.Height = _assemblyContainer.AnchorBounds.Height;
			_partLabel.FontName = "rajdhani_semibold";
			_partLabel.TextColor = 0xD9E9F6;
			_partLabel.Align = TextFormatAlign.Left;
			_partLabel.VAlign = TextFormatVAlign.Center;
			_partLabel.MouseEnabled = false;
			_partLabel.Text = "menu.PARTS".LocString(false);
			_partLabel.X = 55;
			_assemblyContainer.AddChild(_partLabel);

			_assemblyListContainer = new ContainerControl();
			_assemblyListContainer.AnchorBounds = new Rectangle(0, 0, _assemblyWidth, 125);
			_assemblyListContainer.AnchorReference = AnchorReference.Viewport;
			_assemblyContainer.AddChild(_assemblyListContainer);

			_viewContainer.AddChild(_assemblyContainer);

			_listAssemblyPart = new List<ResearchAssemblyPart>();

			_assemblyPartLayout = new HorizontalLayout();
			_assemblyPartLayout.Container = _assemblyListContainer;
			_assemblyPartLayout.HAnchor = HorizontalAnchor.Center;
			_assemblyPartLayout.VAnchor = VerticalAnchor.Center;
			_listParts = new List<PlayerProgressionComponent.EAssemblyPart> { PlayerProgressionComponent.EAssemblyPart.Engine, PlayerProgressionComponent.EAssemblyPart.Turbo, PlayerProgressionComponent.EAssemblyPart.Interior, PlayerProgressionComponent.EAssemblyPart.Suspension, PlayerProgressionComponent.EAssemblyPart.Wing, PlayerProgressionComponent.EAssemblyPart.Decal };

			foreach (PlayerProgressionComponent.EAssemblyPart assemblyPart in _listParts)
			{
				ResearchAssemblyPart resAssemblyPart = new ResearchAssemblyPart(Assets.common.icon_find_small, assemblyPart);
				_listAssemblyPart.Add(resAssemblyPart);
				// At build time no car info is set yet, so every part starts as missing.
				// RefreshInfo corrects this later.
				resAssemblyPart.IsCompleted = _currentCarInfo != null ? (_assembleStage & assemblyPart) != 0 : false;
				_assemblyListContainer.AddChild(resAssemblyPart);
				// Only parts that are still missing accept touches.
				if (!resAssemblyPart.IsCompleted)
				{
					resAssemblyPart.TouchBegin += OnPartTouchBegin;
				}
			}
			_assemblyPartLayout.UpdateLayout();
		}

		private void OnPartTouchBegin(object sender, TouchEventArgs touchEvent)
		{
			// Dragging needs both car models to be loaded; touches before that are ignored.
			if ((_partCar?.GameObject != null) && (_demoCar?.GameObject != null))
			{
				StopMovingTween();

				_selectedResearchAssemblyPart = (ResearchAssemblyPart)touchEvent.CurrentTarget;
				_currentPart = _selectedResearchAssemblyPart.AssemblyPart;

				_partCar.GameObject.Enabled = true;
				_partCar.GameObject.WorldRotation = Quaternion.FromYawPitch(Angle.FromDegrees(0), Angle.FromDegrees(0));

				List<Vector2> list = _parCarBlueprint.SelectList;

				for (int i = 0; i < list.Count; i++)
				{
					// On the floating part car only the slot of the dragged part gets Y = 1. Slot
					// 0 and any slot past the end of _listParts get 0, so the loop is safe when
					// the select list is longer than the part list.
					list[i] = new Vector2(1, (i >= 1) && (i - 1 < _listParts.Count) && (_listParts[i - 1] == _currentPart) ? 1 : 0);
				}
				_parCarBlueprint.SelectList = list;

				GameObject go = _partCar.GameObject.GetChildByName("carbody", true);
				_partCarMesh = go.FindComponent<MeshComponent>();

				_partCar.GameObject.LocalScale = new Vector3(.5f, .5f, .5f);

				// The part is placed under the finger at once, before any move event arrives.
				OnPartDragMove(sender, touchEvent);

				Stage.CaptureTouchMove += OnPartDragMove;
				Stage.CaptureTouchEnd += OnPartDragEnd;

				//move camera to side looking at the part we're looking for
				float pitch = -20;
				float yaw = 0;

				switch (_currentPart)
				{
					case PlayerProgressionComponent.EAssemblyPart.Turbo:
					case PlayerProgressionComponent.EAssemblyPart.Engine:
						yaw = 90;
						break;
					case PlayerProgressionComponent.EAssemblyPart.Suspension:
					case PlayerProgressionComponent.EAssemblyPart.Interior:
						yaw = 270;
						break;
					case PlayerProgressionComponent.EAssemblyPart.Decal:
						yaw = 0;
						break;
					case PlayerProgressionComponent.EAssemblyPart.Wing:
						yaw = 180;
						break;
				}
				_orbitCamera.TransitionTo(Angle.FromDegrees(yaw), Angle.FromDegrees(pitch), _orbitCamera.Target.WorldPosition, false, TimeSpan.FromSeconds(0.2f));
				// The position is also updated every frame, so the part stays under a still finger
				// while the camera transition moves the view.
				EnterFrame += OnEnterFrame;
				RefreshCarPart();
			}
		}

		private void OnEnterFrame(object sender, EventArgs e)
		{
			UpdatePartPosition();
		}

		private void OnPartDragMove(object sender, TouchEventArgs e)
		{
			_lastTouchPosition = e.GlobalPos;
			UpdatePartPosition();
			// Stopping propagation keeps the orbit camera controller from rotating the view while
			// a part is dragged.
			e.StopImmediatePropaggation();
		}

		private void UpdatePartPosition()
		{
			var carPos = _demoCar.GameObject.WorldPosition;
			var camPos = _orbitCamera.GameObject.WorldPosition;

			// The plane sits halfway between the camera and the car and faces the camera. The
			// dragged part therefore follows the finger at a fixed depth, whatever the orbit
			// angle.
			Plane plan = Plane.FromPointNormal((camPos + (carPos - camPos) / 2), carPos - camPos);

			Vector2 viewportSize = new Vector2(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height);

			//makes a raytest from the camera to the part
			Line3 line = _orbitCamera.GetComponent<CameraComponent>().ScreenToWorld(_lastTouchPosition, viewportSize);

			//gets its intersection with the car plane
			Vector3 intersection = plan.IntersectWithLine(line);

			// The offset is taken again on every update, because the bounding box center moves
			// with scale and position. It keeps the part's visible center under the finger, not
			// its pivot.
			_carBoxOffset = _partCar.GameObject.WorldPosition - _partCarMesh.WorldBoundingBox.Center;
			var newPos = intersection + _carBoxOffset;
			// This clamps the part so the bottom of its local box stays on the floor. The floor
			// height comes from the background loader and stays 0 until that object has loaded.
			if (newPos.Y + _partCarMesh.LocalBoundingBox.MinEdge.Y < _floorPosition)
				newPos = new Vector3(newPos.X, _floorPosition - _partCarMesh.LocalBoundingBox.MinEdge.Y, newPos.Z);
			_partCar.GameObject.WorldPosition = newPos;
		}

		private void OnPartDragEnd(object sender, TouchEventArgs e)
		{
			if ((_partCar?.GameObject != null) && (_demoCar?.GameObject != null))
			{
				// Unhooks the capture handlers added in OnPartTouchBegin, so each drag subscribes
				// exactly once.
				Stage.CaptureTouchMove -= OnPartDragMove;
				Stage.CaptureTouchEnd -= OnPartDragEnd;

				EnterFrame -= OnEnterFrame;

				Vector2 viewportSize = new Vector2(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height);
				Line3 line = _orbitCamera.GetComponent<CameraComponent>().ScreenToWorld(e.GlobalPos, viewportSize);

				//checkif the part is in the right place
				if (IsValidPartPosition(line))
				{
					_initialMovePartRotation = _partCar.GameObject.WorldRotation;
					_initialMovePartPosition = _partCar.GameObject.WorldPosition;
					_initialMovePartScale = _partCar.GameObject.LocalScale.X;
					//validate
					_movePartTween = Tween.To(this, 100, new TweenProperties()
					{
						FromValues = new { MovePartToCar = 0.0f },
						ToValues = new { MovePartToCar = 0.9f }
					});

					_movePartTween.OnComplete += OnPartMapped;
					// Once the part is accepted, its icon stops starting new drags. OnPartMapped
					// later marks it completed.
					_selectedResearchAssemblyPart.TouchBegin -= OnPartTouchBegin;
				}
				else
				{
					// A rejected drop hides the floating part. The part stays missing and can be
					// dragged again.
					_partCar.GameObject.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Tells whether the part can be dropped along the given line; every position is currently accepted.
		/// </summary>
		private bool IsValidPartPosition(Line3 line)
		{
			return true;
		}

		/// <summary>
		/// Stops the tween that moves the part to the car (if it's in action) and removes the part.
		/// </summary>
		private void StopMovingTween()
		{
			// If a snap animation is cut short, the part still counts as fitted, because
			// OnPartMapped runs immediately. OnComplete is removed first so the part is not mapped
			// twice.
			if (_movePartTween?.IsRunning() == true)
			{
				_movePartTween.Stop();
				_movePartTween.OnComplete -= OnPartMapped;
				_movePartTween = null;
				OnPartMapped(null);
			}
		}

		private void OnPartMapped(object sender)
		{
			_partCar.GameObject.Enabled = false;
			_movePartTween = null;
			
			// The stage is a flag set, so fitting the same part twice leaves it unchanged.
			// RefreshInfo reads each part's completion back from these bits.
			_assembleStage |= (PlayerProgressionComponent.EAssemblyPart)_currentPart;
			_currentPart = PlayerProgressionComponent.EAssemblyPart.None;

			RefreshCarPart();
			RefreshInfo();
		}

		public float MovePartToCar
		{
			get
			{
				return _movePartToCar;
			}
			set
			{
				// Interpolates position, rotation and uniform scale from the drop point toward the
				// demo car.
				_partCar.GameObject.WorldPosition = Vector3.Lerp(_initialMovePartPosition, _demoCar.GameObject.WorldPosition, value);
				_partCar.GameObject.WorldRotation = Quaternion.Slerp(_initialMovePartRotation, _demoCar.GameObject.WorldRotation, value);
				var scale = GameMath.Lerp(_initialMovePartScale, _demoCar.GameObject.LocalScale.X, value);
				_partCar.GameObject.LocalScale = new Vector3(scale, scale, scale);
				_movePartToCar = value;
			}
		}

		public float ResearchEnded
		{
			get
			{
				return _researchEnded;
			}
			set
			{
				// Only the change in smoothstep since the previous tween value is applied, so the
				// steps add up to exactly one full turn of 360 degrees times factor when the value
				// runs from 0 to 1. The sum does not depend on how many frames the tween takes.
				_orbitCamera.Move((GameMath.SmoothStep(value) - GameMath.SmoothStep(_researchEnded)) * factor * 360f / _orbitCamera.HorizontalFarSpeed, 0f);
				_researchEnded = value;
				// Runs once, when the end tween reaches 1. The menus are closed down to the HUD if
				// one is on the stack, otherwise all of them, and then the unlock popup is shown
				// for this car.
				if (value >= 1.0f)
				{
					if (MenuStack?.LastInstanceOf(typeof(HUD.HUD)) != null)
					{
						MenuStack?.PopAllAbove(typeof(HUD.HUD));
					}
					else
					{
						MenuStack?.PopAll();
					}

					PopupCarUnlockData args = new PopupCarUnlockData();
					args.carData = _carData;
					PlayerUtils.Root?.PopupManager.ShowPopup(new PopupData(typeof(CarUnlockPopup), args));
				}
			}
		}
	}

#if RESEARCH_ASSEMBLY_PART_REPEAT
	namespace ResearchProjectDetailComponents
	{
		[FastAccess]
		public class ResearchAssemblyPart : LayoutHorizontal
		{
			private PlayerProgressionComponent.EAssemblyPart _assemblyPart;

			[FastToken]
			private BitmapBase _imageCheck;

			public ResearchAssemblyPart(string assetName, PlayerProgressionComponent.EAssemblyPart assemblyPart)
			{
				_imageCheck = new BitmapBase(assetName);
				AddChild(_imageCheck);

				_assemblyPart = assemblyPart;
			}

			public PlayerProgressionComponent.EAssemblyPart AssemblyPart
			{
				get
				{
					return _assemblyPart;
				}
			}


			[FastToken()]
			public bool IsCompleted
			{
				get
				{
					// Completion is read back from the shown image: any image other than the add
					// icon counts as completed.
					return _imageCheck.Img != Assets.fmenu.icon_add;
				}

				set
				{
					_imageCheck.Img = value ? Assets.common.icon_check : Assets.fmenu.icon_add;
				}
			}
		}
	}
#endif
}
