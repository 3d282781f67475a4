/*
 * Shows one token's production wheel icon with a tooltip inside a container control. SetContent
 * only stores the token, and the icon and tooltip are set when the control is added to the stage,
 * so SetContent has to be called before it is added. On its first removal from the stage the
 * control detaches both of its stage handlers, so a later re-add does not refresh the icon.
 */
using System;
using Game.Data;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Managers;

namespace UserInterface.Popups.PremiumPassesOfferPopup.component
{
    [Ixtarex.Engine.UI.Flash.Display.UIAsset("Menus/UITemplates/popup/crm/token_Img_tooltip.ui")]
    [Ixtarex.Engine.UI.Flash.Display.UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Popups\\PremiumPassesOfferPopup\\component\\TokenImgWithTooltip.cs", "", 12)]
    public class TokenImgWithTooltip : ContainerControl
    {
        private Token           _data;
        private BitmapBase      TokenImg;
        private ToolTipHitZone  ToolTipHitZone;

        public TokenImgWithTooltip ()
        {
            Init ();
            AddedToStage += OnAddedToStage;
            RemovedFromStage += OnDestroy;

        }

        private void Init ()
        {
        }

        /// <summary>
        /// With no token set, the icon and tooltip are left as they are.
        /// </summary>
        private void OnAddedToStage (object sender, EventArgs e)
        {
            if (_data != null)
            {
                TokenImg.Img = _data.ProductionWheelIcon;
            
                ToolTipHitZone.TooltipData = new TokenToolTipData(_data);
            }
        }

        /// <summary>
        /// Unsubscribing both handlers here makes the first removal final for these stage events.
        /// </summary>
        private void OnDestroy (object sender, EventArgs e)
        {
            AddedToStage -= OnAddedToStage;
            RemovedFromStage -= OnDestroy;
        }

        /// <summary>
        /// Only stores the token; it takes effect on the next add to the stage.
        /// </summary>
        public void SetContent(Token token)
        {
            _data = token;
        }

        private void InitializeEvents ()
        {
        }
    }
}
