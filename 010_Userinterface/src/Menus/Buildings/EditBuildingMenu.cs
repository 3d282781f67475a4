/*
 * Shows the bottom action bar while a building is being placed or edited: Cancel, optional Store,
 * optional Rotate and Confirm buttons, plus a box with the building name and either the owned
 * count or the placement cost. When added to the stage it fetches the gameplay and layout bridges
 * and records the building's starting variant. It also subscribes to the layout bridge so each
 * change of the edited object rebuilds the bar through Refresh. Taps forward to the layout bridge
 * (confirm, cancel, store) or to the building itself (rotate), and the handlers that end editing
 * pop this menu from its menu stack.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using System;
using System.Linq;
using UserInterface.Bridges.Gameplay;
using UserInterface.Bridges.Inventory;
using UserInterface.Bridges.Layout;
using UserInterface.Controls;
using UserInterface.Popups;
using UserInterface.Utilities;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using Game.Data.Misc;
using Game.Utils;

namespace UserInterface.Menus.Buildings
{
	class EditBuildingMenu : MenuBase
	{
		/// <summary>
		/// Building currently shown; replaced on every Refresh and used by all button handlers.
		/// </summary>
		private BuildingComponent _building;
		private GameplayBridge    _gameplayBridge;
		private LayoutBridge      _layoutBridge;

		private HorizontalLayout  _layout;

		private EditSquareButtonDark   _rotateButton;
		private EditSquareButtonPale   _cancelButton;
		private EditSquareButtonDark   _okButton;
		private EditSquareButtonDark   _storeButton;
		private ContainerControl      _buttonContainer;
		private EditButtonBox _buttonBox;

		private const float _width  = 1000f;
		private const float _height = 100f;

		private const float _buttonWidth   = 270f;
		private const float _buttonHeight  = 90f;
		private const float _buttonSpacing = 65f;
		/// <summary>
		/// Variant index when the menu was added, -1 before OnAdded runs; Cancel restores it
		/// because Rotate changes the building's variant immediately.
		/// </summary>
		private int _initialVariantIdx = -1;

		public EditBuildingMenu ()
		{
			IsKeepingBelowVisible = true;

			EnableBackButton = false;

			AddedToStage   += OnAdded;
			RemovedFromStage += OnRemoved;

			// OnAdded removes and re-adds this handler, and OnRemoved removes it, so it stays
			// registered once across repeated add/remove cycles.
			if(PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
			    CaptureMouseClick += OnMouseClicked;
		}

		protected override void Init ()
		{
			base.Init ();

			Rectangle screen   = LocalViewport;

			Sprite backdrop = new Sprite();
			AddChild(backdrop);
			Utilities.Draw.DrawRectangle(screen, 0x000000, backdrop);

			// The full-viewport rectangle is almost fully transparent and ignores the mouse, so it
			// neither hides the scene nor blocks taps.
			backdrop.Alpha         = 0.00001f;
			backdrop.MouseEnabled = backdrop.MouseChildren = false;

			_buttonBox = Create<EditButtonBox>();
			AddChild(_buttonBox);
			_buttonBox.Init();
			_buttonBox.Instruction.Visible = false;

			_buttonContainer               = new ContainerControl();
			// The fixed 260-unit height is what AlignButtons uses to place the row vertically.
			_buttonContainer.AnchorBounds  = new Rectangle(0f, 0f, _buttonBox.Width, 260f);
			_buttonContainer.MouseEnabled  = false;

			_buttonBox.AddChild(_buttonContainer);

			_layout                    = new HorizontalLayout();
			// Negative spacing makes neighbouring buttons overlap by 10 units.
			_layout.HSpacing           = -10f;
			_layout.VAnchor            = VerticalAnchor.CENTER;
			_layout.HAnchor            = HorizontalAnchor.CENTER;
			_layout.Container          = _buttonContainer;

			_cancelButton                         = Create<EditSquareButtonPale>();
			_cancelButton.TouchTap               += Cancel;
			_buttonContainer.AddChild(_cancelButton);

			_cancelButton.Text               = "Cancel";

			_okButton                    = Create<EditSquareButtonDark>();
			_okButton.TouchTap           += Confirm;
			_buttonContainer.AddChild(_okButton);


			_okButton.Text              = "Confirm";

			// Rotate and Store are created but not added here; Refresh adds them only when the
			// current building allows it.
			_rotateButton                         = Create<EditSquareButtonDark>();
			_rotateButton.IcoPath         = "Menus/assets/png/" + Assets.edit_mode.icon_rotate;
			_rotateButton.Bg.ImagePath    = "Menus/assets/png/" + Assets.edit_mode.btn_white;
			_rotateButton.TouchTap       += Rotate;

			_storeButton                   = Create<EditSquareButtonDark>();
			_storeButton.IcoPath          = "Menus/assets/png/" + Assets.edit_mode.icon_store;
			_storeButton.Bg.ImagePath     = "Menus/assets/png/" + Assets.edit_mode.btn_white;
			_storeButton.TouchTap        += Store;
			_storeButton.Text              = "Store";

			AlignAssets ();
		}

		public override void OnBackKeyPress ()
		{
			CloseWindow ();
			_layoutBridge.CancelEdit ();
		}

		void OnShowHint(object sender, TouchEventArgs touchEvent)
		{
			Root.PopupManager.ShowPopup(new PopupData(typeof(PopupHintEdit), null));
		}

		private void AlignAssets()
		{
			var screen   = LocalViewport;

			// Centres the box horizontally and rests its bottom edge on the viewport's bottom
			// edge.
			_buttonBox.X  = screen.X + screen.Width * 0.5f - _buttonBox.Width * 0.5f;
			_buttonBox.Y  = screen.Y + screen.Height - _buttonBox.Height;


			AlignButtons ();
		}

		private void AlignButtons()
		{
			_layout.UpdateLayout();

			_buttonContainer.X = _buttonBox.Bg.Width * 0.5f - _buttonContainer.AnchorBounds.Width * 0.5f;
			// Centres the row in the background height left after removing 31%, then shifts it
			// down by 28.5%; with a 400-unit background: (400 - 124 - 260) * 0.5 + 114 = 122.
			_buttonContainer.Y = (_buttonBox.Bg.Height - _buttonBox.Bg.Height * 0.31f - _buttonContainer.AnchorBounds.Height) * 0.5f + _buttonBox.Bg.Height * 0.285f;
		}

		private void OnAdded(object sender, EventArgs e)
		{
			_gameplayBridge = Root.GetBridge<GameplayBridge>();
			_layoutBridge = Root.GetBridge<LayoutBridge>();
			_layoutBridge.OnEditingObjectChanged += Refresh;
			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
			{
				CaptureMouseClick -= OnMouseClicked;
				CaptureMouseClick += OnMouseClicked;
			}
			// Read before the first Refresh so Cancel can undo any rotations made while the menu
			// is open.
			_initialVariantIdx = _layoutBridge.GetSelectedObject().GetComponent<BuildingComponent>().VariantIdx;
			Refresh(_layoutBridge.GetSelectedObject());
		}

		private void OnRemoved(object sender, EventArgs e)
		{
			_layoutBridge.OnEditingObjectChanged -= Refresh;
			if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
				CaptureMouseClick -= OnMouseClicked;
		}

        private void Refresh(GameObject selected)
		{
			// Clearing and re-adding keeps the order Cancel, Store, Rotate, Confirm, leaving out
			// the optional buttons the building does not allow.
			_buttonContainer.RemoveAllChildren();
			_buttonContainer.AddChild (_cancelButton);

			_building = selected.GetComponent<BuildingComponent>();

			// An invalid spot only dims Confirm; the button stays tappable and Confirm re-checks
			// the position itself.
			if (_building.CanMoveTo(_building.GameObject.WorldPosition))
				_okButton.Alpha = 1f;
			else
				_okButton.Alpha = 0.5f;

			if (_layoutBridge.CanStoreBuilding ()) 
			{
				_buttonContainer.AddChild (_storeButton);
			}

			if (_building.HasVariants) {
				_buttonContainer.AddChild (_rotateButton);
			}

			_buttonContainer.AddChild (_okButton);

			// Cost section
			var cost = _building.Data.GetCostTable(Stage.World, true).FirstOrDefault();
			// Inventory section
			InventoryComponent inventory = Stage.GetRoot().GetBridge<InventoryBridge>().Inventory;
			ShopUtils.ShopItemReport ir = ShopUtils.GetInventoryItemReport(_building.Data, Stage, inventory);

			// Owned copies take priority: the box shows the owned count with a black-tinted unload
			// icon instead of a price.
			if (ir.amountOwned != 0)
			{
				_buttonBox.tf_value.Text = ir.amountOwned.ToString();
				_buttonBox.ico.ScaleMode = ScaleMode.ShowAll;
				_buttonBox.ico.Path = "Menus/assets/png/" + Assets.edit_mode.icon_unload;
				_buttonBox.CostBox.Visible = true;
				Colorize.Tint(_buttonBox.ico, 0x000000, 100);
				_buttonBox.ico.ScaleY = _buttonBox.ico.ScaleX = 1.2f;
				_buttonBox.ico.Y = -15f;
				_buttonBox.tf_value.X = _buttonBox.ico.X + _buttonBox.ico.Width + 10f;
			}
			else
			{
				// A building that is not a preview and has no owned copies shows no cost box.
				if (!_building.IsPreview)
				{
					_buttonBox.CostBox.Visible = false;
				}
				else 
				{
					if (cost.Amount == 0)
                    {
						_buttonBox.CostBox.Visible = false;
					}
					else
                    {
						_buttonBox.tf_value.Text = (cost.Amount).LocNumber();
						_buttonBox.ico.ScaleMode = ScaleMode.ShowAll;
						_buttonBox.ico.Path = "Menus/assets/png/" + cost.Token.ProductionWheelIcon;
						Colorize.ClearColorTransform(_buttonBox.ico);
						_buttonBox.ico.ScaleY = _buttonBox.ico.ScaleX = 1f;
						_buttonBox.ico.Y = -15f;
						_buttonBox.tf_value.X = _buttonBox.ico.X + _buttonBox.ico.Width + 10f;
						_buttonBox.CostBox.Visible = true;
						// Right-aligns icon, 10-unit gap and text so they end at x 130 when the
						// icon sits at x 0, e.g. icon width 40 and text width 30 give X = 50.
						_buttonBox.CostBox.X = 130 - _buttonBox.ico.Width - 10 - _buttonBox.tf_value.TextWidth;
					}
                }
			}

			// When the table has an entry for this building ID and the building is not
			// operational, its alternate localized name is shown instead of the data name.
			var ob = ObfuscatedBuildings.Table.Where(obj => obj.ID == _building.Data.ID).FirstOrDefault();
			if (ob != null)
				_buttonBox.BuildingName.Text = !_building.IsOperational ? LocStringExtensions.LocString(ob.ObfuscatedNameID, false).ToLocalUpper() : _building.Data.Name.ToLocalUpper();
			else
				_buttonBox.BuildingName.Text = _building.Data.Name.ToLocalUpper();

			AlignButtons ();
		}

		void ConfirmWithBenefits(object sender, TouchEventArgs touchEvent)
		{
		}

		void Confirm(object sender, TouchEventArgs touchEvent)
		{
			if (_building.CanMoveTo (_building.GameObject.WorldPosition)) 
			{
			    // Commits only when the current position is valid; otherwise the menu stays open
			    // and a floating message is shown.
			    _layoutBridge.ConfirmEdit();
			    CloseWindow ();
			} else
				(Root as RootAction)?.FloatingText.SendFloatingText(GetLocalizedString("menu.invalid_position"));
		}

		void Cancel(object sender, TouchEventArgs touchEvent)
		{
			CloseWindow ();
			// Restores the starting variant before the edit is cancelled, undoing Rotate taps.
			if (_building.HasVariants)
				_building.SetVariant(_initialVariantIdx);
			_layoutBridge.CancelEdit ();
		}

		void Store(object sender, TouchEventArgs touchEvent)
		{
			// The edit session is ended before the building is removed through the gameplay
			// bridge.
			_layoutBridge.CancelEdit ();
            _gameplayBridge.RemoveBuilding(_building);
			CloseWindow ();
		}

		void Rotate(object sender, TouchEventArgs touchEvent)
		{
			_building.IncVariant ();
		}

		private void CloseWindow()
		{
			// Without a menu stack there is nothing to pop, so the call does nothing.
			if (MenuStack != null) 
			{
				MenuStack.Pop ();
			}
		}

		void OnMouseClicked(object sender, MouseEventArguments mouseEvent)
		{
			InputManager.MouseButton button = mouseEvent.Button;
			switch (button)
			{
				// A left click behaves like the Confirm button: commit and close on a valid spot,
				// otherwise show the invalid-position message.
				case InputManager.MouseButton.Left:
					{
						if ( _building.CanMoveTo(_building.GameObject.WorldPosition) )
						{
							_layoutBridge.ConfirmEdit();
							CloseWindow ();
						}
						else
							(Root as RootAction)?.FloatingText.SendFloatingText(GetLocalizedString("menu.invalid_position"));
					}
					break;
				default:
					break;
			}
		}
	}
}
