/*
 * Implements a clickable UI control whose label text comes either from a literal Label or from a
 * LabelID resolved through the stage world's localization. Its look is built from three managed
 * sprites: background, hover and label. The Label setter pushes text into whichever sprite holds
 * the label and creates a default Textfield when needed. RefreshText recomputes that text on stage
 * entry, on language change and when a label sprite is attached. Touch and language handlers are
 * attached while on stage and detached on removal, and touch events only toggle the hover sprite's
 * visibility.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Ixtarex.Engine.UI.Drawing.Fill;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Templates;

namespace Ixtarex.Engine.UI.Controls
{
	/// <summary>
	/// Button element to be placed on the UIStage
	/// </summary>
	[UIControl("Controls/Button")]
	public class Button : Control, ILocalized
	{
		/// <summary>
		/// Factory named by the UISprite attribute on BackgroundSprite; it can be replaced at
		/// runtime and by default builds a 200 by 50 dark gray rectangle with rounded corners.
		/// </summary>
		public static Func<DisplayObject> EditorBackgroundSprite { get; set; } = DefaultEditorBackgroundSprite;
		
		public static Func<DisplayObject> EditorLabelSprite { get; set; } = DefaultEditorLabelSprite;

		/// <summary>
		/// Extends the base list with the three names this class passes to GetSprite and SetSprite.
		/// </summary>
		protected override IEnumerable<string> GetManagedSpritesNames()
		{
			return base.GetManagedSpritesNames().Concat(new[] { "BackgroundSprite", "HoverSprite", "LabelSprite" });
		}

		/// <summary>
		/// Cached reference to the sprite that shows the text. It is set when a LabelSprite is
		/// added or created by CreateDefaultTextField, and cleared when that sprite is removed.
		/// </summary>
		private DisplayObject labelSprite;

		/// <summary>
		/// Localization key; when it is non-null and the button is on a stage, RefreshText replaces
		/// Label with the resolved string.
		/// </summary>
		protected string labelID;

		private string label;

		[DefaultValue("LABEL")]
		[Category("Configuration - Text")]
		public virtual string Label
		{
			get => label;
			set
			{
				label = value;
				// A null or empty label never creates a sprite, so a button without text gets no
				// default text field.
				if (labelSprite == null && !String.IsNullOrEmpty(label))
					labelSprite = CreateDefaultTextField();
				if (labelSprite != null)
				{
					// ILocalized is tested first, so a sprite implementing it receives Text even
					// if it is also a Textfield; sprites of any other type ignore the value.
					if (labelSprite is ILocalized)
						(labelSprite as ILocalized).Text = value;
					else
					if (labelSprite is Textfield)
						(labelSprite as Textfield).HtmlText = value;
				}
			}
		}

		[Browsable(false)]
		[TemplateIgnore(true)]
		[Category("Configuration - Text")]
		public string Text { get => Label; set => Label = value; }

		[Category("Configuration - Text")]
		public virtual string LabelID
		{
			get => labelID;
			set
			{
				labelID = value;
				// Resolves the key at once; off stage this only re-applies the current label.
				RefreshText();
			}
		}

		[Browsable(false)]
		[TemplateIgnore(true)]
		public string StringID { get => LabelID; set => LabelID = value; }

		[Category("Sprites")]
		[UISprite("EditorBackgroundSprite", typeof (Button))]
		public DisplayObject BackgroundSprite
		{
			get => GetSprite("BackgroundSprite");
			set => SetSprite(value, "BackgroundSprite");
		}

		[Category("Sprites")]
		public DisplayObject HoverSprite
		{
			get => GetSprite("HoverSprite");
			set => SetSprite(value, "HoverSprite");
		}

		[Category("Sprites")]
		[UISprite("EditorLabelSprite", typeof (Button))]
		public DisplayObject LabelSprite
		{
			get => GetSprite("LabelSprite");
			set => SetSprite(value, "LabelSprite");
		}

		private static DisplayObject DefaultEditorBackgroundSprite()
		{
			var sprite = new RectangleSprite
				{
					RoundedCornersEllipseWidth = 20,
					RoundedCornersEllipseHeight = 20,
					Width = 200,
					Height = 50,
					Fill = new SolidFill(Color32.DarkGray),
				};
			// Each property assigned above is marked as a template override, with Width and Height
			// covered by "Size".
			sprite.SetTemplateOverride("RoundedCornersEllipseWidth");
			sprite.SetTemplateOverride("RoundedCornersEllipseHeight");
			sprite.SetTemplateOverride("Size");
			sprite.SetTemplateOverride("Fill");
			return sprite;
		}

		private static DisplayObject DefaultEditorLabelSprite()
		{
			var sprite = new Textfield
				{
					Width = 200,
					Height = 50,
					TextColor32 = Color32.White,
					Align = TextFormatAlign.Center,
					VAlign = TextFormatVAlign.Center,
				};
			sprite.SetTemplateOverride("Size");
			sprite.SetTemplateOverride("TextColor32");
			sprite.SetTemplateOverride("Align");
			sprite.SetTemplateOverride("VAlign");
			return sprite;
		}

		public Button()
		{
			// Touches target the button itself rather than its child sprites.
			MouseChildren = false;

			AddedToStage += AddedToStageHandler;
			RemovedFromStage += RemovedFromStageHandler;
		}

		private void AddedToStageHandler(object sender, EventArgs e)
		{
			// When the world has no localization, language changes are simply not followed.
			if (Stage.World?.GetLocalization() != null)
				Stage.World.GetLocalization().LanguageChanged += LanguageChangedHandler;
			RefreshText();
			TouchBegin += OnPress;
			TouchEnd += OnRelease;
			TouchOver += OnOver;
			TouchOut += OnOut;
			TouchTap += OnTap;
		}

		private void RemovedFromStageHandler(object sender, EventArgs e)
		{
			if (Stage.World?.GetLocalization() != null)
				Stage.World.GetLocalization().LanguageChanged -= LanguageChangedHandler;
			TouchBegin -= OnPress;
			TouchEnd -= OnRelease;
			TouchOver -= OnOver;
			TouchOut -= OnOut;
			TouchTap -= OnTap;
		}

		private Textfield CreateDefaultTextField()
		{
			var tField = new Textfield { Name = "tf" };
			// Registers the new field under the LabelSprite name so it is handled like an assigned
			// label sprite.
			SetSprite(tField, "LabelSprite");
			return tField;
		}

		/// <summary>
		/// Called when tapped.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="touchEvent">Touch event.</param>
		protected virtual void OnTap(object sender, TouchEventArgs touchEvent)
		{
			// A completed tap hides the hover highlight, the same as a release.
			if (HoverSprite != null)
				HoverSprite.Visible = false;
		}

		/// <summary>
		/// Called when rolled over.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="touchEvent">Touch event.</param>
		protected virtual void OnOver(object sender, TouchEventArgs touchEvent)
		{
			if (HoverSprite != null)
				HoverSprite.Visible = true;
		}

		/// <summary>
		/// Called when rolled out.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="touchEvent">Touch event.</param>
		protected virtual void OnOut(object sender, TouchEventArgs touchEvent)
		{
			if (HoverSprite != null)
				HoverSprite.Visible = false;
		}

		/// <summary>
		/// Called when pressed.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="touchEvent">Touch event.</param>
		protected virtual void OnPress(object sender, TouchEventArgs touchEvent)
		{
			// The hover sprite also serves as the pressed state: it is shown on press and over,
			// and hidden on release, out and tap.
			if (HoverSprite != null)
				HoverSprite.Visible = true;
		}

		/// <summary>
		/// Called when released.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="touchEvent">Touch event.</param>
		protected virtual void OnRelease(object sender, TouchEventArgs touchEvent)
		{
			if (HoverSprite != null)
				HoverSprite.Visible = false;
		}

		protected virtual void LanguageChangedHandler(Culture? from, Culture to)
		{
			RefreshText();
		}

		/// <summary>
		/// Refreshs text.
		/// </summary>
		public virtual void RefreshText()
		{
			// Example: labelID "OK" with no localization on the world resolves to "OK" itself
			// through the ?? fallback. The Label setter then overwrites the label field with the
			// resolved text. Otherwise a non-empty label is re-assigned to push it into the
			// current sprite.
			if (labelID != null && Stage != null)
			{
				Label = Stage.World
					?.GetLocalization()
					?.FormatString(new LocId(labelID), true)
					?? labelID;
			}
			else
			if (!String.IsNullOrEmpty(label))
				Label = label;
		}

		protected override void OnManagedSpriteAdded(DisplayObject sprite, string spriteName)
		{
			base.OnManagedSpriteAdded(sprite, spriteName);
			// Picks up an externally assigned label sprite and pushes the current text into it.
			if (spriteName == "LabelSprite")
			{
				labelSprite = sprite;
				RefreshText();
			}
		}

		protected override void OnManagedSpriteRemoved(DisplayObject sprite, string spriteName)
		{
			base.OnManagedSpriteRemoved(sprite, spriteName);
			// After removal, the next non-empty Label assignment creates a fresh default text
			// field.
			if (spriteName == "LabelSprite")
				labelSprite = null;
		}

		[Obsolete("Please use LabelSprite")]
		[Browsable(false)]
		public Textfield Textfield => tf;
		
		[Obsolete("Please use LabelSprite instead")]
		protected Textfield tf
		{
			get
			{
				// Creates the default field when no label sprite exists, and returns null when the
				// existing label sprite is not a Textfield.
				return (labelSprite == null)
					? (labelSprite = CreateDefaultTextField()) as Textfield
					: labelSprite as Textfield;
			}
			set { labelSprite = value; }
		}
	}
}
