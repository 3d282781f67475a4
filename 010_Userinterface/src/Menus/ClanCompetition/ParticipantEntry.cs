/*
 * Shows one row of a clan competition standings list: a nine-slice background with the
 * participant's name, score and task progress laid over it. The constructor builds and positions
 * the three text fields once. Assigning VO stores the data and refreshes the tint and texts in the
 * same step, so rows can be reused by assigning a new VO.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Bridges.ClanCompetition;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Menus.ClanCompetition {
    public class ParticipantEntry : Sprite {

		/// <summary>
		/// Sized 650 by 50; each text field takes its width from this, so the background must be
		/// built before them.
		/// </summary>
		private NineSliceSprite _background;
		[Fast] private TextBase tf_name;
		[Fast] private TextBase tf_points;
		[Fast] private TextBase tf_progress;

        [Fast] private ParticipantVO _vo;
        /// <summary>
        /// Every assignment redraws the row; nothing is drawn until VO is first set, since the
        /// constructor leaves the texts empty.
        /// </summary>
        public ParticipantVO VO {
            get { return _vo; }
            set {
                _vo = value;
                SetData();
            }
        }

        public ParticipantEntry() {
            Init();
        }

        private void Init() {
            _background = new NineSliceSprite("Menus/assets/png/" + Assets.notification.cartouche, 650, 50);
            _background.Name = "_background";
            AddChild(_background);

            tf_name = new TextBase {
                Name = "tf_name",
                FontName = "rajdhani_semibold",
                FontSize = 30,
                TextColor = 0xEAECF6,
                Width = _background.Width,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Center
            };
            AddChild(tf_name);

            tf_points = new TextBase {
                Name = "tf_points",
                FontName = "rajdhani_semibold",
                FontSize = 30,
                TextColor = 0xEAECF6,
                Width = _background.Width,
                Align = TextFormatAlign.Right,
                VAlign = TextFormatVAlign.Center

            };
            AddChild(tf_points);

            tf_progress = new TextBase {
                Name = "tf_progress",
                FontName = "rajdhani_semibold",
                FontSize = 30,
                Width = _background.Width,
                Align = TextFormatAlign.Right,
                VAlign = TextFormatVAlign.Center
            };
            AddChild(tf_progress);

            AlignAssets();
            
        }

        private void AlignAssets() {
            // All three fields span the full background width. Progress sits at the right edge;
            // the score is shifted left by the name indent so the two do not overlap.
            tf_progress.X = 0;
            tf_progress.Y = 0;

            // The name is indented 70 from the left edge, and tf_points below reuses this value,
            // so changing it moves both fields.
            tf_name.X = 70;
            tf_name.Y = 0;

            // With full-width right-aligned text, X = -70 makes the score end 70 left of the
            // progress text's right edge.
            tf_points.X = -tf_name.X;
            tf_points.Y = 0;
            
        }

        /// <summary>
        /// Reads VO with no null check, so VO must hold a participant before this runs.
        /// </summary>
        private void SetData() {
            // Order sets priority: the local player is green even when at the task limit; others
            // at or over the limit (e.g. 5/5 or 6/5) are yellow; the rest are white.
            if (VO.IsMe) {
                Colorize.Tint(_background, 0x00FF00, 0.2f);
            }
            else if (VO.TaskCount >= VO.TaskLimit) {
                Colorize.Tint(_background, 0xFFFF00, 0.2f);
            }
            else {
                Colorize.Tint(_background, 0xFFFFFF, 0.2f);
            }
            tf_points.Text =  string.Format("{0}",VO.Score);
            // A null name shows as empty text.
            tf_name.Text = VO.Name ?? "";
            tf_progress.Text = $"{VO.TaskCount}/{VO.TaskLimit}";
        }
    }
}
