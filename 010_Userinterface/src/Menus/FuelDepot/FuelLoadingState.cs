/*
 * Shows or hides a loading indicator whose wheel icon spins while the container is visible.
 */
using Ixtarex.Aspects;

using System;
using System.Runtime.CompilerServices;

using UserInterface.Controls;

using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.VFX;

namespace UserInterface.Menus.FuelDepot
{
    public class FuelLoadingState : ContainerControl
    {
        /// <summary>
        /// Added to the icon's Z rotation once per Advance call, so the spin speed follows the
        /// frame rate, not elapsed time.
        /// </summary>
        private const float _rotationSpeed = 4;
        private BitmapBase _wheelIco    { get => GetChildByName("IcoLoading") as BitmapBase; }

        public FuelLoadingState() { }

        public override void Show()
        {
            base.Show();
            Visible = true;
            // Turning NeedsAdvance on or off starts or stops the per-frame Advance calls that
            // drive the spin.
            NeedsAdvance = true;
        }

        public override void Hide()
        {
            base.Hide();
            Visible = false;
            NeedsAdvance = false;
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            _wheelIco.RotationZ += _rotationSpeed;
        }
    }
}
