using System;
using System.Runtime;
using Ixtarex.Engine.UI.Flash.Display;

using Ixtarex.Aspects;
namespace Ixtarex.Engine.UI.Controls {
	/// <summary>
	/// Comportements additionnels des composants de l'asset 'UIContainer' (Composant Flash)</summary>
	[FastAccess]
	public class UIContainer : ContainerControl {
		
		/// <summary>
		/// Evénement déclenché au début de l'animation 'Show'</summary>
		public event EventHandler ShowHandler;
		
		/// <summary>
		/// Evénement déclenché au début de l'animation 'Hide'</summary>
		public event EventHandler HideHandler;
		
		/// <summary>
		/// Evénement déclenché à la fin de l'animation 'Show'</summary>
		public event EventHandler ShowEndHandler;
		
		/// <summary>
		/// Evénement déclenché à la fin de l'animation 'Hide'</summary>
		public event EventHandler HideEndHandler;

		/// <summary>
		/// Initialisation du conteneur</summary>
		public UIContainer() : base() {
			// The handler only subscribes to its first stage entry, and then swaps itself for
			// RemovedFromStageHandler, so add and remove alternate and each fires once per stage
			// visit.
			AddedToStage += AddedToStageHandler;
		}

		/// <summary>
		/// Evénement déclanché une fois que l'Asset est prêt</summary>
		/// <param name="sender">Instance déclanchant l'événement</param>
		/// <param name="e">Arguments accompagnant l'événement</param>
		private void AddedToStageHandler(object sender, EventArgs e) {
			AddedToStage -= AddedToStageHandler;
			RemovedFromStage += RemovedFromStageHandler;
			// The container starts hidden on every stage entry; Show() is what makes it visible.
			Visible = false;
			OnAdded();
		}

		/// <summary>
		/// Evénement r&eacute;initialisation controles</summary>
		/// <param name="sender">Instance déclanchant l'événement</param>
		/// <param name="e">Arguments accompagnant l'événement</param>
		private void RemovedFromStageHandler(object sender, EventArgs e) {
			RemovedFromStage -= RemovedFromStageHandler;
			// Re-subscribing here lets the same instance run OnAdded again if it is added back to
			// the stage later.
			AddedToStage += AddedToStageHandler;
			OnRemoved();
		}

		/// <summary>
		/// Evénement auquel l'UIContainer peut réagir dès qu'il est prêt</summary>
		protected virtual void OnAdded() {
		}

		/// <summary>
		/// Evénement auquel l'UIContainer peut réagir dès avant d'être supprimé</summary>
		protected virtual void OnRemoved() {
		}

		/// <summary>
		/// Fonction exécutée à la fin de l'animation 'show'</summary>
		/// <param name="movie">Référence sur le composant contenu dans l'asset</param>
		protected override void AnimShowEnd(MovieClip movie) {
			// ShowEndHandler fires only after the base class has handled the end of the animation.
			base.AnimShowEnd(movie);

			if (ShowEndHandler != null) {
				ShowEndHandler(this, EventArgs.Empty);
			}
		}
		
		/// <summary>
		/// Fonction exécutée à la fin de l'animation 'hide'</summary>
		/// <param name="movie">Référence sur le composant contenu dans l'asset</param>
		protected override void AnimHideEnd(MovieClip movie) {
			base.AnimHideEnd(movie);
			// Hide leaves the container visible while the 'hide' animation plays, so it is only
			// hidden here, once that animation ends.
			Visible = false;

			if (HideEndHandler != null) {
				HideEndHandler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Lancement de l'animation 'show' et exécution de l'événement show</summary>
		public override void Show() {
			base.Show();
			// Visible is set before ShowHandler and before the animation starts, so handlers and
			// the first animation frame see the container as shown.
			Visible = true;

			if (ShowHandler != null) {
				ShowHandler(this, EventArgs.Empty);
			}

			// When there is no 'show' animation to play, the end event is raised at once, so
			// listeners always get ShowEndHandler after a Show.
			if (!PlayAnim("show", true)) {
				if (ShowEndHandler != null) {
					ShowEndHandler(this, EventArgs.Empty);
				}
			}
		}
		
		/// <summary>
		/// Lancement de l'animation 'hide' et exécution de l'événement hide</summary>
		public override void Hide() {
			base.Hide();
			
			if (HideHandler != null) {
				HideHandler(this, EventArgs.Empty);
			}

			// When there is no 'hide' animation, this does the work AnimHideEnd would do: it hides
			// the container and raises HideEndHandler at once.
			if(!PlayAnim("hide", true)) {
				Visible = false;
				
				if (HideEndHandler != null) {
					HideEndHandler(this, EventArgs.Empty);
				}
			}
		}
	}
}
