using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ExcelDataReader;
using Ixtarex.Engine.TableLoader;

namespace Ixtarex.Engine
{
    /// <summary>
    /// The tables of one workbook file (.xlsx, .xlsm): each sheet is a table named after the sheet,
    /// its first row names the fields and each later row is one element. The values of a Changer
    /// (CRM overrides) are laid over the values read from the file.
    /// </summary>
    public class Database
    {
        public class Table
        {
            const string TYPE_FIELD = "__type__";

            internal Table(Database database, string name, string[] fields, object[][] rows)
            {
                Database = database;
                Name = name;
                Fields = fields;
                Rows = rows;
            }

            public Database Database { get; }
            public string Name { get; }
            public string[] Fields { get; }
            public object[][] Rows { get; }

            /// <summary>
            /// -1 when the table has no such field.
            /// </summary>
            public int GetFieldIndex(string field)
            {
                return Array.IndexOf(Fields, field);
            }

            /// <summary>
            /// The first row whose cell in the field equals the value, or null.
            /// </summary>
            public object[] GetRowByFieldValue<T>(int fieldIdx, T value)
            {
                return Rows.FirstOrDefault(row => Equals(row[fieldIdx], value));
            }

            public object[] GetRowByFieldValue<T>(string field, T value)
            {
                int fieldIdx = GetFieldIndex(field);
                return fieldIdx < 0 ? null : GetRowByFieldValue(fieldIdx, value);
            }

            /// <summary>
            /// The type named in the row's __type__ cell, looked up beside baseType, or baseType when
            /// the row names none or a type that does not derive from it.
            /// </summary>
            public Type GetType(object[] row, Type baseType)
            {
                int typeIdx = GetFieldIndex(TYPE_FIELD);
                var typeName = typeIdx < 0 ? null : row[typeIdx] as string;
                return string.IsNullOrEmpty(typeName) ? baseType : FindType(typeName, baseType) ?? baseType;
            }

            public Type GetType<T>(int rowIdx)
            {
                return GetType(Rows[rowIdx], typeof(T));
            }

            /// <summary>
            /// Creates the element of one row: each writable property of the type takes the cell of
            /// the field with its name; empty cells leave the property as the constructor set it.
            /// </summary>
            internal object CreateElement(object[] row, Type type)
            {
                var element = Activator.CreateInstance(type);
                foreach (var property in type.GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
                {
                    int fieldIdx = GetFieldIndex(property.Name);
                    if (fieldIdx >= 0 && row[fieldIdx] != null)
                    {
                        property.SetValue(element, ConvertCell(row[fieldIdx], property.PropertyType));
                    }
                }
                return element;
            }

            static object ConvertCell(object cell, Type type)
            {
                var target = Nullable.GetUnderlyingType(type) ?? type;
                if (target.IsInstanceOfType(cell))
                    return cell;
                if (target.IsEnum)
                    return cell is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, Convert.ToInt64(cell, CultureInfo.InvariantCulture));
                return Convert.ChangeType(cell, target, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Opens a database file for reading; the engine reads it from the game data.
        /// </summary>
        public static Func<string, Stream> FileOpenRead = n => AssetStream.OpenRead(n);

        public event EventHandler TablesLoaded;

        string file;
        CRMDatabaseChanger changer;
        Dictionary<string, Table> sourceTables;
        Dictionary<string, Table> tables;
        readonly object loadLock = new object();

        /// <summary>
        /// Setting another file drops the tables; they are read from it when next used.
        /// </summary>
        public string File
        {
            get { return file; }
            set
            {
                lock (loadLock)
                {
                    if (file != value)
                    {
                        file = value;
                        sourceTables = null;
                        tables = null;
                    }
                }
            }
        }

        /// <summary>
        /// The overrides laid over the file's values. Setting it rebuilds loaded tables from the
        /// file's values, so overrides never add up, and raises TablesLoaded.
        /// </summary>
        public CRMDatabaseChanger Changer
        {
            get { return changer; }
            set
            {
                bool loaded;
                lock (loadLock)
                {
                    changer = value;
                    loaded = sourceTables != null;
                    if (loaded)
                    {
                        tables = ApplyChanger(sourceTables, changer);
                    }
                }
                if (loaded)
                {
                    TablesLoaded?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The tables by name, read from File on first use.
        /// </summary>
        public Dictionary<string, Table> Tables
        {
            get
            {
                if (tables == null)
                {
                    Load();
                }
                return tables;
            }
        }

        /// <summary>
        /// Builds the collection T from the rows of the named table, or null when there is no such
        /// table. Each row's element type comes from the collection (and the row's type column).
        /// </summary>
        public T GetTable<T>(string name) where T : TableBase, new()
        {
            Table table;
            if (!Tables.TryGetValue(name, out table))
                return null;

            var collection = new T();
            int typeIdx = collection.GetElementTypeColumnIndex(table);
            foreach (var row in table.Rows)
            {
                var elementType = collection.GetElementType(typeIdx >= 0 ? row[typeIdx] as string : null);
                // Rows whose type is unknown or abstract make no element.
                if (elementType != null)
                {
                    collection.AddElement(table.CreateElement(row, elementType));
                }
            }
            return collection;
        }

        /// <summary>
        /// Reads the tables from File; TablesLoaded is raised when they replace tables already read.
        /// </summary>
        void Load()
        {
            bool reloaded;
            lock (loadLock)
            {
                reloaded = tables != null;
                using (var stream = FileOpenRead(file))
                {
                    sourceTables = ReadWorkbook(stream);
                }
                tables = ApplyChanger(sourceTables, changer);
            }
            if (reloaded)
            {
                TablesLoaded?.Invoke(this, EventArgs.Empty);
            }
        }

        static Database()
        {
            // The workbook reader asks for the Windows code pages, which .NET keeps apart.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }

        Dictionary<string, Table> ReadWorkbook(Stream stream)
        {
            var result = new Dictionary<string, Table>();
            using (var reader = ExcelReaderFactory.CreateOpenXmlReader(stream))
            {
                do
                {
                    if (!reader.Read())
                        continue;

                    // Trailing columns without a header hold no field.
                    var fields = Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture)).ToList();
                    while (fields.Count > 0 && string.IsNullOrEmpty(fields[fields.Count - 1]))
                        fields.RemoveAt(fields.Count - 1);

                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[fields.Count];
                        for (int i = 0; i < row.Length && i < reader.FieldCount; i++)
                        {
                            row[i] = reader.GetValue(i);
                        }
                        // Blank lines are no rows.
                        if (row.Any(cell => cell != null))
                        {
                            rows.Add(row);
                        }
                    }
                    result[reader.Name] = new Table(this, reader.Name, fields.ToArray(), rows.ToArray());
                }
                while (reader.NextResult());
            }
            return result;
        }

        /// <summary>
        /// Copies the tables the changer names and applies its cells: each cell picks the rows whose
        /// index field reads as its reference value and sets, adds to or multiplies their field.
        /// Tables and fields the file does not hold are left out.
        /// </summary>
        Dictionary<string, Table> ApplyChanger(Dictionary<string, Table> source, CRMDatabaseChanger changer)
        {
            var result = new Dictionary<string, Table>(source);
            if (changer == null)
                return result;

            foreach (var tableChanger in changer.TableChangers)
            {
                Table table;
                if (!result.TryGetValue(tableChanger.TableName, out table))
                    continue;

                var rows = table.Rows.Select(row => (object[])row.Clone()).ToArray();
                foreach (var fieldChanger in tableChanger.FieldChangers)
                {
                    int indexIdx = table.GetFieldIndex(fieldChanger.IndexField);
                    int fieldIdx = table.GetFieldIndex(fieldChanger.FieldToChange);
                    if (indexIdx < 0 || fieldIdx < 0)
                        continue;

                    foreach (var cell in fieldChanger.TableCells)
                    {
                        foreach (var row in rows.Where(r => Convert.ToString(r[indexIdx], CultureInfo.InvariantCulture) == cell.CellRefValue))
                        {
                            row[fieldIdx] = ChangeCell(row[fieldIdx], cell);
                        }
                    }
                }
                result[table.Name] = new Table(this, table.Name, table.Fields, rows);
            }
            return result;
        }

        static object ChangeCell(object value, CRMTableCell cell)
        {
            // A text value replaces the cell whatever its sign.
            if (cell.Operator == CRMTableCell.CellValueOperator.SET || cell.CellNewValue is string)
                return cell.CellNewValue;

            double current = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            double operand = Convert.ToDouble(cell.CellNewValue, CultureInfo.InvariantCulture);
            return cell.Operator == CRMTableCell.CellValueOperator.ADD ? current + operand : current * operand;
        }

        /// <summary>
        /// The type of that name in baseType's namespace, or of that full name, when it derives from
        /// baseType; null otherwise.
        /// </summary>
        internal static Type FindType(string typeName, Type baseType)
        {
            var type = baseType.Assembly.GetType(baseType.Namespace + "." + typeName) ?? baseType.Assembly.GetType(typeName) ?? Type.GetType(typeName);
            return type != null && baseType.IsAssignableFrom(type) ? type : null;
        }

        #region Shared databases

        static readonly ConcurrentDictionary<string, Database> databases = new ConcurrentDictionary<string, Database>();
        static readonly ConcurrentDictionary<string, bool> changedFiles = new ConcurrentDictionary<string, bool>();
        static GameApplication watchedApplication;

        /// <summary>
        /// The shared database of a file, read on first request (FileNotFoundException when the file
        /// is missing). A bare name ("Economy") finds the loaded database of that file name. With
        /// checkForChanges, a file the engine reported changed since it was read is read again.
        /// </summary>
        public static Database GetDatabase(string file, bool checkForChanges)
        {
            WatchDataChanges();

            Database db;
            if (!databases.TryGetValue(file, out db))
            {
                db = databases.Values.FirstOrDefault(d => Path.GetFileNameWithoutExtension(d.File) == file);
            }
            if (db == null)
            {
                db = new Database() { File = file };
                db.Load();
                db = databases.GetOrAdd(file, db);
            }
            else if (checkForChanges && changedFiles.TryRemove(db.File, out _))
            {
                db.Load();
            }
            return db;
        }

        static void WatchDataChanges()
        {
            var application = GameApplication.Instance;
            if (application != null && watchedApplication != application)
            {
                watchedApplication = application;
                application.DataChanged += (sender, e) => changedFiles[e.FilePath] = true;
            }
        }

        #endregion
    }
}
