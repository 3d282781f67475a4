/*
 * Draws one row of the local player's task log: an icon, the task description, the points and a
 * success or failure label over a 650 by 50 background. The constructor builds and positions every
 * child once. Each assignment to Data refreshes the row from the given TaskVO, setting the image,
 * the texts and the result color. A row can be reused, because setting Data again overwrites every
 * displayed field.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Controls;

namespace UserInterface.Menus.CrewCompetition
{
    using UserInterface.Bridges.Market;

    using Ixtarex.Engine.UI.Sprites;

    [FastAccess]
    public class TaskLogEntry : Sprite
    {
        private NineSliceSprite mc_background;
        private BitmapBase mc_icon;
        private TextBase tf_description;
        private TextBase tf_points;
        private TextBase tf_result;

        private TaskVO _task = null;
        /// <summary>
        /// The setter calls SetData at once, so the value must be a non-null TaskVO; the getter
        /// returns the last one set.
        /// </summary>
        public TaskVO Data
        {
            set
            {
                this._task = value;
                SetData();
            }
            get
            {
                return this._task;
            }
        }

        public TaskLogEntry()
        {
            Init();
        }

        void Init()
        {
            // Created before the text fields because they take their 650 width from it.
            this.mc_background = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.notification.cartouche, 650, 50);
            this.mc_background.Name = "mc_background";
            AddChild(this.mc_background);
            mc_icon = new BitmapBase();
            mc_icon.Name = "mc_icon";
            AddChild(mc_icon);

            tf_description = new TextBase();
            tf_description.Name = "tf_description";
            AddChild(tf_description);
            tf_description.FontName = "rajdhani_semibold";
            tf_description.FontSize = 30;
            tf_description.TextColor = 0xEAECF6;
            // Every text field spans the full background width; only their alignment keeps them
            // apart.
            tf_description.Width = mc_background.Width;
            
            tf_description.Align = TextFormatAlign.Left;
            tf_description.VAlign = TextFormatVAlign.Middle;
            
            tf_points = new TextBase();
            tf_points.Name = "tf_points";
            AddChild(tf_points);
            tf_points.FontName = "rajdhani_semibold";
            tf_points.FontSize = 30;
            tf_points.TextColor = 0xEAECF6;
            tf_points.Width = mc_background.Width;
            
            tf_points.Align = TextFormatAlign.Center;
            tf_points.VAlign = TextFormatVAlign.Middle;
            
            tf_result = new TextBase();
            tf_result.Name = "tf_result";
            AddChild(tf_result);
            // No text color is set here because SetData chooses it from the task result.
            tf_result.FontName = "rajdhani_semibold";
            tf_result.FontSize = 30;
            
            tf_result.Width = mc_background.Width;
            

            tf_result.Align = TextFormatAlign.Right;
            tf_result.VAlign = TextFormatVAlign.Middle;
            
            AlignAssets();
        }

        void AlignAssets()
        {
            
            tf_result.X = 0;
            tf_result.Y = 0;

            // Starts at 70 to clear the 50-wide icon at X 0.
            tf_description.X = 70;
            tf_description.Y = 0;

            // Points and result both span the full width at X 0; points are centered and result is
            // right-aligned so they do not overlap.
            tf_points.X = 0;
            tf_points.Y = 0;
        }

        void SetData()
        {
            this.mc_icon.Img = _task.Image;
            // Runs after each image assignment, so every icon is forced to 50 by 50 at the row's
            // top-left, matching the background height.
            ScaleImage();
            // Completed tasks get one color and failed ones another, matching the SUCCESS or
            // FAILED text set below.
            this.tf_result.TextColor = _task.IsCompleted ? 0xFFDD76u : 0xFF0000u;
            // For example, 25 points show as "#25".
            this.tf_points.Text = $"#{_task.Points}";
            this.tf_description.Text = _task.Description;
            this.tf_result.Text = _task.IsCompleted ? "SUCCESS" : "FAILED";
        }

        void ScaleImage()
        {
            this.mc_icon.Width = 50;
            this.mc_icon.Height = 50;

            this.mc_icon.X = 0;
            this.mc_icon.Y = 0;
        }
    }
}
