/*
 * Base for the content views of in-app purchase bundle popups, which fill child display objects
 * from the bundle in `_data`. Construction ties the virtual `Init` and `Destroy` hooks to the
 * stage add and remove events, so subclasses run setup and teardown there. `SetTokenContent`
 * spreads the bundle's items across the `IAPTokenView` children. `SetrelevantInformation` fills
 * each child marked `IRelevant` from the bundle's first blueprint car, the bundle itself or the
 * player profile. Both methods read `_data`, so it must be assigned before either is called.
 * Owners attach to the public delegates to react to close, purchase and info clicks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Game;
using Game.Components.CRM;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Game.Components.PlayerProfile;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components.Generic;
using UserInterface.Menus.Store;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Utilities;
using UserInterface.Widgets;
using static Game.GameDll;

namespace UserInterface.Popups.IAPBundlePopup
{    
    public class IAPPopupContentBase : BaseBundle, IFastAccess
    {
        public delegate void OnClose();
        public OnClose OnCloseButtonClick;
        public delegate void OnPurchase(GameItemData bundle);
        public OnPurchase OnPurchaseClick;
        public delegate void OnInfo(GameItemData bundle);
        public OnInfo OnInfoClick;
        private IAPTokenRowContainer _tokenContainerBase;
        protected GameBundleItemData _data;
        /// <summary>
        /// Both token filling and relevant-information filling read through `_data`, so this value
        /// must be set before either runs.
        /// </summary>
        protected GameBundleItemData data { get { return _data; } set { _data = value; } }

        public FancyButton CloseButton => GetCloseButton();

        public ContainerControl TokenDisplayContainer => GetTokenDisplayContainer();

        [FastAccess]
        public Action<GameBundleItemData, Dictionary<string, GameRewardCalendarComponent.CalendarReward>, bool> OnPremiumInfoClick { get; internal set; }

        /// <summary>
        /// Setup and teardown follow stage membership rather than construction, so a subclass's
        /// `Init` runs each time the content is added to the stage.
        /// </summary>
        public IAPPopupContentBase()
        {
            AddedToStage += Init;
            RemovedFromStage += Destroy;
        }

        protected virtual void Destroy(object sender, EventArgs e)
    {}

        protected virtual void Init(object sender, EventArgs e)
    {}

        /// <summary>
        /// Raises the close callback only when a handler is attached.
        /// </summary>
        private void OnCloseButton()
        {
            if (OnCloseButtonClick != null)
                OnCloseButtonClick();
        }

        /// <summary>
        /// Returns null here; `TokenDisplayContainer` is null unless a subclass overrides this.
        /// </summary>
        protected virtual ContainerControl GetTokenDisplayContainer()
        { 
            return null;
        }

        /// <summary>
        /// Returns null here; `CloseButton` is null unless a subclass overrides this.
        /// </summary>
        protected virtual FancyButton GetCloseButton()
        {
            return null;
        }

        /// <summary>
        /// A `testCount` of -1 means "use the real item count"; any other value sets how many
        /// positions are filled. Example with 3 items and 5 positions: with -1, positions 0 to 2
        /// get items 0 to 2 and positions 3 and 4 are hidden. With a `testCount` of 5, positions 3
        /// and 4 instead show item 0 again.
        /// </summary>
        protected virtual void SetTokenContent(int testCount = -1)
        {
            // Get the tokens
            var tokens = _data.Items.ToList();

            // Get the token positions, and loop through them
            var tokenPositions = base.EnumerateAllChildren<IAPTokenView>().ToList();
            // Counts only filled positions. Hidden positions do not advance it, so once one
            // position is hidden, every later position is hidden too.
            var tokenIndex = 0;
            for (int i = 0; i < tokenPositions.Count; i++)
            {
                // Hide the position once the test count or the token count is reached
                if (testCount != -1 && tokenIndex >= testCount || tokenIndex >= (testCount == -1 ? tokens.Count : testCount))
                {
                    tokenPositions[i].Visible = false;
                    continue;
                }

                // Check for invalid overflows
                if (tokenIndex >= tokens.Count)
                {
                    // Reached only when `testCount` exceeds the item count. The first item is
                    // repeated, with an empty string in place of the name-and-id value.
                    tokenPositions[i].SetContent(tokens[0], tokenIndex, "");
                }
                else
                {
                    // Set the content
                    tokenPositions[i].SetContent(tokens[tokenIndex], tokenIndex, (_data.Name + _data.Id));
                }

                // Advances only after a position is filled, so items map to positions in child
                // enumeration order.
                tokenIndex++;
            }
        }

        /// <summary>
        /// Takes every descendant implementing `IRelevant` and dispatches on its concrete type and
        /// on its `DataSource` and `DataProperty`. Car data comes from the bundle's first blueprint
        /// item, matched to `Cars.Table` by blueprint token id. A missing blueprint, car or car
        /// info ends the whole method, not just the current component, so later components keep
        /// their previous content.
        /// </summary>
        protected virtual void SetrelevantInformation()
        {
            var components = EnumerateAllChildren<DisplayObject>().Where(item => item is IRelevant).ToList();
            for(var i = 0; i < components.Count; i++)
            {
                if (components[i] is RelevantTextField)
                {
                    var component = components[i] as RelevantTextField;

                    switch (component.DataSource)
                    {
                        case RelevantTextField.EDataSource.Car:
                            var blueprint = _data.Items.Where(item => item.Token.Type == Token.EType.Blueprint).FirstOrDefault();
                            // Stops the whole method when the bundle's first blueprint entry has
                            // no token.
                            if (blueprint.Token == null) return;

                            var car = Cars.Table.Where(c => c.BlueprintToken != null && c.BlueprintToken.Id == blueprint.Token.Id).FirstOrDefault();
                            if (car == null) return;

                            switch (component.DataProperty)
                            {
                                case RelevantTextField.EDataProperty.CarMake:
                                    SetText(component, (car.CarMake.Name).LocString().ToUpper());
                                    break;
                                case RelevantTextField.EDataProperty.CarPr:
                                    var carInfo = World.GetPlayerProgression().CarInfos.Where(ci => ci.Data.Id == car.Id).FirstOrDefault();
                                    if (carInfo == null) return;
                                    // The power rating is rounded to the nearest whole number and
                                    // followed by the localized `menu.PR` label, so a rating of
                                    // 512.6 shows as "513" plus the label.
                                    SetText(component, ((int)Math.Round(carInfo.Stats.ToPowerRating())).LocNumber() + " " + "menu.PR".LocString());

                                    break;
                                case RelevantTextField.EDataProperty.Name:
                                    SetText(component, (car.ShortName).LocString().ToUpper());
                                    break;
                            }
                            break;
                        case RelevantTextField.EDataSource.Bundle:
                            switch (component.DataProperty)
                            {
                                case RelevantTextField.EDataProperty.Name:
                                    // The later `SetText` call decides the final text, applying
                                    // the format string if one is set.
                                    component.Text = _data.Name;
                                    SetText(component, _data.Name);
                                    break;
                            }
                            break;
                        case RelevantTextField.EDataSource.PlayerProfile:
                            switch (component.DataProperty)
                            {
                                case RelevantTextField.EDataProperty.PlayerLevel:
                                    // Shows the player's level as plain digits.
                                    SetText(component, World.GetPlayerProfile().Level.ToString());
                                    break;
                                case RelevantTextField.EDataProperty.Name:
                                    if (World.GetPlayerProfile() != null)
                                    {
                                        var empireName = World.GetPlayerProfile().EmpireName;
                                        // An empty or null empire name falls back to the localized
                                        // default name.
                                        SetText(component, string.IsNullOrEmpty(empireName) ? "menu.DEFAULT_EMPIRE_NAME".LocString() : empireName);
                                    }
                                    break;
                            }
                            break;
                    }
                }
                else if(components[i] is RelevantBitmapBase)
                {
                    var component = (components[i] as RelevantBitmapBase);

                    BundleItem blueprint;
                    switch (component.DataSource)
                    {
                        // Bitmaps reuse the text field's data-source and property enums, and only
                        // the `Car` source is handled here.
                        case RelevantTextField.EDataSource.Car:
                            blueprint = _data.Items.Where(item => item.Token.Type == Token.EType.Blueprint).FirstOrDefault();
                            if (blueprint.Token == null) return;

                            var car = Cars.Table.Where(c => c.BlueprintToken != null && c.BlueprintToken.Id == blueprint.Token.Id).FirstOrDefault();
                            if (car == null) return;

                            switch (component.DataProperty)
                            {
                                case RelevantTextField.EDataProperty.CarClass:
                                    // `component.IsBig` selects which class image size is
                                    // returned.
                                    component.Img = MenuUtils.GetClassImage(car.CarClass, component.IsBig);
                                    break;

                                case RelevantTextField.EDataProperty.CarMake:
                                    component.Img = car.CarMake.Img;
                                    break;
                                case RelevantTextField.EDataProperty.CarBeautyShot:
                                    {
                                        // When no beauty shot path is set, the regular preview
                                        // image is shown instead.
                                        if(car.BeautyShotImagePath != string.Empty)
                                        {
                                            component.Img = car.BeautyShotImagePath;
                                        }
                                        else
                                        {
                                            component.Img = car.ImagePreviewPath;
                                        }
                                        break;
                                    }
                                case RelevantTextField.EDataProperty.CarImage:
                                    component.Img = car.ImagePreviewPath;
                                    break;
                            }
                            break;
                    }
                }
                else if (components[i] is BigBlueprint)
                {
                    var component = (components[i] as BigBlueprint);
                    // Blueprint items are kept in bundle order, so `component.Index` selects the
                    // Nth blueprint item, and it must be below their count.
                    var bundleItems = _data.Items.Where(item => item.Token.Type == Token.EType.Blueprint).ToList();
                    component.SetContent(bundleItems[component.Index].Token, false);
                }
                else if (components[i] is IAPStarContainer)
                {
                    var component = (components[i] as IAPStarContainer);

                    var blueprintData = _data.Items.Where(item => item.Token.Type == Token.EType.Blueprint).FirstOrDefault();
                    if (blueprintData.Token == null) return;

                    var car = Cars.Table.Where(c => c.BlueprintToken != null && c.BlueprintToken.Id == blueprintData.Token.Id).FirstOrDefault();
                    if (car == null) return;
                    // Star data comes from the player's progression entry for this car, not from
                    // static car data.
                    var carInfo = World.GetPlayerProgression().CarInfos.Where(ci => ci.Data.Id == car.Id).FirstOrDefault();
                    if (carInfo == null) return;

                    // The car's unlock state is passed together with its progression entry.
                    component.SetContent(carInfo, carInfo.IsUnlocked);
                }
            }
        }
        
        /// <summary>
        /// With no format string id, the text is shown as given. Otherwise the id is localized with
        /// `text` as its argument.
        /// </summary>
        void SetText(RelevantTextField textfield, string text)
        {
            if(textfield.FormatStringID == "")
                textfield.Text = text;
            else
                textfield.Text = textfield.FormatStringID.LocString(text);
        }

        /// <summary>
        /// Empty hook; subclasses override it to start their own animation.
        /// </summary>
        public virtual void PlayAnim()
        { }
    }
}
