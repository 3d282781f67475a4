/*
 * Builds debug menu entries by reflecting over the application's assemblies, and keeps their
 * values in a JSON file. The constructor turns each static method or property marked with
 * DebugAttribute into a menu item, chosen by its type and any extra attributes, and then tries to
 * load saved values. Save writes the values back. Instance is created when the type is
 * initialized, and DebugMenu saves through it.
 */
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ixtarex.Engine.UI.Diagnostics
{
    public class ReflectionDebugMenuData : DebugMenuData
    {
        const string filename = "debugValues.json";

        public static ReflectionDebugMenuData Instance { get; private set; } = new ReflectionDebugMenuData();

        public ReflectionDebugMenuData()
        {
            foreach (Assembly assembly in MoreReflection.GetApplicationAssemblies())
            {
                foreach (Type type in assembly.GetTypes())
                {
                    foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                    {
                        // Inherited attributes count, and only the first DebugAttribute supplies
                        // the category.
                        var debugAttrs = m.GetCustomAttributes(typeof(DebugAttribute), true);
                        if (debugAttrs.Length == 0)
                            continue;
                        var debugAttr = debugAttrs[0] as DebugAttribute;
                        // Methods marked DebugMethodChangedData are given OnDataChanged, which
                        // lets their item raise DataChanged.
                        var dataAttr = m.GetCustomAttributes<DebugMethodChangedDataAttribute>().FirstOrDefault();
                        if (dataAttr != null)
                        {
                            AddItem(new ActionMenuItem(debugAttr.Category, m, OnDataChanged));
                        }
                        else
                        {
                            AddItem(new ActionMenuItem(debugAttr.Category, m));
                        }
                    }
                    foreach (var p in type.GetProperties(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                    {
                        var debugAttrs = p.GetCustomAttributes(typeof(DebugAttribute), true);
                        if (debugAttrs.Length == 0)
                            continue;
                        var debugAttr = debugAttrs[0] as DebugAttribute;
                        // Property items are chosen in this order: a bool becomes a switch, an
                        // enum a toggle, then a DebugRange property a slider, then a choice list.
                        // A property that matches none of these gets no item.
                        if (p.PropertyType == typeof(bool))
                        {
                            AddItem(new SwitchMenuItem(debugAttr.Category, p));
                        }
                        else if (p.PropertyType.IsEnum)
                        {
                            // Names and values line up by index because both enum calls list the
                            // members in the same order.
                            string[] names = p.PropertyType.GetEnumNames();
                            object[] values = new object[names.Length];
                            for(int i = 0; i < values.Length; ++i)
                            {
                                values[i] = p.PropertyType.GetEnumValues().GetValue(i);
                            }
                            AddItem(new ToggleMenuItem(debugAttr.Category, p, names, values));
                        }
                        else 
                        {
                            if (p.GetCustomAttributes<DebugRangeAttribute>().FirstOrDefault() != null)
                            {
                                var range = p.GetCustomAttributes<DebugRangeAttribute>().FirstOrDefault();
                                AddItem(new SliderMenuItem(debugAttr.Category, p, range.MinValue, range.MaxValue, range.Interval));
                            }
                            else if (p.GetCustomAttributes<ChoiceAttribute>().FirstOrDefault() != null)
                            {
                                var choice = p.GetCustomAttributes<ChoiceAttribute>().FirstOrDefault();
                                // The choices come from a static property, named by the attribute,
                                // on the type the property was reflected from. It must return a
                                // Dictionary<string, object>; a missing property, any other type
                                // or an empty dictionary yields no item.
                                var choiceProperty = p.ReflectedType.GetProperty(choice.ChoicesPropertySource, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                                var choices = choiceProperty?.GetValue(null, null) as Dictionary<string, object>;
                                if (choices?.Count > 0)
                                {
                                    // Keys and values are copied into parallel arrays and paired
                                    // by a shared index.
                                    string[] keys = new string[choices.Count];
                                    object[] values = new object[choices.Count];
                                    int index = 0;
                                    foreach (var kv in choices)
                                    {
                                        keys[index] = kv.Key;
                                        values[index++] = kv.Value;
                                    }
                                    AddItem(new ChoiceMenuItem(debugAttr.Category, p, keys, values));
                                }
                            }
                        }
                    }
                }
            }
            // Any exception that escapes Load is swallowed, so construction does not fail on a bad
            // file, and IsLoaded then stays false.
            try
            {
                Load();
            }
            catch (Exception)
            {

            }
        }

        public bool IsLoaded { get; private set; }
        public void Load(bool forceLoad = false)
        {
            // Loads only once unless forceLoad is true. IsLoaded is set only after a file has been
            // opened and read.
            if (IsLoaded && !forceLoad)
                return;
            using (var stream = CacheStream.OpenRead(filename))
            {
                if (stream.IsOpen)
                {
                    var o = JObject.Load(new JsonTextReader(new System.IO.StreamReader(stream)));
                    if (o == null)
                        return;
                    // Expects a root object whose "values" object maps each item's UID to its
                    // saved value, which is the layout Save writes.
                    var values = o.SelectToken("values") as JObject;
                    foreach (var i in allItems)
                    {
                        // Items with no saved entry keep their current values.
                        var v = values.Value<JValue>(i.UID);
                        if (v != null)
                        {
                            // A value that one item cannot take is skipped, so the remaining items
                            // still load.
                            try
                            {
                                i.Load(v.Value);
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                    IsLoaded = true;
                }
            }
        }

        public void Save()
        {
            using (var stream = CacheStream.OpenWrite(filename))
            {
                if (stream.IsOpen)
                {
                    // The output is indented with four spaces.
                    JsonTextWriter writer = new JsonTextWriter(new System.IO.StreamWriter(stream));
                    writer.Indentation = 4;
                    writer.IndentChar = ' ';
                    writer.Formatting = Formatting.Indented;
                    writer.QuoteChar = '\"';
                    var json = new JObject();
                    var valuesJObject = new JObject();
                    var valuesJProperty = new JProperty("values", valuesJObject);
                    foreach (var i in allItems)
                    {
                        // Items whose Save returns null are left out of the file, so they keep
                        // their own values on the next load.
                        var v = i.Save();
                        if (v != null)
                        {
                            // UIDs must be unique, because JObject.Add throws on a second property
                            // with the same name.
                            valuesJObject.Add(new JProperty(i.UID, new JValue(v)));
                        }
                    }
                    json.Add(valuesJProperty);
                    json.WriteTo(writer);
                    // Closing the writer flushes the JSON before the using block disposes the
                    // stream.
                    writer.Close();
                }
            }
        }
    }
}
