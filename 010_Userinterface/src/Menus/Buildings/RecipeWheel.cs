/*
 * Builds a paged menu of recipe controls from a list of actions and passes grabs, executions,
 * selections and project lookups to the caller through four delegate fields. The full constructor
 * lays pages out in one of several styles: an arc on a circle, straight columns, or a single slot.
 * SetContent instead refills a wheel whose sprites are already set, using vertical grids whose
 * last cell holds a page button. Every created Recipe is appended to _recipes, and SelectRecipe,
 * GrabRecipe and _currentRecipe all index into that list, with -1 meaning no selection. Selecting
 * a recipe fills and fades in the shared RecipeInfo panel, NextPage slides the next page in, and
 * the circle methods animate the dashed circle sprite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Game;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Components.Gameplay.Utils;
using Game.Components.Map;
using Game.Components.PlayerProfile;
using Game.Data.Generic;
using Game.Data.Generic.Extensions;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Bridges;
using UserInterface.Bridges.Inventory;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Game.Tutorial;
using Ixtarex.Aspects;
using IAction = Game.Components.Gameplay.Utils.InteractableComponent.IAction;

namespace UserInterface.Menus.Buildings
{
	/// <summary>
	/// Menu control for a building's recipes. The IFastAccess members at the end read and write its
	/// fields by numeric token.
	/// </summary>
	[UIAsset("Menus/UITemplates/production/recipe_wheel.ui")]
	internal class RecipeWheel : Control, IFastAccess
	{
		/// <summary>
		/// Chooses the page builder. View3d shares the curved builder in the constructor, but in
		/// SetContent it also switches to 6 items per page, 216-wide items and hidden circle
		/// sprites.
		/// </summary>
		public enum Style
		{
			View3d,
			Curved,
			Straight,
			SingleItem
		}

		/// <summary>
		/// Set by both set-up paths; the fast-access members can also overwrite it by token.
		/// </summary>
		public Style         WheelStyle;
		/// <summary>
		/// Covers the 1060-wide wheel plus the width of the first page, so it depends on _pages[0]
		/// already existing.
		/// </summary>
		public Rectangle     Bounds;
		/// <summary>
		/// Centre of CircleSprite in local space, or the origin for View3d, which has no circle.
		/// </summary>
		public Vector2       CenterPoint;
		public float         CircleWidth;

		public delegate void OnExecuteRecipe(RecipeIcon recipe);

		public delegate void OnFindProject(string projectId);

		public delegate void OnGrabRecipe(RecipeIcon recipe, Vector2 touchStagePos);

		public delegate void OnSelectRecipe(Recipe recipe);

		public OnGrabRecipe    onGrabRecipe;
		public OnExecuteRecipe onExecuteRecipe;
		public OnSelectRecipe  onSelectRecipe;
		public OnFindProject   onFindProject;

		/// <summary>
		/// One container per page. Only the page at _currentPage is kept visible; the others are
		/// added hidden.
		/// </summary>
		private List<ContainerControl> _pages = new List<ContainerControl>();
		private int                    _currentPage;

		/// <summary>
		/// Flat list of every recipe control across all pages, in creation order. OnAdded and
		/// SelectRecipe treat a position in this list as the recipe's index.
		/// </summary>
		private List<Recipe>             _recipes       = new List<Recipe>();
		/// <summary>
		/// Position in _recipes of the selected recipe, or -1 when nothing is selected.
		/// </summary>
		private int                      _currentRecipe = -1;
		/// <summary>
		/// Holds the cost tokens that RefreshRecipeTokenTable draws around the selected recipe; it
		/// is emptied on every refresh.
		/// </summary>
		private ContainerControl         _tokenTable;

		private InventoryBridge                  _inventory;
		private PlayerProgressionComponent       _progression;
		private Textfield                        _currentPageValue;
		/// <summary>
		/// Faded to alpha 0 while no cost tokens are shown and to 0.5 once they are drawn; every
		/// use is null-checked.
		/// </summary>
		private BitmapBase                       halfCircle;
		/// <summary>
		/// Page capacity: 9 by default, lowered to 6 by SetContent for View3d.
		/// </summary>
		private int                              _itemsPerPage   = 9;
		/// <summary>
		/// Starts equal to the item height (136), so items are square unless View3d sets 216.
		/// </summary>
		private float                            _itemWidth      = _itemHeight;

		/// <summary>
		/// Shared layout constants. Both the straight and the curved layouts fill three rows per
		/// column. _radius places recipes on the arc, and _smallRadius places cost tokens closer to
		/// the centre.
		/// </summary>
		private const int   _rows            = 3;
		private const float _itemHeight      = 136f;
		private const float _radius          = 530f;
		private const float _smallRadius     = 310f;
		/// <summary>
		/// 18 steps per full turn gives 2π/18, or 20°, between neighbouring rows on the curved
		/// page.
		/// </summary>
		private const double _itemsInFullCircle      = 18d;
		private const double _itemsInSmallFullCircle = 8d;

		private const float _recipeCostTokenSize = 180f;

		private Tween         _infoTween;
		private Tween         _recipeTween;
		private TweenSequence _circleTween;
		/// <summary>
		/// These three use -1 to mean "not captured yet". The first tween call records the
		/// control's resting Y, X or scale here, so later tweens always return to that original
		/// value and not to a mid-animation one.
		/// </summary>
		private float         infoTweenY     = -1f;
		private float         recipeTweenX   = -1f;
		private float         circleSize     = -1f;
		private bool          highlighted    = false;

		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		[System.ComponentModel.Category("Sprites")]
		public BitmapBase CircleSprite { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public BitmapBase DashedCircleSprite { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public NineSliceSprite RecipeBackground { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public RecipeInfo _recipeInfo { get; set; }

		/// <summary>
		/// Leaves the content empty. SetContent fills it later and dereferences CircleSprite,
		/// DashedCircleSprite, RecipeBackground and _recipeInfo, so those must be assigned first.
		/// </summary>
		public RecipeWheel()
		{

			AddedToStage += OnAdded;

			RemovedFromStage += OnRemoved;
		}

		/// <summary>
		/// Builds every page at once. CircleSprite must be set for any style other than View3d. The
		/// null-conditional chain only protects the order lookup, because stage is dereferenced
		/// directly when reading the viewport.
		/// </summary>
		public RecipeWheel(Stage stage, List<IAction> recipes, MenuInteractions interactions, InventoryBridge inventory, PlayerProgressionComponent progression, GameObject selected = null, Style style = Style.Curved)
		{
			_pages = new List<ContainerControl>();
			_recipes = new List<Recipe>();
			_currentRecipe = -1;
			_itemsPerPage = 9;
			_itemWidth = _itemHeight;
			infoTweenY = -1f;
			recipeTweenX   = -1f;
			circleSize     = -1f;
			highlighted    = false;
			Name = "RecipeWheel";
			_inventory = inventory;
			_progression = progression;
			AnchorBounds = new Rectangle(0f, 0f, 1060f, 1060f);
			WheelStyle = style;
			if (style != Style.View3d)
			{
				CircleWidth = CircleSprite.Width;
				CenterPoint = new Vector2(CircleSprite.X + CircleSprite.Width * 0.5f, CircleSprite.Y + CircleSprite.Height * 0.5f);
			}
			else
			{
				CircleWidth = 0f;
				CenterPoint = new Vector2(0f, 0f);
			}
			// Collects the order components of the map's buildings for the info panel. The result
			// is an empty sequence when stage, world or map is null.
			var orders = stage?.World?.GetMap()?.GetBuildings(true).OfType<OrderComponent>() ?? Enumerable.Empty<OrderComponent>();
			_recipeInfo = new RecipeInfo(orders.ToList(), FindProject);
			// Centres the info panel inside the 1060 × 1060 anchor square.
			_recipeInfo.X = (AnchorBounds.Width - _recipeInfo.AnchorBounds.Width) / 2f;
			_recipeInfo.Y = (AnchorBounds.Height - _recipeInfo.AnchorBounds.Height) / 2f;
			_recipeInfo.Visible = false;
			AddChild(_recipeInfo);
			Rectangle stageBounds       = stage.GlobalToLocal(stage.GlobalViewport);

			_pages.Add(CreatePage(recipes, 0, _itemsPerPage, stageBounds.Width, style));

			AddChild(_pages[0]);

			// Extra pages are needed only above one page's worth. With 20 recipes and 9 per page,
			// ceil(20/9) − 1 = 2 more pages, covering items 9–17 and 18–19. The page builders stop
			// at recipes.Count, so the last page is partial.
			if (recipes.Count > _itemsPerPage)
			{
				var cnt = (int)Math.Ceiling(recipes.Count / (float)_itemsPerPage) - 1;

				for (var i = 0; i < cnt; i++)
				{
					var nextPageFirstItemIndex = (i + 1) * _itemsPerPage;
					_pages.Add(CreatePage(recipes, nextPageFirstItemIndex, nextPageFirstItemIndex + _itemsPerPage, stageBounds.Width, style));

					_pages[i + 1].Visible = false;

					AddChild(_pages[i + 1]);
				}

				var nextPageButton = CreateNextPageButton();
				// Puts the button 350 units left of the first page's right edge and centres it
				// vertically.
				nextPageButton.X = AnchorBounds.Width + _pages[0].Width - 350f;
				nextPageButton.Y = (AnchorBounds.Height - nextPageButton.Height) / 2f;
				AddChild(nextPageButton);

				nextPageButton.onClick += NextPage;
			}

			Bounds = new Rectangle(0f, 0f, AnchorBounds.Width + _pages[0].Width, 1060f);
			_tokenTable = new ContainerControl();

			_tokenTable.Name = "tokenTable";
			_tokenTable.AnchorBounds = new Rectangle(0, 0, 1060, 1060);
			// In View3d the cost tokens are shifted 450 units left.
			if (WheelStyle == Style.View3d)
			{
				_tokenTable.X = -450;
			}
			AddChild(_tokenTable);

			AddedToStage   += OnAdded;
			RemovedFromStage += OnRemoved;

			// Hands the created recipe controls to interactions under the RecipeWheel menu type,
			// along with the selected object. Nothing is registered when interactions is null.
			interactions?.RegisterControl<Recipe>(MenusTypes.RecipeWheel, _recipes.ToArray(), selected);
		}

		/// <summary>
		/// Refills a wheel built with the parameterless constructor. It re-derives the circle
		/// geometry, builds the grid pages through FillGrids, and registers the recipes. FillGrids
		/// always adds at least one page, which the Bounds line needs.
		/// </summary>
		public void SetContent(Stage stage, List<IAction> recipes, MenuInteractions interactions, InventoryBridge inventory, PlayerProgressionComponent progression, GameObject selected = null, Style style = Style.Curved)
		{
			_inventory = inventory;
			_progression = progression;
			AnchorBounds = new Rectangle(0f, 0f, 1060f, 1060f);
			WheelStyle = style;
			if (style != Style.View3d)
			{
				CircleWidth = CircleSprite.Width;
				CenterPoint = new Vector2(CircleSprite.X + CircleSprite.Width * 0.5f, CircleSprite.Y + CircleSprite.Height * 0.5f);
			}
			else
			{
				_itemsPerPage = 6;
				_itemWidth = 216f;
				CircleSprite.Visible = false;
				DashedCircleSprite.Visible = false;
				RecipeBackground.ImagePath = "Menus/assets/png/newUIAssets/nine_slice/bg_panel_production3d.png";
				CircleWidth = 0f;
				CenterPoint = new Vector2(0f, 0f);
			}
			var orders = stage?.World?.GetMap()?.GetBuildings(true).OfType<OrderComponent>() ?? Enumerable.Empty<OrderComponent>();
			_recipeInfo.SetContent(orders.ToList(), FindProject);

			FillGrids(recipes, stage);

			Bounds = new Rectangle(0f, 0f, AnchorBounds.Width + _pages[0].Width, 1060f);

			interactions?.RegisterControl<Recipe>(MenusTypes.RecipeWheel, _recipes.ToArray(), selected);

			// Layout reset
			UpdateLayout();
			
			// Starting hidden and fully transparent makes the first ShowRecipeInfo fail its Alpha
			// == 1 check, so it does fade in.
			_recipeInfo.Visible = false;
			_recipeInfo.Alpha = 0f;
		}

		/// <summary>
		/// The first grid is added as a child here. Later grids are added inside the loop as they
		/// are stored in _pages.
		/// </summary>
		private void FillGrids(List<IAction> recipes, Stage stage)
		{
			Rectangle stageBounds       = stage.GlobalToLocal(stage.GlobalViewport);

			ContainerControl grid = MakeGrid();
			AddChild(grid);
			// Up to _itemsPerPage recipes fit on one page. That page gets pageTotal 0 and so no
			// page button.
			if (recipes.Count < _itemsPerPage + 1)
			{
				_pages.Add(FillGrid(recipes, 0, _itemsPerPage, stageBounds.Width, grid, 0, 0));
			}
			else
			{
				// Once the recipes don't fit on one page, every page holds _itemsPerPage − 1
				// recipes and keeps its last cell for the page button. With 6 per page and 12
				// recipes: pageDivider = ceil(12 / 5) − 1 = 2, giving pages 0–4, 5–9 and 10–11,
				// labelled 1/3, 2/3 and 3/3.
				int pageDivider = (int)Math.Ceiling(recipes.Count / (float)(_itemsPerPage - 1)) - 1;

				// First page: cells 0 to _itemsPerPage − 2 hold recipes, and its button reads page
				// 1 of pageDivider + 1.
				_pages.Add(FillGrid(recipes, 0, _itemsPerPage - 1, stageBounds.Width, grid, 1, pageDivider + 1, true));
				int nextPageFirstItemIndex = _itemsPerPage - 1;

				for (int i = 0; i < pageDivider; i++)
				{
					var nextGrid = MakeGrid();

					// Keeps one cell free on every following page for its page button.
					int reducedNextPageItemCount = 1;

					_pages.Add(FillGrid(recipes, nextPageFirstItemIndex, nextPageFirstItemIndex + _itemsPerPage - reducedNextPageItemCount, stageBounds.Width, nextGrid, i + 2, pageDivider + 1));

					// _pages[i + 1] is the grid just added, because the first page sits at index
					// 0.
					_pages[i + 1].Visible = false;

					AddChild(_pages[i + 1]);

					nextPageFirstItemIndex = nextPageFirstItemIndex + _itemsPerPage - reducedNextPageItemCount;
				}
			}
		}

		/// <summary>
		/// Creates an empty page grid with 160-high cells, 240 wide in View3d and 160 otherwise.
		/// The caller decides whether to add it to the display list.
		/// </summary>
		public ContainerControl MakeGrid()
		{
			GridLayout gridLayout = new GridLayout();
			gridLayout.CellWidth = WheelStyle == Style.View3d ? 240 : 160;
			gridLayout.CellHeight = 160f;
			gridLayout.HAnchor = HorizontalAnchor.Left;
			gridLayout.VAnchor = VerticalAnchor.Top;
			gridLayout.Orientation = GridLayout.GridLayoutOrientation.Vertical;

			ContainerControl grid = new ContainerControl();

			grid.Layout = gridLayout;
			grid.HAnchor = HorizontalAnchor.Right;
			grid.VAnchor = VerticalAnchor.Bottom;
			grid.Padding = new Borders(50, 0, 0, 1275);
			grid.AnchorBounds = new Rectangle(0, 0, 512, 512);
			return grid;
		}

		/// <summary>
		/// Adds recipes first up to last (exclusive) to grid, then the page button, so the button
		/// always takes the cell after the last recipe. Recipe.Index is the position in the recipes
		/// list.
		/// </summary>
		public ContainerControl FillGrid(List<IAction> recipes, int first, int last, float stageWidth, ContainerControl grid, int pageNumber = 0, int pageTotal = 0, bool firstPage = false)
		{
			for (var i = first; i < last && i < recipes.Count; i++)
			{
				var recipe = DisplayObject.Create<Recipe>();
				recipe.SetContent(_itemWidth, _itemHeight, stageWidth, recipes[i], GetLockState(recipes[i]), GrabRecipe, FindProject, ExecuteRecipe);
				recipe.Index = i;
				grid.AddChild(recipe);
				_recipes.Add(recipe);
			}

			// A pageTotal of 0 is the single-page case, which gets no button.
			if (pageTotal > 0)
			{
				var pageButton = DisplayObject.Create<RecipePageButton>();
				pageButton.SetContent(pageNumber, pageTotal, true);
				pageButton.onClick += NextPage;
				grid.AddChild(pageButton);
			}

			return grid;
		}

		public void DeselectRecipe()
		{
			SelectRecipe(-1);
		}

		/// <summary>
		/// Pairs recipes[i] with _recipes[i] by position and updates each control's data and lock
		/// state. Extra actions beyond the existing controls are ignored. The info panel is then
		/// redrawn so the current selection shows its new lock state.
		/// </summary>
		public void Refresh(List<IAction> recipes)
		{
			for (var i = 0; i < recipes.Count; i++)
			{
				if (i >= _recipes.Count)
				{
					break;
				}

				_recipes[i].Refresh(recipes[i], GetLockState(recipes[i]));
			}

			RefreshRecipeInfo();
		}

		/// <summary>
		/// Only token actions have a real lock state. Every other action gets 0, which the rest of
		/// the class treats as unlocked.
		/// </summary>
		private ELockState GetLockState(IAction action)
		{
			ELockState lockState = 0;
			if (action is BuildingComponent.TokenAction tkn)
			{
				lockState = tkn.Token.LockState(_inventory.Inventory, _progression);
			}

			return lockState;
		}

		/// <summary>
		/// Wires touch-begin on each recipe to select it by its position in _recipes.
		/// </summary>
		private void OnAdded(object sender, EventArgs e)
		{
			for (var i = 0; i < _recipes.Count; i++)
			{
				// Copies the loop variable so each handler captures its own index and not the
				// final value of i.
				var index = i;
				_recipes[i].TouchBegin += (s, args) => SelectRecipe(index);
			}

			CaptureTouchEnd += OnCaptureTouchEnd;
		}

		/// <summary>
		/// Stops any running panel, page or circle tween so none keeps animating this control after
		/// it leaves the stage.
		/// </summary>
		private void OnRemoved(object sender, EventArgs e)
		{
			CaptureTouchEnd -= OnCaptureTouchEnd;
			_infoTween?.Kill(false);
			_recipeTween?.Kill(false);
			_circleTween?.Kill(false);
		}

		/// <summary>
		/// Clears the selection when a touch ends outside both the recipes and the info panel's
		/// background. Touches on recipes are already handled by their own TouchBegin handlers.
		/// </summary>
		private void OnCaptureTouchEnd(object sender, TouchEventArgs touchEvent)
		{
			// Touches that end on a tooltip hit zone keep the current selection.
			if (sender is Components.Generic.ToolTipHitZone)
			{
				return;
			}

			// Converts the global touch point into the info panel's local space before testing it
			// against the background's bounds.
			if (!(touchEvent.Target is Recipe) && !_recipeInfo.Background.WorldBounds.ContainsPoint(_recipeInfo.GlobalToLocal(touchEvent.GlobalPos)))
			{
				SelectRecipe(-1);
			}
		}

		/// <summary>
		/// Moves the visual selection from the old recipe to the new one, notifies onSelectRecipe
		/// only for a real recipe, and then shows or hides the info panel. index must be -1 or a
		/// valid position in _recipes.
		/// </summary>
		private void SelectRecipe(int index)
		{
			// Reselecting the same recipe does nothing, so onSelectRecipe does not fire twice and
			// the panel tween is not restarted.
			if (_currentRecipe == index)
			{
				return;
			}

			if (_currentRecipe != -1)
				_recipes[_currentRecipe].Select(false);

			if (index != -1)
			{
				_recipes[index].Select(true);
				onSelectRecipe?.Invoke(_recipes[index]);
			}

			_currentRecipe = index;
			RefreshRecipeInfo();
		}

		/// <summary>
		/// Clears the highlight on a different selected recipe but does not highlight the grabbed
		/// one or refresh the info panel. Because _currentRecipe becomes index, a later
		/// SelectRecipe(index) returns early.
		/// </summary>
		private void GrabRecipe(RecipeIcon recipe, Vector2 stagePos, int index)
		{
			if (_currentRecipe != -1 && _currentRecipe != index)
			{
				_recipes[_currentRecipe].Select(false);
			}

			_currentRecipe = index;
			onGrabRecipe?.Invoke(recipe, stagePos);
		}

		private void ExecuteRecipe(RecipeIcon recipe)
		{
			onExecuteRecipe?.Invoke(recipe);
		}

		/// <summary>
		/// Clears the highlight on every recipe but leaves _currentRecipe unchanged.
		/// </summary>
		private void UnSelectAllRecipe()
		{
			for (var i = 0; i < _recipes.Count; i++)
			{
				_recipes[i].Select(false);
			}
		}

		/// <summary>
		/// Recipes report an action; only its project id is passed on to onFindProject.
		/// </summary>
		private void FindProject(IAction action)
		{
			onFindProject?.Invoke(action.ProjectID);
		}

		/// <summary>
		/// Redraws the cost tokens of the selected recipe on a fan of radius 310. Nothing is drawn
		/// when there is no selection or the recipe is locked.
		/// </summary>
		private void RefreshRecipeTokenTable()
		{
			_tokenTable.RemoveAllChildren();
			if (halfCircle != null)
			{
				halfCircle.Alpha = 0f;
			}
			if (_currentRecipe == -1)
				return;

			if (_recipes[_currentRecipe].lockState != 0)
				return;

			// Neighbouring costs are π/4 (45°) apart. The fan spans (n − 1)·π/4, and angleOffset
			// splits the remaining half-turn evenly, so the fan is centred on angle π. With 3
			// costs the offset is π/4 and the angles are 1.25π, π and 0.75π. A single cost lands
			// at π, left of the centre, since Cos(π) = −1.
			const double costAngleGapCoefficient = Math.PI / 4f;
			double       angleOffset             = (Math.PI - (_recipes[_currentRecipe].data.Cost.Count - 1) * costAngleGapCoefficient) / 2;

			for (var i = 0; i < _recipes[_currentRecipe].data.Cost.Count; i++)
			{
				double angle = Math.PI * 1.5 - i * costAngleGapCoefficient - angleOffset;

				Vector2 position = GetPosition(angle, _smallRadius, _recipeCostTokenSize);
				position.Y -= 10f;

				// Converts the angle to degrees and adds the token size. For example, angle π
				// gives 180 + 180 = 360.
				float scale = (float)(angle / Math.PI * 180d) + _recipeCostTokenSize;
				// The owned amount is read from the inventory and falls back to 0 when there is no
				// inventory.
				RecipeCostToken token = new RecipeCostToken(_recipeCostTokenSize, _recipes[_currentRecipe].data.Cost[i].Token, _recipes[_currentRecipe].data.Cost[i].Amount, _inventory?.Inventory?.GetToken(_recipes[_currentRecipe].data.Cost[i].Token.Id) ?? 0, scale);

				token.X = position.X;
				token.Y = position.Y;

				_tokenTable.AddChild(token);
			}
			if (halfCircle != null)
			{
				halfCircle.Alpha = 0.5f;
			}
		}

		/// <summary>
		/// Shows the panel for the selected recipe, or hides it when _currentRecipe is -1.
		/// </summary>
		private void RefreshRecipeInfo()
		{
			if (_currentRecipe == -1)
			{
				HideRecipeInfo();
			}
			else
			{
				_recipeInfo.SetContent(_recipes[_currentRecipe].data, _recipes[_currentRecipe].lockState, _inventory);
				ShowRecipeInfo();
			}
		}

		/// <summary>
		/// Fades the panel out over 250 while sliding it 40 units below its resting Y, and marks it
		/// invisible only once the tween completes. Input is turned off at once so the fading panel
		/// ignores touches.
		/// </summary>
		private void HideRecipeInfo()
		{
			infoTweenY = infoTweenY == -1f ? _recipeInfo.Y : infoTweenY;
			
			_infoTween?.Kill(false);

			var to = infoTweenY + 40f;

			_infoTween = Tween.To(_recipeInfo, 250f, new TweenProperties { ToValues = new { Alpha = 0f, Y = to }, OnComplete = (o) => { _recipeInfo.Visible = false; } });

			_recipeInfo.MouseChildren = _recipeInfo.MouseEnabled = false;
		}

		/// <summary>
		/// Fades the panel in over 500 from 40 units below its current Y to the resting Y. For
		/// example, with a resting Y of 300 it starts near 340. It returns early when the panel is
		/// already fully opaque, so an open panel does not jump.
		/// </summary>
		private void ShowRecipeInfo()
		{
			infoTweenY = infoTweenY == -1f ? _recipeInfo.Y : infoTweenY;

			if (_recipeInfo.Alpha == 1f)
				return;

			_infoTween?.Kill(false);

			_recipeInfo.Visible =  true;
			_recipeInfo.Alpha   =  0f;
			_recipeInfo.Y       += 40f;

			_infoTween = Tween.To(_recipeInfo, 500f, new TweenProperties { ToValues = new { Alpha = 1f, Y = infoTweenY } });

			_recipeInfo.MouseChildren = _recipeInfo.MouseEnabled = true;
		}

		/// <summary>
		/// Maps each style to a page builder. View3d and any unlisted value use the curved layout.
		/// </summary>
		private ContainerControl CreatePage(List<IAction> recipes, int first, int last, float stageWidth, Style style)
		{
			switch (style)
			{
			case Style.Curved:
			case Style.View3d:
				return CreateCurvedPage(recipes, first, last, stageWidth);
			case Style.Straight:
				return CreateStraightPage(recipes, first, last, stageWidth);
			case Style.SingleItem:
				return CreateSingleItemPage(recipes, stageWidth);
			default:
				return CreateCurvedPage(recipes, first, last, stageWidth);
			}
		}

		/// <summary>
		/// Builds a page that only ever shows recipes[0], whatever range the caller asked for. An
		/// empty list yields just the background.
		/// </summary>
		private ContainerControl CreateSingleItemPage(List<IAction> recipes, float stageWidth)
		{
			ContainerControl page = new ContainerControl();
			page.AnchorBounds = new Rectangle(0f, 0f, 1060f, 1060f);

			BitmapBase bg = new BitmapBase(wheelmenu.img_bodyplant_seleection, false, 50f, 50f);

			bg.X = page.AnchorBounds.Width / 2 + 219f;
			bg.Y = (page.AnchorBounds.Height - bg.Height) / 2 - 5f;

			page.AddChild(bg);

			if (recipes.Count > 0)
			{
				// Hidden highlight image handed to the Recipe as its selection background.
				BitmapBase unselectedBg = new BitmapBase { Img = wheelmenu.bg_slot_highlight_middle };
				unselectedBg.Visible = false;

				page.AddChild(unselectedBg);

				Recipe recipe = new Recipe(_itemHeight, stageWidth, recipes[0], GetLockState(recipes[0]), GrabRecipe, FindProject, ExecuteRecipe, unselectedBg);
				recipe.Index = 0;

				recipe.X = bg.X + 75f;
				recipe.Y = bg.Y + 10f;

				unselectedBg.X = recipe.X - 41f;
				unselectedBg.Y = recipe.Y - 2f;

				page.AddChild(recipe);

				_recipes.Add(recipe);
			}

			return page;
		}

		/// <summary>
		/// Lays out up to three columns of three items on an arc of radius 530 around the anchor
		/// centre.
		/// </summary>
		private ContainerControl CreateCurvedPage(List<IAction> recipes, int first, int last, float stageWidth)
		{
			var page = new ContainerControl();

			page.AnchorBounds = new Rectangle(0f, 0f, 1060f, 1060f);

			float lastItemDX = 60f;
			BitmapBase bg = new BitmapBase(wheelmenu.img_industrial_wheel_selection_first, false, 50f, 50f);

			bg.X = page.AnchorBounds.Width / 2 + 210f;
			bg.Y = (page.AnchorBounds.Height - bg.Height) / 2;
			bg.Alpha = .7f;
			
			page.AddChild(bg);

			int width = 370;

			int itemsOnPage = Math.Min(last - first, recipes.Count - first);

			// One background segment covers up to 3 items, two cover 4–6, and three cover 7 or
			// more. Each extra segment overlaps the previous one by 60 units. The outline width
			// grows with them: 370, 620, 862.
			if (itemsOnPage > 3)
			{
				BitmapBase bg2 = new BitmapBase(wheelmenu.img_industrial_wheel_selection_next, false, 50f, 50f);

				bg2.Alpha = .7f;
				bg2.X     = bg.X + bg.Width - lastItemDX;
				bg2.Y     = bg.Y;

				page.AddChild(bg2);
				width = 620;

				if (itemsOnPage > 6)
				{
					BitmapBase bg3 = new BitmapBase(wheelmenu.img_industrial_wheel_selection_next, false, 50f, 50f);

					bg3.X     = bg2.X  + bg2.Width - lastItemDX;
					bg3.Y     = bg2.Y;
					bg3.Alpha = .7f;

					page.AddChild(bg3);
					width = 862;
				}
			}

			double angleOffset = (Math.PI * 2) / _itemsInFullCircle; // Angle between 2 items on a full circle.

			for (var i = first; i < last && i < recipes.Count; i++)
			{
				// The column comes from the page-relative index and the row from the absolute
				// index. These agree because each page starts at a multiple of 3.
				var column = (i - first) / 3;
				var row    = i % 3;

				// This gives 2π − 20° plus row × 20°, so rows 0, 1 and 2 sit at −20°, 0° and +20°,
				// centred on angle 0. For row 1, GetPosition gives (530 + 530 − 68, 530 − 68) =
				// (992, 462). The next lines shift it left by half an item and right by 136 per
				// column.
				var angle = 2 * Math.PI - angleOffset * 2 * 0.5f + row * angleOffset;

				Vector2 position = GetPosition(angle, _radius, _itemHeight);

				position.X -= _itemWidth / 2f;
				position.X += column * _itemWidth;

				var lockState = GetLockState(recipes[i]);
				// Creates two images per slot. The first (locked argument true) is a lock overlay
				// shown only for locked recipes. The second is a hidden selection highlight that
				// the Recipe receives.
				var unSelectedBackground = PlaceLockedBg(page, position, lockState, column, row, true);
				var selectedBackground = PlaceLockedBg(page, position, lockState, column, row, false);

				var recipe = new Recipe(_itemHeight, stageWidth, recipes[i], GetLockState(recipes[i]), GrabRecipe, FindProject, ExecuteRecipe, selectedBackground);

				recipe.Index = i;

				// The outline spans the page's background segments and ignores input, so touches
				// reach the recipes below it.
				var highlightBg = new NineSliceSprite("Menus/assets/png/" + wheelmenu.img_outline_big_horizontal, width, 568f, 0, 0, 0, 241);

				highlightBg.X = bg.X - 65f;
				highlightBg.Y = bg.Y - 20f;

				highlightBg.MouseChildren = highlightBg.MouseEnabled = false;

				page.AddChild(highlightBg);

				recipe.X = position.X;
				recipe.Y = position.Y;

				page.AddChild(recipe);

				_recipes.Add(recipe);
			}

			return page;
		}

		/// <summary>
		/// Picks the slot art for the row and column and nudges it by per-slot pixel offsets so it
		/// lines up with the arc. Columns 2 and beyond share column 2's offsets. The highlight
		/// variant (locked false) is moved a further 20 left and 20 up. In the middle row it moves
		/// only 15 up, so for row 1, column 0 it lands at (pos.X − 63, pos.Y − 20).
		/// </summary>
		private BitmapBase PlaceLockedBg(ContainerControl container, Vector2 pos, ELockState lockState, int col, int row, bool locked)
		{
			BitmapBase bitmapBase = null;
			bitmapBase = new BitmapBase();

			int xOffset = (locked) ? 0 : 20;
			int yOffset = (locked) ? 0 : 20;

			switch (row)
			{
			case 0:
				if (col == 0)
				{
					bitmapBase.Img = (locked) ? wheelmenu.bg_slot_locked_top_first : wheelmenu.bg_slot_highlight_top_first;

					bitmapBase.X = pos.X - 84f - xOffset;
					bitmapBase.Y = pos.Y + 5f - yOffset;
				}
				else if (col == 1)
				{
					bitmapBase.Img = (locked) ? wheelmenu.bg_slot_locked_top : wheelmenu.bg_slot_highlight_top;

					bitmapBase.X = pos.X - 68f - xOffset;
					bitmapBase.Y = pos.Y + 5f - yOffset;
				}
				else
				{
					bitmapBase.Img = (locked) ? wheelmenu.bg_slot_locked_top : wheelmenu.bg_slot_highlight_top;

					bitmapBase.X = pos.X - 55f - xOffset;
					bitmapBase.Y = pos.Y + 5f - yOffset;
				}
				break;

			case 1:
				bitmapBase.Img = (locked) ? wheelmenu.bg_slot_locked_middle : wheelmenu.bg_slot_highlight_middle;

				if (col == 0)
				{
					bitmapBase.X = pos.X - 43f - xOffset;
				}
				else if (col == 1)
				{
					bitmapBase.X = pos.X - 36f - xOffset;
				}
				else
				{
					bitmapBase.X = pos.X - 24f - xOffset;
				}

				if (!locked)
				{
					yOffset = yOffset - 5;
				}
				bitmapBase.Y = pos.Y - 5f - yOffset;
				break;

			case 2:
				if (col == 0)
				{
					bitmapBase.Img = (locked) ? wheelmenu.bg_slot_locked_bottom_first : wheelmenu.bg_slot_highlight_bottom_first;

					bitmapBase.X = pos.X - 82f - xOffset;
					bitmapBase.Y = pos.Y - 10f - yOffset;
				}
				else if (col == 1)
				{
					bitmapBase.Img = (locked) ? wheelmenu.bg_slot_locked_bottom : wheelmenu.bg_slot_highlight_bottom;

					bitmapBase.X = pos.X - 65f - xOffset;
					bitmapBase.Y = pos.Y - 10f - yOffset;

				}
				else
				{
					bitmapBase.Img = (locked) ? wheelmenu.bg_slot_locked_bottom : wheelmenu.bg_slot_highlight_bottom;

					if (locked)
					{
						bitmapBase.X = pos.X - 67f - xOffset;
					}
					else
					{
						// The highlight in the third column of the bottom row moves back 10 units
						// to the right.
						bitmapBase.X = pos.X - 67f - xOffset + 10;
					}
					bitmapBase.Y = pos.Y - 10f - yOffset;
				}
				break;
			}

			if (locked)
			{
				// The lock overlay is visible only for locked recipes. The highlight always starts
				// hidden.
				bitmapBase.Visible = (lockState != 0);
			}
			else
			{
				bitmapBase.Visible = false;
			}
			bitmapBase.Name = (locked) ? "bgLocked" : "selectedbg";
			bitmapBase.MouseChildren = bitmapBase.MouseEnabled = false;
			container.AddChild(bitmapBase);
			return bitmapBase;
		}

		/// <summary>
		/// Lays recipes out in a rectangular grid of three rows, with no per-slot background
		/// images.
		/// </summary>
		private ContainerControl CreateStraightPage(List<IAction> recipes, int first, int last, float stageWidth)
		{
			var page = new ContainerControl();

			page.AnchorBounds = new Rectangle(0f, 0f, 1060f, 1060f);

			int itemsOnPage = Math.Min(last - first, recipes.Count - first);
			// The background grows one item width per column plus a 145 margin. For example, 7
			// items give ceil(7/3) = 3 columns, so 3 × 136 + 145 = 553. The height is 3 × 136 + 16
			// = 424.
			float width = (float)Math.Ceiling(itemsOnPage / 3f) * _itemWidth + 145f;

			float height = _rows * _itemHeight + 16f;

			float lastItemDX = 210f;

			NineSliceSprite bg = new NineSliceSprite("Menus/assets/png/" + wheelmenu.img_factory_wheel_selection, width, height, 0, 0, 0, 120);

			bg.X = page.AnchorBounds.Width / 2 + lastItemDX;
			bg.Y = (page.AnchorBounds.Height - bg.Height) / 2;
			bg.Alpha = .7f;

			page.AddChild(bg);

			Vector2 startRecipePos;

			startRecipePos = new Vector2();

			startRecipePos.X = bg.X + 120f;
			// Centres the three rows vertically: (1060 − 408) / 2 = 326.
			startRecipePos.Y = (page.AnchorBounds.Height - _rows * _itemHeight) / 2;

			for (var i = first; i < last && i < recipes.Count; i++)
			{
				var column = (i - first) / _rows;
				var row    = i % _rows;

				var recipe = new Recipe(_itemHeight, stageWidth, recipes[i], GetLockState(recipes[i]), GrabRecipe, FindProject, ExecuteRecipe, null);

				recipe.Index = i;

				recipe.X = startRecipePos.X + column * _itemWidth;
				recipe.Y = startRecipePos.Y + row * _itemHeight;

				page.AddChild(recipe);

				_recipes.Add(recipe);
			}

			return page;
		}

		/// <summary>
		/// Hides the current page and shows the next one, wrapping after the last page (0 → 1 → 2 →
		/// 0 with three pages). The new page fades in over 200 while sliding to page 0's original
		/// X. It starts 50 units to the right, except when wrapping back to page 0, where it starts
		/// 50 units to the left.
		/// </summary>
		private void NextPage()
		{
			if (_pages.Count > 1)
			{
				recipeTweenX = recipeTweenX == -1f ? _pages[0].X : recipeTweenX;
				_pages[_currentPage].Visible = false;
				_currentPage                 = (_currentPage + 1) % _pages.Count;
				// Only the constructor's next-page button creates this counter, so grid pages skip
				// the update.
				if (_currentPageValue != null)
				{
					_currentPageValue.Text = (_currentPage + 1).ToString() + "/" + _pages.Count.ToString();
				}

				_recipeTween?.Kill(false);
				_pages[_currentPage].X = recipeTweenX + 50f;
				if (_currentPage == 0)
				{
					_pages[_currentPage].X = recipeTweenX - 50f;
				}
				_pages[_currentPage].Alpha                 = 0f;
				_pages[_currentPage].Visible               = true;

				_recipeTween = Tween.To(_pages[_currentPage], 200f, new TweenProperties { ToValues = new { Alpha = 1f, X = recipeTweenX } });
			}
		}

		/// <summary>
		/// Like NextPage but moves backwards, wrapping from page 0 to the last page, and always
		/// slides in from 50 units to the left.
		/// </summary>
		private void PreviousPage()
		{
			if (_pages.Count > 1)
			{
				recipeTweenX = recipeTweenX == -1f ? _pages[0].X : recipeTweenX;
				_pages[_currentPage].Visible = false;
				_currentPage                 = (_currentPage - 1 + _pages.Count) % _pages.Count;

				_recipeTween?.Kill(false);
				_pages[_currentPage].X       = recipeTweenX - 50f;
				_pages[_currentPage].Alpha   = 0f;
				_pages[_currentPage].Visible = true;

				_recipeTween = Tween.To(_pages[_currentPage], 200f, new TweenProperties { ToValues = new { Alpha = 1f, X = recipeTweenX } });
			}
		}

		private void ShowPage()
		{

		}

		/// <summary>
		/// Converts polar coordinates around the centre of AnchorBounds into the top-left corner of
		/// an itemSize box centred on that point. With the 1060 bounds, angle 0, radius 530 and
		/// size 136, the result is (1060 − 68, 530 − 68) = (992, 462).
		/// </summary>
		private Vector2 GetPosition(double angle, float radius, float itemSize)
		{
			var pos = new Vector2(AnchorBounds.Width / 2 + radius * (float)Math.Cos(angle), AnchorBounds.Height / 2 + radius * (float)Math.Sin(angle));

			return pos - new Vector2(itemSize / 2, itemSize / 2);
		}

		/// <summary>
		/// Builds the next-page button: the page image with a tinted copy as its highlight, a
		/// localized label at the top and the page counter at the bottom.
		/// </summary>
		private FancyButton CreateNextPageButton()
		{
			var image = new BitmapBase();
			image.Img = wheelmenu.bg_page;

			var highlight = new BitmapBase();
			highlight.Img = wheelmenu.bg_page;

			highlight.Tint(0u, 20);

			FancyButton button = new FancyButton(image.Width, image.Height, image, highlight, highlight);

			var pageLabelText = new Textfield();
			
			pageLabelText.Width = 110f;
			pageLabelText.Height = image.Height;
			pageLabelText.FontSize = 38;
			pageLabelText.FontName = "Raleway_SemiBoldItalic";
			pageLabelText.TextColor = 0xB8F1FFu;
			pageLabelText.AntiSpillType = AntiSpillType.None;
			pageLabelText.Align = TextFormatAlign.Left;
			pageLabelText.VAlign = TextFormatVAlign.Top;
			pageLabelText.X = 25f;
			pageLabelText.Y = 15f;
			
			pageLabelText.Text = "menu.RECIPE_WHEEL_PAGE_LABEL".LocString();
			
			button.AddChild(pageLabelText);
			
			_currentPageValue = new Textfield();
			
			_currentPageValue.Width = 110f;
			_currentPageValue.Height = image.Height - 15f;
			_currentPageValue.FontSize = 38;
			_currentPageValue.FontName = "Raleway_SemiBoldItalic";
			_currentPageValue.TextColor = 0xB8F1FFu;
			_currentPageValue.AntiSpillType = AntiSpillType.None;
			_currentPageValue.Align = TextFormatAlign.Left;
			_currentPageValue.VAlign = TextFormatVAlign.Bottom;
			_currentPageValue.X = 20f;

			button.AddChild(_currentPageValue);

			// This label is written when the button is created and again whenever NextPage
			// turns the page.
			_currentPageValue.Text = (_currentPage + 1).ToString() + "/" + _pages.Count.ToString();
			return button;
		}

		/// <summary>
		/// Shrinks the dashed circle by 0.05 of its resting scale and dims it to 0.56 over 200. For
		/// example, a scale of 1 becomes 0.95. The tween starts only when switching from
		/// unhighlighted, so repeated calls do not restart it.
		/// </summary>
		public void Highlight()
		{
			circleSize = circleSize == -1 ? DashedCircleSprite.Scale.X : circleSize;
			if (!highlighted)
			{
				_circleTween?.Kill(false);

				_circleTween = new TweenSequence();

				_circleTween.Add(Tween.To(DashedCircleSprite, 200f, new TweenProperties { ToValues = new { ScaleX = circleSize - 0.05f, ScaleY = circleSize - 0.05f, Alpha = 0.56f } }));
				_circleTween.Play(0f);
			}
			highlighted = true;
		}

		/// <summary>
		/// Tweens the dashed circle back to its resting scale and full alpha over 200, but only
		/// when it was highlighted.
		/// </summary>
		public void UnHighlight()
		{
			circleSize = circleSize == -1 ? DashedCircleSprite.Scale.X : circleSize;
			if (highlighted)
			{
				_circleTween?.Kill(false);

				_circleTween = new TweenSequence();

				_circleTween.Add(Tween.To(DashedCircleSprite, 200f, new TweenProperties { ToValues = new { ScaleX = circleSize, ScaleY = circleSize, Alpha = 1f } }));
				_circleTween.Play(0f);
			}
			highlighted = false;
		}

		/// <summary>
		/// Plays a 400-long bounce on the dashed circle. It shrinks by 0.1 over 200, then
		/// overshoots to +0.01 between 200 and 300, then settles back to the resting scale by 400.
		/// Any highlight tween is cancelled, and the highlighted flag is left unchanged.
		/// </summary>
		public void BounceDashedCircle()
		{
			circleSize = circleSize == -1 ? DashedCircleSprite.Scale.X : circleSize;
			DashedCircleSprite.Alpha = 1f;
			_circleTween?.Kill(false);
			_circleTween = new TweenSequence();

			const float bounceDuration = 200f;

			_circleTween.Add(Tween.FromTo(DashedCircleSprite, bounceDuration, new TweenProperties(), new { ScaleX = circleSize, ScaleY = circleSize }, new { ScaleX = circleSize - 0.1f, ScaleY = circleSize - 0.1f }));
			_circleTween.Add(Tween.FromTo(DashedCircleSprite, bounceDuration * 0.5f, new TweenProperties { Delay = bounceDuration }, new { ScaleX = circleSize - 0.1f, ScaleY = circleSize - 0.1f }, new { ScaleX = circleSize + 0.01f, ScaleY = circleSize + 0.01f }));
			_circleTween.Add(Tween.FromTo(DashedCircleSprite, bounceDuration * 0.5f, new TweenProperties { Delay = bounceDuration * 1.5f }, new { ScaleX = circleSize + 0.01f, ScaleY = circleSize + 0.01f }, new { ScaleX = circleSize, ScaleY = circleSize }));

			_circleTween.Play(0f);
		}

		#region auto-generated

		/// <summary>
		/// Writes the field matching the token at level 0. Higher levels pass down to the base
		/// class with the level reduced by one. An unknown token throws FastAccessException.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); return; }
			switch (token)
			{
				case 1: WheelStyle = (RecipeWheel.Style)value; break;
				case 2: Bounds = (Ixtarex.Engine.UI.Flash.Geom.Rectangle)value; break;
				case 3: CenterPoint = (Ixtarex.Engine.Vector2)value; break;
				case 4: CircleWidth = (float)value; break;
				case 5: onGrabRecipe = (RecipeWheel.OnGrabRecipe)value; break;
				case 6: onExecuteRecipe = (RecipeWheel.OnExecuteRecipe)value; break;
				case 7: onSelectRecipe = (RecipeWheel.OnSelectRecipe)value; break;
				case 8: onFindProject = (RecipeWheel.OnFindProject)value; break;
				case 9: _pages = (System.Collections.Generic.List<Ixtarex.Engine.UI.Controls.ContainerControl>)value; break;
				case 10: _currentPage = (int)value; break;
				case 11: _recipes = (System.Collections.Generic.List<Recipe>)value; break;
				case 12: _currentRecipe = (int)value; break;
				case 13: _tokenTable = (Ixtarex.Engine.UI.Controls.ContainerControl)value; break;
				case 14: _inventory = (UserInterface.Bridges.Inventory.InventoryBridge)value; break;
				case 15: _progression = (Game.Components.PlayerProfile.PlayerProgressionComponent)value; break;
				case 16: _currentPageValue = (Ixtarex.Engine.UI.Flash.Text.Textfield)value; break;
				case 17: halfCircle = (UserInterface.Controls.BitmapBase)value; break;
				case 18: _itemsPerPage = (int)value; break;
				case 19: _itemWidth = (float)value; break;
				case 20: _infoTween = (Ixtarex.Engine.UI.Animation.Tween)value; break;
				case 21: infoTweenY = (float)value; break;
				case 22: _recipeTween = (Ixtarex.Engine.UI.Animation.Tween)value; break;
				case 23: recipeTweenX = (float)value; break;
				case 24: _circleTween = (Ixtarex.Engine.UI.Animation.TweenSequence)value; break;
				case 25: circleSize = (float)value; break;
				case 26: highlighted = (bool)value; break;
				case 27: CircleSprite = (UserInterface.Controls.BitmapBase)value; break;
				case 28: DashedCircleSprite = (UserInterface.Controls.BitmapBase)value; break;
				case 29: RecipeBackground = (Ixtarex.Engine.UI.Sprites.NineSliceSprite)value; break;
				case 30: _recipeInfo = (RecipeInfo)value; break;
				default: throw new Ixtarex.Aspects.FastAccessException(token);
			}
		}

		/// <summary>
		/// Reads the field matching the token with the same numbering and level handling as
		/// SetFastValue.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0) return base.GetFastValueAtLevel(token, level - 1);
			switch (token)
			{
				case 1: return WheelStyle; 
				case 2: return Bounds; 
				case 3: return CenterPoint; 
				case 4: return CircleWidth; 
				case 5: return onGrabRecipe; 
				case 6: return onExecuteRecipe; 
				case 7: return onSelectRecipe; 
				case 8: return onFindProject; 
				case 9: return _pages; 
				case 10: return _currentPage; 
				case 11: return _recipes; 
				case 12: return _currentRecipe; 
				case 13: return _tokenTable; 
				case 14: return _inventory; 
				case 15: return _progression; 
				case 16: return _currentPageValue; 
				case 17: return halfCircle; 
				case 18: return _itemsPerPage; 
				case 19: return _itemWidth; 
				case 20: return _infoTween; 
				case 21: return infoTweenY; 
				case 22: return _recipeTween; 
				case 23: return recipeTweenX; 
				case 24: return _circleTween; 
				case 25: return circleSize; 
				case 26: return highlighted; 
				case 27: return CircleSprite; 
				case 28: return DashedCircleSprite; 
				case 29: return RecipeBackground; 
				case 30: return _recipeInfo; 
				default: throw new Ixtarex.Aspects.FastAccessException(token);
			}
		}

		/// <summary>
		/// Synchronized, so concurrent first calls build the lookup map only once. A name found
		/// here returns its token with the level stored from bit 24 upward; for example, Bounds at
		/// level 1 gives 2 | 1 &lt;&lt; 24 = 16777218. Other names are looked up on Control with
		/// level + 1.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static new int cuh(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(30){{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "WheelStyle"), 1},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "Bounds"), 2},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "CenterPoint"), 3},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "CircleWidth"), 4},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "onGrabRecipe"), 5},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "onExecuteRecipe"), 6},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "onSelectRecipe"), 7},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "onFindProject"), 8},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "_pages"), 9},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "_currentPage"), 10},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "_recipes"), 11},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "_currentRecipe"), 12},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "_tokenTable"), 13},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "_inventory"), 14},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "_progression"), 15},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "_currentPageValue"), 16},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "halfCircle"), 17},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "_itemsPerPage"), 18},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "_itemWidth"), 19},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "_infoTween"), 20},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "infoTweenY"), 21},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "_recipeTween"), 22},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "recipeTweenX"), 23},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "_circleTween"), 24},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "circleSize"), 25},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "highlighted"), 26},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "CircleSprite"), 27},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "DashedCircleSprite"), 28},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "RecipeBackground"), 29},{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.RecipeWheel", "_recipeInfo"), 30}}
			; int token; if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = Control.GetFastTokenAtLevel(fastTokenKey, level + 1); else token |= level << 24; return token; }

		#endregion
	}

}
