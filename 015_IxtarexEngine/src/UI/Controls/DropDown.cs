/*
 * A drop-down control: a button sprite toggles a hidden options container laid out vertically
 * below it. Option sprites are built only while expanded: setting Options while collapsed just
 * marks them dirty, and Open rebuilds them through CreateItemFunction, mapping each sprite back to
 * its OptionData in optionBySprite. A tap whose target is one of those sprites selects it through
 * SetSelectedOption, which runs the option's callback and TriggerChange, and then closes the list.
 * While open, a stage TouchBegin listener closes the list when a touch lands outside this control.
 * SetSprite adds a replacement sprite before removing the one it replaces.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine.UI.Controls
{
    public class DropDown : Control, IValueProvider<object>
    {
        /// <summary>
        /// The stored label is also reapplied when a new button sprite is assigned, so it survives
        /// replacing the button.
        /// </summary>
        public string Label
        {
            get { return label; }
            set
            {
                label = value;
                if (ButtonSprite is ILocalized)
                    ((ILocalized)ButtonSprite).Text = value;
            }
        }

        public string LabelID
        {
            get { return labelID; }
            set
            {
                labelID = value;
                if (ButtonSprite is ILocalized)
                    ((ILocalized)ButtonSprite).StringID = value;
            }
        }

        /// <summary>
        /// The setter takes the first option whose Value equals the given value, so Options must
        /// already be set for the lookup to enumerate.
        /// </summary>
        public object Value
        {
            get { return selectedOption.Value; }
            set
            {
                OptionData data = options.FirstOrDefault(x => x.Value.Equals(value));
                SetSelectedOption(data);
            }
        }

        public DisplayObject ButtonSprite
        {
            get { return buttonSprite; }
            set { SetSprite(value, SpriteType.ButtonSprite); }
        }

        public DisplayObject OptionSprite
        {
            get { return optionSprite; }
            set { SetSprite(value, SpriteType.OptionSprite); }
        }

        public DisplayObject OptionsBackgroundSprite
        {
            get { return optionsBackgroundSprite; }
            set { SetSprite(value, SpriteType.OptionsBackgroundSprite); }
        }

        public ContainerControl OptionsContainer
        {
            get { return optionsContainer; }
            private set { optionsContainer = value; }
        }

        /// <summary>
        /// Sprites are rebuilt at once only when expanded; otherwise the rebuild waits for the next
        /// Open.
        /// </summary>
        public IEnumerable<OptionData> Options
        {
            get { return options; }
            set { options = value; SetOptionsClips(); }
        }
        public bool HideSelected { get; set; }

        /// <summary>
        /// Assigning true or false always calls Open or Close, so Expand or Contract fire even when
        /// the state does not change.
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (value)
                    Open();
                else
                    Close();
            }
        }

        public OptionData SelectedOptionData
        {
            get { return selectedOption; }
        }

        /// <summary>
        /// The getter gives null while no sprite maps to the selected option, for example before
        /// the first Open; the setter needs a current option sprite, because the dictionary indexer
        /// throws for an unknown key.
        /// </summary>
        public DisplayObject SelectedOptionSprite
        {
            get { return GetSpriteByOption(selectedOption); }
            set { SetSelectedOption(GetOptionBySprite(value)); }
        }

        /// <summary>
        /// Holds the current option sprites as keys; SetOptionsClips replaces the whole dictionary
        /// on each rebuild.
        /// </summary>
        private Dictionary<DisplayObject, OptionData> optionBySprite = new Dictionary<DisplayObject, OptionData>();
        public Action<object> Expand;
        public Action<object> Contract;
        public CreateItemDelegate CreateItemFunction;
        public ItemSetSelectedDelegate ItemSetSelected;
        /// <summary>
        /// Starts as an empty OptionData so Value and the old value passed to TriggerChange can be
        /// read before any selection.
        /// </summary>
        private OptionData selectedOption = new OptionData();
        /// <summary>
        /// Starts true so that the first Open builds the option sprites.
        /// </summary>
        private bool optionsAreDirty = true;

        /// <summary>
        /// Chooses which slot SetSprite fills; Custom only adds the sprite as a child.
        /// </summary>
        private enum SpriteType
        {
            Custom,
            ButtonSprite,
            OptionSprite,
            OptionsBackgroundSprite,
        }

        private IEnumerable<OptionData> options;
        private DisplayObject buttonSprite;
        private DisplayObject optionSprite;
        private DisplayObject optionsBackgroundSprite;
        private ContainerControl optionsContainer;
        /// <summary>
        /// Type of the OptionSprite template, which DefaultCreateItemFunction instantiates for each
        /// option.
        /// </summary>
        private Type itemType;
        private bool isExpanded;
        private string label = "";
        private string labelID;

        /// <summary>
        /// Runs the parameterless constructor first, so the default button exists and is then
        /// replaced by any supplied button sprite.
        /// </summary>
        public DropDown(DisplayObject buttonSprite = null, DisplayObject optionSprite = null, DisplayObject optionsBackgroundSprite = null) : this()
        {
            SetSprites(buttonSprite, optionSprite, optionsBackgroundSprite);
        }

        public DropDown()
        {
            this.CreateItemFunction = DefaultCreateItemFunction;
            // The container starts hidden; Open and Close toggle its visibility.
            this.optionsContainer = new ContainerControl { Name = "OptionsContainer" };
            this.optionsContainer.Layout = new VerticalLayout { VAnchor = VerticalAnchor.Top, HAnchor = HorizontalAnchor.Center };
            AddChild(this.optionsContainer);
            this.optionsContainer.Visible = false;

            if (this.buttonSprite == null)
            {
                // Default button with a 150 by 40 dark gray background inserted at index 0,
                // beneath any other content of the button.
                Button button = new Button();

                Sprite labelBackground = new Sprite();
                labelBackground.Graphics.BeginFill(Color32.DarkGray);
                labelBackground.Graphics.DrawRect(0, 0, 150, 40);
                labelBackground.Graphics.EndFill();
                button.AddChildAt(labelBackground, 0);

                ButtonSprite = button;
            }

            // One handler for the whole control; OnTap tells the button from option sprites by the
            // touch target.
            this.TouchTap += OnTap;
        }

        private void OnTap(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.Target == buttonSprite)
            {
                ToggleOpen();
            }
            else
            {
                // Any target that is neither the button nor an option sprite key is ignored.
                if (optionBySprite.ContainsKey((DisplayObject)touchEvent.Target))
                {
                    OptionSelected((DisplayObject)touchEvent.Target);
                    Close();
                }
            }
        }

        private void ToggleOpen()
        {
            if (isExpanded)
            {
                Close();
            }
            else
            {
                Open();
            }
        }

        /// <summary>
        /// Shows the list, hooks the stage for outside touches, rebuilds dirty options, marks the
        /// selected item, sizes the background, then fires Expand.
        /// </summary>
        private void Open()
        {
            isExpanded = true;
            optionsContainer.Visible = true;

            if (optionsBackgroundSprite != null)
            {
                optionsBackgroundSprite.Visible = true;
            }

            // Without a stage, touches outside the control cannot close the list.
            if (Stage != null)
            {
                Stage.TouchBegin += OnTouchStage;
            }

            // This must run after isExpanded is set to true, or SetOptionsClips would only mark
            // the options dirty again.
            if (optionsAreDirty)
                SetOptionsClips();

            DisplayObject selected = SelectedOptionSprite;
            foreach (var sprite in optionsContainer.Children)
            {
                // ItemSetSelected lets each item draw its own selected or unselected state.
                if (HideSelected)
                    sprite.Visible = sprite != selected;
                ItemSetSelected?.Invoke(sprite, selected == sprite);
            }

            // is selected sprite is hidden, then reposition the sprites
            if (HideSelected)
            {
                // Reflows the container so the visible items close the gap left by the hidden
                // selected one.
                optionsContainer.UpdateLayout();

                // and reset the selected sprite position
                if (selected != null)
                    selected.X = selected.Y = 0;
            }

            if (optionsBackgroundSprite != null)
            {
                // The background gets the container's bounds in this control's coordinates, e.g.
                // bounds (0, 40, 150, 120) give it X 0, Y 40, width 150 and height 120.
                Rectangle bounds = optionsContainer.GetBounds(this);
                optionsBackgroundSprite.X = bounds.X;
                optionsBackgroundSprite.Y = bounds.Y;
                optionsBackgroundSprite.Width = bounds.Width;
                optionsBackgroundSprite.Height = bounds.Height;
            }

            Expand?.Invoke(this);
        }

        /// <summary>
        /// Hides the list and background, detaches the stage listener and fires Contract.
        /// </summary>
        private void Close()
        {
            isExpanded = false;
            optionsContainer.Visible = false;

            if (optionsBackgroundSprite != null)
            {
                optionsBackgroundSprite.Visible = false;
            }

            if (Stage != null)
            {
                Stage.TouchBegin -= OnTouchStage;
            }
            
            Contract?.Invoke(this);
        }

        private void OnTouchStage(object sender, TouchEventArgs touchEvent)
        {
            // Touches on this control or any of its descendants keep the list open.
            if (touchEvent.Target != this //is not myself
                    && !(touchEvent.Target as DisplayObject).IsChildOf(this))
            {
                // remove the event listener
                (sender as InteractiveObject).TouchBegin -= OnTouchStage;
                Close();
            }
        }

        /// <summary>
        /// A collapsed control only sets the dirty flag; an expanded one drops every child and
        /// creates one sprite per option.
        /// </summary>
        private void SetOptionsClips()
        {
            if (!isExpanded)
            {
                optionsAreDirty = true;
                return;
            }

            // With no options the existing sprites are left as they are.
            if (options == null)
                return;

            // remove all children
            while (optionsContainer.NumChildren > 0)
                optionsContainer.RemoveChildAt(0);

            // add options
            optionBySprite = new Dictionary<DisplayObject, OptionData>();
            foreach (var item in options)
            {
                DisplayObject sprite = CreateOptionSprite(item);
                optionBySprite[sprite] = item;
                optionsContainer.AddChild(sprite);
            }

            // reposition the options container
            if (buttonSprite != null)
                optionsContainer.Y = buttonSprite.GetAlignmentBounds(optionsContainer.Parent).Bottom;
            // The container is placed at the bottom of the button's alignment bounds in the
            // container parent's coordinates, then laid out.
            optionsContainer.UpdateLayout();
        }

        /// <summary>
        /// Uses the OptionSprite type when one was given, which needs a parameterless constructor
        /// and a DisplayObject result; otherwise builds a 150 by 40 gray button like the default
        /// one.
        /// </summary>
        protected DisplayObject DefaultCreateItemFunction(OptionData option)
        {
            DisplayObject optionSprite;
            if (itemType != null)
            {
                optionSprite = (DisplayObject)Activator.CreateInstance(itemType);
            }
            else
            {
                optionSprite = new Button();

                Sprite labelBackground = new Sprite();
                labelBackground.Graphics.BeginFill(Color32.DarkGray);
                labelBackground.Graphics.DrawRect(0, 0, 150, 40);
                labelBackground.Graphics.EndFill();
                ((DisplayObjectContainer)optionSprite).AddChildAt(labelBackground, 0);
            }
            return optionSprite;
        }

        /// <summary>
        /// Sprites that implement ILocalized receive the option's Label and LabelID; others receive
        /// no text.
        /// </summary>
        private DisplayObject CreateOptionSprite(OptionData option)
        {
            DisplayObject optionSprite = CreateItemFunction(option);
            if (optionSprite is ILocalized)
            {
                ((ILocalized)optionSprite).Text = option.Label;
                ((ILocalized)optionSprite).StringID = option.LabelID;
            }
            return optionSprite;
        }

        private DisplayObject GetSpriteByOption(OptionData option)
        {
            // Linear search comparing with Equals; when nothing matches, the default pair yields a
            // null Key.
            return optionBySprite.FirstOrDefault(x => x.Value.Equals(option)).Key;
        }

        private OptionData GetOptionBySprite(DisplayObject sprite)
        {
            return optionBySprite[sprite];
        }

        private void OptionSelected(DisplayObject sprite)
        {
            if (!optionBySprite.ContainsKey(sprite))
                return;
            OptionData option = optionBySprite[sprite];
            SetSelectedOption(option);
        }

        /// <summary>
        /// The option's own callback runs before the change event, which receives the previous and
        /// the new value.
        /// </summary>
        private void SetSelectedOption(OptionData option)
        {
            OptionData old = selectedOption;
            selectedOption = option;
            option.SelectCallback?.Invoke(option);
            this.TriggerChange(old.Value, selectedOption.Value, false);
        }


        #region set sprites

        private void SetSprite(DisplayObject sprite, SpriteType spriteType = SpriteType.Custom)
        {
            DisplayObject toDelete = null;

            // True when the sprite is not already a child of this control and so still needs
            // adding.
            bool spriteInOverwrittenParent = sprite != null && sprite.Parent != this;

            switch (spriteType)
            {
                case SpriteType.ButtonSprite:
                    // add to the new parent, must be before previous is removed
                    toDelete = buttonSprite;
                    buttonSprite = sprite;
                    if (buttonSprite is ILocalized)
                    {
                        ((ILocalized)buttonSprite).Text = label;
                        ((ILocalized)buttonSprite).StringID = labelID;
                    }
                    if (spriteInOverwrittenParent)
                        AddChildAt(buttonSprite, optionsContainer);

                    // The options container's anchor bounds take the new button's size.
                    optionsContainer.AnchorBounds = new Rectangle(0, 0, buttonSprite.Width, buttonSprite.Height);
                    break;

                case SpriteType.OptionSprite:
                    optionSprite = sprite;
                    // The option sprite is used only as a template: its type drives item creation,
                    // and the options are rebuilt or marked dirty.
                    itemType = optionSprite.GetType();
                    SetOptionsClips();
                    break;

                case SpriteType.OptionsBackgroundSprite:
                    // add to the new parent, must be before previous is removed
                    toDelete = optionsBackgroundSprite;
                    optionsBackgroundSprite = sprite;
                    if (spriteInOverwrittenParent)
                        AddChildAt(optionsBackgroundSprite, optionsContainer, true);

                    // The background stays hidden while collapsed; Open shows it.
                    if (!isExpanded)
                        optionsBackgroundSprite.Visible = false;
                    break;

                default: //custom
                    if (spriteInOverwrittenParent)
                        AddChild(sprite);
                    break;
            }

            // set the name if not set already
            if (sprite != null && spriteType != SpriteType.Custom && sprite.Name.Length == 0)
                sprite.Name = spriteType.ToString();
            
            // delete the old sprite
            if (toDelete?.Parent != null)
                toDelete.Parent.RemoveChild(toDelete);
        }

        /// <summary>
        /// Null arguments are skipped, so the existing sprites stay in place.
        /// </summary>
        private void SetSprites(DisplayObject buttonSprite = null, DisplayObject optionSprite = null, DisplayObject optionsBackgroundSprite = null)
        {
            if (buttonSprite != null)
                SetSprite(buttonSprite, SpriteType.ButtonSprite);
            if (optionSprite != null)
                SetSprite(optionSprite, SpriteType.OptionSprite);
            if (optionsBackgroundSprite != null)
                SetSprite(optionsBackgroundSprite, SpriteType.OptionsBackgroundSprite);
        }
        #endregion

        /// <summary>
        /// Sets the selection directly, without the option callback or TriggerChange that the Value
        /// setter runs.
        /// </summary>
        [Aspects.FastAccess]
        public void SetInitValue(object value)
        {
            OptionData data = options.FirstOrDefault(x => x.Value.Equals(value));
            this.selectedOption = data;
        }

        public delegate DisplayObject CreateItemDelegate(OptionData option);

        public delegate void ItemSetSelectedDelegate(DisplayObject item, bool selected);
    }
}
