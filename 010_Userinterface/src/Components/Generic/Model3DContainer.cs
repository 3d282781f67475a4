/*
 * Shows a looping VFX loaded from ModelPath inside a WorldDisplay child, and keeps it tied to
 * stage membership. Each time the control is added, Init creates a new holder and loads the model.
 * Each removal runs Destroy, which unloads the model and disposes the holder. Setting ModelPath
 * swaps the model, but loading is skipped until AnchorBounds is valid.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.VFX;
using Ixtarex.Aspects;
using Ixtarex.Logs;
using UserInterface.Controls;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.Components.Generic
{
    public class Model3DContainer : ContainerControl
    {
        /// <summary>
        /// Empty until set, and this value is passed to LoadVFX as is.
        /// </summary>
        private string _modelPath = "";

        private WorldDisplay _vfxHolder;

        private VFX _vfx;

        public VFX Vfx => _vfx;

        public string ModelPath
        {
            get
            {
                return _modelPath;
            }

            set
            {
                _modelPath = value;
                RefreshModel();
            }
        }

        public Model3DContainer()
        {
            AddedToStage += Init;
            // Init removes and re-adds this handler, so this subscription never ends up registered
            // twice.
            RemovedFromStage += Destroy;
        }

        private void Init(object sender, System.EventArgs e)
        {
            _vfxHolder = new WorldDisplay();
            AddChild(_vfxHolder);

            // Removing before adding keeps a single subscription, so Destroy runs once per
            // removal.
            RemovedFromStage -= Destroy;
            RemovedFromStage += Destroy;

            RefreshModel();
        }

        private void Destroy(object sender, System.EventArgs e)
        {
            // Unsubscribes itself; Init subscribes it again each time the control is added to the
            // stage, so every removal releases the model and holder.
            RemovedFromStage -= Destroy;
            UnloadModel();

            if (_vfxHolder != null)
            {
                _vfxHolder.Dispose();
            }
        }

        private void RefreshModel()
        {
            if (!AnchorBounds.IsValid)
            {
                // Screen is not fully setup yet, nothing to do.
                return;
            }

            UnloadModel();

            // LoadVFX may return null, in which case nothing is added and _vfx stays null.
            _vfx = DisplayObjectExtensions.LoadVFX(this, _modelPath);

            if (_vfx != null)
            {
                _vfx.Loop = true;
                _vfxHolder.AddChild(_vfx);
            }
        }

        private void UnloadModel()
        {
            if (_vfx != null)
            {
                // The VFX is detached from the holder before unloading; clearing _vfx afterwards
                // makes later UnloadModel calls do nothing.
                _vfxHolder.RemoveChild(_vfx);
                this.UnloadVFX(ref _vfx);
                _vfx = null;
            }
        }
    }
}
