using System;
using System.Runtime.CompilerServices;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Bridges;
using UserInterface.Utilities;
using UserInterface.Managers;
using Ixtarex.Engine.UI.Flash.Text;
using EngineOnline.Engine;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Game.Utils;
using System.Collections.Generic;

namespace UserInterface.Controls {
	/// <summary>
	/// Base class for all the menu of this game.
	/// </summary>
	public class MenuBase : Menu {
		#region Members

		/// <summary>
		/// Held weakly so the menu does not keep the bridge alive. It is rebuilt lazily when the
		/// target has been collected.
		/// </summary>
		private WeakRef<MenuInteractions> _interactions;
		private string _mockup;
		private bool _showMockup;

		#endregion
		#region Getters / Setters

		/// <summary>
		/// Internal accessor for the root.
		/// </summary>
		public RootManager Root { get; protected set; }

		public bool IsDataUpToDate { get; set; }

		public bool EnableBackButton { get; set; } = true;

		public string ViewId { get; set; } = "";

		/// <summary>
		/// String ID of TitleText 's text
		/// </summary>
		public string TitleStrId { get; set; }

		public bool IsFullScreen    { get; set; }
		public bool ShowFreemiumBar { get; set; }

		public bool ShowFreemiumBarOnDeposit { get; set; }
		public bool ShowMinimizedChat { get; set; }

		public List<string> Currencies { get; set; }

		public List<string> Energies { get; set; }

		protected MenuInteractions Interactions {
			// Resolves only while Root is set, between added-to-stage and removed-from-stage.
			// Otherwise the weak ref wraps null and this returns null.
			get { return _interactions?.Target ?? (_interactions = new WeakRef<MenuInteractions>(Root?.GetBridge<MenuInteractions>())).Target; }
		}

		#endregion
		#region Constructor

		protected TutorialListHelper _tutoListHelper = new TutorialListHelper();
		protected BitmapBase mockup;

		public MenuBase () : base() {
			AddedToStage += OnAdded;
			RemovedFromStage += OnRemoved;

			// Stack interaction
			Push += PreparePush;
			// Focused listeners live only while the menu has focus. Base listeners live from push
			// to pop.
			FocusIn += PrepareFocusIn;
			FocusOut += PrepareFocusOut;
			Pop += PreparePop;


			TitleStrId                  = "";
			ShowFreemiumBarOnDeposit    = false;
			ShowFreemiumBar             = true;
			ShowMinimizedChat           = false;

		}

		#endregion

		#region Methods

		/// <summary>
		/// Depending on the tutorial step, set if the menu needs to Highlight anything
		/// </summary>
		public virtual void SetTutorialHighlight(int index, string name) {
			if (_tutoListHelper != null) {
				_tutoListHelper.SetTutorialHighlight( index, name );
			}

		}

		/// <summary>
		/// Reset the current tutorial progress
		/// </summary>
		public virtual void ResetTutorialHighlight() {

			if (_tutoListHelper != null) {
				_tutoListHelper.ResetTutorialHighlight();
			}

		}

		/// <summary>
		/// Dispose the menu and his listeners.
		/// </summary>
		public override void Dispose() {
			_interactions = null;
			base.Dispose();
		}

		private void OnAdded(object sender, EventArgs e) {
			// Root must be resolved before Init so that subclasses can reach bridges during
			// initialisation.
			Root = DisplayObjectUtilities.GetRoot(Stage);
			Init();
		}

		/// <summary>
		/// Both listener sets are removed again here, so removal from stage without a pop or
		/// focus-out still cleans up. Unregister overrides must tolerate running twice.
		/// </summary>
		private void OnRemoved(object sender, EventArgs e) {
			UnregisterFocusedListeners();
			UnregisterBaseListeners  ();

			// Root is cleared only after Destroy, so subclasses can still use it while tearing
			// down.
			Destroy ();

			Root = null;
		}

		/// <summary>
		/// Initialize the menu to his default values.
		/// </summary>
		protected virtual void Init() {}

		/// <summary>
		/// Empty all values set before.
		/// </summary>
		protected virtual void Destroy() { }

		#endregion

		#region Event callbacks

		#region Push

		/// <summary>
		/// Triggered on push to the top of the stack. Should add the listener to the root.
		/// </summary>
		private void PreparePush(object sender, MenuEventArgs e) {
			// Base listeners are registered before OnPush so overrides can rely on them.
			RegisterBaseListeners();
			OnPush(sender, e);
		}

		/// <summary>
		/// Triggered on push to the top of the stack. Should add the listener to the root.
		/// </summary>
		protected virtual void OnPush(object sender, MenuEventArgs e) {
			// The section name must match the one used in OnPop, or analytics enter and exit would
			// not pair up.
			Stage.World.GetGameCRM()?.EnterSection("Menu_" + Name);
		}

		#endregion

		#region FocusIn

		/// <summary>
		/// Triggered on FocusIn. Should listen the scene.
		/// </summary>
		private void PrepareFocusIn(object sender, EventArgs e) {
			RegisterFocusedListeners();
			OnFocusIn(sender, e);
		}

		/// <summary>
		/// Triggered on FocusIn. Should listen the scene.
		/// </summary>
		protected virtual void OnFocusIn(object sender, EventArgs e) {
			// Focus-in re-enables input on the whole stage, which OnFocusOut disabled.
			Stage.MouseChildren = true;
			Stage.MouseEnabled  = true;

		}

		#endregion

		#region FocusOut

		/// <summary>
		/// Triggered on FocusOut. Should clear the scene listener.
		/// </summary>
		private void PrepareFocusOut(object sender, EventArgs e) {
			UnregisterFocusedListeners();
			OnFocusOut(sender, e);
		}

		/// <summary>
		/// Triggered on FocusOut. Should clear the scene listener.
		/// </summary>
		protected virtual void OnFocusOut(object sender, EventArgs e) {
			// Stage may already be null when focus is lost during removal.
			if (Stage != null) {
				Stage.MouseChildren = false;
				Stage.MouseEnabled  = false;

			}

		}

		#endregion

		#region Pop

		/// <summary>
		/// Triggered on Pop. Should clear root listeners.
		/// </summary>
		private void PreparePop(object sender, EventArgs e) {
			UnregisterBaseListeners();
			OnPop(sender, e);
		}

		/// <summary>
		/// Triggered on Pop. Should clear root listeners.
		/// </summary>
		protected virtual void OnPop(object sender, EventArgs e) {
			if (Stage != null) {
				Stage.World.GetGameCRM()?.ExitSection("Menu_" + Name);
			}

			// Images are released on every pop. A menu pushed again must reload them.
			MenuUtils.UnloadImages( this );
		}

		#endregion

		#region "Base listeners"

		/// <summary>
		/// Override this method to register the base listeners.
		/// </summary>
		protected virtual void RegisterBaseListeners() {
		}

		/// <summary>
		/// Override this method to unregister the base listeners.
		/// </summary>
		protected virtual void UnregisterBaseListeners() {
		}

		#endregion

		#region "Focused listeners"

		/// <summary>
		/// Override this method to register the focused listeners.
		/// </summary>
		protected virtual void RegisterFocusedListeners() {
		}

		/// <summary>
		/// Override this method to unregister the focused listeners.
		/// </summary>
		protected virtual void UnregisterFocusedListeners() {
		}

		#endregion

		#endregion

	#region "Utils"
		public virtual void OnBackKeyPress()
		{
			if(EnableBackButton)
			{
				// Back press pops the top of the stack, whichever menu that is.
				MenuStack.Pop();
			}
		}

	#endregion

		public static string GetLocalizedString (string stringlabel)
		{
			// Falls back to the raw label when no world or localisation is available.
			return Game.GameDll.World?.GetLocalization ()?.FormatString ( new LocId(stringlabel ) ) ?? stringlabel;
		}


		/// <summary>
		/// Setting either mockup property calls DisplayMockup.
		/// </summary>
		public string Mockup {
			get { return _mockup; }
			set {
				_mockup = value;
				DisplayMockup();
			}
		}
		public bool ShowMockup {
			get { return _showMockup; }
			set {
				_showMockup = value;
				DisplayMockup();
			}
		}

		private void DisplayMockup() {
		}



	}
}
