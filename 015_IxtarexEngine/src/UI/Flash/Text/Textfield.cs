/*
 * A text field display object that keeps its source settings in mutableData and its laid-out
 * results in metrics, with the drawing done by a NativeTextfield. Each format and option setter
 * writes to mutableData and calls FormatText only when the value really changes. Text, the line
 * and character metrics, and the text size are read back from metrics. The constructor seeds the
 * data and wires touch and focus handlers. A tap on an Input field gives it focus and starts
 * forwarding native content changes as TextChanged. A tap on any other field looks up a hyperlink
 * under the touch point.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Logs;
using Ixtarex.Util;

namespace Ixtarex.Engine.UI.Flash.Text
{
	[TypeConverter(typeof(ExpandableObjectConverter))]
	[UIControl("TextField")]
	public partial class Textfield : InteractiveObject
	{
		[Category("TextFormat")]
		public Color32 TextColor32
		{
			get
			{
				return mutableData.color;
			}
			set
			{
				if (!mutableData.color.Equals(value))
				{
					mutableData.color = value;

					FormatText();
				}
			}
		}

		/// <summary>
		/// Alpha is forced to 0xff both ways. Setting 0x00FF0000 stores 0xFFFF0000, and a
		/// TextColor32 with lower alpha still reads back here with alpha 0xff.
		/// </summary>
		[Category("TextFormat")]
		public uint TextColor
		{
			get 
			{
                return 0xff000000 | mutableData.color.ToARGB(); 
			}
			set 
			{
                Color32 color = Color32.FromARGB(0xff000000 | value);

                if (!mutableData.color.Equals(color))
                {
                    mutableData.color = color;

                    FormatText();
                }
			}
		}

		[Category("TextFormat")]
		public string FontName
		{
			get 
			{ 
				return mutableData.font; 
			}
			set 
			{
				if (mutableData.font != value)
				{
					mutableData.font = value;

					FormatText();
				}
			}
		}

		[Category("TextFormat")]
		public int FontSize
		{
			get 
			{
                return mutableData.fontSize; 
			}
			set 
			{
                // The clamp runs before the comparison. Setting 500 stores 300, and a later 500
                // while already 300 does not reformat.
                value = GameMath.Clamp(value, 0, 300);

				if (mutableData.fontSize != value)
				{
					mutableData.fontSize = value;

					FormatText();
				}
			}
		}

		[Category("TextFormat")]
		[ForceEnumList(ForceEnumListAttribute.ViewTypes.Radio)]
		public TextFormatAlign Align
		{
			get 
			{ 
				return mutableData.align; 
			}
			set
            {
                if (mutableData.align != value) 
				{
					mutableData.align = value;

					FormatText();
				}
			}
		}

		[Category("TextFormat")]
		[ForceEnumList(ForceEnumListAttribute.ViewTypes.Radio)]
		public TextFormatVAlign VAlign
		{
			get 
			{ 
				return mutableData.valign; 
			}
			set 
			{
                if (mutableData.valign != value) 
				{
					mutableData.valign = value;

					FormatText();
				}
			}
		}

		[Category("TextFormat")]
		public int Leading
		{
			get 
			{
                // The stored value is cast to int for both reading and comparing. If it holds 2.7,
                // it reads as 2, and setting 2 leaves it unchanged with no reformat.
                return (int)mutableData.leading; 
			}
			set 
			{
                if ((int)mutableData.leading != value) 
				{
					mutableData.leading = value;
				
					FormatText();
				}
			}
		}

		[Category("TextFormat")]
		public int LetterSpacing
		{
			get 
			{ 
				// The comparison uses the same int truncation as Leading.
				return (int)mutableData.letterSpacing; 
			}
			set 
			{
                if ((int)mutableData.letterSpacing != value) 
				{
					mutableData.letterSpacing = value;

					FormatText();
				}
			}
		}


		[Category("TextOptions")]
		public bool DisplayAsPassword
		{
			get 
			{ 
				return mutableData.password; 
			}
			set 
			{
                if (mutableData.password != value) 
				{
					mutableData.password = value;

					FormatText();
				}
			}
		}

		[Category("TextOptions")]
		public bool Multiline
		{
			get 
			{ 
				return mutableData.multiline; 
			}
			set 
			{
                if (mutableData.multiline != value) 
				{
					mutableData.multiline = value;

					FormatText();
				}
			}
		}

		[Category("TextOptions")]
		public bool WordWrap
		{
			get 
			{ 
				return mutableData.wordWrap; 
			}
			set 
			{
                if (mutableData.wordWrap != value) 
				{
					mutableData.wordWrap = value;

					FormatText();
				}
			}
		}

		[Category("TextOptions")]
		[ForceEnumList(ForceEnumListAttribute.ViewTypes.Radio)]
		public AntiSpillType AntiSpillType { get; set; }

		[Category("TextOptions")]
		public string Restrict
		{
			get 
			{ 
				return mutableData.restrictPattern; 
			}
			set 
			{
                if (mutableData.restrictPattern != value) 
				{
					mutableData.restrictPattern = value;

					FormatText();
				}
			}
		}

		[Category("TextOptions")]
		public int MaxChars
		{
			get 
			{ 
				return mutableData.maxLength; 
			}
			set 
			{
                if (mutableData.maxLength != value) 
				{
					mutableData.maxLength = value;

					FormatText();
				}
			}
		}

		[Category("TextOptions")]
		public int MaxLines
		{
			get 
			{ 
				return mutableData.maxLines; 
			}
			set 
			{
                if (mutableData.maxLines != value) 
				{
					mutableData.maxLines = value;

					FormatText();
				}
			}
		}

		[Category("TextOptions")]
		[ForceEnumList(ForceEnumListAttribute.ViewTypes.Radio)]
		public GridFitType GridFitType
		{
			get 
			{ 
				return mutableData.gridFitType; 
			}
			set 
			{
                if (mutableData.gridFitType != value) 
				{
					mutableData.gridFitType = value;

					FormatText();
				}
			}
		}

		[Category("TextOptions")]
		[ForceEnumList(ForceEnumListAttribute.ViewTypes.Radio)]
		public TextfieldType TextfieldType
		{
			get 
			{
                // Only the readOnly flag is stored. The getter can return only Dynamic or Input,
                // and any value other than Dynamic sets the field editable.
                return mutableData.readOnly ? TextfieldType.Dynamic : TextfieldType.Input; 
			}
            set 
			{
				bool readOnly = (value == TextfieldType.Dynamic);

                if (mutableData.readOnly != readOnly) 
				{
					mutableData.readOnly = readOnly;

					FormatText();
				}
			}
		}

		// StyleSheet
		public StyleSheet StyleSheet
		{
			get 
			{ 
				return styleSheet; 
			}
			// There is no equality check, so every assignment resends the style. A null value is
			// stored but leaves the native style untouched. No reformat is triggered.
			set 
			{
				styleSheet = value;

				UpdateStyleSheet();
			}
		}

		[Browsable(false)]
		public TextFormat TextFormat
		{
			get 
			{
                return GetTextFormat(); 
			}
			set 
			{
                SetTextFormat(value); 
			}
		}

		public string HtmlText
		{
			get 
			{ 
				return mutableData.text; 
			}
			// The string is stored as HTML source. If it equals the current text, nothing runs and
			// isHtml keeps its previous value.
			set 
			{
                if (mutableData.text != value) 
				{
					mutableData.text = value;
					mutableData.isHtml = true;

					FormatText();
				}
			}
		}

		[DefaultValue("Text")]
		public virtual string Text
		{
			// Returns the laid-out text held in metrics, not the source string the setter writes
			// to mutableData.
			get 
			{ 
				return metrics.text; 
			}
			set 
			{
                if (mutableData.text != value) 
				{
					mutableData.text = value;
					mutableData.isHtml = false;

					FormatText();
				}
			}
		}

		[Category("TextMetrics")]
		public int Length
		{
			get 
			{ 
				return Text.Length; 
			}
		}

		[Category("TextMetrics")]
		public int NumLines
		{
			get 
			{ 
				return metrics.lineCount; 
			}
		}

		[Category("TextMetrics")]
		public int TextWidth
		{
			get 
			{ 
				return metrics.width; 
			}
		}

		[Category("TextMetrics")]
		public int TextHeight
		{
			get 
			{ 
				return metrics.height; 
			}
		}

		[Browsable(false)]
		public override float Width
		{
			get 
			{ 
				return mutableData.width; 
			}
			set 
			{	
                if (mutableData.width != value) 
				{ 
					mutableData.width = value; 

					FormatText();
				}
			}
		}

		[Browsable(false)]
		public override float Height
		{
			// Backed by its own height field, not mutableData.height. An explicit set writes both
			// and turns off autoHeight.
			get 
			{
                return height; 
			}
			set
            {
                if (height != value || mutableData.height != value) 
				{
					height = mutableData.height = value;
					autoHeight = false;

					FormatText();
				}
			}
		}


		[Category("Filters")]
		[Browsable(false)]
		[AllowNull(false)]
		public override Filter[] Filters
		{
			get 
            {
                // The getter returns a copy, so editing the returned array does not change the
                // applied filters. Use InnerPropertyChanged or reassign to push edits.
                return (Filter[])filters.Clone();
			}
			set 
			{
				// The value must not be null, because Clone is called on it directly. The native
				// filter list is cleared and rebuilt in the order of the array.
				filters = (Filter[])value.Clone();

				nativeTextfield.RemoveFilters();
				unsafe
				{
					foreach (Filter filter in filters)
					{
						byte[] raw = filter.ToByteArray();
						BlurFilter blurFilter = filter as BlurFilter;
						// Filters other than BlurFilter pass a null array, and fixed over a null
						// array yields a null pointer.
						byte[] blurParams = blurFilter == null ? null : blurFilter.BlurParamsToByteArray();

						// The byte buffers stay pinned only for the duration of the AddFilter
						// call.
						fixed (byte* p = raw)
						{
							fixed (byte* pBlurParams = blurParams)
							{
                                nativeTextfield.AddFilter((IntPtr)p, (IntPtr)pBlurParams, (int)filter.ID);
							}
						}
					}
				}

				FormatText();
			}
		}

        [Category("TextMetrics")]
        public TextLineMetrics[] LineMetrics
        {
            get
            {
                return GetLineMetrics();
            }
        }

        [Category("TextMetrics")]
        public Rectangle[] CharBoundaries
        {
            get
            {
                return GetCharBoundaries();
            }
        }


		/// <summary>
		/// Results of the last layout: displayed text, line count and text size.
		/// </summary>
		private TextfieldMetrics metrics;
		/// <summary>
		/// Source settings that every format and option setter writes to. When a definition is
		/// given, it is taken from that definition's Data.
		/// </summary>
		private EditTextDefinitionData mutableData;
        protected NativeTextfield nativeTextfield;
        /// <summary>
        /// Set only for Input fields while focused; it gates NativeTextfieldContentChanged.
        /// </summary>
        private bool hasFocus;
		private float height;
		/// <summary>
		/// True only for a field built without a definition, whose height starts at 1; any Height
		/// assignment clears it.
		/// </summary>
		private bool autoHeight;
		private StyleSheet styleSheet;


        public delegate void TextChangedDelegate(object sender, EventArgs args);
		public event TextChangedDelegate TextChanged;

        public delegate void HyperlinkDelegate(object sender, HyperlinkEventArgs args);
		public event HyperlinkDelegate Hyperlink;
		
		
		
		[ForceEnumList(ForceEnumListAttribute.ViewTypes.Radio)]
		public NativeTextfield.SoftKeyboardType KeyboardType
		{
			get
			{
				// Falls back to Default once the native object is gone, for example after Dispose.
				if (nativeTextfield != null)
					return nativeTextfield.KeyboardType;
				return NativeTextfield.SoftKeyboardType.Default;
			}
			set
			{
				nativeTextfield.KeyboardType = value;
			}
		}

        public Textfield() : this(null)
        {

        }

        public Textfield(EditTextDefinition textDef)
        {
            // Must be assigned before InitData, which reads it to choose between definition data
            // and defaults.
            TextDefinition = textDef;
            InitData();

            // ActivateHandler returns early for non-Input fields and TouchTapHandler acts only on
            // them. So each tap is handled by exactly one of the two.
            TouchTap += new TouchEventHandler(ActivateHandler);

            FocusOut += new FocusEventHandler(DeactivateHandler);

            TouchTap += new TouchEventHandler(TouchTapHandler);
			
			AddedToStage += Textfield_AddedToStage;
        }

		private void Textfield_AddedToStage(object sender, EventArgs e)
		{
			// Embedded movie clips get the stage only once this field has been added to one.
			nativeTextfield.EmbeddedMovieClips.SetStage(Stage);
		}

        private TextFormat GetTextFormat()
		{
            // Builds a fresh snapshot each call, so changing the returned object does not affect
            // the field until it is assigned back.
            TextFormat tf = new TextFormat();
            tf.FontName = FontName;
            tf.FontSize = FontSize;
            tf.Align = Align;
            tf.Valign = VAlign;
            tf.Color32 = TextColor32;
            tf.Leading = Leading;
            tf.LetterSpacing = LetterSpacing;

            return tf;
		}

        private void SetTextFormat(TextFormat tf)
        {
            // All seven fields are written directly, and the text is formatted once at the end
            // instead of once per changed property.
            mutableData.font = tf.FontName;
            mutableData.fontSize = tf.FontSize;
            mutableData.align = tf.Align;
            mutableData.valign = tf.Valign;
            mutableData.color = tf.Color32;
            mutableData.leading = tf.Leading;
            mutableData.letterSpacing = tf.LetterSpacing;

            FormatText();
        }

        private EditTextDefinition TextDefinition { get; set; }

		public Rectangle Bounds
		{
			get
			{
				return new Rectangle(mutableData.x, mutableData.y, mutableData.width, height);
			}
		}

		private void InitData()
		{
			// The native object is registered with the engine so it maps back to this field.
			// Dispose later releases it through the same engine.
			nativeTextfield = new NativeTextfield();
			FlashEngine.Instance.RegisterNativeObject(nativeTextfield, this);
			if (TextDefinition != null)
			{
                mutableData = TextDefinition.Data;

				height = mutableData.height;
				autoHeight = false;
			}
            else
            {
                mutableData = new EditTextDefinitionData();
                // Defaults for a field with no definition: read-only (Dynamic), size 16, black,
                // empty text, 100 wide and 1 high with auto height.
                mutableData.readOnly = true;
                mutableData.fontSize = 16;
                mutableData.color = Color32.Black;
                mutableData.text = "";
                mutableData.width = 100;
                mutableData.height = 1;

                height = mutableData.height;
                autoHeight = true;
            }

			// Lays out the text once, so metrics are filled before any getter reads them.
			FormatText();
		}

		private void UpdateStyleSheet()
		{
            if (styleSheet != null)
                nativeTextfield.SetStyleSheet(styleSheet.ToCSS());
		}

		public void ForceUpdateMetrics()
		{
			// Public entry point for recomputing metrics on demand.
			UpdateMetrics();
		}

		private TextLineMetrics[] GetLineMetrics()
		{
			// Builds one entry per laid-out line, rebuilding the array on every LineMetrics read.
			TextLineMetrics[] textLineMetrics = new TextLineMetrics[metrics.lineCount];

			for (int i = 0; i < textLineMetrics.Length; i++)
			{
                textLineMetrics[i] = GetLineMetrics(i);
			}

			return textLineMetrics;
		}

		private Rectangle[] GetCharBoundaries()
		{
			// One rectangle per character of the laid-out text, not of the source string.
			Rectangle[] characterBounds = new Rectangle[metrics.text.Length];

			for (int i = 0; i < characterBounds.Length; i++)
			{
                characterBounds[i] = GetCharBoundaries(i);
			}

			return characterBounds;
		}


		internal override bool PreRender()
		{
            // An invisible field reports true without preloading anything.
            if (!Visible)
                return true;
			
			if (nativeTextfield.EmbeddedMovieClips.NumChildren > 0)
			{
				nativeTextfield.EmbeddedMovieClips.PreRender();
			}

			// Embedded clips are pre-rendered first, then the result of the glyph preload is
			// passed back.
			return nativeTextfield.PreloadGlyphs();
		}

		internal override void DoDisplay(IntPtr renderHandler, DisplayParams displayParams)
		{
            // When a callback list is present, the field is queued as a DisplayCallback with these
            // params and its embedded clips are displayed now. Otherwise it renders natively at
            // once with only the matrix and colour transform.
            if (displayParams.displayCallbackList != null)
            {
                displayParams.displayCallbackList.Add(new DisplayCallback(this, displayParams));
				
				if (nativeTextfield.EmbeddedMovieClips.NumChildren > 0)
				{
					nativeTextfield.EmbeddedMovieClips.DoDisplay(renderHandler, displayParams);
				}
            }
            else
            {
                RenderNativeData renderNativeData = new RenderNativeData();
                renderNativeData.matrix = displayParams.matrix;
                renderNativeData.colorTransform = displayParams.colorTransform;
                nativeTextfield.Render(renderHandler, renderNativeData);
            }
        }

		internal override DisplayObject GetTopMost(Vector2 localPos)
		{
            Rectangle myBounds = Bounds;
            // The far corner of the laid-out text is passed to Expand, so the hit test also covers
            // text that runs past the stored width or the 1-pixel auto height.
            myBounds.Expand (myBounds.X + TextWidth, myBounds.Y + TextHeight);
            if (myBounds.ContainsPoint(localPos))
				return this;

			return null;
		}

        public override Rectangle UpdateLocalBounds()
		{
			// Gives the same rectangle as Bounds.
			return new Rectangle(mutableData.x, mutableData.y, mutableData.width, height);
		}

        private void ActivateHandler(object sender, Event e)
        {
            if (TextfieldType != TextfieldType.Input)
            {
                return;
            }

            hasFocus = true;
            
            if (nativeTextfield != null)
            {
				nativeTextfield.SetFocus(true);
				// Removing before adding keeps repeated taps from subscribing the content handler
				// more than once.
				nativeTextfield.ContentChanged -= NativeTextfieldContentChanged;
				nativeTextfield.ContentChanged += NativeTextfieldContentChanged;

				// On Android, focus is also dropped when the soft keyboard hides; that handler
				// unsubscribes itself.
				if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
				{
					GameApplication.Instance.GetSystem<InputManager>().KeyboardWillHide += Textfield_KeyboardWillHide;
				}
			}
		}

        private void DeactivateHandler(object sender, Event e)
        {
            if (TextfieldType != TextfieldType.Input)
            {
                return;
            }

            // Clears focus and stops forwarding native content changes until the next tap.
            hasFocus = false;

            if (nativeTextfield != null)
            {
				nativeTextfield.SetFocus(false);
				nativeTextfield.ContentChanged -= NativeTextfieldContentChanged;
			}
        }

        private void TouchTapHandler(object sender, TouchEventArgs touchEvent)
        {
            if (TextfieldType != TextfieldType.Input)
            {
                // Local touch coordinates are looked up in the native layout; null means there is
                // no link at that point.
                string link = nativeTextfield.GetHyperlink(touchEvent.LocalPos.X, touchEvent.LocalPos.Y);

                if (link != null)
                {
                    Hyperlink?.Invoke(this, new HyperlinkEventArgs(link));
                }
            }
        }

        public override void Dispose()
        {
            // The base is disposed first. The native object is then released and nulled, so
            // handlers with null checks skip it afterwards.
            base.Dispose();

            if (nativeTextfield != null)
            {
                FlashEngine.Instance.DisposeNativeObject(nativeTextfield);
                nativeTextfield = null;
            }
        }

		internal override bool HandlesOwnFilters()
		{
			// Filters are applied by the native text field through AddFilter rather than by the
			// generic display path.
			return true;
		}

        public override void InnerPropertyChanged(object innerObject)
        {
            // Reassigning the getter's copy resends the whole filter list to the native object
            // after any single filter changes.
            if (innerObject is Filter)
                Filters = Filters; //force update
        }

        private void NativeTextfieldContentChanged(object sender, EventArgs e)
        {
            // Changes arriving while the field is unfocused are ignored.
            if (!hasFocus)
            {
                return;
            }

            // Metrics are updated before TextChanged is raised, so handlers already see the new
            // Text and sizes.
            UpdateMetrics();

            TextChanged?.Invoke(this, new EventArgs());

            // Once the keyboard is gone, stage focus is reset.
            if (!nativeTextfield.IsKeyboardVisible())
            {
                Stage.Component.Input.ResetFocus();
            }
        }

        private void Textfield_KeyboardWillHide(object sender, KeyboardEventArgs e)
        {
            try
            {
                InputManager inputManager = GameApplication.Instance?.GetSystem<InputManager>();

                if (inputManager != null)
                {
                    // Unsubscribes itself, so each subscription made by ActivateHandler fires
                    // once.
                    inputManager.KeyboardWillHide -= Textfield_KeyboardWillHide;

                    // ResetFocus is posted through the world's context instead of being called
                    // inline. Any missing link in the stage chain silently skips it.
                    Stage?.Component?.World?.Context?.Post(state =>
                    {
                        Stage?.Component?.Input?.ResetFocus();
                    }, null);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
