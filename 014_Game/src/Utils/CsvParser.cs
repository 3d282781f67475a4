/*
 * Maps semicolon-separated text to and from objects by public instance property name using
 * reflection. FromCSV reads the first line as header names and builds one T per following line,
 * setting each named property from its cell; ToCSV collects property values into a DataTable, then
 * writes the column names and each row as semicolon-joined lines ending in a newline.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Ixtarex.Engine;
using System.Data;
using System.Reflection;
using System.Text;

namespace Game.Utils
{
    public class CsvParser
    {
        /// <summary>
        /// Returns an empty sequence when the file does not exist or cannot be opened for reading;
        /// T needs a public parameterless constructor because each row is created with Activator.
        /// </summary>
        public static IEnumerable<T> FromCSV<T>(string filePath)
        {
            List<T> l = new List<T>();

            if (TalrolinStream.Exists(filePath))
            {
                using (AssetStream fs = AssetStream.OpenRead(filePath))
                {
                    if (fs.IsOpen && fs.CanRead)
                    {
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(fs))
                        {
                            string[] propertiesName = null;
                            while (!sr.EndOfStream)
                            {
                                string line = sr.ReadLine();
                                if (propertiesName == null)
                                {
                                    // The first line read is taken as the header and split without
                                    // trimming, so names must match property names exactly.
                                    propertiesName = line.Split(';');
                                }
                                else
                                {
                                    // An empty line still yields one instance, since splitting
                                    // gives a single empty cell for the first column.
                                    string[] parts = line.Split(';');
                                    // A new instance is made per data line; properties whose
                                    // column is absent keep their default values.
                                    var instance = Activator.CreateInstance(typeof(T));
                                    var properties = instance.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                                    int i = 0;
                                    foreach (var part in parts)
                                    {
                                        // Cell i is matched to header column i, and the name
                                        // comparison is ordinal and case-sensitive, so "id" does
                                        // not match a property Id.
                                        PropertyInfo property = properties.Where(p => p.Name.Equals(propertiesName[i])).FirstOrDefault();
                                        if (property != default)
                                        {
                                            if (property.CanRead && property.CanWrite)
                                            {
                                                // Each cell is converted to the property type, or its
                                                // underlying type for nullables; enums parse by name or
                                                // number. Cells that do not convert leave the default;
                                                // read-only properties are skipped silently.
                                                Type targetType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                                                try
                                                {
                                                    // Example: with header "Id;Name" and line "3;Bob",
                                                    // an int Id gets 3 through Convert.ChangeType and
                                                    // Name gets "Bob"; a line "x;Bob" leaves Id at 0.
                                                    object value = targetType.IsEnum ? Enum.Parse(targetType, part) : Convert.ChangeType(part, targetType);
                                                    property.SetValue(instance, value, null);
                                                }
                                                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
                                                {
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A header name with no matching public property
                                            // discards every row parsed so far and returns an
                                            // empty sequence, so one unknown column empties the
                                            // whole result.
                                            l.Clear();
                                            return l;
                                        }
                                        i++;
                                    }


                                    // Added even when some of its cells failed to convert.
                                    l.Add((T)instance);
                                }
                            }
                        }
                    }
                }
            }
            return l.AsEnumerable();
        }

        /// <summary>
        /// Writes items as semicolon-separated text, header first; any exception is passed on to the
        /// caller, so a failed write is reported.
        /// </summary>
        public static void ToCSV<T>(IEnumerable<T> items, string filePath, bool tryConcatList = false, List<string> overrideHeaderNames = null)
        {
            try
            {
                using (AssetStream fs = AssetStream.OpenWrite(filePath))
                {
                    if (fs.IsOpen && fs.CanWrite)
                    {
                        DataTable dtWrite = new DataTable(typeof(T).Name);
                        PropertyInfo[] Props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
                        // Override names are used only when there are at least as many as
                        // properties; they become string columns in the given order, and otherwise
                        // each property becomes a column named after it.
                        if (overrideHeaderNames != null && overrideHeaderNames.Count >= Props.Length)
                        {
                            foreach (string colName in overrideHeaderNames)
                            {
                                dtWrite.Columns.Add(colName, typeof(string));
                            }
                        }
                        else
                        {
                            foreach (PropertyInfo prop in Props)
                            {
                                // With tryConcatList, List<> properties become string columns
                                // holding their items joined as text; other properties keep their
                                // own type as the column type.
                                if (tryConcatList && prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                                {
                                    dtWrite.Columns.Add(prop.Name, typeof(string));
                                }
                                else
                                {
                                    dtWrite.Columns.Add(prop.Name, prop.PropertyType);
                                }
                            }
                        }

                        foreach (T item in items)
                        {
                            // One value per property, in the same order as Props, so values line
                            // up with the property columns.
                            var values = new object[Props.Length];
                            for (int i = 0; i < Props.Length; i++)
                            {
                                if (tryConcatList && Props[i].PropertyType.IsGenericType && Props[i].PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                                {
                                    StringBuilder builder = new StringBuilder();
                                    // A null list property throws here and the exception reaches
                                    // the caller, so nothing is written.
                                    List<object> objects = ((System.Collections.IEnumerable)Props[i].GetValue(item, null)).Cast<object>().ToList();
                                    foreach (object o in objects)
                                    {
                                        // Each item is followed by a space, so a list [1, 2]
                                        // becomes "1 2 " with a trailing space.
                                        builder.Append(o).Append(" ");
                                    }
                                    string objString = builder.ToString();
                                    values[i] = objString;
                                }
                                else
                                {
                                    values[i] = Props[i].GetValue(item, null);
                                }
                            }
                            dtWrite.Rows.Add(values);
                        }

                        var builder2 = new StringBuilder();

                        foreach (var col in dtWrite.Columns) builder2.Append(col.ToString() + ";");
                        // Each name is followed by ';', and this replaces only the final
                        // character, turning the last separator into a newline; columns Id and
                        // Name give "Id;Name" plus a newline.
                        builder2.Replace(";", Environment.NewLine, builder2.Length - 1, 1);

                        foreach (DataRow drValue in dtWrite.Rows)
                        {
                            foreach (var rowCell in drValue.ItemArray)
                            {
                                // Each cell is written with ToString and no quoting, then the
                                // row's final ';' is likewise turned into a newline.
                                builder2.Append(rowCell.ToString() + ";");
                            }

                            builder2.Replace(";", Environment.NewLine, builder2.Length - 1, 1);
                        }

                        // The whole text is built in memory and handed to the stream in a single
                        // write.
                        fs.Write(builder2.ToString());
                    }
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
