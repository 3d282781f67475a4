/*
 * Collects the lines of every subtitle that is active in one update pass and shows them in a
 * single text field, joined by newlines. The field is bottom-aligned, centered and yellow.
 * Handlers that draw through display objects expose them through GetDisplayObjects, so that a
 * video can add them as its children.
 */
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

namespace Ixtarex.Engine.UI.Flash.Media {
	public abstract class FlashSubtitleHandler : SubtitleHandler {
		public abstract IEnumerable<DisplayObject> GetDisplayObjects();
	}
	
	public class DefaultSubtitleHandler : FlashSubtitleHandler {
		readonly Textfield textfield;
		readonly List<string> lineCache;
		bool enabled = true;

		public DefaultSubtitleHandler() {
			lineCache = new List<string>();
			textfield = new Textfield() {
				Multiline = true,
				VAlign = TextFormatVAlign.Bottom,
				Align = TextFormatAlign.Center,
				TextColor32 = Color32.Yellow,
				Visible = false,
			};
		}

		public Textfield Tf {
			get {
				return textfield;
			}
		}

		public override void BeginUpdate(long timestampMS) {
			lineCache.Clear();
		}

		public override void Update(IEnumerable<SubtitleEvent> currentSubtitles, string sourceID) {
			foreach ( var sub in currentSubtitles ) {
				lineCache.AddRange(sub.Lines);
			}
		}

		public override void  EndUpdate() {
			// The field is hidden when the handler is disabled or when no source reported a line
			// in this pass, so a subtitle disappears in the pass after its last line.
			if ( enabled && lineCache.Count > 0 ) {
				textfield.Visible = true;
				textfield.HtmlText = string.Join("\n", lineCache);
			} else {
				textfield.Visible = false;
			}
		}

		public override IEnumerable<DisplayObject> GetDisplayObjects() {
			return new List<DisplayObject> { textfield };
		}

		public override bool Enabled {
			get { return enabled; }
			// Clears the text and sets visibility at once, without waiting for the next EndUpdate.
			set { 
				textfield.HtmlText = "";
				enabled = value;
				textfield.Visible = value;
			}
		}
	}
}
