/*
 * Connects scripted requests to the menu layer in three ways. Named verbs fire the open and close
 * handlers kept per menu type in two dictionaries. Menu and popup state changes are raised again
 * as events. Tutorial-style highlights are drawn on controls that menus register for a menu type.
 * Menus call RegisterControl first; Highlight(MenusTypes, ...) then looks up that registration,
 * picks a branch from the runtime type of the first control, filters by a name or id and sends
 * each match to a per-control overload. Those overloads share highlightTags, which pairs each
 * highlighted object with a TweenUpdateContext holding its tween tag, priority and tint progress.
 * ClearRegisteredControl stops those tweens and drops the registration, while registering again
 * for the same type overwrites it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UserInterface.Managers;
using Ixtarex.Sequences;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Util;
using UserInterface.Menus.CareerMenu;
using UserInterface.Utilities;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Utils;
using Game.Tutorial;
using Game.Tutorial.Menu;
using Game.Utils.Extensions;
using UserInterface.Components.Generic;
using UserInterface.Menus.HUD;
using UserInterface.Controls;
using UserInterface.Menus.Garage;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.CarCenter.CarUpgrade;
using UserInterface.Menus.Racing.TrialsMenu.Component;
using UserInterface.Menus.CarCenter.CarCenterV2Components;
using UserInterface.Menus.Orders.Truck;
using UserInterface.Menus.Shop;
using UserInterface.Menus.Inventory;
using UserInterface.Menus.Racing.Components;
using UserInterface.Menus.Buildings;
using UserInterface.Menus.BlueprintShop;
using UserInterface.Widgets;
using UserInterface.Popups.IAPBundlePopup.Component;
using GameObject = Ixtarex.Engine.GameObject;
using Color32 = Ixtarex.Engine.Color32;

namespace UserInterface.Bridges
{
    /// <summary>
    /// Each instance owns its own handler dictionaries, control registry and highlight list, so
    /// highlights started through one instance are only found and cleared through that same
    /// instance.
    /// </summary>
    [Scriptable]
    public class MenuInteractions : Bridge
    {
        #region Properties

        internal HUD HUD
        {
            get
            {
                // Looked up again on every access. The null-conditional chain and the 'as' cast
                // give null when Root, the menus layer or the named child is missing, or when the
                // child is not a HUD, so callers must tolerate null.
                return (Root?.LayerMenus?.GetChildByName(HUD.ControlName)) as HUD;
            }
        }
        #endregion
        #region Menu Opening and Closing functions     

        [Verb]
        [Scriptable]
        public void ToggleNameYourEmpireMenu()
        {
            // Only the Open handler is called, with this bridge as sender and no touch args.
            // Whether a second call closes the menu depends on what is attached, and with nothing
            // attached the ?. makes this a no-op.
            Open[MenusTypes.NameYourEmpire]?.Invoke(this, null);
        }

        [Scriptable]
        [Verb]
        public void ToggleCreateEmpireLogoMenu()
        {
            Open[MenusTypes.CreateEmpireLogo]?.Invoke(this, null);
        }

        [Verb]
        [Scriptable]
        public void ToggleCompetitionMenu()
        {
            Open[MenusTypes.CompetitionMenu]?.Invoke(this, null);
        }

        [Verb]
        [Scriptable]
        public void ToggleEventMenu()
        {
            Open[MenusTypes.EventMenu]?.Invoke(this, null);
        }

        [Verb]
        [Scriptable]
        public void ToggleShop()
        {
            Open[MenusTypes.Shop]?.Invoke(this, null);
        }

        [Scriptable]
        [Verb]
        public void ToggleSocial()
        {
            // The social verb opens the MENU_MAP entry, so it reaches whatever is attached for the
            // map menu.
            Open[MenusTypes.MENU_MAP]?.Invoke(this, null);
        }

        [Scriptable]
        [Verb]
        public void CloseCarProjects()
        {
            // Close verbs use the separate Close dictionary. A menu that only has an Open handler
            // attached ignores these calls.
            Close[MenusTypes.MENU_GARAGE_PROJECTS]?.Invoke(this, null);
        }

        [Verb]
        [Scriptable]
        public void CloseRaceCareerMenu()
        {
            Close[MenusTypes.MENU_RACE_CAREER]?.Invoke(this, null);
        }

        [Verb]
        [Scriptable]
        public void CloseRaceMenu()
        {
            Close[MenusTypes.MENU_RACE]?.Invoke(this, null);
        }

        [Verb]
        [Scriptable]
        public void CloseBuildingMenu()
        {
            Close[MenusTypes.MENU_BUILDING]?.Invoke(this, null);
        }

        [Scriptable]
        public void OpenBuildingMenu(BuildingComponent bCmp)
        {
            // The building component is passed as the sender rather than this bridge, which is
            // what BuidingDelegateWrapper inspects to decide whether to show the HUD's
            // interactable menu.
            Open[MenusTypes.MENU_BUILDING]?.Invoke(bCmp, null);
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised by StateChanged with the menu and its new state. Subscribers receive a struct
        /// argument, so each one gets its own copy.
        /// </summary>
        public event EventHandler<MenuStateEventArgs> State;

        /// <summary>
        /// Raised by PopupStateChanged to report whether the popup stack now has entries or is
        /// empty.
        /// </summary>
        public event EventHandler<PopupStateEventArgs> PopupStackState;

        [Scriptable]
        public enum MenuStates
        {
            Shown,
            Hidden,
            Ready,
            ButtonPressed,
            Service,
            Changed
        }

        [Scriptable]
        public enum PopupStates
        {
            Populated,
            Empty
        }

        [Verb]
        [Scriptable]
        public void PopupStateChanged(PopupStates state)
        {
            // No handler means no effect. The args struct is built only after the null check on
            // the event passes.
            PopupStackState?.Invoke(this, new PopupStateEventArgs(state));
        }

        [Verb]
        [Scriptable]
        public void StateChanged(MenusTypes menu, MenuStates state)
        {
            State?.Invoke(this, new MenuStateEventArgs(menu, state));
        }

        #endregion

        #region Data

        public struct MenuStateEventArgs
        {
            public MenusTypes menu;
            public MenuStates state;

            public MenuStateEventArgs(MenusTypes t, MenuStates s)
            {
                menu = t;
                state = s;
            }
        }
        public struct PopupStateEventArgs
        {
            public PopupStates state;

            public PopupStateEventArgs(PopupStates s)
            {
                state = s;
            }
        }

        #endregion

        #region AiFriend events

        [Scriptable]
        public event EventHandler AiFriendVisited;

        /// <summary>
        /// The event exists only to be fired on request, and this verb is its only raiser in this
        /// class.
        /// </summary>
        [Scriptable]
        [Verb]
        public void InvokeAiFriendVisited() => AiFriendVisited?.Invoke(this, EventArgs.Empty);

        #endregion

        #region OrderMissingTokens events

        [Scriptable]
        public event EventHandler OrderMissingTokens;

        [Verb]
        [Scriptable]
        public void InvokeOnOrderMissingTokens() => OrderMissingTokens?.Invoke(this, EventArgs.Empty);

        #endregion

        #region Fields

        /// <summary>
        /// Per-object highlight state. tag tells whether a highlight is live, Priority guards
        /// against lower-priority requests, and progress and increment drive the looping tint.
        /// </summary>
        private class TweenUpdateContext
        {
            /// <summary>
            /// Live tags come from Random.Next(0, Int32.MaxValue), which returns values from 0 up
            /// to Int32.MaxValue - 1, so a live tag can never equal this -1 marker.
            /// </summary>
            public const int INVALID_TWEEN_TAG = -1;

            /// <summary>
            /// UpdateProrityAndContinue only ever raises this value. One high-priority request
            /// therefore keeps lower-priority disable calls from removing the highlight while this
            /// context stays in the list.
            /// </summary>
            public HighlightPriority Priority = HighlightPriority.prio_base;

            /// <summary>
            /// progress is the tint percentage handed to Colorize.Tint, and it moves by increment
            /// on every tween repeat. Starting at 100 with a step of 5, the tint fades down before
            /// coming back up.
            /// </summary>
            internal int tag, progress = 100, increment = 5;
            internal DisplayObject target = null;

            internal TweenUpdateContext(DisplayObject tgt = null, int t = INVALID_TWEEN_TAG)
            {
                target = tgt;
                tag = t;
            }

            /// <summary>
            /// True only when the request changes something and is not outranked. Enabling needs no
            /// live tag and disabling needs a live one. For example, enable with tag -1 and equal
            /// priority gives true, while enable with a live tag gives false.
            /// </summary>
            internal bool UpdateNeeded(bool activate, HighlightPriority priority) => ((activate && tag == INVALID_TWEEN_TAG || !activate && tag != INVALID_TWEEN_TAG) && Priority <= priority);

            /// <summary>
            /// A disable from a lower priority than the stored one is refused. Otherwise the stored
            /// priority is raised to the request's priority, and an enable on an already live tag
            /// still stops here.
            /// </summary>
            internal bool UpdateProrityAndContinue(bool activate, HighlightPriority newpriority)
            {
                if (!activate && Priority > newpriority)
                    return false;
                else
                {
                    if (Priority < newpriority)
                        Priority = newpriority;
                    if (activate && tag != INVALID_TWEEN_TAG)
                        return false;
                    else
                        return true;
                }
            }
        }

        /// <summary>
        /// Called with the tint sprite's ColorTransform on every flash step, so an object that is
        /// not a display object can mirror the tint.
        /// </summary>
        delegate void ColorUpdate(ColorTransform c);

        /// <summary>
        /// Every MenusTypes value has a key from construction onward, so indexing by any enum value
        /// never throws. Entries stay null until handlers are added with +=.
        /// </summary>
        public Dictionary<MenusTypes, EventHandler<TouchEventArgs>> Open = new Dictionary<MenusTypes, EventHandler<TouchEventArgs>>();
        public Dictionary<MenusTypes, EventHandler<TouchEventArgs>> Close = new Dictionary<MenusTypes, EventHandler<TouchEventArgs>>();

        /// <summary>
        /// Keyed by the highlighted object, or by the id given to the core Highlight, such as a
        /// building. An entry exists only while a highlight is live or until ClearRegisteredControl
        /// purges it.
        /// </summary>
        List<Tuple<object, TweenUpdateContext>> highlightTags = new List<Tuple<object, TweenUpdateContext>>(2);

        /// <summary>
        /// Maps a menu type to the runtime type of its first registered control and the registered
        /// controls as objects. RegisterControl fills it and ClearRegisteredControl empties it.
        /// </summary>
        private Dictionary<MenusTypes, Tuple<Type, object[]>> controlsMap = new Dictionary<MenusTypes, Tuple<Type, object[]>>();
        #endregion

        #region Constructors

        public MenuInteractions(RootManager root) : base(root)
        {
            // Seeds both dictionaries with a null entry per enum value, so the += below and the
            // ?.Invoke calls in the verbs work without ContainsKey checks.
            foreach (MenusTypes type in Enum.GetValues(typeof(MenusTypes)))
            {
                Open.Add(type, null);
                Close.Add(type, null);
            }

            // The indexer compound assignment reads the null entry, combines it with the wrapper
            // and stores the result. Any handler a menu adds later for MENU_BUILDING runs
            // alongside this one.
            Open[MenusTypes.MENU_BUILDING] += BuidingDelegateWrapper;
        }

        private void BuidingDelegateWrapper(object sender, TouchEventArgs e)
        {
            // Senders that are not an InteractableComponent, such as this bridge from a verb, are
            // ignored here. The HUD is reached through the nullable property, so a missing HUD
            // also does nothing.
            if (sender is InteractableComponent)
            {
                HUD?.InteractableSelectedMenu(sender as InteractableComponent, 0);
            }
        }

        #endregion

        #region Highlight

        [Scriptable]
        public void Highlight(MenusTypes control, bool enable, HighlightPriority priority = HighlightPriority.prio_base, string name = "")
        {
            Tuple<Type, object[]> tuple;
            // On a miss TryGetValue leaves tuple null, so the null checks below turn a highlight
            // request for an unregistered menu type into a no-op.
            controlsMap.TryGetValue(control, out tuple);

            Type controlType = tuple?.Item1;
            object[] controls = tuple?.Item2;

            if (controlType != null && controls != null && controls.Length != 0)
            {
                // Only the first control picks the branch, and the checks run in this order. A
                // type matching several checks takes the earliest one, with ContainerControl and
                // Sprite tried last as general fallbacks.
                object o = controls[0];
                if (o is FancyButton)
                {
                    // A blank or whitespace name matches every control. Otherwise each branch
                    // compares its own key: Name, Index as text, or a data id.
                    controls.Select(x => x as FancyButton).Where(x => string.IsNullOrWhiteSpace(name) || x.Name == name).ForEach(x => Highlight(x, enable, priority, false));
                }
                else if (o is IAPButton)
                {
                    controls.Select(x => x as IAPButton).Where(x => string.IsNullOrWhiteSpace(name) || x.Name == name).ForEach(x => Highlight(x, enable, priority, false));
                }
                else if (o is BitmapBase)
                {
                    controls.Select(x => x as BitmapBase).Where(x => string.IsNullOrWhiteSpace(name) || x.Name == name).ForEach(x => Highlight(x, enable, priority, false));
                }
                else if (o is BlueprintOffer)
                {
                    controls.Select(x => x as BlueprintOffer).Where(x => string.IsNullOrWhiteSpace(name) || x.Index.ToString() == name).ForEach(x => Highlight(x, enable, priority, false));
                }
                else if (o is GarageRecipeItem)
                {
                    // Recipe-like controls pass isFlash true and get the looping colour tint.
                    // Branches passing false get an arrow or pulse child attached instead.
                    controls.Select(x => x as GarageRecipeItem).Where(x => string.IsNullOrWhiteSpace(name) || x.Index.ToString() == name).ForEach(x => Highlight(x, enable, priority, true));
                }
                else if (o is CarUpgradeRecipeItem)
                {
                    controls.Select(x => x as CarUpgradeRecipeItem).Where(x => string.IsNullOrWhiteSpace(name) || x.Index.ToString() == name).ForEach(x => Highlight(x, enable, priority, false));
                }
                else if (o is TrialsCampaignEntry)
                {
                    // List entries are highlighted through the top menu's own tutorial highlight
                    // by index and id, not through a tween on the entry itself.
                    controls.Select(x => x as TrialsCampaignEntry).Where(x => string.IsNullOrWhiteSpace(name) || x.RaceCampaign.Id == name).ForEach(x => HighlightListItem(x, enable, priority, x.Index, name));
                }
                else if (o is CarClassView)
                {
                    controls.Select(x => x as CarClassView).Where(x => string.IsNullOrWhiteSpace(name) || x.CarClass.Id == name).ForEach(x => HighlightListItem(x, enable, priority, x.Index, name));
                }
                else if (o is RacingCarCard)
                {
                    controls.Select(x => x as RacingCarCard).Where(x => string.IsNullOrWhiteSpace(name) || x.ProjectData.Data.Id == name).ForEach(x => HighlightListItem(x, enable, priority, x.Index, name));
                }
                else if (o is CarProjectView)
                {
                    controls.Select(x => x as CarProjectView).Where(x => string.IsNullOrWhiteSpace(name) || x.Index.ToString() == name).ForEach(x => HighlightCarProject(x, enable, priority, x.Index));
                }
                else if (o is TruckOrder)
                {
                    controls.Select(x => x as TruckOrder).Where(x => string.IsNullOrWhiteSpace(name) || x.Index.ToString() == name).ForEach(x => Highlight(x, enable, priority, false));
                }
                else if (o is ClientCard)
                {
                    controls.Select(x => x as ClientCard).Where(x => string.IsNullOrWhiteSpace(name) || x.Index.ToString() == name).ForEach(x => Highlight(x, enable, priority, false));
                }
                else if (o is ShopItemDetailed)
                {
                    // Shop entries are matched by building id and carry the building's MenuTypeID,
                    // so ShopMenu can locate the entry by category and id.
                    controls.Select(x => x as ShopItemDetailed).Where(x => string.IsNullOrWhiteSpace(name) || x.data.building?.Id == name).ForEach(x => HighlightShopItem(x, enable, priority, x.data.building.MenuTypeID, name));
                }
                else if (o is ShopItemThumbnail)
                {
                    controls.Select(x => x as ShopItemThumbnail).Where(x => string.IsNullOrWhiteSpace(name) || x.data.building?.Id == name).ForEach(x => HighlightShopItem(x, enable, priority, x.data.building.MenuTypeID, name));
                }
                else if (o is ShopBigItem)
                {
                    controls.Select(x => x as ShopBigItem).Where(x => string.IsNullOrWhiteSpace(name) || x.DataReport.building?.Id == name).ForEach(x => HighlightShopItem(x, enable, priority, x.DataReport.building.MenuTypeID, name));
                }
                else if (o is TokenThumbnail)
                {
                    controls.Select(x => x as TokenThumbnail).Where(x => string.IsNullOrWhiteSpace(name) || x.data.token?.Id == name).ForEach(x => Highlight(x, enable, priority, false));
                }
                else if (o is Recipe)
                {
                    controls.Select(x => x as Recipe).Where(x => string.IsNullOrWhiteSpace(name) || x.data?.Id == name).ForEach(x => Highlight(x, enable, priority, true));
                }
                else if (o is PedalAsset)
                {
                    controls.Select(x => x as PedalAsset).Where(x => string.IsNullOrWhiteSpace(name) || x.Name == name).ForEach(x => Highlight(x, enable, priority, false));
                }
                else if (o is PedalAssetV2)
                {
                    controls.Select(x => x as PedalAssetV2).Where(x => string.IsNullOrWhiteSpace(name) || x.Name == name).ForEach(x => Highlight(x, enable, priority, false));
                }
                else if (o is QueuedSlot)
                {
                    controls.Select(x => x as QueuedSlot).Where(x => string.IsNullOrWhiteSpace(name) || x.data?.Id == name).ForEach(x => Highlight(x, enable, priority, true));
                }
                else if (o is CareerRaceButtonV3)
                {
                    controls.Select(x => x as CareerRaceButtonV3).Where(x => string.IsNullOrWhiteSpace(name) || x.Data.RaceID == name).ForEach(x => Highlight(x, enable, priority, false));
                }
                else if (o is ParallelSlot)
                {
                    controls.Select(x => x as ParallelSlot).Where(x => string.IsNullOrWhiteSpace(name) || x.Index.ToString() == name).ForEach(x => Highlight(x, enable, priority, true));
                }
                else if (o is ContainerControl)
                {
                    controls.Select(x => x as ContainerControl).Where(x => string.IsNullOrWhiteSpace(name) || x.Name == name).ForEach(x => Highlight(x, enable, priority, false));
                }
                else if (o is Sprite)
                {
                    // Plain sprites are the last fallback. Controls that match none of these types
                    // are ignored silently.
                    controls.Select(x => x as Sprite).Where(x => string.IsNullOrWhiteSpace(name) || x.Name == name).ForEach(x => Highlight(x, enable, priority, false));
                }
            }
        }

        [Scriptable]
        public void Highlight(ButtonBase btn, bool enable, HighlightPriority priority)
        {
            // Reuses the live context for this button when one exists. Otherwise a fresh context
            // is only added to highlightTags once the core method actually starts a highlight.
            TweenUpdateContext c = highlightTags.Find(x => x.Item1 == btn)?.Item2 ?? new TweenUpdateContext(btn);
            if (!c.UpdateNeeded(enable, priority))
                return;
            if (!c.UpdateProrityAndContinue(enable, priority))
                return;
            Highlight(c, enable);
        }

        /// <summary>
        /// Acts only at tutorial priority and only when the top of the HUD menu stack is a
        /// MenuBase. The item argument is unused, because the menu draws the highlight from index
        /// and name.
        /// </summary>
        public void HighlightListItem(Sprite item, bool enable, HighlightPriority priority, int index, string name)
        {
            if (priority == HighlightPriority.prio_tutorial)
            {
                Menu top = HUD.MenuStack.Top;
                if (top is MenuBase)
                {
                    if (enable)
                        (top as MenuBase).SetTutorialHighlight(index, name);
                    else
                        (top as MenuBase).ResetTutorialHighlight();
                }
            }
        }

        /// <summary>
        /// Same pattern as HighlightListItem, but for CarCenterMenu, which receives the index with
        /// an empty name.
        /// </summary>
        public void HighlightCarProject(Sprite item, bool enable, HighlightPriority priority, int index)
        {
            if (priority == HighlightPriority.prio_tutorial)
            {
                Menu top = HUD.MenuStack.Top;
                if (top is UserInterface.Menus.CarCenter.CarCenterMenu)
                {
                    if (enable)
                        (top as UserInterface.Menus.CarCenter.CarCenterMenu).SetTutorialHighlight(index, "");
                    else
                        (top as UserInterface.Menus.CarCenter.CarCenterMenu).ResetTutorialHighlight();
                }
            }
        }

        /// <summary>
        /// At tutorial priority the ShopMenu on top of the stack does the highlighting. At any
        /// other priority the item gets the flashing tint instead.
        /// </summary>
        public void HighlightShopItem(Sprite item, bool enable, HighlightPriority priority, string menuTypeId, string buildingId)
        {
            if (priority == HighlightPriority.prio_tutorial)
            {
                if (enable)
                {
                    if (HUD.MenuStack.Top is ShopMenu)
                    {
                        (HUD.MenuStack.Top as ShopMenu).SetTutorialHighlight(menuTypeId, buildingId);
                    }
                }
                else
                {
                    if (HUD.MenuStack.Top is ShopMenu)
                    {
                        (HUD.MenuStack.Top as ShopMenu).ResetTutorialHighlight(true);
                    }
                }
            }
            else
            {
                // isFlash true makes this call go through the Sprite overload's priority gates
                // before the tint starts.
                Highlight(item, enable, priority, true);
            }
        }

        [Scriptable]
        public void Highlight(DisplayObject item, bool enable, HighlightPriority priority)
        {
            // Same gating as the ButtonBase overload. It calls the core with isFlash false, so a
            // container target gets an arrow or pulse child.
            TweenUpdateContext c = highlightTags.Find(x => x.Item1 == item)?.Item2 ?? new TweenUpdateContext(item);
            if (!c.UpdateNeeded(enable, priority))
                return;
            if (!c.UpdateProrityAndContinue(enable, priority))
                return;
            Highlight(c, enable);
        }

        [Scriptable]
        public void Highlight(Sprite item, bool enable, HighlightPriority priority, bool isFlash = false)
        {
            TweenUpdateContext c = highlightTags.Find(x => x.Item1 == item)?.Item2 ?? new TweenUpdateContext(item);
            // The duplicate and priority gates run only for flashing. Non-flash requests go
            // straight to the core, which still ignores an enable on a live tag and a disable on
            // an idle one.
            if (isFlash)
            {
                if (!c.UpdateNeeded(enable, priority))
                    return;
                if (!c.UpdateProrityAndContinue(enable, priority))
                    return;
            }
            Highlight(c, enable, null, null, isFlash);
        }

        [Scriptable]
        public void Highlight(GameObject building, bool enable, HighlightPriority priority)
        {
            // The lookup key is the building object itself, and a new context starts without a
            // target. A disable for a building with no live entry therefore stops at UpdateNeeded.
            TweenUpdateContext c = highlightTags.Find(x => x.Item1 == building)?.Item2 ?? new TweenUpdateContext();
            if (!c.UpdateNeeded(enable, priority))
                return;
            // Copies the tint sprite's transform onto the building. The X component of each
            // channel goes into the float Color, and the Y component is cast to a byte for the
            // Color32.
            ColorUpdate onUpdate = (ColorTransform t) => building.ApplyColourMask(new Ixtarex.Engine.Color(t.red.X, t.green.X, t.blue.X, t.alpha.X), new Color32((byte)t.red.Y, (byte)t.green.Y, (byte)t.blue.Y, (byte)t.alpha.Y));
            if (enable && c.target == null)
            {
                // A new Sprite becomes the tween target, and its ColorTransform is the value
                // onUpdate passes to the building. A disable never reaches here, because the live
                // entry already has its target.
                c.target = new Sprite();
            }
            if (!c.UpdateProrityAndContinue(enable, priority))
                return;
            // The building is passed as id, so the entry is stored under the building and later
            // lookups by building find it.
            Highlight(c, enable, onUpdate, building, true);
        }

        /// <summary>
        /// Starts or stops one highlight. Enabling needs an idle tag, and disabling needs a live
        /// one. Any other combination falls through both branches and does nothing.
        /// </summary>
        void Highlight(TweenUpdateContext context, bool enable, ColorUpdate onUpdate = null, object id = null, bool isFlash = false)
        {
            if (context.target == null)
                return;
            // Looked up before an enable adds a new entry, so it only matters on the disable path,
            // where it locates the entry to remove.
            Tuple<object, TweenUpdateContext> entry = highlightTags.Find(x => id != null ? x.Item1 == id : x.Item1 == context.target);
            if (context.tag == TweenUpdateContext.INVALID_TWEEN_TAG && enable)
            {
                // Registers the entry before the tween starts, keyed by id when given so that
                // building highlights are found by building.
                highlightTags.Add(Tuple.Create(id ?? context.target, context));
                // A new Random instance is used per highlight. Its value only tags the tween so
                // that TweenMax.KillAllByTag can stop it later.
                context.tag = new System.Random().Next(0, Int32.MaxValue);
                if (isFlash)
                {
                    // Each repeat tints at progress, mirrors it through onUpdate, then steps. From
                    // 100 the step flips to -5 (100, 95, ... 0), flips to +5 at 0, and flips back
                    // at 100, so the tint cycles in steps of five.
                    TweenDelegate act = (tween, param) =>
                        {
                            Colorize.Tint(context.target, 0xFFFEC2, context.progress);
                            onUpdate?.Invoke(context.target.ColorTransform);
                            context.increment *= !(context.progress < 100 && context.progress > 0) ? -1 : 1;
                            context.progress += context.increment;
                        };
                    // A repeating tween whose onRepeat drives the tint. It is tagged with
                    // context.tag, and that tag is how the disable path and KillAndResetTag stop
                    // it.
                    TweenMax.To(context.target, 300, new { repeat = -1, onRepeat = act }, context.tag);
                }
                else
                {
                    // These named buttons and career race buttons get a pulse child. Every other
                    // container gets an arrow child.
                    if ((context.target as DisplayObjectContainer)?.Name == "shopButton" ||
                    (context.target as DisplayObjectContainer)?.Name == "prodButton" ||
                    (context.target as DisplayObjectContainer)?.Name == "editButton" ||
                    (context.target as DisplayObjectContainer)?.Name == "friendsButton" ||
                    (context.target as DisplayObjectContainer)?.Name == "gasPedal" ||
                    context.target is CareerRaceButtonV3)
                    {
                        // The name lookup stops a second pulse from being added. A target that is
                        // not a container gets no child at all.
                        if ((((context.target is DisplayObjectContainer) &&
                        ((context.target as DisplayObjectContainer).GetChildByName("tutorial_pulse") as TutorialPulse) == null)))
                        {
                            TutorialPulse tutArrow = new TutorialPulse();
                            tutArrow.Name = "tutorial_pulse";
                            (context.target as DisplayObjectContainer).AddChild(tutArrow);
                        }
                    }
                    else
                    {
                        if ((((context.target is DisplayObjectContainer) &&
                        ((context.target as DisplayObjectContainer).GetChildByName("tutorial_arrow_hilight") as TutorialHighlightArrow) == null)))
                        {
                            TutorialHighlightArrow tutArrow = new TutorialHighlightArrow();
                            tutArrow.Name = "tutorial_arrow_hilight";
                            (context.target as DisplayObjectContainer).AddChild(tutArrow);
                        }
                    }
                }
            }
            else if (context.tag != TweenUpdateContext.INVALID_TWEEN_TAG && !enable)
            {
                // Tints at zero and clears the transform before killing the tween. onUpdate then
                // receives the cleared transform, which also resets a building's colour mask.
                if (isFlash)
                {
                    Colorize.Tint(context.target, 0xFFFEC2, 0);
                    Colorize.ClearColorTransform(context.target);
                    onUpdate?.Invoke(context.target.ColorTransform);
                    TweenMax.KillAllByTag(context.tag);
                }
                else
                {
                    // Removes whichever arrow or pulse child is present, found by the names used
                    // when it was added. The entry's key is used because it is the object the
                    // child was attached to.
                    if (entry.Item1 is DisplayObjectContainer)
                    {
                        if ((entry.Item1 as DisplayObjectContainer).GetChildByName("tutorial_arrow_hilight") != null)
                        {
                            (entry.Item1 as DisplayObjectContainer).RemoveChild((entry.Item1 as DisplayObjectContainer).GetChildByName("tutorial_arrow_hilight"));
                        }
                        if ((entry.Item1 as DisplayObjectContainer).GetChildByName("tutorial_pulse") != null)
                        {
                            (entry.Item1 as DisplayObjectContainer).RemoveChild((entry.Item1 as DisplayObjectContainer).GetChildByName("tutorial_pulse"));
                        }
                    }
                }
                // Dropping the entry makes the next request for this object build a fresh context
                // with an idle tag and the default priority.
                highlightTags.Remove(entry);
            }
        }

        /// <summary>
        /// Stops a live tween and marks the context idle, so ClearRegisteredControl can then purge
        /// it from highlightTags as an idle entry.
        /// </summary>
        void KillAndResetTag(TweenUpdateContext c)
        {
            if (c != null && c.tag != TweenUpdateContext.INVALID_TWEEN_TAG)
            {
                TweenMax.KillAllByTag(c.tag);
                c.tag = TweenUpdateContext.INVALID_TWEEN_TAG;
            }
        }
        #endregion

        /// <summary>
        /// Unregistered types do nothing, and the listener is not notified. Otherwise highlights on
        /// the registered controls are stopped, idle entries are purged, and the listener's
        /// BuildingInteractionEventsComponent is told which type was deregistered.
        /// </summary>
        internal void ClearRegisteredControl(MenusTypes type, GameObject listener = null)
        {
            if (controlsMap.ContainsKey(type))
            {
                // Controls without a live highlight entry give a null context, which
                // KillAndResetTag ignores.
                controlsMap[type]?.Item2?.ForEach(x => KillAndResetTag(highlightTags.Find(y => x == y.Item1)?.Item2));
                // Purges every idle entry in the list, not just those of this menu type. A copy
                // from FindAll is iterated, so removing during the loop is safe.
                highlightTags.FindAll(x => x.Item2.tag == TweenUpdateContext.INVALID_TWEEN_TAG).ForEach(y => highlightTags.Remove(y));
                controlsMap.Remove(type);
                if (listener != null)
                {
                    BuildingInteractionEventsComponent cmp = listener.GetComponent<BuildingInteractionEventsComponent>();
                    if (cmp != null)
                    {
                        cmp.Deregistered = type;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a single control in a one-element array, so hasItem is true whenever control is
        /// not null. The result replaces any earlier registration for the type.
        /// </summary>
        internal bool RegisterControl<T>(MenusTypes type, T control, GameObject listener = null)
        {
            if (control != null)
            {
                var item = Tuple.Create(control.GetType(), new object[] { control });
                bool hasItem = item.Item2.Length != 0;
                // Overwrites without clearing. Highlights on the previous controls stay in
                // highlightTags until ClearRegisteredControl runs for this type.
                controlsMap[type] = item;
                // The listener is told only when something was registered. A null listener or one
                // without the component is skipped.
                if (listener != null && hasItem)
                {
                    BuildingInteractionEventsComponent cmp = listener.GetComponent<BuildingInteractionEventsComponent>();
                    if (cmp != null)
                    {
                        cmp.Registered = type;
                    }
                }
                return hasItem;
            }
            else return false;
        }

        internal bool RegisterControl<T>(MenusTypes type, T[] controls, GameObject listener = null)
        {
            // Rejects null or empty arrays, and arrays whose first element is null, because the
            // first element's type picks the Highlight branch.
            if (controls != null && controls.Length != 0 && controls[0] != null)
            {
                // Null elements are dropped after the first one. For example, [a, null, b] is
                // stored as [a, b] with a's type, so hasItem is always true on this path.
                var item = Tuple.Create(controls[0].GetType(), controls.Where(x => x != null).Select(x => (object)x).ToArray());
                bool hasItem = item.Item2.Length != 0;
                controlsMap[type] = item;
                if (listener != null && hasItem)
                {
                    BuildingInteractionEventsComponent cmp = listener.GetComponent<BuildingInteractionEventsComponent>();
                    if (cmp != null)
                    {
                        cmp.Registered = type;
                    }
                }
                return hasItem;
            }
            else return false;
        }

    }
}
