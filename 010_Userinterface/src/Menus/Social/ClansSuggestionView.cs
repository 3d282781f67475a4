/*
 * Builds a tinted panel with a bottom gradient. When given a social component for a player with no
 * clan, it fetches suggested clans and keeps only those with free places. Advance asks for an
 * update on every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Layout;
using Game.Social;
using UserInterface.Assets;
using Ixtarex.Engine.UI.Controls;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using Game.Utils;

namespace UserInterface.Menus.Social
{
    class ClansSuggestionView : Control
    {
        GameSocialComponent _social;

        public ClansSuggestionView(float width, float height)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);

            NineSliceSprite panel = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg, width, height);
            Colorize.Tint(panel, 0x04161D, 100);
            AddChild(panel);

            BitmapBase topGradient = new BitmapBase(Assets.common.bottom_gradient);
            Colorize.Tint(topGradient, 0x04161D, 100);
            topGradient.Alpha = 0.7f;
            topGradient.Width = width;
            topGradient.Height = 100;
            topGradient.Y = height - 98;
            topGradient.MouseEnabled = topGradient.MouseChildren = false;
            AddChild(topGradient);
        }

        public void SetContent(GameSocialComponent socialCmp)
        {
            _social = socialCmp;

            // Suggestions are fetched only when the social component exists and the player has no
            // clan.
            if (_social != null && _social.PlayerClan == null)
            {
                RefreshClans();
            }
        }
        private async void RefreshClans()
        {
            // A fixed language code is passed to the suggestion query.
            string userLanguage = "en";
            List<Clan> clans = await _social.GetSuggestedClans(userLanguage);
            // Full clans are skipped: a clan with 50 of 50 members is dropped, while 49 of 50
            // passes.
            foreach (Clan clan in clans.Where(c => c.MemberCount < c.MemberLimit))
            {
            }
        }
        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            // NeedsAdvance is set again after each frame, so Advance keeps being called.
            NeedsAdvance = true;
        }
    }
}
