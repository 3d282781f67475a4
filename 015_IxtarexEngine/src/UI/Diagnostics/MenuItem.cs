/*
 * Turns reflected static members into debug-menu entries and builds their on-screen controls.
 * MenuItem holds the label, category and a UID. ActionMenuItem wraps a static method: each
 * parameter gets a horizontal pick list filled from a named static choice property, and a tap on
 * the row invokes the method with the picked arguments. ChoiceMenuItem wraps a static property,
 * shows it in a MyComboBox and writes each new selection straight back to the property. Load and
 * Save let a caller restore and persist values, and Save reports only values that differ from the
 * one read at construction.
 */
using Ixtarex.Engine.UI.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Util;
using System.Linq;
using System.ComponentModel;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Aspects;

namespace Ixtarex.Engine.UI.Diagnostics
    {
    /// <summary>
    /// Debug-menu entry that calls a static method; its parameters can only take values offered by
    /// the choice sources named in their DebugMethodParamAttribute.
    /// </summary>
    public class ActionMenuItem : MenuItem
        {
        MethodInfo methodInfo;
        /// <summary>
        /// One entry per method parameter, in declaration order; the entry is null where the
        /// parameter has no attribute.
        /// </summary>
        DebugMethodParamAttribute[] parameterAttributes;
        /// <summary>
        /// For each parameter, the labels shown in its pick list, index-aligned with
        /// parameterValues; an entry stays null when DefaultParams found no choices for it.
        /// </summary>
        Array[] parameterLabels;
        Array[] parameterValues;
        /// <summary>
        /// Arguments handed to Invoke; a parameter with no choices keeps null here.
        /// </summary>
        object[] parameters;
        /// <summary>
        /// Optional callback run after each invocation; it stays null when the two-argument
        /// constructor was used.
        /// </summary>
        DebugMenuData.DataChangedDelegate dataChangedDelegate;

        public ActionMenuItem(string category, MethodInfo methodInfo)
            : base(methodInfo, category)
            {
            this.methodInfo = methodInfo;
            ParameterInfo[] _parameterInfos = methodInfo.GetParameters();

            methodInfo.GetCustomAttributes(typeof(DebugMethodParamAttribute), true);

            // All four arrays are sized by the parameter count and indexed by parameter position,
            // which is also the index stored in each list view's Name.
            parameters = new object[_parameterInfos.Length];
            parameterLabels = new Array[_parameterInfos.Length];
            parameterValues = new Array[_parameterInfos.Length];
            parameterAttributes = new DebugMethodParamAttribute[_parameterInfos.Length];

            for ( int i = 0; i < _parameterInfos.Length; i++ )
                {
                // This is null when a parameter lacks the attribute, and that parameter then gets
                // no choices.
                parameterAttributes[i] = (DebugMethodParamAttribute) _parameterInfos[i].GetCustomAttribute(typeof(DebugMethodParamAttribute));
                }
            }

        /// <summary>
        /// Same as the two-argument constructor, plus a callback raised after every tap-triggered
        /// invocation.
        /// </summary>
        public ActionMenuItem(string category, MethodInfo methodInfo, DebugMenuData.DataChangedDelegate dataChanged)
            : this(category, methodInfo)
            {
            dataChangedDelegate = dataChanged;
            }

        // Reads parameter labels and values from class properties 
        private void DefaultParams()
            {
            // Runs on every CreateControl, so each new control starts with every parameter reset
            // to its first choice.
            for ( int i = 0; i < parameters.Length; i++ )
                {
                // Choices come from a static property, public or non-public, on the method's
                // declaring type, named by the attribute; a missing attribute or property leaves
                // the parameter with no labels, no values and a null argument.
                PropertyInfo enumValues = parameterAttributes[i] == null ? null : methodInfo.DeclaringType.GetProperty(parameterAttributes[i].ChoicesPropertySource, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                if ( enumValues != null )
                    {
                    // Get choices property source
                    Dictionary<string, object> items = enumValues.GetValue(null) as Dictionary<string, object>;
                    // A value that is not a non-empty Dictionary<string, object> becomes a single
                    // choice labelled with the property name, so a plain static value works as a
                    // fixed argument; this also guarantees at least one entry for values[0] below.
                    if ( items == null || items.Count == 0 )
                        items = new Dictionary<string, object>() { { parameterAttributes[i].ChoicesPropertySource, enumValues.GetValue(null) } };

                    string[] labels = new string[items.Count];
                    parameterLabels[i] = labels;

                    object[] values = new object[items.Count];
                    parameterValues[i] = values;

                    int j = 0;
                    // Labels and values are copied in the dictionary's enumeration order, so index
                    // j in the list view maps to the same entry in both arrays.
                    foreach ( var item in items )
                        {
                        labels[j] = item.Key;
                        values[j] = item.Value;
                        j++;
                        }

                    // The first choice is the argument until the user scrolls the list.
                    parameters[i] = values[0];
                    }
                }
            }

        public override Control CreateControl()
            {
            // Choices are reloaded here, so changes to the source properties show up each time the
            // control is rebuilt.
            DefaultParams();

            ContainerControl container = new ContainerControl();

            Button button = new Button();
            button.Name = methodInfo.Name;
            // The button takes a width of 400 when the method has no parameters; otherwise it
            // takes 200, leaving room for the parameter rows beside it.
            button.LabelSprite = new Textfield()
                {
                Width = methodInfo.GetParameters().Length == 0 ? 400 : 200,
                TextFormat = DebugMenu.GetTextFormat(),
                Height = 50
                };
            button.Label = methodInfo.Name;

            container.AddChild(button);

            // Each parameter gets a row 50 high, holding a name label just right of the button and
            // then its pick list right after the label; for example, the second parameter's row
            // sits at Y = 50.
            float offsetY = 0;
            for ( int i = 0; i < methodInfo.GetParameters().Length; i++ )
                {
                Textfield label = new Textfield();
                label.X = button.Width + 10;
                label.Y = offsetY;
                label.Width = 100;
                label.Height = 50;
                label.TextFormat = DebugMenu.GetTextFormat();
                label.TextColor32 = Color32.LightSilver;
                label.Text = methodInfo.GetParameters()[i].Name;
                // After the text is set, the width shrinks to the measured text plus 5, so the
                // list view placed below starts right after the name.
                label.Width = label.TextWidth + 5;
                container.AddChild(label);

                Rectangle cell = new Rectangle(0, 0, 90, 50);
                var listView = new ScrollableListView(
                    new ListSettings(new HorizontalCenteredList(), typeof(Textfield), cell, cell, 1, 1, 10, 10, false, 0.1f, 0.1f, 0.75f, 20));

                // The list's Name holds the parameter index; both list handlers parse it back to
                // know which parameter they serve.
                listView.Name = i.ToString();
                listView.X = label.X + label.Width;
                listView.Y = offsetY;
                listView.MaxSelectableItems = 1;
                listView.ItemData += new ItemDataDelegate(ListView_ItemData);
                listView.IndexChanged += new ScrollableListView.IndexChangeDelegate(ListView_IndexChanged);
                // A parameter without choices gets an empty list.
                listView.ItemCount = parameterLabels[i]?.Length ?? 0;
                listView.ItemDistance = ItemDistance;

                container.AddChild(listView);
                offsetY += 50;
                }

            container.TouchTap += Container_TouchTap;
            container.RemovedFromStage += Container_RemovedFromStage;

            return container;
            }

        private void ListView_IndexChanged(object sender, ListViewIndexEventArgs e)
            {
            // Stores the value at the newly centred index as the argument for the parameter this
            // list belongs to.
            int j = int.Parse((sender as Control).Name, CultureInfo.InvariantCulture);
            parameters[j] = parameterValues[j].GetValue(e.CurrentIndex);
            }

        private void ListView_ItemData(object sender, ListViewItemEventArgs e)
            {
            // Fills a recycled display item with the label for the given index, reducing the font
            // rather than spilling past the 100-wide cell.
            int n = int.Parse((sender as Control).Name, CultureInfo.InvariantCulture);
            Textfield t = (Textfield ) e.DisplayItem;
            t.Name = e.ItemIndex.ToString();
            t.Width = 100;
            t.Height = 50;
            t.TextFormat = DebugMenu.GetTextFormat();
            t.AntiSpillType = AntiSpillType.ReduceFont;
            t.Text = parameterLabels[n].GetValue(e.ItemIndex).ToString();
            e.DisplayItem = t;
            }

        /// <summary>
        /// Fades items by their distance from the centre: at distance 0 an item is fully opaque,
        /// and at distance 50 its alpha is 0.5.
        /// </summary>
        void ItemDistance(DisplayObject displayItem, float distance)
            {
            displayItem.Alpha = 1f - Math.Abs(distance)/100;
            }

        /// <summary>
        /// Calls the static method (null target) with the current arguments, flashes the container
        /// from 0.25 alpha back to 1 with a 500 Back ease-out tween, and then tells the listener
        /// that data may have changed.
        /// </summary>
        void Container_TouchTap(object sender, TouchEventArgs touchEvent)
            {
            methodInfo.Invoke(null, parameters);
            ContainerControl c = touchEvent.CurrentTarget as ContainerControl;

            c.Alpha = 0.25f;
            Ixtarex.Engine.UI.Animation.Tween.To(
                c, 500,
                new Ixtarex.Engine.UI.Animation.TweenProperties(
                    new { Alpha = 1f }, 0f, Back.EaseOut), null);

            dataChangedDelegate?.Invoke();
            }

        /// <summary>
        /// Detaches the container's handlers when it leaves the stage, so a removed control no
        /// longer invokes the method.
        /// </summary>
        void Container_RemovedFromStage(object sender, EventArgs e)
            {
            (sender as ContainerControl).RemovedFromStage -= Container_RemovedFromStage;
            (sender as ContainerControl).TouchTap -= Container_TouchTap;
            }
        }

    /// <summary>
    /// Debug-menu entry for a static property limited to a set of values, shown as a horizontal
    /// pick list.
    /// </summary>
    public class ChoiceMenuItem : MenuItem
        {
        PropertyInfo propertyInfo;
        /// <summary>
        /// Value read in the constructor; Save compares the current value against it.
        /// </summary>
        object defaultValue;
        /// <summary>
        /// Value read when the latest control was created; the combo box text turns red while the
        /// selection differs from it.
        /// </summary>
        object previousValue;

        /// <summary>
        /// Parallel arrays in which names[i] is shown for values[i]; RefreshValuesParams may
        /// replace both.
        /// </summary>
        string[] names;
        object[] values;

        /// <summary>
        /// The names and values passed in are kept until CreateControl refreshes them; the default
        /// value is read once here, before any Load on this item.
        /// </summary>
        public ChoiceMenuItem(string category, PropertyInfo propertyInfo, string[] names, object[] values)
            : base(propertyInfo, category)
            {
            this.propertyInfo = propertyInfo;
            this.names = names;
            this.values = values;

            // Save the default value
            defaultValue = propertyInfo.GetValue(null);
            }

        public override Control CreateControl()
            {
            // Choices are refreshed before the control is built, so the names and values used
            // below match each other.
            RefreshValuesParams();

            MyComboBox comboBox = new MyComboBox();
            comboBox.Name = comboBox.Label = Label;
            comboBox.Items = new List<string>(names);
            previousValue = propertyInfo.GetValue(null);
            // Finds the current value among the choices; a value that is not in the list gives
            // IndexOf's -1.
            comboBox.SelectedIndex = new List<object>(values).IndexOf(previousValue);

            comboBox.RemovedFromStage += ComboBox_RemovedFromStage;
            comboBox.ValueChanged += new EventHandler(ComboBox_ValueChanged);

            return comboBox;
            }

        /// <summary>
        /// Replaces the names and values only when the property's ChoiceAttribute names a static
        /// property on the reflected type that holds a non-empty Dictionary&lt;string, object&gt;;
        /// otherwise the existing arrays stay.
        /// </summary>
        private void RefreshValuesParams()
            {
            ChoiceAttribute choice = propertyInfo.GetCustomAttributes<ChoiceAttribute>().FirstOrDefault();
            Dictionary<string, object> items = choice == null ? null :
                propertyInfo.ReflectedType.GetProperty(choice.ChoicesPropertySource, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null, null) as Dictionary<string, object>;

            if ( items?.Count > 0 )
                {
                names = new string[items.Count];
                values = new object[items.Count];
                int k = 0;
                foreach ( var item in items ) { names[k] = item.Key; values[k++] = item.Value; }
                }
            }

        /// <summary>
        /// For enum properties, the stored value is unboxed as a long and used as a position in
        /// GetEnumValues, so 1 picks that array's second entry; other values are assigned as given.
        /// </summary>
        public override void Load(object value)
            {
            if ( MoreReflection.IsEnum(propertyInfo.PropertyType) )
                value = propertyInfo.PropertyType.GetEnumValues().GetValue((long) value);
            propertyInfo.SetValue(null, value);
            }

        /// <summary>
        /// Returns null when the property still equals its constructor-time value, so only changed
        /// settings are reported; Object.Equals also treats two nulls as equal.
        /// </summary>
        public override object Save()
            {
            object value = propertyInfo.GetValue(null);
            if ( Object.Equals(value, defaultValue) )
                return null;
            return value;
            }

        /// <summary>
        /// Unsubscribes both handlers when the combo box leaves the stage; removing a new
        /// EventHandler works because delegates with the same target and method compare equal.
        /// </summary>
        void ComboBox_RemovedFromStage(object sender, EventArgs e)
            {
            (sender as MyComboBox).RemovedFromStage -= ComboBox_RemovedFromStage;
            (sender as MyComboBox).ValueChanged -= new EventHandler(ComboBox_ValueChanged);
            }

        /// <summary>
        /// Writes each new selection to the property at once, and colours the text red when it
        /// differs from the value at control creation or white when it matches.
        /// </summary>
        void ComboBox_ValueChanged(object sender, EventArgs e)
            {
            MyComboBox comboBox = sender as MyComboBox;

            comboBox.Textfield.TextColor = (uint)(values[comboBox.SelectedIndex].Equals(previousValue) ? 0xFFFFFF : 0xFF0000);

            propertyInfo.SetValue(null, values[comboBox.SelectedIndex]);
            }
        }

    /// <summary>
    /// Labelled horizontal pick list: a text label 200 wide with a scrollable list to its right,
    /// raising ValueChanged when the centred item changes.
    /// </summary>
    public class MyComboBox : Control, IFastAccess
        {
        /// <summary>
        /// Maps member keys to the tokens used by the IFastAccess switches; GetMyComboBoxFastToken
        /// builds it on first use.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        public int SelectedIndex
            {
            get
                {
                return selectedIndex;
                }
            // Setting the index from code also scrolls the list to it, whereas a user scroll only
            // updates the field.
            set
                {
                selectedIndex = value;
                listView.DisplayList(value);
                }
            }
        protected int selectedIndex;

        public event EventHandler ValueChanged;
        protected List<string> items = new List<string>();
        public List<string> Items
            {
            get
                {
                return items;
                }
            // Assigning a new list also resets the view's item count; changing the returned list
            // in place does not.
            set
                {
                items = value;
                listView.ItemCount = items.Count;
                }
            }

        protected Textfield label;
        public Textfield Textfield
            {
            get
                {
                return label;
                }
            }

        /// <summary>
        /// Reads and writes the label as HTML text.
        /// </summary>
        public string Label
            {
            get
                {
                return label.HtmlText;
                }
            set
                {
                label.HtmlText = value;
                }
            }

        Rectangle listBounds;
        ListSettings settings;
        public ScrollableListView ListView
            {
            get
                {
                return listView;
                }
            }
        ScrollableListView listView;

        public MyComboBox()
            {
            label = new Textfield();
            label.Name = "label";
            label.Width = 200;
            label.Height = 50;
            label.TextFormat = DebugMenu.GetTextFormat();

            AddChild(label);

            listBounds = new Rectangle(0, 0, 90, 50);
            settings = new ListSettings(new HorizontalCenteredList(), typeof(Textfield), listBounds, listBounds, 1, 1, 10, 10, false, 0.1f, 0.1f, 0.75f, 20);
            listView = new ScrollableListView(settings);

            // The list starts where the 200-wide label ends.
            ListView.X = label.Width;
            listView.ItemData += new ItemDataDelegate(ListView_ItemData);
            listView.IndexChanged += new ScrollableListView.IndexChangeDelegate(ListView_IndexChanged);
            listView.ItemDistance = ItemDistance;

            AddChild(listView);
            }

        void ListView_IndexChanged(object sender, ListViewIndexEventArgs e)
            {
            // Writes the field, not SelectedIndex, so the list is not asked to display again from
            // inside its own index-change event.
            selectedIndex = e.CurrentIndex;
            ValueChanged?.Invoke(this, EventArgs.Empty);
            }

        void ListView_ItemData(object sender, ListViewItemEventArgs e)
            {
            Textfield t = (Textfield)e.DisplayItem;
            t.Name = "Item" + e.ItemIndex;
            t.Width = 100;
            // Item height follows the label's height.
            t.Height = Textfield.Height;
            t.TextFormat = DebugMenu.GetTextFormat();
            t.Text = items[e.ItemIndex];
            e.DisplayItem = t;
            }

        void ItemDistance(DisplayObject displayItem, float distance)
            {
            displayItem.Alpha = 1f - Math.Abs(distance)/100;
            }

        /// <summary>
        /// Level 0 addresses this class's members, and a higher level is passed to the base class
        /// one level down. Tokens 10 and 12 are read-only properties and are ignored on set, and
        /// any other unknown token throws.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object __value)
            {
            if (level != 0)
                {
                base.SetFastValueAtLevel(token, level - 1, __value);
                return;
                }
            switch (token)
                {
                // Tokens 1 to 7 write fields directly and skip property side effects; tokens 8, 9
                // and 11 go through the properties and run their setters.
                case 1:
                    selectedIndex = (int) __value;
                    return;
                case 2:
                    ValueChanged = (EventHandler) __value;
                    return;
                case 3:
                    items = (List<string>) __value;
                    return;
                case 4:
                    this.label = (Textfield) __value;
                    return;
                case 5:
                    listBounds = (Rectangle) __value;
                    return;
                case 6:
                    settings = (ListSettings) __value;
                    return;
                case 7:
                    this.listView = (ScrollableListView) __value;
                    return;
                case 8:
                    SelectedIndex = (int) __value;
                    return;
                case 9:
                    Items = (List<string>) __value;
                    return;
                case 10:
                case 12:
                    return;
                case 11:
                    Label = (string) __value;
                    return;
                }
            throw new FastAccessException(token);
            }

        /// <summary>
        /// Mirrors SetFastValue, except that tokens 10 and 12 can be read here.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
            {
            if (level != 0)
            {
            return base.GetFastValueAtLevel(token, level - 1);
            }
            switch (token)
            {
            case 1:
            return selectedIndex;
            case 2:
            return ValueChanged;
            case 3:
            return items;
            case 4:
            return this.label;
            case 5:
            return listBounds;
            case 6:
            return settings;
            case 7:
            return this.listView;
            case 8:
            return SelectedIndex;
            case 9:
            return Items;
            case 10:
            return Textfield;
            case 11:
            return Label;
            case 12:
            return ListView;
            }
            throw new FastAccessException(token);
            }

        /// <summary>
        /// Synchronized locks on the type for the duration of the call, so only one caller at a
        /// time can build the map.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetMyComboBoxFastToken(FastTokenKey fastTokenKey, int level)
            {
            // The map is created on the first call and reused afterwards.
            if ( __FastAccessMap == null )
                {
                __FastAccessMap = new Dictionary<FastTokenKey, int>(12)
                    {
                        [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Diagnostics.MyComboBox", "selectedIndex")] = 1
                        ,
                        [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Diagnostics.MyComboBox", "ValueChanged")] = 2
                        ,
                        [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Diagnostics.MyComboBox", "items")] = 3
                        ,
                        [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Diagnostics.MyComboBox", "label")] = 4
                        ,
                        [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Diagnostics.MyComboBox", "listBounds")] = 5
                        ,
                        [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Diagnostics.MyComboBox", "settings")] = 6
                        ,
                        [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Diagnostics.MyComboBox", "listView")] = 7
                        ,
                        [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Diagnostics.MyComboBox", "SelectedIndex")] = 8
                        ,
                        [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Diagnostics.MyComboBox", "Items")] = 9
                        ,
                        [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Diagnostics.MyComboBox", "Textfield")] = 10
                        ,
                        [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Diagnostics.MyComboBox", "Label")] = 11
                        ,
                        [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Diagnostics.MyComboBox", "ListView")] = 12
                        
                    };
                }
            int tk;
            // An unknown key is looked up in the base class at level + 1; a found token carries
            // the level in bits 24 and up, so token 8 at level 1 gives 8 | 1 << 24 = 16777224.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out tk))
                return GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                tk |= (level << 24);
            return tk;
            }
        }

    /// <summary>
    /// Base for debug-menu entries, combining a control factory with optional value persistence.
    /// </summary>
    public abstract class MenuItem
        {
        public string UID { get; private set; }
        public string Label { get; private set; }
        public string Category { get; private set; }

        public MenuItem(MemberInfo memberInfo, string category)
            {
            this.Label = memberInfo.Name;
            this.Category = category;

            // UID joins the declaring type's full name and the member name, as in
            // MyNamespace.Settings.Volume, so same-named members of different types stay distinct.
            UID = memberInfo.DeclaringType.FullName + "." + memberInfo.Name;
            }

        public abstract Control CreateControl();

        /// <summary>
        /// The default does nothing; ChoiceMenuItem overrides it to set its property.
        /// </summary>
        public virtual void Load(object value)
            {
            }

        /// <summary>
        /// The default returns null, which ChoiceMenuItem also uses to mean the value is unchanged.
        /// </summary>
        public virtual object Save()
            {
            return null;
            }

        }
    }
