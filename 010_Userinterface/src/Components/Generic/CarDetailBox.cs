/*
 * Builds a half-transparent car summary panel: a car class heading, four stat entries in two
 * columns and a showroom button. Nothing is created in the constructor; the children are built
 * only once the panel is added to the stage, because their sizes come from LocalViewport.
 * Positions are applied separately by SetData, so SetData must run after the panel is on the
 * stage, or the fields it moves are still null.
 */
using Game.Data.Cars;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Components.Generic
{
    public class CarDetailBox : Sprite
    {
        /// <summary>
        /// Invisible 200-tall rectangle spanning the viewport width; its width also sets the width
        /// of both class text fields.
        /// </summary>
        public Sprite bounds;
        public FancyButton btn_showroom;

        Sprite mc_bg;
        TextBase tf_car_class_label;
        TextBase tf_car_class_value;

        CarStatsEntry tf_top_speed_label;
        CarStatsEntry tf_top_acceleration_label;
        CarStatsEntry tf_top_cornering_label;
        CarStatsEntry tf_top_grip_label;

        public CarDetailBox()
        {
            AddedToStage += Init;
        }

        /// <summary>
        /// Runs once: removing the handler first keeps a later re-add to the stage from building a
        /// second set of children.
        /// </summary>
        private void Init(object sender, System.EventArgs e)
        {
            AddedToStage -= Init;
            ElementsSetup();
        }

        private void ElementsSetup()
        {
            // Read once so the bounds and the background get the same width.
            Ixtarex.Engine.UI.Flash.Geom.Rectangle localViewport = LocalViewport;

            bounds = new Sprite();
            bounds.Graphics.BeginFill(0xff0000);
            bounds.Graphics.DrawRect(0, 0, localViewport.Width, 200);
            bounds.Graphics.EndFill();
            bounds.Visible = false;
            AddChild(bounds);

            mc_bg = new Sprite();
            mc_bg.Graphics.BeginFill(0x000000);
            mc_bg.Graphics.DrawRect(0, 0, localViewport.Width, 200);
            mc_bg.Graphics.EndFill();

            mc_bg.Alpha = 0.5f;
            AddChild(mc_bg);

            tf_car_class_label = new TextBase();
            tf_car_class_label.Name = "tf_car_class_label";
            tf_car_class_label.Width = bounds.Width;
            tf_car_class_label.Align = TextFormatAlign.Left;
            tf_car_class_label.FontSize = 35;
            tf_car_class_label.Text = "//Car class";
            tf_car_class_label.TextColor = 0x32D3FF;
            AddChild(tf_car_class_label);

            tf_car_class_value = new TextBase();
            tf_car_class_value.Name = "tf_car_class_value";
            tf_car_class_value.Width = bounds.Width;
            tf_car_class_value.Align = TextFormatAlign.Left;
            tf_car_class_value.FontSize = 75;
            tf_car_class_value.Text = "SPORT";
            tf_car_class_value.TextColor = 0xffffff;
            AddChild(tf_car_class_value);

            tf_top_speed_label = new CarStatsEntry(400, 75);
            AddChild(tf_top_speed_label);
            tf_top_speed_label.tf_label.Text = "//Top speed";

            tf_top_acceleration_label = new CarStatsEntry(400, 75);
            AddChild(tf_top_acceleration_label);
            tf_top_acceleration_label.tf_label.Text = "//Acceleration";

            tf_top_cornering_label = new CarStatsEntry(400, 75);
            AddChild(tf_top_cornering_label);
            tf_top_cornering_label.tf_label.Text = "//Cornering";

            tf_top_grip_label = new CarStatsEntry(400, 75);
            AddChild(tf_top_grip_label);
            tf_top_grip_label.tf_label.Text = "//Grip";

            btn_showroom = MenuUtils.CreateBitmapButton(400, 200, common.bluebutton, "//VISIT SHOWROOM");
            btn_showroom.Name = "btn_showroom";
            AddChild(btn_showroom);
        }

        /// <summary>
        /// Lays the stats out in two columns starting at X 350. Acceleration sits under top speed,
        /// and the cornering/grip column starts 100 past the first column's right edge, so if the
        /// entry's bounds are 400 wide it lands at 350 + 400 + 100 = 850.
        /// </summary>
        private void AlignAssets()
        {
            tf_car_class_label.Y = 15;
            tf_car_class_label.X = 75;

            tf_car_class_value.X = tf_car_class_label.X;
            // Placing the value below the label's rendered text height, rather than at a fixed
            // offset, keeps the two from overlapping if the label's font size changes.
            tf_car_class_value.Y = tf_car_class_label.Y + tf_car_class_label.TextHeight;

            tf_top_speed_label.X = 350;
            tf_top_speed_label.Y = 20;

            tf_top_acceleration_label.X = tf_top_speed_label.X;
            tf_top_acceleration_label.Y = tf_top_speed_label.Y + tf_top_speed_label.bounds.Height;

            tf_top_cornering_label.X = tf_top_acceleration_label.X + tf_top_acceleration_label.bounds.Width + 100;
            tf_top_cornering_label.Y = tf_top_speed_label.Y;

            tf_top_grip_label.X = tf_top_cornering_label.X;
            tf_top_grip_label.Y = tf_top_cornering_label.Y + tf_top_cornering_label.bounds.Height;

            // The button sits 25 in from the background's right edge and is centred vertically;
            // e.g. with a 200-tall background and an 80-tall anchor box, Y = (200 - 80) / 2 = 60.
            btn_showroom.X = mc_bg.X + mc_bg.Width - btn_showroom.AnchorBounds.Width - 25;
            btn_showroom.Y = mc_bg.Y + (mc_bg.Height - btn_showroom.AnchorBounds.Height) / 2;
        }

        /// <summary>
        /// Only re-applies the layout, so it depends on ElementsSetup having run, that is, on the
        /// panel already being on the stage.
        /// </summary>
        public void SetData(Car car)
        {
            AlignAssets();
        }
    }
}
