/*
 * Shows an order before production starts: the fuel reward amount, the recipe's ingredient tokens
 * and a start button with the localised "menu.PRODUCE" label. SetContent stores the order and
 * fills the views, and clicking start passes that stored order through Start. The button handler
 * is attached when the control is added to the stage and detached when it is removed.
 */
using System;
using System.Linq;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Popups.IAPBundlePopup.Component;
using static Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent;

namespace UserInterface.Menus.FuelDepot
{
    public class FuelBoxRecipeState : ContainerControl
    {
        public delegate void OnStart(IOrder order);

        private IOrder _data;

        private BitmapBase _fuelIco => GetChildByName("FuelIco") as BitmapBase;

        private TextBase _quantity => GetChildByName("Quantity") as TextBase;

        /// <summary>
        /// Exposes the same by-name lookup as the private property, so callers get the live child.
        /// </summary>
        public IAPButton StartButton => _startButton;
            
        private IAPButton _startButton => GetChildByName("StartButton") as IAPButton;

        private ContainerControl _tokenContainer => GetChildByName("TokenContainer") as ContainerControl;

        public OnStart Start;

        public FuelBoxRecipeState()
        {
            AddedToStage += Init;
            RemovedFromStage += Destroy;
        }

        private void Init(object sender, EventArgs e)
        {
            _startButton.onClick += OnStartRecipe;

            _startButton.SetLabel("menu.PRODUCE".LocString());
        }

        private void OnStartRecipe()
        {
            Start?.Invoke(_data);
        }

        private void Destroy(object sender, EventArgs e)
        {
            _startButton.onClick -= OnStartRecipe;
        }

        public void SetContent(IOrder data)
        {
            _data = data;

            // Only the first fuel reward is used; with none, the quantity text keeps its previous
            // value.
            var fuelReward = data.Rewards.Where(rd => rd.Token.Id == Constants.CURRENCYID_FUEL).FirstOrDefault();

            if (fuelReward != null)
            {
                _quantity.Text = "x"+fuelReward.Amount;
            }

            // Slots are prebuilt children named item_0, item_1 and so on, one per child index.
            // With 4 slots and a 2-entry recipe, item_0 and item_1 are filled and the other two
            // hidden. Recipe entries past the slot count are not shown.
            for (var i = 0; i < _tokenContainer.NumChildren; i++)
            {
                var tokenItem = _tokenContainer.GetChildByName("item_" + i) as IAPTokenView;
                
                if (data.Recipe.Count > i)
                {
                    tokenItem.Visible = true;
                    tokenItem.SetContent(data.Recipe[i]);
                }
                else
                {
                    tokenItem.Visible= false;
                }
            }

            // Layout is refreshed only after every slot's visibility has been set.
            _tokenContainer.UpdateLayout();

            
        }
    }
}
