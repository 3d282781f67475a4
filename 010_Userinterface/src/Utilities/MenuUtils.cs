/*
 * Static helpers for the menu layer, in four groups. The first group is debug toggles and
 * menu-stack actions that show or hide the HUD, race HUD and showcase modes. The second is factory
 * methods that build FancyButton, Toggle and ToggleSlider controls from nine-slice sprites,
 * bitmaps, labels and tints. The third is lookups that turn car classes, race modes, rarities,
 * currency amounts and tokens into asset paths, colours, tooltips and HTML image tags. The fourth
 * is redirect routines that pop the menu stack down to the HUD, record finder usage through
 * GameDDNAComponent, and then open a building, shop tab or dedicated menu. Most factories return a
 * control whose children are found later by Name, such as "Label", "icon", "border", "payAmount"
 * or "Old", so those names act as a contract with the calling menus.
 */
using Game;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using UserInterface.Menus.Inventory;
using UserInterface.Menus.HUD.Controls;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Gameplay.Utils;
using Game.Components.PlayerProfile;
using Game.Components.Settings;
using Game.Data.Cars;
using Game.Data.Generic;
using Game.Progression;
using Game.Utils;
using Game.Utils.Extensions;
using UserInterface.Components;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.Debug;
using UserInterface.Menus.HUD;
using UserInterface.Menus.KitchenSink;
using UserInterface.Menus.Newspaper;
using UserInterface.Menus.Orders.Boat;
using UserInterface.Menus.Orders.Truck;
using UserInterface.Menus.Racing.TrialsMenu;
using UserInterface.Menus.Garage;
using UserInterface.Menus.Shop;
using UserInterface.Menus.Social;
using UserInterface.Menus.SpecialEvents.Racing;
using UserInterface.Menus.WhatsNew;
using UserInterface.Popups;
using UserInterface.Popups.RaceTutorial;
using UserInterface.Widgets;
using UserInterface.Widgets.FullWidthMenu;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Game.Data.Misc;
using Game.Components.Gameplay.Buildings.Orders;
using Game.Data;
using UserInterface.Menus.CareerMenu;

namespace UserInterface.Utilities
{
    /// <summary>
    /// Every member shown is static and there is no instance state; the debug flags below are the
    /// only shared mutable state, and they persist for the whole process.
    /// </summary>
    class MenuUtils
    {
        #region dbg
        /// <summary>
        /// Starts false and is flipped by DbgToggleShowAdsButton; no method in this class reads it.
        /// </summary>
        public static bool s_dbgToggleShowAdsButton = false;
        /// <summary>
        /// Starts true and is flipped by DbgToggleVisualInCarUnlock.
        /// </summary>
        public static bool s_dbgToggleVisualInCarUnlock = true;

        /// <summary>
        /// The DebugAttribute properties default to false, and nothing in this class assigns them
        /// after start-up.
        /// </summary>
        [DebugAttribute("Menus")]
        public static bool s_dbgToggleQuickVideo { get; set; } = false;

        [DebugAttribute("Menus")]
        public static bool s_dbgToggleQuickFirstTimeCarPickup { get; set; } = false;

        [DebugAttribute("Menus")]
        public static bool s_dbgTogglePretendWeHaveAds { get; set; } = false;

        /// <summary>
        /// Records whether DbgToggleGaragePermaShowcase last switched the garage showcase on, so
        /// the next call applies the opposite.
        /// </summary>
        private static bool s_dbgToggleGaragePermaShowcase = false;

        /// <summary>
        /// Records whether DbgToggleCareerPermaShowcase last switched the career showcase on, so
        /// the next call applies the opposite.
        /// </summary>
        private static bool s_dbgToggleCareerPermaShowcase = false;

        /// <summary>
        /// True while the HUD is considered shown; starting at true makes the first
        /// DbgToggleHUDVisibility call hide it.
        /// </summary>
        private static bool s_dbgToggleHUDVisibilityIsOn = true;

        [DebugAttribute("Menus")]
        public static bool s_dbgShowObstructionInShop { get; set; } = false;

        /// <summary>
        /// When true, ToggleHideBubbleInHUD has hidden the root's LayerBackground; the layer's
        /// Visible is kept as the inverse of this flag.
        /// </summary>
        public static bool s_dbgHideBubbleInHUD = false;

        [DebugAttribute("Menus")]
        public static bool s_dbgToggleQuickLevelUp { get; set; } = false;

        /// <summary>
        /// When true, ToggleRecipeShowCase has hidden the RecipeSelector3d menu on the stack.
        /// </summary>
        public static bool s_dbgRecipeShowCase = false;
        /// <summary>
        /// Starts true, so the first DbgToggleRaceHUDVisibility call hides the racing HUD and the
        /// pause button.
        /// </summary>
        public static bool s_dbgToggleRaceHUDVisibilityIsOn = true;
        #endregion

        /// <summary>
        /// Scene path of the main camera component, passed to FindComponent by IsInMainTycoon and
        /// by the boat-orders branch of RedirectFromTask.
        /// </summary>
        public static String MainCameraPath
        {
            get
            {
                return "/Main Camera:Camera";
            }
        }
        /// <summary>
        /// Width is the smaller of the maximum menu width minus both horizontal margins and the
        /// safe-zone width; the margins are taken from the maximum only, not from the safe zone.
        /// Height is the safe-zone width times the ratio of the maximum menu height to the master
        /// config width, minus both vertical margins, then capped at the safe-zone height less the
        /// HUD top bar. For example, with a maximum width of 2000, hMargins of 50 and a safe zone
        /// 1920 wide, w = min(1900, 1920) = 1900.
        /// </summary>
        public static Vector2 GetMenuSize(Rectangle safeZone, float hMargins = 0, float vMargins = 0)
        {
            int maxWidth = GameOptionComponent.MaxMenuWidth;
            int maxHeight = GameOptionComponent.MaxMenuHeight;

            float w = Math.Min(maxWidth - (hMargins * 2), safeZone.Width);
            float h = safeZone.Width * (maxHeight / Config.Global.Master.Width) - (vMargins * 2);
            // The cap keeps the menu below the HUD top bar. The vertical margins are not
            // subtracted again here, so when the cap applies they have no effect.
            h = Math.Min(h, safeZone.Height - HUD.topBarHeight);
            return new Vector2(w, h);
        }


        /// <summary>
        /// Pushes menuType with its optional data unless the stack is missing or its top menu
        /// already is of that type.
        /// </summary>
        public static void OpenMenu(RootManager root, Type menuType, object data = null)
        {
            if (root?.MenuStack == null)
                return;

            // IsInstanceOfType also matches subclasses, so a top menu derived from menuType blocks
            // the push too. This stops a second copy being stacked when the same menu is requested
            // twice in a row.
            if (menuType.IsInstanceOfType(root.MenuStack.Top))
            {
                return;
            }

            root.MenuStack.Push(menuType, data);
        }
        /// <summary>
        /// Formats the time still left on an order as HH:MM:SS measured against ServerTime.Now.
        /// Once the end time has passed, the result is 00:00:00.
        /// </summary>
        public static string GetOrderTime(OrderComponent.IOrder order)
        {
            DateTime now = ServerTime.Now;
            // Remains zero when now is at or after EndTime, which gives the 00:00:00 result for
            // finished orders.
            TimeSpan timeObject = TimeSpan.Zero;

            TimeSpan total = order.EndTime - order.StartTime;
            TimeSpan spent = total;

            if (now < order.EndTime)
            {
                timeObject = order.EndTime - now;
                spent = now - order.StartTime;
            }
            // TimeSpan.Hours is only the hour component, without whole days, so 1 day 2 hours left
            // formats as 02:00:00. GetEventTime is the variant that shows days separately.
            string time = String.Format("{0:D2}:{1:D2}:{2:D2}", timeObject.Hours, timeObject.Minutes, timeObject.Seconds);
            return time;
        }


        #region DEBUG
        /// <summary>
        /// Each debug action below resolves the RootManager from the stage of the world's SWF
        /// component. The null-conditional passes null to GetRoot when the world has no SWF
        /// component. This one pushes the terms-of-service popup through the popup manager without
        /// checking the root.
        /// </summary>
        [DebugAttribute("Menus")]
        private static void ShowTermsOfServicesPopup()
        {
            var rootManager = DisplayObjectUtilities.GetRoot(GameExt.GetSWFComponent(GameApplication.Instance.World)?.Stage);
            PopupData popupData = new PopupData(typeof(TermsOfServicesPopup));

            rootManager.PopupManager.ShowPopup(popupData);
        }

        /// <summary>
        /// Pushes the KitchenSink menu directly onto the stack, bypassing OpenMenu's duplicate-top
        /// check.
        /// </summary>
        [DebugAttribute("Menus")]
        private static void ShowKitchenSink()
        {
            var rootManager = DisplayObjectUtilities.GetRoot(GameExt.GetSWFComponent(GameApplication.Instance.World)?.Stage);
            rootManager.MenuStack.Push(typeof(KitchenSink));
        }

        /// <summary>
        /// Pushes a bare GenericWindowMenuBase onto the stack without data.
        /// </summary>
        [DebugAttribute("Menus")]
        private static void ShowGenericBaseMenu()
        {
            var rootManager = DisplayObjectUtilities.GetRoot(GameExt.GetSWFComponent(GameApplication.Instance.World)?.Stage);
            rootManager.MenuStack.Push(typeof(GenericWindowMenuBase));
        }

        /// <summary>
        /// Only flips s_dbgToggleShowAdsButton. The root lookup serves solely as a guard, so
        /// nothing changes while no UI root exists.
        /// </summary>
        [DebugAttribute("Menus")]
        private static void DbgToggleShowAdsButton()
        {
            var rootManager = DisplayObjectUtilities.GetRoot(GameExt.GetSWFComponent(GameApplication.Instance.World)?.Stage);
            if (rootManager == null)
                return;

            if (s_dbgToggleShowAdsButton)
            {
                s_dbgToggleShowAdsButton = false;
            }
            else
            {
                s_dbgToggleShowAdsButton = true;
            }
        }

        /// <summary>
        /// Flips s_dbgToggleVisualInCarUnlock without needing a UI root, so it works even before
        /// the stage is built.
        /// </summary>
        [DebugAttribute("Menus")]
        private static void DbgToggleVisualInCarUnlock()
        {
            if (s_dbgToggleVisualInCarUnlock)
            {
                s_dbgToggleVisualInCarUnlock = false;
            }
            else
            {
                s_dbgToggleVisualInCarUnlock = true;
            }
        }

        /// <summary>
        /// Alternates between GaragePermaShowcaseOff and GaragePermaShowcaseOn. The flag is updated
        /// even if no GarageMenu is on the stack, so flag and menu can drift apart until the garage
        /// menu exists.
        /// </summary>
        [DebugAttribute("Menus")]
        private static void DbgToggleGaragePermaShowcase()
        {
            var rootManager = DisplayObjectUtilities.GetRoot(GameExt.GetSWFComponent(GameApplication.Instance.World)?.Stage);
            if (rootManager == null)
                return;

            if (s_dbgToggleGaragePermaShowcase)
            {
                GaragePermaShowcaseOff(rootManager);
                s_dbgToggleGaragePermaShowcase = false;
            }
            else
            {
                GaragePermaShowcaseOn(rootManager);
                s_dbgToggleGaragePermaShowcase = true;

            }
        }

        /// <summary>
        /// Alternates the RaceCareerChapterMenu showcase the same way as the garage toggle; the
        /// flag flips whether or not the chapter menu is present.
        /// </summary>
        [DebugAttribute("Menus")]
        private static void DbgToggleCareerPermaShowcase()
        {
            var rootManager = DisplayObjectUtilities.GetRoot(GameExt.GetSWFComponent(GameApplication.Instance.World)?.Stage);
            if (rootManager == null)
                return;

            if (s_dbgToggleCareerPermaShowcase)
            {
                CareerPermaShowcaseOff(rootManager);
                s_dbgToggleCareerPermaShowcase = false;
            }
            else
            {
                CareerPermaShowcaseOn(rootManager);
                s_dbgToggleCareerPermaShowcase = true;

            }
        }

        /// <summary>
        /// Opens the race tutorial slides popup with a PopupSlideData whose SlideId selects the
        /// "RaceTutorial" slide set.
        /// </summary>
        [DebugAttribute("Menus")]
        private static void TutoRaceTestSlides()
        {
            var rootManager = DisplayObjectUtilities.GetRoot(GameExt.GetSWFComponent(GameApplication.Instance.World)?.Stage);
            PopupData popupData = new PopupData(typeof(RaceSlidesPopup));
            popupData.Data = new PopupSlideData();
            (popupData.Data as PopupSlideData).SlideId = "RaceTutorial";
            rootManager.PopupManager.ShowPopup(popupData);
        }

        /// <summary>
        /// Alternates HideHUD and ShowHUD on the resolved root, tracking the current state in
        /// s_dbgToggleHUDVisibilityIsOn. The call comes before the flag assignment, so the flag is
        /// not updated if the call throws.
        /// </summary>
        [DebugAttribute("Menus")]
        private static void DbgToggleHUDVisibility()
        {
            var rootManager = DisplayObjectUtilities.GetRoot(GameExt.GetSWFComponent(GameApplication.Instance.World)?.Stage);
            if (rootManager == null)
                return;

            if (s_dbgToggleHUDVisibilityIsOn)
            {
                HideHUD(rootManager);
                s_dbgToggleHUDVisibilityIsOn = false;
            }
            else
            {
                ShowHUD(rootManager);
                s_dbgToggleHUDVisibilityIsOn = true;

            }
        }

        /// <summary>
        /// Flips s_dbgHideBubbleInHUD and then writes the inverse to the root's LayerBackground
        /// visibility. The root is dereferenced without the null check used by the other toggles.
        /// </summary>
        [DebugAttribute("Menus")]
        private static void ToggleHideBubbleInHUD()
        {
            var rootManager = DisplayObjectUtilities.GetRoot(GameExt.GetSWFComponent(GameApplication.Instance.World)?.Stage);
            if (s_dbgHideBubbleInHUD)
            {
                s_dbgHideBubbleInHUD = false;
            }
            else
            {
                s_dbgHideBubbleInHUD = true;

            }
            rootManager.LayerBackground.Visible = !s_dbgHideBubbleInHUD;
        }

        /// <summary>
        /// Flips s_dbgRecipeShowCase and hides the RecipeSelector3d menu while the showcase flag is
        /// set. GetMenuByType must find that menu on the stack for the Visible assignment to
        /// succeed.
        /// </summary>
        [DebugAttribute("Menus")]
        private static void ToggleRecipeShowCase()
        {
            var rootManager = DisplayObjectUtilities.GetRoot(GameExt.GetSWFComponent(GameApplication.Instance.World)?.Stage);
            if (s_dbgRecipeShowCase)
            {
                s_dbgRecipeShowCase = false;
            }
            else
            {
                s_dbgRecipeShowCase = true;
            }
            rootManager.MenuStack.GetMenuByType(typeof(Menus.RecipeSelector3d)).Visible = !s_dbgRecipeShowCase;
        }

        /// <summary>
        /// Pushes WhatsNewMenu with the string "UpdateWW3" as its data argument.
        /// </summary>
        [DebugAttribute("Menus")]
        public static void ShowSlides()
        {
            var rootManager = DisplayObjectUtilities.GetRoot(GameExt.GetSWFComponent(GameApplication.Instance.World)?.Stage);
            rootManager.MenuStack.Push(typeof(WhatsNewMenu), "UpdateWW3");
        }

        /// <summary>
        /// Alternates HideRaceHUD and ShowRaceHUD, with s_dbgToggleRaceHUDVisibilityIsOn holding
        /// the state to invert on the next call.
        /// </summary>
        [DebugAttribute("Menus")]
        private static void DbgToggleRaceHUDVisibility()
        {
            var rootManager = DisplayObjectUtilities.GetRoot(GameExt.GetSWFComponent(GameApplication.Instance.World)?.Stage);
            if (rootManager == null)
                return;

            if (s_dbgToggleRaceHUDVisibilityIsOn)
            {
                HideRaceHUD(rootManager);
                s_dbgToggleRaceHUDVisibilityIsOn = false;
            }
            else
            {
                ShowRaceHUD(rootManager);
                s_dbgToggleRaceHUDVisibilityIsOn = true;

            }
        }
        #endregion

        /// <summary>
        /// Shows the RacingHUD menu and its pause button together. It does nothing when no
        /// RacingHUD is on the stack.
        /// </summary>
        public static void ShowRaceHUD(RootManager root)
        {
            RacingHUD rHUD = root.MenuStack.GetMenuByType(typeof(RacingHUD)) as RacingHUD;
            if (rHUD != null)
            {
                rHUD.Visible = true;
                rHUD.PauseButton.Visible = true;
            }
        }

        /// <summary>
        /// Hides the RacingHUD and its pause button. The button is set separately, so it stays
        /// hidden even if it is shown through another route.
        /// </summary>
        public static void HideRaceHUD(RootManager root)
        {
            RacingHUD rHUD = root.MenuStack.GetMenuByType(typeof(RacingHUD)) as RacingHUD;
            if (rHUD != null)
            {
                rHUD.Visible = false;
                rHUD.PauseButton.Visible = false;
            }
        }

        /// <summary>
        /// Sets PermaShowcase before calling TransitionIn, so the transition runs with the showcase
        /// flag already on. It does nothing if no GarageMenu is on the stack.
        /// </summary>
        public static void GaragePermaShowcaseOn(RootManager root)
        {
            GarageMenu menu = root.MenuStack.GetMenuByType(typeof(GarageMenu)) as GarageMenu;
            if (menu != null)
            {
                menu.PermaShowcase = true;
                menu.TransitionIn();
            }
        }

        /// <summary>
        /// Clears PermaShowcase before TransitionOut, in the reverse of the On sequence.
        /// </summary>
        public static void GaragePermaShowcaseOff(RootManager root)
        {
            GarageMenu menu = root.MenuStack.GetMenuByType(typeof(GarageMenu)) as GarageMenu;
            if (menu != null)
            {
                menu.PermaShowcase = false;
                menu.TransitionOut();
            }
        }

        /// <summary>
        /// Sets Showcase on the RaceCareerChapterMenu when present. Unlike the garage variant, no
        /// transition is started.
        /// </summary>
        public static void CareerPermaShowcaseOn(RootManager root)
        {
            RaceCareerChapterMenu menu = root.MenuStack.GetMenuByType(typeof(RaceCareerChapterMenu)) as RaceCareerChapterMenu;
            if (menu != null)
            {
                menu.Showcase = true;
            }
        }

        /// <summary>
        /// Clears Showcase on the RaceCareerChapterMenu when present.
        /// </summary>
        public static void CareerPermaShowcaseOff(RootManager root)
        {
            RaceCareerChapterMenu menu = root.MenuStack.GetMenuByType(typeof(RaceCareerChapterMenu)) as RaceCareerChapterMenu;
            if (menu != null)
            {
                menu.Showcase = false;
            }
        }

        /// <summary>
        /// Resolves the root by taking the first SWFComponent from the level components instead of
        /// GameExt.GetSWFComponent. FirstOrDefault yields null when none exists, and Stage is then
        /// read from it. It pushes the DebugMenuUtils menu.
        /// </summary>
        [DebugAttribute("Menus")]
        public static void ShowMenuUtils()
        {
            var rootManager = DisplayObjectUtilities.GetRoot((GameApplication.Instance.World.LevelComponents.GetComponents<SWFComponent>().FirstOrDefault()).Stage);
            rootManager.MenuStack.Push(typeof(DebugMenuUtils));
        }

        /// <summary>
        /// Turns the freemium bar and background layers back on first, even when no HUD menu is
        /// found, then clears ForceHide and shows the HUD. When a HUD menu is on the stack, the
        /// root must be a RootAction, because the deposit/withdraw displayer is reached through
        /// that cast.
        /// </summary>
        public static void ShowHUD(RootManager root)
        {
            root.LayerFreemiumBar.Visible = true;
            root.LayerBackground.Visible = true;
            HUD menu = root.MenuStack.GetMenuByType(typeof(HUD)) as HUD;
            if (menu != null)
            {
                menu.ForceHide = false;
                menu.Visible = true;
                (root as RootAction).DepositWidthdrawDisplayer.Active = true;
            }
        }

        /// <summary>
        /// Mirror of ShowHUD: hides both layers, then sets ForceHide and hides the HUD menu and its
        /// deposit/withdraw displayer. The same RootAction requirement applies.
        /// </summary>
        public static void HideHUD(RootManager root)
        {
            root.LayerFreemiumBar.Visible = false;
            root.LayerBackground.Visible = false;
            HUD menu = root.MenuStack.GetMenuByType(typeof(HUD)) as HUD;
            if (menu != null)
            {
                menu.ForceHide = true;
                menu.Visible = false;
                (root as RootAction).DepositWidthdrawDisplayer.Active = false;
            }
        }

        /// <summary>
        /// Builds a generic-background button with a centred edit-arrow icon. The front container
        /// is the released state, and the back container is darkened with a black tint at strength
        /// 20 and used for both pressed and disabled. The icon is sized to height minus 20 with
        /// uniform scale; for a 200 by 100 button it is 80 high and centred at X = 100 -
        /// icon.Width/2.
        /// </summary>
        public static FancyButton CreateUpgradeButton(float width, float height)
        {
            ContainerControl frontCC = new ContainerControl();

            NineSliceSprite frontButton = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique, width, height, 0f, 26f, 0f, 26f);
            frontCC.AddChild(frontButton);

            BitmapBase icon = new BitmapBase();
            icon.Img = Assets.Hud.Edit_Arrow;
            icon.Height = height - 20f;
            // Copying ScaleY into ScaleX keeps the icon's aspect ratio after the height assignment
            // rescaled it vertically.
            icon.ScaleX = icon.ScaleY;
            icon.X = width*0.5f - icon.Width * 0.5f;
            icon.Y = height*0.5f - icon.Height * 0.5f;

            Colorize.Tint(icon, 0x2E3142, 100);
            frontCC.AddChild(icon);

            ContainerControl back = new ContainerControl();
            NineSliceSprite backButton = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique, width, height, 0f, 26f, 0f, 26f);
            Colorize.Tint(backButton, 0, 20);
            back.AddChild(backButton);

            BitmapBase icon_press = new BitmapBase();
            icon_press.Img = Assets.Hud.Edit_Arrow;
            icon_press.Height = height - 20f;
            icon_press.ScaleX = icon_press.ScaleY;
            icon_press.X = width * 0.5f - icon_press.Width * 0.5f;
            icon_press.X = width * 0.5f - icon_press.Width * 0.5f;
            icon_press.Y = height * 0.5f - icon_press.Height * 0.5f;
            Colorize.Tint(icon_press, 0x2E3142, 100);
            back.AddChild(icon_press);

            FancyButton button = new FancyButton(frontCC.Width, frontCC.Height, frontCC, back, back, 25f, new FancyButton.TapAnimationParams());
            // AnchorBounds is set explicitly to the requested size, so layout uses width and
            // height rather than the measured container bounds.
            button.AnchorBounds = new Rectangle(0f, 0f, width, height);

            return button;
        }
        /// <summary>
        /// Picks the last CurrenciesPackInfo row, in table order, whose TokenID matches and whose
        /// MinQuantity is at or below amount. With rows ordered by rising MinQuantity, this is the
        /// highest tier reached: rows of 0, 100 and 1000 with amount 500 select the 100 row. It
        /// falls back to the debug no_image path when no row matches or the row has no image.
        /// </summary>
        public static string GetFancyCurrencyImage(string tokenID, int amount)
        {
            string path = CurrenciesPackInfo.Table.Where(cpi => cpi.TokenID == tokenID && cpi.MinQuantity <= amount).LastOrDefault()?.ImagePath;
            return path ?? "Menus/assets/png/" + Assets.debug.no_image;
        }
        /// <summary>
        /// Uses the same tier selection as GetFancyCurrencyImage but returns the VFX quantity of
        /// that row, or 0 when no row matches.
        /// </summary>
        public static int GetTrailCount(string tokenID, int amount)
        {
            return CurrenciesPackInfo.Table.Where(cpi => cpi.TokenID == tokenID && cpi.MinQuantity <= amount).LastOrDefault()?.VfxQuantity ?? 0;
        }
        /// <summary>
        /// Builds a green skip button with a speed-up icon, a price field and a hidden FREE label.
        /// Callers find the price and label by the names "payAmount" and "freeLabel". The
        /// horizontal margin is 17% of the width. For width 300 it is 51, and with a 40-wide icon
        /// the price field is 300 - 51 - 40 - 51 = 158 wide and starts at X 91.
        /// </summary>
        public static FancyButton CreateSkipButton(float width, float height, int iconMargins = 10, int fontSize = 60, int currencyIcoMargin = 50)
        {
            NineSliceSprite c = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique_green, width, height, 0, 26, 0, 26);
            NineSliceSprite cc = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique_green, width, height, 0, 26, 0, 26);
            // The pressed state is the same sprite darkened by a black tint at strength 20, and it
            // also serves as the disabled state.
            Colorize.Tint(cc, 0, 20);

            FancyButton button = new FancyButton(c.Width, c.Height, c, cc, cc, 0, new FancyButton.TapAnimationParams());

            float margin = width * 0.17f;

            BitmapBase icon = new BitmapBase(Assets.common.icon_speedup, false, 50, 50);
            // Icon height is the button height minus iconMargins, with the width scaled to match,
            // and it is centred vertically within the anchor bounds.
            icon.Height = height - iconMargins;
            icon.ScaleX = icon.ScaleY;
            icon.X = margin;
            icon.Y = (button.AnchorBounds.Height - icon.Height) / 2;
            Colorize.Tint(icon, 0x04161D, 100);
            button.additionalContent.AddChild(icon);

            // The price field spans from the icon's right edge to one margin short of the right
            // side. It is right-aligned so the amount and cash icon end near that margin.
            TextWithIcon payAmount = new TextWithIcon(button.AnchorBounds.Width - icon.X - icon.Width - margin, button.AnchorBounds.Height, "rajdhani_semibold", fontSize, "Menus/assets/png/newUIAssets/icons/cash_icon_32.png", height - currencyIcoMargin, 5, TextFormatAlign.Right, TextFormatVAlign.Middle, true);
            payAmount.Name = "payAmount";
            payAmount.SetTextColor(0x04161D);
            payAmount.SetText("0", 2000);
            payAmount.X = icon.X + icon.Width;
            button.additionalContent.AddChild(payAmount);

            // The FREE label takes the price field's place and is centred over the area right of
            // the icon. It starts hidden, so callers swap visibility between it and payAmount.
            Textfield freeLabel = new Textfield();
            freeLabel.Width = button.AnchorBounds.Width - icon.X - icon.Width;
            freeLabel.Height = button.AnchorBounds.Height;
            freeLabel.FontSize = 35;
            freeLabel.FontName = "rajdhani_semibold";
            freeLabel.TextColor = 0x04161D;
            freeLabel.AntiSpillType = AntiSpillType.None;
            freeLabel.Align = TextFormatAlign.Center;
            freeLabel.VAlign = TextFormatVAlign.Middle;
            freeLabel.Text = "menu.FREE".LocString();
            freeLabel.X = icon.X + icon.Width;
            freeLabel.Visible = false;
            freeLabel.Name = "freeLabel";
            button.additionalContent.AddChild(freeLabel);

            return button;
        }

        /// <summary>
        /// Same layout as the other CreateSkipButton, but it returns the price field and FREE label
        /// through out parameters instead of naming them. Callers of this overload cannot look them
        /// up by "payAmount" or "freeLabel".
        /// </summary>
        public static FancyButton CreateSkipButton(float width, float height, out TextWithIcon payAmount, out Textfield freeLabel, int iconMargins = 10, int fontSize = 60, int currencyIcoMargin = 50)
        {
            NineSliceSprite c = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique_green, width, height, 0, 26, 0, 26);
            NineSliceSprite cc = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique_green, width, height, 0, 26, 0, 26);
            Colorize.Tint(cc, 0, 20);

            FancyButton button = new FancyButton(c.Width, c.Height, c, cc, cc, 0, new FancyButton.TapAnimationParams());

            float margin = width * 0.17f;

            BitmapBase icon = new BitmapBase(Assets.common.icon_speedup, false, 50, 50);
            icon.Height = height - iconMargins;
            icon.ScaleX = icon.ScaleY;
            icon.X = margin;
            icon.Y = (button.AnchorBounds.Height - icon.Height) / 2;
            Colorize.Tint(icon, 0x04161D, 100);
            button.additionalContent.AddChild(icon);

            payAmount = new TextWithIcon(button.AnchorBounds.Width - icon.X - icon.Width - margin, button.AnchorBounds.Height, "rajdhani_semibold", fontSize, "Menus/assets/png/newUIAssets/icons/cash_icon_32.png", height - currencyIcoMargin, 5, TextFormatAlign.Right, TextFormatVAlign.Middle, true);
            payAmount.SetTextColor(0x04161D);
            payAmount.SetText("0", 2000);
            payAmount.X = icon.X + icon.Width;
            button.additionalContent.AddChild(payAmount);

            freeLabel = new Textfield();
            freeLabel.Width = button.AnchorBounds.Width - icon.X - icon.Width;
            freeLabel.Height = button.AnchorBounds.Height;
            freeLabel.FontSize = 35;
            freeLabel.FontName = "rajdhani_semibold";
            freeLabel.TextColor = 0x04161D;
            freeLabel.AntiSpillType = AntiSpillType.None;
            freeLabel.Align = TextFormatAlign.Center;
            freeLabel.VAlign = TextFormatVAlign.Middle;
            freeLabel.Text = "menu.FREE".LocString();
            freeLabel.X = icon.X + icon.Width;
            freeLabel.Visible = false;
            button.additionalContent.AddChild(freeLabel);

            return button;
        }
        /// <summary>
        /// Forwards to the full overload with the red "reduce timer" banner enabled.
        /// </summary>
        public static FancyButton CreateWatchAdsButton(float width, float height, string bg, Borders borders, string text)
        {
            return CreateWatchAdsButton(width, height, bg, borders, text, true);
        }
        /// <summary>
        /// Builds the button through CreateCustomNineSliceButton with 50 px text margins, adds the
        /// ads icon, and optionally adds a red banner on the top edge. The label is then re-laid so
        /// icon and text form one centred group. The text must be non-empty, because the "Label"
        /// child is only created for non-empty text and is used without a null check.
        /// </summary>
        public static FancyButton CreateWatchAdsButton(float width, float height, string bg, Borders borders, string text, bool useBanner)
        {
            FancyButton button = CreateCustomNineSliceButton(width, height, bg, borders, text, "rajdhani_semibold", 30, 0x3A3532, TextFormatAlign.Center, textMargins: 50);
            button.Name = "WatchAdsButton";
            BitmapBase ico = new BitmapBase();
            ico.Img = "Menus/assets/png/ads_menu/icon_button_ads.png";
            button.additionalContent.AddChild(ico);
            if (useBanner)
            {
                ContainerControl banner = new ContainerControl();
                banner.AnchorBounds = new Rectangle(0f, 0f, 380f, 37f);
                button.additionalContent.AddChild(banner);
                SkewedMask bg2 = new SkewedMask(380, 37, 8f, false, 0xFFFFFF, false, 1, 0x0);
                banner.AddChild(bg2);
                Colorize.Tint(bg2, 0xEE2D50, 100);
                TextBase txt = new TextBase();
                txt.Name = "label";
                txt.FontName = "rajdhani_semibold";
                txt.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center;
                txt.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Middle;
                txt.FontSize = 24;
                txt.TextColor = 0xFFFFFF;
                txt.Width = banner.AnchorBounds.Width;
                txt.Height = banner.AnchorBounds.Height;
                txt.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
                // The banner text is the localized REDUCE_TIMER_BY string formatted with 30.
                txt.Text = "menu.REDUCE_TIMER_BY".LocString(30);
                banner.AddChild(txt);
                // The banner is centred horizontally with an 8 px shift to the right. Its Y of
                // minus half its height makes it straddle the button's top edge.
                banner.X = button.AnchorBounds.Width * 0.5f - banner.AnchorBounds.Width * 0.5f + 8f;
                banner.Y = -banner.AnchorBounds.Height * 0.5f;
            }
            TextBase ntxt = button.additionalContent.GetChildByName("Label") as TextBase;
            ntxt.Align = TextFormatAlign.Left;
            ntxt.Text = text;
            // Group width is icon width + 10 px gap + measured text width. For a 400-wide button,
            // a 40 px icon and 150 px text, the group is 200 wide, so the icon sits at X 100 and
            // the text at X 150.
            float iconWidth = ico.Width + 10 + ntxt.TextWidth;
            ico.X = (button.AnchorBounds.Width * 0.5f) - (iconWidth * 0.5f);
            ntxt.X = ico.X + ico.Width + 10;
            ico.Y = button.AnchorBounds.Height * 0.5f - ico.Height * 0.5f;
            return button;
        }
        /// <summary>
        /// Builds a border button and tints its three state backgrounds and its "border" child with
        /// buttonColor at full strength, so one colour drives the whole frame.
        /// </summary>
        public static FancyButton CreateNewUIColorButton(string buttonText = "", float width = 400, float height = 80,
           uint buttonColor = 0xffffff)
        {

            FancyButton button = CreateBorderButton(buttonText, 32, width, height, -1, -1, -1, -1, buttonColor, 0x111D3F);
            DisplayObject borderButton = button.backgroundContent.GetChildByName("border");
            Colorize.Tint(button.Pressed, buttonColor, 100);
            Colorize.Tint(button.Released, buttonColor, 100);
            Colorize.Tint(button.Disabled, buttonColor, 100);
            Colorize.Tint(borderButton, buttonColor, 100);


            return button;
        }
        /// <summary>
        /// Builds a colour-tinted border button whose right end carries a price label when
        /// priceWithIcon is non-empty. An empty buttonText becomes the localized BUY string. The
        /// price label's width is passed to CreateBorderButton as the corner width, so the white
        /// corner slide sits under the price. For a 100 px price and a 400-wide button, the price
        /// area is 156 wide, the corner starts at X 244, and the main label is 244 wide.
        /// </summary>
        public static FancyButton CreateNewUIPayButton(string priceWithIcon, string buttonText = "", float width = 400, float height = 80,
            uint buttonColor = 0x63FF58, float currencyHeight = 56)
        {
            TextBase newRight = new TextBase();
            buttonText = buttonText == "" ? "menu.BUY".LocString() : buttonText;
            if (!string.IsNullOrEmpty(priceWithIcon))
            {
                newRight.FontName = "SairaExtraCondensed-BoldItalic";
                newRight.TextColor = 0x111D3F;
                newRight.Align = TextFormatAlign.Right;
                newRight.Name = "PriceWithIconLabel";
                newRight.VAlign = TextFormatVAlign.Middle;
                newRight.FontSize = 48;
                // Right/top anchoring to the parent keeps the price pinned to the button's right
                // edge whatever the button width.
                newRight.AnchorReference = AnchorReference.Parent;
                newRight.HAnchor = HorizontalAnchor.Right;
                newRight.VAnchor = VerticalAnchor.Top;

                newRight.Height = height;
                newRight.AntiSpillType = AntiSpillType.Squeeze;
                newRight.HtmlText = priceWithIcon;
                // The price label's width is its measured text width plus 56 px of room (24 + 16 +
                // 16), including the 16 px right padding set next.
                newRight.Width = newRight.TextWidth + 24 + 16 + 16;
                newRight.Padding = new Borders(0, 16, 0, 0);
            }

            FancyButton button = CreateBorderButton(buttonText, 32, width, height, -1, -1, newRight.Width, -1, buttonColor, 0x111D3F);
            DisplayObject borderButton = button.backgroundContent.GetChildByName("border");
            Colorize.Tint(button.Pressed, buttonColor, 100);
            Colorize.Tint(button.Released, buttonColor, 100);
            Colorize.Tint(button.Disabled, buttonColor, 100);
            Colorize.Tint(borderButton, buttonColor, 100);
            // The "Label" child always exists here, because buttonText is never empty after the
            // BUY default. Its width shrinks to the space left of the price, and it stays centred
            // in that space.
            TextBase txt = button.additionalContent.GetChildByName("Label") as TextBase;
            txt.Width = width - newRight.Width;
            txt.Align = TextFormatAlign.Center;
            txt.X = 0;

            button.additionalContent.AddChild(newRight);

            return button;
        }
        /// <summary>
        /// Builds a button whose whole face is a centred TextWithIcon returned through payAmount.
        /// Icon height is the button height minus iconOffsetSize, and icoBeforeText chooses which
        /// side the icon takes. The nine-slice borders here are 23 px rather than the 26 px used by
        /// other factories.
        /// </summary>
        public static FancyButton CreatePayButton(float width, float height, out TextWithIcon payAmount, string icon, string bg = "common/btn_generique_green.png", int fontSize = 40, float iconOffsetSize = 30f, bool icoBeforeText = true)
        {
            NineSliceSprite c = new NineSliceSprite("Menus/assets/png/" + bg, width, height, 0, 23, 0, 23);
            NineSliceSprite cc = new NineSliceSprite("Menus/assets/png/" + bg, width, height, 0, 23, 0, 23);
            Colorize.Tint(cc, 0, 20);

            FancyButton button = new FancyButton(c.Width, c.Height, c, cc, cc, 0, new FancyButton.TapAnimationParams());

            payAmount = new TextWithIcon(button.AnchorBounds.Width, button.AnchorBounds.Height, "rajdhani_semibold", fontSize, icon, height - iconOffsetSize, 5, TextFormatAlign.Center, TextFormatVAlign.Middle, icoBeforeText);
            payAmount.SetTextColor(0x34424E);
            payAmount.SetText("0", 2000);
            button.additionalContent.AddChild(payAmount);
            // With MouseChildren off, taps on the price text reach the button itself.
            button.MouseChildren = false;

            return button;
        }

        /// <summary>
        /// Creates two state containers from the same icon and text; the darkened-icon state serves
        /// as both pressed and disabled. The button size comes from the released state's anchor
        /// bounds.
        /// </summary>
        public static FancyButton CreateHudSmallButton(string iconImg, string text)
        {
            var stateUp = CreateHudSmallButtonState(iconImg, text, false);
            var stateDown = CreateHudSmallButtonState(iconImg, text, true);

            return new FancyButton(stateUp.Width, stateUp.Height, stateUp, stateDown, stateDown, 0f);
        }

        /// <summary>
        /// Big HUD button using the default icon sizing. icoWidth 0 keeps the icon at its native
        /// size, and icoOffset moves it horizontally from the centre.
        /// </summary>
        public static FancyButton CreateHudBigButton(string iconImg, float icoWidth = 0f, float icoOffset = 0f)
        {
            var stateUp = CreateHudBigButtonState(iconImg, icoWidth, icoOffset, false);
            var stateDown = CreateHudBigButtonState(iconImg, icoWidth, icoOffset, true);

            return new FancyButton(stateUp.Width, stateUp.Height, stateUp, stateDown, stateDown, 0f);
        }
        /// <summary>
        /// Colour-tinted big HUD button. The out ico is the icon of the released state only; the
        /// pressed state builds its own icon, so changes made through ico do not show while
        /// pressed.
        /// </summary>
        public static FancyButton CreateHudBigButtonColor(string iconImg, float icoWidth, float icoOffset, out BitmapBase ico, uint bgColor)
        {
            var stateUp = CreateHudBigButtonState(iconImg, icoWidth, icoOffset, false, out ico, bgColor);
            var stateDown = CreateHudBigButtonState(iconImg, icoWidth, icoOffset, true, bgColor);

            return new FancyButton(stateUp.Width, stateUp.Height, stateUp, stateDown, stateDown, 0f);
        }
        /// <summary>
        /// Same as CreateHudBigButton, but it returns the released state's icon through ico. The
        /// pressed state's icon is a separate instance that callers cannot reach this way.
        /// </summary>
        public static FancyButton CreateHudBigButton(string iconImg, float icoWidth, float icoOffset, out BitmapBase ico)
        {
            var stateUp = CreateHudBigButtonState(iconImg, icoWidth, icoOffset, false, out ico);
            var stateDown = CreateHudBigButtonState(iconImg, icoWidth, icoOffset, true);

            return new FancyButton(stateUp.Width, stateUp.Height, stateUp, stateDown, stateDown, 0f);
        }
        /// <summary>
        /// Builds released, pressed and inactive states from the background images, with the
        /// inactive state using bgImgInactive. The icon is added once to additionalContent rather
        /// than inside each state, so it stays the same across states. The states are named so
        /// callers can find them.
        /// </summary>
        public static FancyButton CreateCustomBitmapButton(float width, float height, string bgImg, string bgImgInactive, string iconImg, float hitOvershoot = 0f, float icoMargin = 0f)
        {
            var stateUp = CreateCustomBitmapButtonState(width, height, bgImg, iconImg, false, icoMargin);
            var statePress = CreateCustomBitmapButtonState(width, height, bgImg, iconImg, true, icoMargin);
            var stateDeadInside = CreateCustomBitmapButtonState(width, height, bgImgInactive, iconImg, false, icoMargin);
            FancyButton button = new FancyButton(width, height, stateUp, statePress, stateDeadInside, hitOvershoot);
            stateUp.Name = "buttonRelease";
            statePress.Name = "buttonPressed";
            stateDeadInside.Name = "buttonDeadInside";
            if (iconImg != null)
            {
                BitmapBase icon = new BitmapBase(iconImg, false, 50, 50);
                icon.Name = "Icon";
                // A non-zero icoMargin fits the icon to width minus icoMargin and scales height to
                // match. Zero keeps its native size.
                if (icoMargin != 0)
                {
                    icon.Width = width - icoMargin;
                    icon.ScaleY = icon.ScaleX;
                }
                icon.X = (width - icon.Width) / 2;
                icon.Y = (height - icon.Height) / 2;
                button.additionalContent.AddChild(icon);
            }
            return button;
        }

        /// <summary>
        /// Each state draws its own background, icon and text. The pressed state is darkened and
        /// reused as the disabled state.
        /// </summary>
        public static FancyButton CreateBitmapButton(float width, float height, string bgImg, string text = null, string iconImg = null, float hitOvershoot = 0f, float icoMargin = 0f)
        {
            var stateUp = CreateBitmapButtonState(width, height, bgImg, text, iconImg, false, icoMargin);
            var statePress = CreateBitmapButtonState(width, height, bgImg, text, iconImg, true, icoMargin);

            return new FancyButton(width, height, stateUp, statePress, statePress, hitOvershoot);
        }
        /// <summary>
        /// Builds a fixed 335 by 92 button with a tinted icon and localized label, centred together
        /// as a group. The icon height is 92 - 35 = 57. The group's left edge is (167.5 -
        /// (icon.Width + TextWidth + 10)/2) minus a further 5 px. The label text is passed through
        /// LocString, so text must be a localization key.
        /// </summary>
        public static FancyButton CreateCarDetailButton(string text = "menu.UPGRADE_CAPS", string ico = "./Menus/assets/png/common/upgrade_arrow.png")
        {
            int width = 335;
            int height = 92;
            ContainerControl frontCC = new ContainerControl();

            NineSliceSprite frontButton = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique, width, height, 0f, 40f, 0f, 40f);
            frontCC.AnchorBounds = new Rectangle(0, 0, width, height);
            frontCC.AddChild(frontButton);

            ContainerControl back = new ContainerControl();
            NineSliceSprite backButton = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique, width, height, 0f, 40f, 0f, 40f);

            back.AnchorBounds = new Rectangle(0, 0, width, height);

            back.AddChild(backButton);
            // The whole back container is darkened and used for both pressed and disabled.
            Colorize.Tint(back, 0, 20);


            FancyButton button = new FancyButton(frontCC.AnchorBounds.Width, frontCC.AnchorBounds.Height, frontCC, back, back, 0f, new FancyButton.TapAnimationParams());


            BitmapBase icon = new BitmapBase();
            icon.Img = ico;
            icon.Height = button.AnchorBounds.Height - 35f;
            icon.ScaleX = icon.ScaleY;
            icon.Y = button.AnchorBounds.Height * 0.5f - icon.Height * 0.5f;
            Colorize.Tint(icon, 0x2D3141, 100);
            button.additionalContent.AddChild(icon);


            TextBase txt = new TextBase();
            txt.Name = "label";
            txt.FontName = "rajdhani_semibold";
            txt.Align = TextFormatAlign.Left;
            txt.VAlign = TextFormatVAlign.Middle;
            txt.FontSize = 40;
            txt.TextColor = 0x2D3141;
            // The label box is the button width minus 40 px and the icon width. Only the measured
            // TextWidth is used for centring below, so long text can overflow this box.
            txt.Width = button.AnchorBounds.Width - 40f - icon.Width;
            txt.Height = button.AnchorBounds.Height;
            txt.AntiSpillType = AntiSpillType.None;
            txt.Text = text.LocString();
            button.additionalContent.AddChild(txt);


            float iconWidth = icon.Width + txt.TextWidth + 10;
            icon.X = (button.AnchorBounds.Width * 0.5f) - (iconWidth * 0.5f) - 5;
            txt.X = icon.X + icon.Width + 10;



            return button;
        }
        /// <summary>
        /// Creates the settings toggle slider and places two bg_off images, each scaled to a height
        /// of 213, into its background container. The second one is offset 125 px to the right.
        /// </summary>
        public static ToggleSlider CreateOptionToggleSlider(float width, float height, string pathScrub, string textOff = "menu.OFF", string textOn = "menu.ON", float textMargin = 0.0f)
        {
            ToggleSlider toggleSlider = new ToggleSlider(width, height, pathScrub, 0f, textOff, textOn, 0x9EB0C4, 0xFFFCF7, 35, 0, 0, 40, textMargin);
            BitmapBase ico = new BitmapBase();
            ico.Img = "Menus/assets/png/" + Assets.settings.bg_off;
            ico.Height = 213;
            ico.ScaleX = ico.ScaleY;
            toggleSlider.BgContainer.AddChild(ico);

            BitmapBase ico2 = new BitmapBase();
            ico2.Img = "Menus/assets/png/" + Assets.settings.bg_off;
            ico2.Height = 213;
            ico2.ScaleX = ico2.ScaleY;
            toggleSlider.BgContainer.AddChild(ico2);
            ico2.X = 125f;


            return toggleSlider;
        }

        /// <summary>
        /// Creates a toggle slider with a rounded nine-slice background of 22 px borders on every
        /// side, sized to the slider.
        /// </summary>
        public static ToggleSlider CreateToggleSlider(float width, float height, string pathScrub, string textOff = "menu.OFF", string textOn = "menu.ON")
        {
            ToggleSlider toggleSlider = new ToggleSlider(width, height, pathScrub, 8f, textOff, textOn, 0xFFFFFF, 0x061B33, 8f, 112f, 64f, 24, 0f);
            NineSliceSprite bg = new NineSliceSprite("Menus/assets/png/" + Assets.common.bg_toggle, width, height, 22f, 22f, 22f, 22f);
            toggleSlider.BgContainer.AddChild(bg);
            return toggleSlider;
        }

        /// <summary>
        /// Builds a language-style option button whose selected-looking background fills the first
        /// state slot. The label is returned through buttonText and inset 15 px on each side. The
        /// text is set as HtmlText, so markup in it is interpreted.
        /// </summary>
        public static FancyButton CreateOptionButton(float width, float height, string text, out TextBase buttonText)
        {
            NineSliceSprite pressed = new NineSliceSprite("Menus/assets/png/" + Assets.settings.bg_language_choice_selected, width, height, 0f, 26f, 0f, 26f);
            NineSliceSprite unpressed = new NineSliceSprite("Menus/assets/png/" + Assets.settings.bg_language_choice, width, height, 0f, 26f, 0f, 26f);
            NineSliceSprite disabled = new NineSliceSprite("Menus/assets/png/" + Assets.settings.bg_language_choice, width, height, 0f, 26f, 0f, 26f);
            FancyButton buttonLanguage = new FancyButton(pressed.Width, pressed.Height, pressed, unpressed, disabled, 0f, new FancyButton.TapAnimationParams());
            int labelMargin = 15;
            buttonText = new TextBase();
            buttonText.FontName = "rajdhani_semibold";
            buttonText.TextColor = 0xFFFFFF;
            buttonText.Align = TextFormatAlign.Center;
            buttonText.Name = "Label";
            buttonText.VAlign = TextFormatVAlign.Middle;
            buttonText.FontSize = 55;
            buttonText.X = labelMargin;
            buttonText.Width = buttonLanguage.AnchorBounds.Width - labelMargin * 2;
            buttonText.Height = buttonLanguage.AnchorBounds.Height;
            buttonText.AntiSpillType = AntiSpillType.None;
            buttonText.HtmlText = text;
            buttonLanguage.additionalContent.AddChild(buttonText);
            return buttonLanguage;
        }

        /// <summary>
        /// Builds a Toggle from the option background images with zero-width borders. The selected
        /// image fills every slot except the second. The label is a Textfield named "buttonText" so
        /// callers can change it later.
        /// </summary>
        public static Toggle CreateOptionToggleButton(float width, float height, string text)
        {
            NineSliceSprite unpressed = new NineSliceSprite("Menus/assets/png/" + Assets.settings.bg_language_choice, width, height, 0f, 0, 0f, 0f);
            NineSliceSprite pressed = new NineSliceSprite("Menus/assets/png/" + Assets.settings.bg_language_choice_selected, width, height, 0f, 0, 0f, 0f);
            Toggle buttonOpt = new Toggle(width, height, pressed, unpressed, pressed, pressed);
            Textfield buttonText = new Textfield();
            buttonText.Name = "buttonText";
            buttonText.FontName = "rajdhani_semibold";
            buttonText.TextColor = 0xB1F1FF;
            buttonText.Align = TextFormatAlign.Center;
            buttonText.VAlign = TextFormatVAlign.Middle;
            buttonText.FontSize = 30;
            buttonText.Width = width;
            buttonText.Height = height;
            buttonText.AntiSpillType = AntiSpillType.None;
            buttonText.Text = text;
            buttonOpt.AddChild(buttonText);

            return buttonOpt;
        }
        /// <summary>
        /// Shortcut for a generic-background nine-slice button with 40 px text, centred, tap
        /// animation on and no hit overshoot.
        /// </summary>
        public static FancyButton CreateDefaultNineSliceButton(float width, float height, string text, string icon = null)
        {
            return CreateNineSliceButton(width, height, "Menus/assets/png/" + Assets.common.btn_generique, text, 40, 0x3A3532, TextFormatAlign.Center, icon, 0, 0, 20, false, true, font: "rajdhani_semibold", hitOvershoot: 0);
        }
        /// <summary>
        /// Builds released, pressed and disabled nine-slice states from one image. Pressed is
        /// darkened at a fixed strength of 20; disabled is darkened by darkenStrength and
        /// optionally desaturated first. A label named "Label" is added and assigned to
        /// button.Label only when text is non-empty.
        /// </summary>
        public static FancyButton CreateNineSliceButton(float width, float height, string bg, string text = null, int fontSize = 40, uint textColor = 0x3A3532, TextFormatAlign textAlign = TextFormatAlign.Center, string icon = null, float iconMargins = 0, float textMargins = 0, int darkenStrength = 20, bool desaturate = false, bool hasAnimation = true, string stringID = "", string font = "rajdhani_semibold", int hitOvershoot = 0)
        {
            NineSliceSprite c = new NineSliceSprite(bg, width, height, 0, 26, 0, 26);
            NineSliceSprite cc = new NineSliceSprite(bg, width, height, 0, 26, 0, 26);
            NineSliceSprite ccc = new NineSliceSprite(bg, width, height, 0, 26, 0, 26);
            if (desaturate)
            {
                Colorize.Desaturate(ccc);
                Colorize.Tint(ccc, 0, darkenStrength);

            }
            else
            {
                Colorize.Tint(ccc, 0, darkenStrength);
            }

            Colorize.Tint(cc, 0, 20);
            FancyButton button;
            if (hasAnimation)
            {
                button = new FancyButton(c.Width, c.Height, c, cc, ccc, hitOvershoot, new FancyButton.TapAnimationParams());
            }
            else
            {
                button = new FancyButton(c.Width, c.Height, c, cc, ccc, hitOvershoot);
            }

            TextBase label = new TextBase();
            if (!string.IsNullOrEmpty(text))
            {
                label.FontName = font;
                label.TextColor = textColor;
                label.Align = textAlign;
                label.Name = "Label";
                label.VAlign = TextFormatVAlign.Middle;
                label.FontSize = fontSize;
                label.X = textMargins;
                label.Width = button.AnchorBounds.Width - textMargins * 2.0f;
                label.Height = button.AnchorBounds.Height;
                label.AntiSpillType = AntiSpillType.None;
                label.HtmlText = text;
                button.additionalContent.AddChild(label);
                button.Label = label;
            }

            // StringID is written to the label even when no text was given; in that case the label
            // has no parent and is not shown.
            if (stringID != "")
            {
                label.StringID = stringID;
            }

            // With text, the icon sits at X 20 and the label starts at its right edge; without
            // text, the icon is centred. For a 400-wide button and a 60 px icon, the label starts
            // at 80 and is 320 wide, or 260 when centred, leaving 80 px on the left and 60 px on
            // the right.
            if (icon != null)
            {
                BitmapBase iconBitmap = new BitmapBase(icon, false, 50, 50);
                iconBitmap.Height = height - iconMargins * 2;
                iconBitmap.ScaleX = iconBitmap.ScaleY;
                iconBitmap.X = string.IsNullOrEmpty(text) ? ((width - iconBitmap.Width) * 0.5f) : 20;
                iconBitmap.Y = (height - iconBitmap.Height) / 2f;
                button.additionalContent.AddChild(iconBitmap);
                label.X = iconBitmap.X + iconBitmap.Width;
                label.Width = width - label.X;
                if (textAlign == TextFormatAlign.Center)
                    label.Width -= iconBitmap.Width;
            }
            // MouseChildren off sends taps on the label and icon to the button.
            button.MouseChildren = false;
            return button;
        }

        /// <summary>
        /// Builds the Apple sign-in button, clamped to at least 280 by 60. The label starts right
        /// of the background's 60 px left slice, and all offsets scale from a reference height of
        /// 88. At height 88 and width 300, the font is round(37.84) = 38, the label starts at 62
        /// and is 300 - 62 - 16 = 222 wide.
        /// </summary>
        public static FancyButton CreateAppleSigninButton(float width, float height)
        {
            width = Math.Max(280, width);
            height = Math.Max(60, height);

            // All three states use the same unmodified image, so the button has no visual pressed
            // or disabled difference.
            NineSliceSprite bg = new NineSliceSprite("Menus/assets/png/" + Assets.common.apple_logo_medium, width, height, 0, 1, 0, 60);
            NineSliceSprite bgPress = new NineSliceSprite("Menus/assets/png/" + Assets.common.apple_logo_medium, width, height, 0, 1, 0, 60);
            NineSliceSprite bgInactive = new NineSliceSprite("Menus/assets/png/" + Assets.common.apple_logo_medium, width, height, 0, 1, 0, 60);

            var asset = "menu.SNS_APPLE_LOGIN_BUTTON";
            var text = asset.LocString();

            var label = new TextBase();

            FancyButton fancyButton = new FancyButton(bg.Width, bg.Height, bg, bgPress, bgInactive);

            label.FontName = "";
            label.FontSize = (int)Math.Round(height * 0.43f);
            label.TextColor = 0x000000;
            label.Align = TextFormatAlign.Center;
            label.Name = "Label";
            label.VAlign = TextFormatVAlign.Middle;
            label.Width = fancyButton.AnchorBounds.Width;
            label.Height = fancyButton.AnchorBounds.Height;
            label.AntiSpillType = AntiSpillType.None;
            label.HtmlText = text;
            fancyButton.additionalContent.AddChild(label);

            float bgScale = height / (float)88;
            float labelX = 62 * bgScale;
            float labelLeftPadding = 16 * bgScale;
            label.Width = width - labelX - labelLeftPadding;
            label.X = labelX;
            fancyButton.MouseChildren = false;
            return fancyButton;
        }

        /// <summary>
        /// Variant of the custom nine-slice button for store items. It adds a 2 px line named
        /// "Line" and a hidden left-aligned label for an old price, which callers can show for a
        /// discount. Optional bgPress and bgInactive images replace the tinted states when given.
        /// </summary>
        public static FancyButton CreateIAPButton(float width, float height, string bg, Borders borders, string text, int fontSize = 40, uint textColor = 0x3A3532, TextFormatAlign textAlign = TextFormatAlign.Center, string icon = null, float iconMargins = 0, float textMargins = 0, int darkenStrength = 20, bool desaturate = false, bool hasAnimation = true, string bgPress = "", string bgInactive = "")
        {
            NineSliceSprite c = new NineSliceSprite(bg, width, height, borders.Top, borders.Right, borders.Bottom, borders.Left);
            NineSliceSprite cc = new NineSliceSprite(bgPress == "" ? bg : bgPress, width, height, borders.Top, borders.Right, borders.Bottom, borders.Left);
            NineSliceSprite ccc = new NineSliceSprite(bgInactive == "" ? bg : bgInactive, width, height, borders.Top, borders.Right, borders.Bottom, borders.Left);
            if (bgInactive == "")
            {
                if (desaturate)
                {
                    Colorize.Desaturate(ccc);
                    Colorize.Tint(ccc, 0, darkenStrength);
                }
                else
                {
                    Colorize.Tint(ccc, 0, darkenStrength);
                }
            }
            if (bgPress == "")
            {
                Colorize.Tint(cc, 0, 20);
            }

            FancyButton button;
            if (hasAnimation)
            {
                button = new FancyButton(c.Width, c.Height, c, cc, ccc, 0, new FancyButton.TapAnimationParams());
            }
            else
            {
                button = new FancyButton(c.Width, c.Height, c, cc, ccc, 0);
            }

            RectangleSprite crossLine = new RectangleSprite(new Rectangle(0f, 0f, 10f, 2f), Color32.ParseHex("#35b739"), Color32.ParseHex("#35b739"), 0f, -1f, -1f);
            crossLine.Name = "Line";
            button.additionalContent.AddChild(crossLine);
            TextBase label = new TextBase();
            TextBase crossedOldPrice = new TextBase();
            crossedOldPrice.FontName = "rajdhani_semibold";
            crossedOldPrice.TextColor = 0x35B739;
            // The name is assigned twice; the second assignment wins, so callers must look this
            // label up as "Old".
            crossedOldPrice.Name = "CrossedOutLabel";
            crossedOldPrice.Align = TextFormatAlign.Left;
            crossedOldPrice.VAlign = TextFormatVAlign.Middle;
            // The old price uses a font 10 points smaller than the main label.
            crossedOldPrice.FontSize = fontSize - 10;
            crossedOldPrice.X = textMargins;
            crossedOldPrice.Width = button.AnchorBounds.Width - textMargins * 2.0f;
            crossedOldPrice.Height = button.AnchorBounds.Height;
            crossedOldPrice.AntiSpillType = AntiSpillType.None;
            crossedOldPrice.HtmlText = "Old";
            crossedOldPrice.Name = "Old";
            crossedOldPrice.Visible = false;
            button.additionalContent.AddChild(crossedOldPrice);
            if (!string.IsNullOrEmpty(text))
            {
                label.FontName = "rajdhani_semibold";
                label.TextColor = textColor;
                // The main label is left-aligned whatever textAlign is; textAlign only affects the
                // width trim after an icon is placed.
                label.Align = TextFormatAlign.Left;
                label.Name = "Label";
                label.VAlign = TextFormatVAlign.Middle;
                label.FontSize = fontSize;
                label.X = textMargins;
                label.Width = button.AnchorBounds.Width - textMargins * 2.0f;
                label.Height = button.AnchorBounds.Height;
                label.AntiSpillType = AntiSpillType.None;
                label.HtmlText = text;
                button.additionalContent.AddChild(label);
            }

            if (icon != null)
            {
                BitmapBase iconBitmap = new BitmapBase(icon, false, 50, 50);
                iconBitmap.Height = height - iconMargins * 2;
                iconBitmap.ScaleX = iconBitmap.ScaleY;
                iconBitmap.X = string.IsNullOrEmpty(text) ? ((width - iconBitmap.Width) * 0.5f) : 20;
                iconBitmap.Y = (height - iconBitmap.Height) / 2f;
                button.additionalContent.AddChild(iconBitmap);
                label.X = iconBitmap.X + iconBitmap.Width;
                label.Width = width - label.X;
                if (textAlign == TextFormatAlign.Center)
                    label.Width -= iconBitmap.Width;
            }
            button.MouseChildren = false;
            return button;
        }

        /// <summary>
        /// Builds the race pause button from an animated nine-slice with the pause icon. The icon
        /// is then moved to sit 72 px from the right edge, and a hidden mirrored "backIco" is
        /// pinned to the same 72 px right padding so the two can be swapped. For the default 184
        /// width and 112 height, the hit rectangle is (20, 20, 164, 92).
        /// </summary>
        public static FancyButton CreatePauseButton(float width = 184f)
        {
            FancyButton button = CreateCustomNineSliceAnimatedButton(width, 112f, "Menus/assets/png/" + Assets.racing.pause_button, new Borders(0f, 0f, 0f, 0f), "", icon: "Menus/assets/png/" + Assets.racing.pause_icon, iconMargins: 25f);
            // "icon" is the name CreateCustomNineSliceAnimatedButton gives the icon bitmap;
            // renaming it there would break this lookup.
            DisplayObject iconBitmap = button.additionalContent.GetChildByName("icon");
            iconBitmap.X = button.AnchorBounds.Width - iconBitmap.Width - 72f;
            Colorize.Tint(iconBitmap, 0x061B33, 100);
            BitmapBase backIco = new BitmapBase();
            backIco.Name = "backIco";
            backIco.Img = "Menus/assets/png/" + Assets.racing.auto_icon;
            backIco.Height = 62f;
            backIco.ScaleX = backIco.ScaleY;
            // Negating ScaleX after matching ScaleY mirrors the auto icon horizontally while
            // keeping its aspect ratio.
            backIco.ScaleX = -backIco.ScaleX;

            backIco.AnchorReference = AnchorReference.Parent;
            backIco.HAnchor = HorizontalAnchor.Right;
            backIco.VAnchor = VerticalAnchor.Top;
            backIco.Padding = new Borders(0, 72f, 0, 0);


            backIco.Visible = false;
            Colorize.Tint(backIco, 0x061B33, 100);
            button.additionalContent.AddChild(backIco);


            // The border is 10 px wider and 10 px taller than the button. Centring it and adding 8
            // px gives X = 92 - 97 + 8 = 3 for the default width, leaving it offset down and
            // right.
            NineSliceSprite pauseButton = new NineSliceSprite("Menus/assets/png/" + Assets.racing.pause_border_button, width + 10f, 122f, 0f, 0f, 0f, 0f);
            pauseButton.X = button.AnchorBounds.Width * 0.5f - pauseButton.Width * 0.5f + 8f;
            pauseButton.Y = button.AnchorBounds.Height * 0.5f - pauseButton.Height * 0.5f + 8f;
            pauseButton.Name = "border";
            button.backgroundContent.AddChild(pauseButton);

            int margin = 20;
            button.HitRect = new Rectangle(margin, margin, button.AnchorBounds.Width - margin, button.AnchorBounds.Height - margin);
            return button;
        }
        /// <summary>
        /// A value of -1 in any size argument selects a default: 15 px slice borders, or a frame 16
        /// px larger than the button in each direction. Two identical frames are added to the
        /// background, "border" and a fully transparent "SecondaryBorder". Both frames and the
        /// button have their pivots set to the centre.
        /// </summary>
        public static FancyButton CreateCustomAnimatedButton(string text, string bgImage, string borderImage = "", int bgBorderSize = -1, int borderSize = -1, int fontSize = 34,
            float width = 400f, float height = 80f, float borderWidth = -1, float borderHeight = -1, uint buttonColor = 0xffffff, uint textColor = 0x061A32,
            TextFormatAlign textAlign = TextFormatAlign.Center, string fontName = "rajdhani_semibold", int textYOffset = 0, int hitzoneOffset = 0, uint borderColor = 0xffffff)
        {
            FancyButton button = CreateCustomNineSliceAnimatedButton(width, height, bgImage, new Borders(bgBorderSize == -1 ? 15 : bgBorderSize, bgBorderSize == -1 ? 15 : bgBorderSize, bgBorderSize == -1 ? 15 : bgBorderSize, bgBorderSize == -1 ? 15 : bgBorderSize), text, fontName, fontSize, textColor, textAlign,textYOffset:textYOffset,hitzoneOffset:hitzoneOffset);
            NineSliceSprite border = new NineSliceSprite(borderImage == "" ? "Menus/assets/png/" + Assets.common.border_button : borderImage, borderWidth == -1 ? width + 16 : borderWidth, borderHeight == -1 ? height + 16 : borderHeight, borderSize == -1 ? 15 : borderSize, borderSize == -1 ? 15 : borderSize, borderSize == -1 ? 15 : borderSize, borderSize == -1 ? 15 : borderSize);
            border.Name = "border";
            button.backgroundContent.AddChild(border);
            Colorize.Tint(border, borderColor, 100);
            NineSliceSprite secondaryBorder = new NineSliceSprite(borderImage == "" ? "Menus/assets/png/" + Assets.common.border_button : borderImage, borderWidth == -1 ? width + 16 : borderWidth, borderHeight == -1 ? height + 16 : borderHeight, borderSize == -1 ? 15 : borderSize, borderSize == -1 ? 15 : borderSize, borderSize == -1 ? 15 : borderSize, borderSize == -1 ? 15 : borderSize);
            secondaryBorder.Name = "SecondaryBorder";
            button.backgroundContent.AddChild(secondaryBorder);
            Colorize.Tint(secondaryBorder, borderColor, 100);
            // The secondary frame starts at alpha 0, so only the primary frame shows until
            // something fades it in.
            secondaryBorder.Alpha = 0;
            border.X = button.AnchorBounds.Width * 0.5f - border.Width * 0.5f;
            border.Y = button.AnchorBounds.Height * 0.5f - border.Height * 0.5f;
            border.NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);

            secondaryBorder.X = button.AnchorBounds.Width * 0.5f - secondaryBorder.Width * 0.5f;
            secondaryBorder.Y = button.AnchorBounds.Height * 0.5f - secondaryBorder.Height * 0.5f;
            secondaryBorder.NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);
            button.NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);
            return button;
        }
        
        /// <summary>
        /// White nine-slice button with a centred frame. All three state backgrounds are tinted
        /// with buttonColor at full strength, so the white art takes that colour.
        /// </summary>
        public static FancyButton CreatePlainColorButton(string text, int fontSize = 34, float width = 400f, float height = 80f, 
            float borderWidth = -1, float borderHeight = -1, uint buttonColor = 0xffffff, uint textColor = 0x061A32)
        {
            FancyButton button = CreateCustomNineSliceAnimatedButton(width, height, "Menus/assets/png/" + Assets.common.white_button, new Borders(15, 15, 15, 15), text, "rajdhani_semibold", fontSize, 0x3A3532, TextFormatAlign.Center);
            NineSliceSprite border = new NineSliceSprite("Menus/assets/png/" + Assets.common.border_button, borderWidth == -1 ? width + 16 : borderWidth, borderHeight == -1 ? height + 16 : borderHeight, 15, 15, 15, 15);
            border.Name = "border";
            button.backgroundContent.AddChild(border);
            border.X = button.AnchorBounds.Width * 0.5f - border.Width * 0.5f;
            border.Y = button.AnchorBounds.Height * 0.5f - border.Height * 0.5f;
            border.NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);
            button.NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);
            Colorize.Tint(button.Pressed, buttonColor, 100);
            Colorize.Tint(button.Released, buttonColor, 100);
            Colorize.Tint(button.Disabled, buttonColor, 100);
            return button;
        }
        /// <summary>
        /// Blue nine-slice button with a centred frame and a white corner slide pinned to its right
        /// edge. The corner defaults to 40 by 80; for a 400-wide button it starts at X 360.
        /// CreateNewUIPayButton widens it to cover the price area.
        /// </summary>
        public static FancyButton CreateBorderButton(string text, int fontSize = 32,
            float width = 400f, float height = 80f, float borderWidth = -1, float borderHeight = -1, float cornerWidth = -1, float cornerHeight = -1, uint buttonColor = 0xffffff, uint textColor = 0x061A32)
        {
            FancyButton button = CreateCustomNineSliceAnimatedButton(width, height, "Menus/assets/png/" + Assets.common.button_blue, new Borders(15, 15, 15, 15), text, "rajdhani_semibold", fontSize, 0x3A3532, TextFormatAlign.Center);
            NineSliceSprite border = new NineSliceSprite("Menus/assets/png/" + Assets.common.border_button, borderWidth == -1 ? width + 16 : borderWidth, borderHeight == -1 ? height + 16 : borderHeight, 15, 15, 15, 15);
            border.Name = "border";
            button.backgroundContent.AddChild(border);
            border.X = button.AnchorBounds.Width * 0.5f - border.Width * 0.5f;
            border.Y = button.AnchorBounds.Height * 0.5f - border.Height * 0.5f;
            border.NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);
            button.NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);
            NineSliceSprite cornerMask = new NineSliceSprite("Menus/assets/png/" + Assets.common.white_slide, cornerWidth == -1 ? 40 : cornerWidth, cornerHeight == -1 ? 80 : cornerHeight, 0, 8, 0, 27);
            cornerMask.X = button.AnchorBounds.Width - cornerMask.Width;
            button.additionalContent.AddChild(cornerMask);
            return button;
        }

        /// <summary>
        /// Builds the three nine-slice states, substituting bgPress and bgInactive when given,
        /// otherwise darkening the pressed state (20) and the inactive state (darkenStrength,
        /// optionally after desaturation). It wraps them in a FancyButtonAnimated with
        /// hitzoneOffset as its last argument. The label is offset vertically by textYOffset, and
        /// the icon is named "icon" so CreatePauseButton can find it.
        /// </summary>
        public static FancyButton CreateCustomNineSliceAnimatedButton(float width, float height, string bg, Borders borders, string text, 
            string fontName = "rajdhani_semibold", int fontSize = 40, uint textColor = 0x3A3532, TextFormatAlign textAlign = TextFormatAlign.Center,
            string icon = null, float iconMargins = 0, float textMargins = 0, int darkenStrength = 20, bool desaturate = false, bool hasAnimation = true, string bgPress = "", string bgInactive = "", int textYOffset = 0,int hitzoneOffset = 0)
        {
            NineSliceSprite c = new NineSliceSprite(bg, width, height, borders.Top, borders.Right, borders.Bottom, borders.Left);
            NineSliceSprite cc = new NineSliceSprite(bgPress == "" ? bg : bgPress, width, height, borders.Top, borders.Right, borders.Bottom, borders.Left);
            NineSliceSprite ccc = new NineSliceSprite(bgInactive == "" ? bg : bgInactive, width, height, borders.Top, borders.Right, borders.Bottom, borders.Left);
            if (bgInactive == "")
            {
                if (desaturate)
                {
                    Colorize.Desaturate(ccc);
                    Colorize.Tint(ccc, 0, darkenStrength);
                }
                else
                {
                    Colorize.Tint(ccc, 0, darkenStrength);
                }
            }
            // A custom pressed image is used as drawn, so the darkening tint applies only when the
            // released image is reused.
            if (bgPress == "")
            {
                Colorize.Tint(cc, 0, 20);
            }

            FancyButtonAnimated button = new FancyButtonAnimated(c.Width, c.Height, c, cc, ccc, hitzoneOffset);

            TextBase label = new TextBase();
            if (!string.IsNullOrEmpty(text))
            {
                label.FontName = fontName;
                label.TextColor = textColor;
                label.Align = textAlign;
                label.Name = "Label";
                label.VAlign = TextFormatVAlign.Middle;
                label.FontSize = fontSize;
                label.X = textMargins;
                label.Y = textYOffset;
                label.Width = button.AnchorBounds.Width - textMargins * 2.0f;
                label.Height = button.AnchorBounds.Height;
                label.AntiSpillType = AntiSpillType.None;
                label.HtmlText = text;
                button.additionalContent.AddChild(label);
            }

            if (icon != null)
            {
                BitmapBase iconBitmap = new BitmapBase(icon, false, 50, 50);
                iconBitmap.Name = "icon";
                iconBitmap.Height = height - iconMargins * 2;
                iconBitmap.ScaleX = iconBitmap.ScaleY;
                iconBitmap.X = string.IsNullOrEmpty(text) ? ((width - iconBitmap.Width) * 0.5f) : 20;
                iconBitmap.Y = (height - iconBitmap.Height) / 2f;
                button.additionalContent.AddChild(iconBitmap);
                label.X = iconBitmap.X + iconBitmap.Width;
                label.Width = width - label.X;
                // Center alignment trims the label by the icon width a second time, so the text is
                // centred between the icon and an equal gap on the right.
                if (textAlign == TextFormatAlign.Center)
                    label.Width -= iconBitmap.Width;
            }
            button.MouseChildren = false;
            return button;
        }
        
        /// <summary>
        /// Same state construction as CreateCustomNineSliceAnimatedButton but with a plain
        /// FancyButton. hasAnimation chooses whether tap-animation parameters are passed, and
        /// hitzoneOffset is the overshoot argument. The label is named "Label", which
        /// CreateWatchAdsButton relies on; the icon is not named here.
        /// </summary>
        public static FancyButton CreateCustomNineSliceButton(float width, float height, string bg, Borders borders, string text, 
            string fontName = "rajdhani_semibold", int fontSize = 40, uint textColor = 0x3A3532, TextFormatAlign textAlign = TextFormatAlign.Center,
            string icon = null, float iconMargins = 0, float textMargins = 0, int darkenStrength = 20, bool desaturate = false, bool hasAnimation = true, string bgPress = "", string bgInactive = "", int hitzoneOffset=0)
        {
            NineSliceSprite c = new NineSliceSprite(bg, width, height, borders.Top, borders.Right, borders.Bottom, borders.Left);
            NineSliceSprite cc = new NineSliceSprite(bgPress == "" ? bg : bgPress, width, height, borders.Top, borders.Right, borders.Bottom, borders.Left);
            NineSliceSprite ccc = new NineSliceSprite(bgInactive == "" ? bg : bgInactive, width, height, borders.Top, borders.Right, borders.Bottom, borders.Left);
            if (bgInactive == "")
            {
                if (desaturate)
                {
                    Colorize.Desaturate(ccc);
                    Colorize.Tint(ccc, 0, darkenStrength);
                }
                else
                {
                    Colorize.Tint(ccc, 0, darkenStrength);
                }
            }
            if (bgPress == "")
            {
                Colorize.Tint(cc, 0, 20);
            }

            FancyButton button;
            if (hasAnimation)
            {
                button = new FancyButton(c.Width, c.Height, c, cc, ccc, hitzoneOffset, new FancyButton.TapAnimationParams());
            }
            else
            {
                button = new FancyButton(c.Width, c.Height, c, cc, ccc, hitzoneOffset);
            }

            TextBase label = new TextBase();
            if (!string.IsNullOrEmpty(text))
            {
                label.FontName = fontName;
                label.TextColor = textColor;
                label.Align = textAlign;
                label.Name = "Label";
                label.VAlign = TextFormatVAlign.Middle;
                label.FontSize = fontSize;
                label.X = textMargins;
                label.Width = button.AnchorBounds.Width - textMargins * 2.0f;
                label.Height = button.AnchorBounds.Height;
                label.AntiSpillType = AntiSpillType.None;
                label.HtmlText = text;
                button.additionalContent.AddChild(label);
            }

            if (icon != null)
            {
                BitmapBase iconBitmap = new BitmapBase(icon, false, 50, 50);
                iconBitmap.Height = height - iconMargins * 2;
                iconBitmap.ScaleX = iconBitmap.ScaleY;
                iconBitmap.X = string.IsNullOrEmpty(text) ? ((width - iconBitmap.Width) * 0.5f) : 20;
                iconBitmap.Y = (height - iconBitmap.Height) / 2f;
                button.additionalContent.AddChild(iconBitmap);
                label.X = iconBitmap.X + iconBitmap.Width;
                label.Width = width - label.X;
                if (textAlign == TextFormatAlign.Center)
                    label.Width -= iconBitmap.Width;
            }
            button.MouseChildren = false;
            return button;
        }

        /// <summary>
        /// Uses the given SkewedMask as the released state and two clones for pressed and disabled.
        /// bgPress and bgInactive only decide whether those clones are darkened, because no other
        /// image is loaded. All sizes come from the mask's own width and height.
        /// </summary>
        public static FancyButton CreateCustomSkewedMaskButton(SkewedMask bg, string text,
            string fontName = "rajdhani_semibold", int fontSize = 40, uint textColor = 0x3A3532, TextFormatAlign textAlign = TextFormatAlign.Center,
            string icon = null, float iconMargins = 0, float textMargins = 0, int darkenStrength = 20, bool desaturate = false, bool hasAnimation = true, string bgPress = "", string bgInactive = "")
        {
            var c = bg;
            var cc = bg.Clone();
            var ccc = bg.Clone();
            if (bgInactive == "")
            {
                if (desaturate)
                {
                    Colorize.Desaturate(ccc);
                    Colorize.Tint(ccc, 0, darkenStrength);
                }
                else
                {
                    Colorize.Tint(ccc, 0, darkenStrength);
                }
            }
            if (bgPress == "")
            {
                Colorize.Tint(cc, 0, 20);
            }

            FancyButton button;
            if (hasAnimation)
            {
                button = new FancyButton(c.Width, c.Height, c, cc, ccc, 0, new FancyButton.TapAnimationParams());
            }
            else
            {
                button = new FancyButton(c.Width, c.Height, c, cc, ccc, 0);
            }

            Textfield label = new Textfield();
            if (!string.IsNullOrEmpty(text))
            {
                label.FontName = fontName;
                label.TextColor = textColor;
                label.Align = textAlign;
                label.Name = "Label";
                label.VAlign = TextFormatVAlign.Middle;
                label.FontSize = fontSize;
                label.X = textMargins;
                label.Width = button.AnchorBounds.Width - textMargins * 2.0f;
                label.Height = button.AnchorBounds.Height;
                label.AntiSpillType = AntiSpillType.None;
                label.HtmlText = text;
                button.additionalContent.AddChild(label);
            }

            if (icon != null)
            {
                BitmapBase iconBitmap = new BitmapBase(icon, false, 50, 50);
                iconBitmap.Height = bg.Height - iconMargins * 2;
                iconBitmap.ScaleX = iconBitmap.ScaleY;
                iconBitmap.X = string.IsNullOrEmpty(text) ? ((bg.Width - iconBitmap.Width) * 0.5f) : 20;
                iconBitmap.Y = (bg.Height - iconBitmap.Height) / 2f;
                button.additionalContent.AddChild(iconBitmap);
                label.X = iconBitmap.X + iconBitmap.Width;
                label.Width = bg.Width - label.X;
                if (textAlign == TextFormatAlign.Center)
                    label.Width -= iconBitmap.Width;
            }
            button.MouseChildren = false;
            return button;
        }

        /// <summary>
        /// Builds a tab Toggle from three states: grey text on bg_tab, white text on tab_selected,
        /// and a darkened bg_tab used for both disabled slots. textMargin insets the label on both
        /// sides, and bgborder sets the left and right nine-slice borders.
        /// </summary>
        public static Toggle CreateTabButton(float width, float height, string name, float textMargin = 20, float bgborder = 20, int fontSize = 28)
        {
            ContainerControl unpressed = CreateTabButtonState(width, height, name, 0x929292, "Menus/assets/png/" + Assets.common.bg_tab,
                textMargin, bgborder, fontSize, false, false);
            ContainerControl pressed =
                CreateTabButtonState(width, height, name, 0xFFFFFF, "Menus/assets/png/" + Assets.common.tab_selected, textMargin, bgborder, fontSize, false, true);
            ContainerControl disabled = CreateTabButtonState(width, height, name, 0x929292, "Menus/assets/png/" + Assets.common.bg_tab,
                textMargin, bgborder, fontSize, true, false);

            Toggle button = new Toggle(width, height, pressed, unpressed, disabled, disabled);
            return button;
        }
        /// <summary>
        /// The pressed flag darkens the background with a black tint at strength 20. The label is a
        /// single-line Textfield named "buttonText", centred within width minus twice textMargin.
        /// </summary>
        public static ContainerControl CreateTabButtonState(float width, float height, string text, uint textColor, string bgImg,
            float textMargin = 20, float bgborder = 20, int fontSize = 28, bool pressed = false, bool selected = false)
        {
            ContainerControl cc = new ContainerControl();
            cc.AnchorBounds = new Rectangle(0, 0, width, height);


            NineSliceSprite bg = new NineSliceSprite(bgImg, width, height, 0f, bgborder, 0, bgborder);
            cc.AddChild(bg);

            if (pressed)
            {
                Colorize.Tint(bg, 0, 20);
            }

            Textfield txt = new Textfield()
            {
                FontName = "rajdhani_semibold",
                TextColor = textColor,
                X = textMargin,
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Middle,
                AntiSpillType = AntiSpillType.None,
                FontSize = fontSize,
                Width = width - textMargin * 2,
                Height = height,
                Text = text,
                Multiline = false,
            };
            txt.Name = "buttonText";
            cc.AddChild(txt);
            return cc;
        }
        /// <summary>
        /// Finds the static car whose blueprint token ID matches the token, falling back to a car
        /// whose own token ID matches, so a blueprint match wins. It then returns the player's
        /// CarInfo for that car ID from PlayerProgressionComponent. The result is null when no car
        /// matches, the component is missing, the player has no entry, or the entry is not a
        /// CarInfo.
        /// </summary>
        public static PlayerProgressionComponent.CarInfo GetCarInfoFromToken(Token data)
        {
            Car carData = null;
            PlayerProgressionComponent.ICarInfo info = null;
            if (carData == null) carData = Cars.Table.Where(c => c.Token != null && c.BlueprintToken != null && c.BlueprintToken.ID == data.ID).FirstOrDefault();
            if (carData == null) carData = Cars.Table.Where(c => c.Token != null && c.Token.ID == data.ID).FirstOrDefault();

            if (carData != null)
            {
                PlayerProgressionComponent playerProgressionComponent = GameDll.World.GetProfileComponent<PlayerProgressionComponent>();
                if (playerProgressionComponent != null) info = playerProgressionComponent.CarInfos.Where(cp => cp.Data != null && cp.Data.Id == carData.Id).FirstOrDefault();
            }

            return (info as PlayerProgressionComponent.CarInfo);
        }
        /// <summary>
        /// Builds a square Toggle tinted with color at 70; the down state is additionally darkened
        /// at 25. With an icon and text, the icon is raised 15 px from centre and the text placed
        /// 20 px below it: for size 200 and an 80 px icon, the icon Y is 45 and the text Y 145.
        /// Without an icon, the text fills the square.
        /// </summary>
        public static Toggle CreateSquareEditToggle(float size, string text, uint color, uint textColor, string icon = "", uint iconColor = 0x000000, bool tintIco = true)
        {
            NineSliceSprite upSquare = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique, size, size, 0f, 0f, 0f, 0f);
            Colorize.Tint(upSquare, color, 70);

            NineSliceSprite downSquare = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique, size, size, 0f, 0f, 0f, 0f);
            Colorize.Tint(downSquare, color, 70);
            Colorize.Tint(downSquare, 0, 25);

            Toggle squareButton = new Toggle(size, size, downSquare, upSquare, downSquare, downSquare);
            Textfield buttonText = new Textfield();
            buttonText.Name = "buttonText";
            buttonText.FontName = "rajdhani_semibold";
            buttonText.TextColor = textColor;
            buttonText.Align = TextFormatAlign.Center;
            buttonText.VAlign = TextFormatVAlign.Middle;
            buttonText.FontSize = 30;
            buttonText.Width = size;
            if (icon != "")
            {
                BitmapBase image = new BitmapBase();
                image.Name = "image";
                image.Img = icon;
                // The icon is tinted with iconColor only when there is text and tintIco is set; an
                // icon-only square keeps its original colours.
                if (text != "")
                {
                    if (tintIco)
                    {
                        Colorize.Tint(image, iconColor, 100);
                    }
                    image.Y = size * 0.5f - image.Height * 0.5f - 15;
                }
                else
                {
                    image.Y = size * 0.5f - image.Height * 0.5f;
                }
                squareButton.AddChild(image);
                image.X = (size * 0.5f) - (image.Width * 0.5f);
                buttonText.Y = image.Y + image.Height + 20;
            }
            else
            {
                buttonText.Height = size;
            }
            buttonText.AntiSpillType = AntiSpillType.None;
            buttonText.Text = text;
            squareButton.AddChild(buttonText);
            return squareButton;
        }
        /// <summary>
        /// Same layout as CreateSquareEditToggle but as a FancyButton with null tap-animation
        /// parameters, so it has no tap animation. The icon and text are added to the button
        /// directly rather than to additionalContent.
        /// </summary>
        public static FancyButton CreateSquareEditButton(float size, string text, uint color, uint textColor, string icon = "", uint iconColor = 0x000000, bool tintIco = true)
        {
            NineSliceSprite upSquare = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique, size, size, 0f, 0f, 0f, 0f);
            Colorize.Tint(upSquare, color, 70);

            NineSliceSprite downSquare = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique, size, size, 0f, 0f, 0f, 0f);
            Colorize.Tint(downSquare, color, 70);
            Colorize.Tint(downSquare, 0, 25);

            FancyButton squareButton = new FancyButton(size, size, upSquare, downSquare, downSquare, 0, null);
            Textfield buttonText = new Textfield();
            buttonText.Name = "buttonText";
            buttonText.FontName = "rajdhani_semibold";
            buttonText.TextColor = textColor;
            buttonText.Align = TextFormatAlign.Center;
            buttonText.VAlign = TextFormatVAlign.Middle;
            buttonText.FontSize = 30;
            buttonText.Width = size;
            if (icon != "")
            {
                BitmapBase image = new BitmapBase();
                image.Name = "image";
                image.Img = icon;
                if (text != "")
                {
                    if (tintIco)
                    {
                        Colorize.Tint(image, iconColor, 100);
                    }
                    image.Y = size * 0.5f - image.Height * 0.5f - 15;
                }
                else
                {
                    image.Y = size * 0.5f - image.Height * 0.5f;
                }
                squareButton.AddChild(image);
                image.X = (size * 0.5f) - (image.Width * 0.5f);
                buttonText.Y = image.Y + image.Height + 20;
            }
            else
            {
                buttonText.Height = size;
            }
            buttonText.AntiSpillType = AntiSpillType.None;
            buttonText.Text = text;
            squareButton.AddChild(buttonText);
            return squareButton;
        }
        /// <summary>
        /// Builds one state of a custom bitmap button as the background stretched to width and
        /// height and named "Bg". The icon is added by CreateCustomBitmapButton instead. Pressed
        /// states darken the whole container at strength 25.
        /// </summary>
        static ContainerControl CreateCustomBitmapButtonState(float width, float height, string bgImg, string iconImg, bool pressed, float icoMargin = 0f)
        {
            ContainerControl cc = new ContainerControl();
            cc.AnchorBounds = new Rectangle(0, 0, width, height);
            if (bgImg != null)
            {
                BitmapBase BG = new BitmapBase(bgImg, false, 50, 50);
                BG.Name = "Bg";
                BG.Width = width;
                BG.Height = height;
                cc.AddChild(BG);
            }


            if (pressed)
            {
                Colorize.Tint(cc, 0, 25);
            }

            return cc;
        }

        /// <summary>
        /// Builds one bitmap button state containing a stretched background, an optional centred
        /// icon and an optional 40 pt centred label. Because the tint is applied to the container
        /// last, pressed states darken the icon and text as well.
        /// </summary>
        static ContainerControl CreateBitmapButtonState(float width, float height, string bgImg, string text, string iconImg, bool pressed, float icoMargin = 0f)
        {
            ContainerControl cc = new ContainerControl();
            cc.AnchorBounds = new Rectangle(0, 0, width, height);

            if (bgImg != null)
            {
                BitmapBase BG = new BitmapBase(bgImg, false, 50, 50);
                BG.Width = width;
                BG.Height = height;
                cc.AddChild(BG);
            }

            if (iconImg != null)
            {
                BitmapBase ic = new BitmapBase(iconImg, false, 50, 50);
                if (icoMargin != 0)
                {
                    ic.Width = width - icoMargin;
                    ic.ScaleY = ic.ScaleX;
                }
                ic.X = (width - ic.Width) / 2;
                ic.Y = (height - ic.Height) / 2;

                cc.AddChild(ic);
            }

            if (text != null)
            {
                TextBase txt = new TextBase();
                txt.FontName = "rajdhani_semibold";
                txt.TextColor = 0xEAECF6;
                txt.Align = TextFormatAlign.Center;
                txt.VAlign = TextFormatVAlign.Middle;
                txt.AntiSpillType = AntiSpillType.None;
                txt.FontSize = 40;
                txt.Width = width;
                txt.Height = height;
                txt.Text = text;
                cc.AddChild(txt);
            }

            if (pressed)
            {
                Colorize.Tint(cc, 0, 25);
            }

            return cc;
        }

        /// <summary>
        /// Builds one small HUD button state on a 153 by 119 dark nine-slice with the icon centred
        /// at native size. Pressed darkens only the icon, not the background. AnchorBounds is set
        /// from the rectangle so the button takes that size.
        /// </summary>
        static ContainerControl CreateHudSmallButtonState(string iconImg, string text, bool pressed)
        {
            ContainerControl cc = new ContainerControl();

            NineSliceSprite darkRect = new NineSliceSprite("Menus/assets/png/" + Assets.Hud.btn_dark, 153f, 119f, 0f, 48f, 0f, 48f);
            cc.AddChild(darkRect);

            BitmapBase icon = new BitmapBase(iconImg, false, 50, 50);
            icon.X = darkRect.Width * 0.5f - icon.Width * 0.5f;
            icon.Y = darkRect.Height * 0.5f - icon.Height * 0.5f;
            cc.AddChild(icon);

            if (pressed)
            {
                Colorize.Tint(icon, 0, 25);
            }

            cc.AnchorBounds = new Rectangle(0f, 0f, darkRect.Width, darkRect.Height);

            return cc;
        }

        /// <summary>
        /// Builds one big HUD button state on a 285 by 195 dark nine-slice. Center() is called on
        /// the icon before it is placed at the rectangle's midpoint plus icoOffset horizontally;
        /// with offset 10, X is 152.5. A non-zero icoWidth sets the icon width and scales its
        /// height to match.
        /// </summary>
        static ContainerControl CreateHudBigButtonState(string iconImg, float icoWidth, float icoOffset, bool pressed)
        {
            ContainerControl cc = new ContainerControl();

            NineSliceSprite darkRect = new NineSliceSprite("Menus/assets/png/" + Assets.Hud.btn_dark, 285f, 195f, 0f, 48f, 0f, 48f);
            cc.AddChild(darkRect);

            BitmapBase icon = new BitmapBase(iconImg, false, 50, 50);
            icon.Name = "ico";
            icon.Center();
            if (icoWidth != 0)
            {
                icon.Width = icoWidth;
                icon.ScaleY = icon.ScaleX;
            }
            icon.X = darkRect.Width * 0.5f + icoOffset;
            icon.Y = darkRect.Height * 0.5f;
            cc.AddChild(icon);

            if (pressed)
            {
                Colorize.Tint(icon, 0, 25);
            }

            cc.AnchorBounds = new Rectangle(0f, 0f, darkRect.Width, darkRect.Height);

            return cc;
        }
        /// <summary>
        /// Colour variant of the big HUD state: the dark background is tinted with bgColor at 80
        /// before the icon is added, and pressed darkens only the icon.
        /// </summary>
        static ContainerControl CreateHudBigButtonState(string iconImg, float icoWidth, float icoOffset, bool pressed, uint bgColor)
        {
            ContainerControl cc = new ContainerControl();

            NineSliceSprite darkRect = new NineSliceSprite("Menus/assets/png/" + Assets.Hud.btn_dark, 285f, 195f, 0f, 48f, 0f, 48f);
            cc.AddChild(darkRect);
            Colorize.Tint(darkRect, bgColor, 80);
            BitmapBase icon = new BitmapBase(iconImg, false, 50, 50);
            icon.Name = "ico";
            icon.Center();
            if (icoWidth != 0)
            {
                icon.Width = icoWidth;
                icon.ScaleY = icon.ScaleX;
            }
            icon.X = darkRect.Width * 0.5f + icoOffset;
            icon.Y = darkRect.Height * 0.5f;
            cc.AddChild(icon);

            if (pressed)
            {
                Colorize.Tint(icon, 0, 25);
            }

            cc.AnchorBounds = new Rectangle(0f, 0f, darkRect.Width, darkRect.Height);

            return cc;
        }
        /// <summary>
        /// Colour variant that also hands back the icon it created through ico, so the caller can
        /// change that state's icon later.
        /// </summary>
        static ContainerControl CreateHudBigButtonState(string iconImg, float icoWidth, float icoOffset, bool pressed, out BitmapBase ico, uint bgColor)
        {
            ContainerControl cc = new ContainerControl();

            NineSliceSprite darkRect = new NineSliceSprite("Menus/assets/png/" + Assets.Hud.btn_dark, 285f, 195f, 0f, 48f, 0f, 48f);
            cc.AddChild(darkRect);
            Colorize.Tint(darkRect, bgColor, 80);

            ico = new BitmapBase(iconImg, false, 50, 50);
            ico.Name = "ico";
            ico.Center();
            if (icoWidth != 0)
            {
                ico.Width = icoWidth;
                ico.ScaleY = ico.ScaleX;
            }

            ico.X = darkRect.Width * 0.5f + icoOffset;
            ico.Y = darkRect.Height * 0.5f;
            cc.AddChild(ico);

            if (pressed)
            {
                Colorize.Tint(ico, 0, 25);
            }

            cc.AnchorBounds = new Rectangle(0f, 0f, darkRect.Width, darkRect.Height);

            return cc;
        }

        /// <summary>
        /// Frees image memory under a container in four passes: FancyButtons unload their own
        /// images first, then the bitmap data of every BitmapBase, ImageSprite and NineSliceSprite
        /// descendant is disposed. Each pass copies its matches into a list before disposing. The
        /// container's images are disposed while it stays intact, so it is not meant to be shown
        /// again afterwards.
        /// </summary>
        public static void UnloadImages(DisplayObjectContainer container)
        {
            List<FancyButton> imgs = container.EnumerateAllChildren<FancyButton>().ToList();
            for (int i = 0; i < imgs.Count; i++)
            {
                if (imgs[i] != null)
                {
                    imgs[i].UnloadImages();
                }
            }

            List<BitmapBase> imgs2 = container.EnumerateAllChildren<BitmapBase>().ToList();
            for (int i = 0; i < imgs2.Count; i++)
            {
                if (imgs2[i] != null && imgs2[i].Bitmap != null && imgs2[i].Bitmap.BitmapData != null)
                {
                    imgs2[i].Bitmap.BitmapData.Dispose();
                }
            }

            List<ImageSprite> imgs3 = container.EnumerateAllChildren<ImageSprite>().ToList();
            for (int i = 0; i < imgs3.Count; i++)
            {
                if (imgs3[i] != null && imgs3[i] != null && imgs3[i].BitmapData != null)
                {
                    imgs3[i].BitmapData.Dispose();
                }
            }

            List<NineSliceSprite> imgs4 = container.EnumerateAllChildren<NineSliceSprite>().ToList();
            for (int i = 0; i < imgs4.Count; i++)
            {
                if (imgs4[i] != null && imgs4[i].BitmapData != null)
                {
                    imgs4[i].BitmapData.Dispose();
                }
            }
        }

        /// <summary>
        /// Big HUD state without a background tint that returns its icon through ico. It is used
        /// for the released state of the CreateHudBigButton overload with an out parameter.
        /// </summary>
        static ContainerControl CreateHudBigButtonState(string iconImg, float icoWidth, float icoOffset, bool pressed, out BitmapBase ico)
        {
            ContainerControl cc = new ContainerControl();

            NineSliceSprite darkRect = new NineSliceSprite("Menus/assets/png/" + Assets.Hud.btn_dark, 285f, 195f, 0f, 48f, 0f, 48f);
            cc.AddChild(darkRect);

            ico = new BitmapBase(iconImg, false, 50, 50);
            ico.Name = "ico";
            ico.Center();
            if (icoWidth != 0)
            {
                ico.Width = icoWidth;
                ico.ScaleY = ico.ScaleX;
            }

            ico.X = darkRect.Width * 0.5f + icoOffset;
            ico.Y = darkRect.Height * 0.5f;
            cc.AddChild(ico);

            if (pressed)
            {
                Colorize.Tint(ico, 0, 25);
            }

            cc.AnchorBounds = new Rectangle(0f, 0f, darkRect.Width, darkRect.Height);

            return cc;
        }

        /// <summary>
        /// Exact, case-sensitive comparison with the showroom level path, so any other spelling of
        /// the path returns false.
        /// </summary>
        public static bool IsInShowroom()
        {
            return GameApplication.Instance.World.CurrentLevelPath == "Scenes/gyms/Gym_Showroom/showroom.level";
        }

        /// <summary>
        /// Returns the Main flag of the camera component at MainCameraPath. The component must
        /// exist in the stage's world, because its result is read without a null check.
        /// </summary>
        public static bool IsInMainTycoon(Stage stage)
        {
            CameraComponent c = stage.World.Root.FindComponent<CameraComponent>(MainCameraPath);
            return (c.Main);
        }

        /// <summary>
        /// Maps the class letters D, C, B, A, R and S to the large (_01) or small (_02) class
        /// image. The match is case-sensitive, and any other letter gives an empty string.
        /// </summary>
        public static string GetClassImage(CarClass carClass, bool isBig = true)
        {
            string icon = "";
            switch (carClass.ClassLetter) {
                case "D": 
                    icon = isBig ? "Menus/assets/png/" + Assets.collection.class_D_01 : "Menus/assets/png/" + Assets.collection.class_D_02;
                    break;
                case "C": 
                    icon = isBig ? "Menus/assets/png/" + Assets.collection.class_C_01 : "Menus/assets/png/" + Assets.collection.class_C_02;
                    break;
                case "B": 
                    icon = isBig ? "Menus/assets/png/" + Assets.collection.class_B_01 : "Menus/assets/png/" + Assets.collection.class_B_02;
                    break;
                case "A": 
                    icon = isBig ? "Menus/assets/png/" + Assets.collection.class_A_01 : "Menus/assets/png/" + Assets.collection.class_A_02;
                    break;
                case "R": 
                    icon = isBig ? "Menus/assets/png/" + Assets.collection.class_R_01 : "Menus/assets/png/" + Assets.collection.class_R_02;
                    break;
                case "S": 
                    icon = isBig ? "Menus/assets/png/" + Assets.collection.class_S_01 : "Menus/assets/png/" + Assets.collection.class_S_02;
                    break;
            }
            return icon;
        }
        /// <summary>
        /// Same mapping as GetClassImage with isBig false, returning the small (_02) image, or an
        /// empty string for unknown letters.
        /// </summary>
        public static string GetSmallClassImage(CarClass carClass)
        {
            string icon = "";
            switch (carClass.ClassLetter) {
                case "D": 
                    icon = "Menus/assets/png/" + Assets.collection.class_D_02;
                    break;
                case "C": 
                    icon = "Menus/assets/png/" + Assets.collection.class_C_02;
                    break;
                case "B": 
                    icon = "Menus/assets/png/" + Assets.collection.class_B_02;
                    break;
                case "A": 
                    icon = "Menus/assets/png/" + Assets.collection.class_A_02;
                    break;
                case "R": 
                    icon = "Menus/assets/png/" + Assets.collection.class_R_02;
                    break;
                case "S": 
                    icon = "Menus/assets/png/" + Assets.collection.class_S_02;
                    break;
            }
            return icon;
        }
        /// <summary>
        /// String overload: upper-cases the letter with ToLocalUpper before matching, so "b" gives
        /// the class B image. It returns the large (_01) image only, or an empty string for unknown
        /// letters.
        /// </summary>
        public static string GetClassImage(string carClass)
        {
            string icon = "";
            switch (carClass.ToLocalUpper()) {
                case "D": icon = "Menus/assets/png/" + Assets.collection.class_D_01; break;
                case "C": icon = "Menus/assets/png/" + Assets.collection.class_C_01; break;
                case "B": icon = "Menus/assets/png/" + Assets.collection.class_B_01; break;
                case "A": icon = "Menus/assets/png/" + Assets.collection.class_A_01; break;
                case "R": icon = "Menus/assets/png/" + Assets.collection.class_R_01; break;
                case "S": icon = "Menus/assets/png/" + Assets.collection.class_S_01; break;
            }
            return icon;
        }

        /// <summary>
        /// Chooses the require_many key for quantities above 1 and require_one otherwise, including
        /// 0. A level token overrides both with require_level. A null token is replaced by
        /// Token.Empty before use. The key is formatted with the token name and quantity, so 3 of a
        /// non-level token gives require_many with (name, 3).
        /// </summary>
        public static string GetSimpleRequirementString(Token token, int quantity)
        {
            string reason = quantity > 1 ? "menu.require_many" : "menu.require_one";
            token = token ?? Token.Empty;
            if (token.IsLevel()) reason = "menu.require_level";

            return reason.LocString(token.Name, quantity);
        }
        /// <summary>
        /// Normalizes both vectors, takes the arc-cosine of their dot product and converts it to
        /// degrees, giving an unsigned angle from 0 to 180. For (1,0) and (0,1) the dot is 0, so
        /// the result is 90.
        /// </summary>
        public static double AngleBetweenVectors(Vector2 a, Vector2 b)
        {
            a.Normalize();
            b.Normalize();
            return Math.Acos(a.Dot(b)) * 180 / Math.PI;
        }
        /// <summary>
        /// Formats a span with the prefix in front. When there is at least one whole day the result
        /// reads like "2D 3:05:09", with the day and hour unpadded; otherwise it reads "03:05:09".
        /// The second format uses arguments 0, 1 and 3, which are hours, minutes and seconds.
        /// </summary>
        public static string GetEventTime(TimeSpan timeObject, string prefix = "")
        {
            string time;
            if (timeObject.Days > 0)
            {
                time = prefix + String.Format("{0:D1}D {1:D1}:{2:D2}:{3:D2}", timeObject.Days, timeObject.Hours, timeObject.Minutes, timeObject.Seconds);
            }
            else
            {
                time = prefix + String.Format("{0:D2}:{1:D2}:{3:D2}", timeObject.Hours, timeObject.Minutes, timeObject.Minutes, timeObject.Seconds);
            }

            return time;
        }

        /// <summary>
        /// Records finder usage under achievementID, then picks one route in order. A task Hint
        /// goes through Redirector. An AltHint opens the shop on that building's tab. Otherwise a
        /// FinderHint key selects a hard-coded destination. Each route first pops every menu above
        /// the HUD so the destination opens on a clean stack. An unknown FinderHint only pops the
        /// stack.
        /// </summary>
        public static void RedirectFromTask(ITask task, Stage stage, string achievementID)
        {
            RootManager rootManager = DisplayObjectUtilities.GetRoot(stage);
            GameDDNAComponent ddnaComponent = stage.World.GetGlobalComponent<GameDDNAComponent>();
            ddnaComponent.AddFinderUsage(achievementID, "achievementBuilding");
            if (task.Hint != null)
            {
                rootManager.MenuStack.PopAllAbove(typeof(HUD));
                Redirector.Redirect(task.Hint.Data.MenuID, task.Hint, stage, false, false);
            }
            else if (task.AltHint != null)
            {
                rootManager.MenuStack.PopAllAbove(typeof(HUD));
                ShopMenuArg args = new ShopMenuArg();
                args.tabID = task.AltHint.MenuTypeID;
                args.buildingID = task.AltHint.Id;
                rootManager.MenuStack.Push(typeof(ShopMenu), args);
            }
            else if(!string.IsNullOrEmpty(task.Data.FinderHint))
            {
                rootManager.MenuStack.PopAllAbove(typeof(HUD));
                // An absent map yields an empty sequence, so the lookups below return null instead
                // of throwing.
                IEnumerable<BuildingComponent> buildings = GameDll.World.GetMap()?.GetBuildings(true) ?? Enumerable.Empty<BuildingComponent>();

                switch (task.Data.FinderHint)
                {
                    case "timedmodular_boat_orders":
                        BuildingComponent boatOrders = buildings.Where(b => b.BuildingID == "timedmodular_boat_orders").FirstOrDefault();
                        if (boatOrders != null)
                        {
                            // The main camera is made the active one before centring, so the iso
                            // camera controller found under it moves the visible view. An
                            // operational boat building opens its order menu; otherwise the
                            // building's own interaction runs if it is interactive.
                            CameraComponent c = stage.World.Root.FindComponent<CameraComponent>(MainCameraPath);
                            c.Main = true;
                            IsoCameraBehavior cameraController = ((Component)stage.World.MainCamera).GameObject.FindComponent<IsoCameraBehavior>(GameExt.FindDirection.Down);
                            cameraController.CenterOnBuilding(boatOrders, true);
                            if (boatOrders.IsOperational)
                                rootManager.MenuStack.Push(typeof(BoatOrderMenu), boatOrders as OrderComponent);
                            else {
                                if (boatOrders.IsInteractive)
                                    boatOrders.Interact();
                            }
                        }
                        break;
                    case "menu_trading":
                        BuildingComponent trading = buildings.Where(b => b.BuildingID == "menu_trading").FirstOrDefault();
                        Building tradingData = Buildings.Table.Where(b => b.MenuID == "menu_trading").FirstOrDefault();
                        // When the trading building is not on the map but its static data exists,
                        // the shop opens on that building's tab so the player can buy it. A built
                        // building opens the market menu with the component as data.
                        if (trading == null)
                        {
                            if (tradingData != null)
                            {
                                ShopMenuArg args = new ShopMenuArg();
                                args.tabID = tradingData.MenuTypeID;
                                args.buildingID = tradingData.Id;
                                rootManager.MenuStack.Push(typeof(ShopMenu), args);
                            }
                        }
                        else
                        {
                            rootManager.MenuStack.Push(typeof(Menus.Market.MarketMenu), trading);
                        }
                        break;
                    case "menu_magazine":
                        BuildingComponent magasine = buildings.Where(b => b.BuildingID == "menu_magazine").FirstOrDefault();
                        Building magasineData = Buildings.Table.Where(b => b.MenuID == "menu_magazine").FirstOrDefault();
                        // Same pattern as trading: an unbuilt magazine opens its shop entry, and a
                        // built one opens the newspaper menu.
                        if (magasine == null)
                        {
                            if (magasineData != null)
                            {
                                ShopMenuArg args = new ShopMenuArg();
                                args.tabID = magasineData.MenuTypeID;
                                args.buildingID = magasineData.Id;
                                rootManager.MenuStack.Push(typeof(ShopMenu), args);
                            }
                        }
                        else
                        {
                            rootManager.MenuStack.Push(typeof(NewspaperMenu));
                        }
                        break;
                    case "menu_car_center":
                        rootManager.MenuStack.Push(typeof(Menus.CarCenter.CarCenterV2));
                        break;

                    case "menu_racing_trial":
                        // The trials building must be on the map, since IsOperational is read
                        // right after GotoBuilding. The class selection menu opens only if the
                        // building is operational.
                        BuildingComponent trials = buildings.Where(b => b.BuildingID == "menu_racing_trial").FirstOrDefault();
                        Redirector.GotoBuilding(trials, stage);
                        if (trials.IsOperational)
                            rootManager.MenuStack.Push(typeof(TrialsClassSelection));
                        break;
                    case "menu_racing_career":
                        BuildingComponent career = buildings.Where(b => b.BuildingID == "menu_racing_career").FirstOrDefault();
                        Redirector.GotoBuilding(career, stage);
                        if (career.IsOperational)
                        {
                            // The debug flag Activate_old_Career chooses between the older career
                            // menu and the chapter menu.
                            if (UserInterface.Menus.Debug.Menus.Activate_old_Career)
                            {
                                rootManager.MenuStack.Push(typeof(Menus.RaceCareerMenu));
                            }
                            else
                            {
                                rootManager.MenuStack.Push(typeof(RaceCareerChapterMenu));
                            }
                        }
                        break;
                    case "menu_friends":
                        rootManager.MenuStack.PopAllAbove(typeof(HUD));

                        rootManager.MenuStack.Push(typeof(FriendsMenu));
                        break;
                }
            }

        }
        /// <summary>
        /// Pops menus above the HUD and hands the building to Redirector with forceOpenMenu and a
        /// true final flag. RedirectFromTask and RedirectFromToken pass false for both.
        /// </summary>
        public static void RedirectToBuilding(string menuID, BuildingComponent building, Stage stage, bool forceOpenMenu = false)
        {
            RootManager rootManager = DisplayObjectUtilities.GetRoot(stage);
            rootManager.MenuStack.PopAllAbove(typeof(HUD));
            Redirector.Redirect(menuID, building, stage, forceOpenMenu, true);
        }
        /// <summary>
        /// Finds where a token comes from, records finder usage tagged with the UI location the
        /// request came from, then redirects. A placed building opens its menu through Redirector.
        /// Otherwise, when only static building data exists, the shop opens on that building's tab.
        /// When neither exists, only the tracking event is sent.
        /// </summary>
        public static void RedirectFromToken(Token token, Stage stage, bool isTrafficInteractionBubble = false)
        {
            RootManager rootManager = DisplayObjectUtilities.GetRoot(stage);
            Building b;
            IEnumerable<BuildingComponent> buildingComponents = token.DetermineOrigin(stage.World, out b);
            
            BuildingComponent building = buildingComponents.FirstOrDefault();
            string tempLocationRawId = "";
            var ddnaComponent = stage.World.GetGlobalComponent<GameDDNAComponent>();
            // The location comes from the open prompt first, then the open popup, then the traffic
            // bubble flag, and finally the top menu's name. An open prompt or popup therefore
            // overrides isTrafficInteractionBubble.
            if (rootManager.PromptManager.CurrentPrompt != null)
            {
                tempLocationRawId = rootManager.PromptManager.CurrentPrompt.Name.ToString();
            }
            else if (rootManager.PopupManager.CurrentPopup != null)
            {
                tempLocationRawId = rootManager.PopupManager.CurrentPopup.Name.ToString();
            }
            else
            {
                if (isTrafficInteractionBubble)
                {
                    tempLocationRawId = "TrafficInteractionBubble";
                }
                else
                {
                    tempLocationRawId = rootManager.MenuStack.Top.Name.ToString();
                }
            }
            var trackingId = GetTrackingID(tempLocationRawId);
            ddnaComponent.AddFinderUsage(token, trackingId);
            if (building != null)
            {
                building = buildingComponents.FirstOrDefault();
                rootManager.MenuStack.PopAllAbove(typeof(HUD));
                Redirector.Redirect(building.Data.MenuID, building, stage, false, false);
            }
            else if (b != null)
            {
                // TriggerRedirect is called before the shop is pushed, and only on the shop path;
                // the building path goes through Redirect instead.
                Redirector.TriggerRedirect();
                rootManager.MenuStack.PopAllAbove(typeof(HUD));
                ShopMenuArg args = new ShopMenuArg();
                args.tabID = b.MenuTypeID;
                args.buildingID = b.Id;
                rootManager.MenuStack.Push(typeof(ShopMenu), args);

            }
        }

        /// <summary>
        /// Maps a prompt, popup or menu display name to a tracking location; "CarUpgradePopup" maps
        /// to "carCenter", and unknown names map to an empty string. The nameof cases match only
        /// when the display object's Name equals the class's simple name, so renaming a class
        /// changes the key it matches.
        /// </summary>
        public static string GetTrackingID(string locationRawId)
        {
            var locationID = "";
            switch (locationRawId)
            {
                case "CarCenterV2":
                case "CarUpgradePopup":
                    locationID = "carCenter";
                    break;
                case nameof(GarageMenu):
                case nameof(BoatOrderMenu):
                case nameof(TruckOrderMenu):
                    locationID = "orderBuildings";
                    break;
                case nameof(InsufficientResourcesPopup):
                    locationID = "popupMenu";
                    break;
                case nameof(InventoryMenu):
                    locationID = "storageBuildings";
                    break;
                case "menu_HUD":
                    locationID = "finderMenu";
                    break;
                case "RecipeSelector":
                    locationID = "productionBuildings";
                    break;
                case nameof(Menus.RecipeSelector3d):
                    locationID = "carBuildings";
                    break;
                case nameof(TrafficInteractionBubble):
                    locationID = "carInteraction";
                    break;
            }
            return locationID;
        }
        /// <summary>
        /// Builds a finder button from two btn_find bitmaps scaled to the given width with their
        /// aspect ratio kept. The second is darkened by a black tint at strength 20 and serves as
        /// both pressed and disabled. The button size comes from the scaled bitmap.
        /// </summary>
        public static FancyButton CreateFinderButton(float width)
        {
            BitmapBase icon = new BitmapBase(Assets.common.btn_find, false, 50, 50);
            icon.Width = width;
            icon.ScaleY = icon.ScaleX;
            BitmapBase pressicon = new BitmapBase(Assets.common.btn_find, false, 50, 50);
            pressicon.Width = width;
            pressicon.ScaleY = pressicon.ScaleX;
            Colorize.Tint(pressicon, 0x000000, 20);
            FancyButton button = new FancyButton(icon.Width, icon.Height, icon, pressicon, pressicon, 0f, new FancyButton.TapAnimationParams());
            return button;
        }
        /// <summary>
        /// The boss, ticking-clock and catch-up modes have their own icons; every other mode,
        /// including unlisted ones, uses the classic race icon.
        /// </summary>
        public static string GetRaceIcon(RacingProgression.RacingMode type)
        {
            string icon = "";
            switch (type) {
                case RacingProgression.RacingMode.FaceOffBoss:
                    icon = "Menus/assets/png/" + Assets.racing.icon_bossrace;
                    break;
                case RacingProgression.RacingMode.Race:
                    icon = "Menus/assets/png/" + Assets.racing.icon_classicrace;
                    break;
                case RacingProgression.RacingMode.TickingClock:
                    icon = "Menus/assets/png/" + Assets.racing.icn_tickingclock;
                    break;
                case RacingProgression.RacingMode.CatchUp:
                    icon = "Menus/assets/png/" + Assets.racing.icon_catchup;
                    break;
                case RacingProgression.RacingMode.RM_ClassicRace:
                    icon = "Menus/assets/png/" + Assets.racing.icon_classicrace;
                    break;
                case RacingProgression.RacingMode.Showdown:
                    icon = "Menus/assets/png/" + Assets.racing.icon_classicrace;
                    break;
                case RacingProgression.RacingMode.RM_TimeAttack:
                    icon = "Menus/assets/png/" + Assets.racing.icon_classicrace;
                    break;
                case RacingProgression.RacingMode.PracticeRace:
                    icon = "Menus/assets/png/" + Assets.racing.icon_classicrace;
                    break;
                default:
                    icon = "Menus/assets/png/" + Assets.racing.icon_classicrace;
                    break;
            }
            return icon;
        }
        /// <summary>
        /// Rarities 1 to 4 each have a fixed colour; 0, negative values and anything above 4 fall
        /// back to the default colour.
        /// </summary>
        public static uint GetColorByCarRarity(int CarRarity)
        {
            switch (CarRarity)
            {
                case 1:
                    return 0x535A62;
                case 2:
                    return 0x0DA8FF;
                case 3:
                    return 0xE31188;
                case 4:
                    return 0xF4A00C;
                default:
                    return 0x05172A;

            }
        }
        /// <summary>
        /// Builds an HTML img tag for text fields that accept HtmlText. The icon path is relative
        /// to Menus/assets/png, and the tag's width, height and left/right padding are inserted
        /// into the markup.
        /// </summary>
        public static string GetHtmlIcon(string icon, int width, int height, int paddingRight = 15, int paddingLeft = 0)
        {
            return $"<img src=\"Menus/assets/png/{icon}\" width=\"{width}\" height=\"{height}\" style=\"vertical-align: middle; padding-right: \"{paddingRight}\"; padding-left: \"{paddingLeft};\" />";

        }
        /// <summary>
        /// Loads the image to learn its aspect ratio, scales it to the requested height, and passes
        /// the rounded scaled width to GetHtmlIcon. A 100 by 50 image at height 25 gives a width of
        /// 50. When the bitmap data fails to load, it returns an empty string so no broken tag is
        /// inserted.
        /// </summary>
        public static string GetHtmlScaledIcon(string path, int height = 50, int paddingRight = 15, int paddingLeft = 0)
        {
            BitmapBase b = new BitmapBase("Menus/assets/png/" + path, false, 50, 50);
            b.Height = height;
            b.ScaleX = b.ScaleY;
            if (b.Image.BitmapData == null)
                return string.Empty;
            return GetHtmlIcon(path, (int)Math.Round(b.Width), height, paddingRight, paddingLeft);
        }
        /// <summary>
        /// Tokens that resolve to a building get BuildingToolTipData, and all others get
        /// TokenToolTipData. Both receive the same description, finder and duration flags.
        /// </summary>
        public static IToolTipData GetTokenTooltip(Token token, bool showDesc = false, bool showFind=false, bool showDuration=false)
        {
            var building = token.ToBuilding();

            if (building != null)
            {
                return new BuildingToolTipData(building){ ShowDesc = showDesc ,ShowFind = showFind ,ShowDuration = showDuration};
            }

            return new TokenToolTipData(token) { ShowDesc = showDesc, ShowFind = showFind , ShowDuration = showDuration};
        }

        /// <summary>
        /// Uses the building's shop image when the token resolves to a building, otherwise the
        /// token's production wheel icon. The asset prefix is added only when missing, so
        /// "icons/x.png" becomes "Menus/assets/png/icons/x.png" and an already prefixed path is
        /// left as is.
        /// </summary>
        public static string GetTokenImage(Token token)
        {
            var building = token.ToBuilding();

            string icon = building != null ? building.ShopImagePath : token.ProductionWheelIcon;

            return icon.StartsWith("Menus/assets/png/") ? icon : "Menus/assets/png/" + icon;
        }
        /// <summary>
        /// Builds a 128 px animated race toggle whose first state uses the button_on image and
        /// whose other states use the plain button. The locked state is desaturated at half alpha.
        /// A 144 px border is centred over it, 8 px larger on every side, in the additional visual
        /// container rather than in the state images.
        /// </summary>
        public static  Toggle CreateRaceToggle()
        {
            BitmapBase unpressed = new BitmapBase();
            unpressed.Img = "Menus/assets/png/" + Assets.racing.button_on;
            BitmapBase pressed = new BitmapBase();
            pressed.Img = "Menus/assets/png/" + Assets.racing.button;
            BitmapBase disabled = new BitmapBase();
            disabled.Img = "Menus/assets/png/" + Assets.racing.button;

            BitmapBase locked = new BitmapBase();
            locked.Img = "Menus/assets/png/" + Assets.racing.button;
            locked.Alpha = 0.5f;
            Colorize.Desaturate(locked);
            ToggleAnimated button = new ToggleAnimated(128, 128, unpressed, pressed, disabled,locked, 10f);
            NineSliceSprite border = new NineSliceSprite("Menus/assets/png/" + Assets.racing.border_button, 144, 144, 32, 32, 32, 32);
            border.Name = "border";
            border.X = button.AnchorBounds.Width * 0.5f - border.Width * 0.5f;
            border.Y = button.AnchorBounds.Height * 0.5f - border.Height * 0.5f;
            button.AdditionalVisualContainer.AddChild(border);
            return button;
            
        }
    }
}
