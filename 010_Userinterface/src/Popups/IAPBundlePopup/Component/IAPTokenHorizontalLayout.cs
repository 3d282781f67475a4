/*
 * Holds one row of token views and lays the row out again whenever a child is added or removed or
 * the container is resized. The constructor subscribes the child-change and stage-removal
 * handlers, and Destroy unsubscribes all three once the control leaves the stage.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;

namespace UserInterface.Popups.IAPBundlePopup.Component
{
    [UIDesignerAttribute("D:\\projects\\grease\\local_game\\UserInterface\\Popups\\IAPBundlePopup\\Component\\IAPTokenHorizontalLayout.cs", "", 10)]
    [UIAssetAttribute("Menus/UITemplates/iap/iap_token_horizontal_layout.ui")]
    public class IAPTokenHorizontalLayout : IAPResizableContainer
    {
        #region Fields

        public HorizontalLayout TokenLayout = new HorizontalLayout();
        #endregion
        #region Constructor

        public IAPTokenHorizontalLayout()
        {
            ChildAdded += RefreshLayout;
            ChildRemoved += RefreshLayout;
            RemovedFromStage += Destroy;
        }

        /// <summary>
        /// Once this runs, adding or removing children no longer triggers RefreshLayout.
        /// </summary>
        void Destroy(object sender, EventArgs e)
        {
            RemovedFromStage -= Destroy;
            ChildAdded -= RefreshLayout;
            ChildRemoved -= RefreshLayout;
        }

        #endregion

        #region UIMethods

        /// <summary>
        /// Re-runs the TokenLayout field's layout rather than this control's own UpdateLayout.
        /// </summary>
        void RefreshLayout(DisplayObjectContainer sender, DisplayListEventArgs eventArgs)
        {
            TokenLayout.UpdateLayout();
        }

        protected override void Resize(float width, float height)
        {
            base.Resize(width, height);
            UpdateLayout();
        }

        private void InitializeEvents()
        {
        }

        #endregion
    }
}
