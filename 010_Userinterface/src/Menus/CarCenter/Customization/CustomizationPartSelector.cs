/*
 * Draws a marker for one car part: a blue bar, stem and anchor square, with the part's localized
 * name. Each frame it is moved to the screen projection of the part's 3D position. It is visible
 * only while the static debug flag is on, and it fades by how closely the camera's horizontal
 * facing matches the part's direction from the car center.
 */
using System;
using Game.Data.Cars;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Events;

namespace UserInterface.Menus.CarCenter.Customization
{
    class CustomizationPartSelector : Control
    {
        [Debug("Menus")]
        public static bool ShowCustommizationSelector { get; set; } = false;

        public CarCustomizationPart PartData { get; private set; }

        private Vector3 _targetOrientation3d;
        private Vector3 _targetPos3D;
        private Textfield _text;
        private Sprite _selector;

        public CustomizationPartSelector(Vector3 targetPos3d, Vector3 carCenterPos, CarCustomizationPart part)
        {
            _targetPos3D = targetPos3d;
            // Horizontal direction from the car center to the part, used later to fade the marker.
            _targetOrientation3d = _targetPos3D - carCenterPos;
            PartData = part;

            _selector = new Sprite();
            _selector.Graphics.BeginFill(Color32.Blue);
            // Shapes are relative to the origin, which Advance puts on the projected point: a
            // 440×50 bar at the top, a stem below it, and a 40×40 square on the point.
            _selector.Graphics.DrawRect(-220, -230, 440, 50);
            _selector.Graphics.DrawRect(-10, -180, 20, 160);
            _selector.Graphics.DrawRect(-20, -20, 40, 40);
            _selector.Graphics.EndFill();
            AddChild(_selector);

            _text = new Textfield();
            _text.Text = part.Name.LocString();
            _text.FontSize = 50;
            _text.Width = 400f;
            _text.Height = 50;
            _text.Align = TextFormatAlign.RIGHT;
            _text.VAlign = TextFormatVAlign.BOTTOM;
            _text.TextColor32 = Color32.Black;
            AddChild(_text);

            _text.Alpha = _selector.Alpha = 0;
            // Starts hidden. Advance keeps NeedsAdvance set so it is called every frame.
            NeedsAdvance = true;
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            NeedsAdvance = true;

            if (ShowCustommizationSelector)
            {

                Vector2 cameraZ = new Vector2(Stage.World.MainCamera.FrontVector.X, Stage.World.MainCamera.FrontVector.Z).GetNormalized();
                Vector2 targetZ = new Vector2(_targetOrientation3d.X, _targetOrientation3d.Z).GetNormalized();
                float alpha;
                // Dot product of normalized XZ vectors, doubled and clamped. Dot 0.5 or more gives
                // alpha 1, 0.25 gives 0.5, and perpendicular or opposite gives 0.
                _text.Alpha = _selector.Alpha = alpha = GameMath.Clamp01(targetZ.Dot(cameraZ) * 2);

                Vector2 targetPt = Stage.World.MainCamera.WorldToScreen(_targetPos3D, Stage.LocalViewportSize);
                _selector.X = targetPt.X;
                _selector.Y = targetPt.Y;

                // The 400-wide text is offset by -200 and -230, placing it inside the bar spanning
                // x -220..220 and y -230..-180.
                _text.X = _selector.X - 200;
                _text.Y = _selector.Y - 230;

                _selector.MouseEnabled = _text.MouseEnabled = true;
            }
            else
            {
                _selector.MouseEnabled = _text.MouseEnabled = false;
                _text.Alpha = _selector.Alpha = 0;
            }
        }
    }
}
