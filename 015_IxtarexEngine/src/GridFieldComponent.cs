/*
 * Holds a GridField<T> and stores it as text. The SerializationData getter writes a
 * run-length-encoded form. Its setter accepts that form, a plain-int form or a per-cell text form.
 * Text assigned before creation is buffered and parsed in OnCreate. Later edits to the field mark
 * SerializationData as a template override. GetValueAt maps a 2D position to a cell using
 * TileSize.
 */
namespace Ixtarex.Engine
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Ixtarex.Templates;
    using Ixtarex.Aspects;
    using Ixtarex.Sequences;
    using Ixtarex.Util;
    using System.Globalization;
    using System.ComponentModel;

    public class GridFieldComponent<T> : Component, IFastAccess
    { 
        /// <summary>
        /// Text buffered by the SerializationData setter before creation. OnCreate feeds it back
        /// through the setter, and once it is non-null every later assignment parses.
        /// </summary>
        private string serializationData;
        private GridField<T> field;

        public string GridTexture { get; set; } = "3d/Objects/Textures/DefaultGrid.png";
        public string GridEmptyTexture { get; set; } = "3d/Objects/Textures/DefaultGridEmpty.png";

        public GridFieldComponent()
        {
            field = new GridField<T>();
            field.Changed += field_Changed;
            // Each cell covers 5 units unless a subclass sets another size.
            TileSize = 5;
        }

        /// <summary>
        /// Mostly useful for enums.
        /// </summary>
        public virtual T[] Editables
        {
            // Throws NotSupportedException unless T is an enum; for an enum it returns all of its
            // values.
            get
            {
                if (!MoreReflection.IsEnum(typeof(T)))
                    throw new NotSupportedException();
                return (T[])Enum.GetValues(typeof(T));
            }
        }

        void field_Changed(object sender, EventArgs e)
        {
            // Only edits made after creation mark the serialized text as overriding the template.
            if (Created)
            {
                this.SetTemplateOverride(TName.PropertyName("SerializationData"), true);
            }
        }

        /// <summary>
        /// This method and GetValueFromName must stay inverse to each other: the getter writes each
        /// cell with GetValueName, and the RLE setter reads each run back with GetValueFromName.
        /// Names must not contain ',' or '*'.
        /// </summary>
        public virtual string GetValueName(T value)
        {
            return StringConvert.ToString(value);
        }
        protected virtual T GetValueFromName(string name)
        {
            // Parsing starts from default(T), which is what the cell gets if the name cannot be
            // parsed.
            T value = default(T);
            StringConvert.TryParseString(name, ref value);
            return value;
        }
        public virtual Color GetValueColor(T value)
        {
            // Non-default values are white; null and default(T) are grey.
            if (value != null && !value.Equals(default(T)))
                return Color.White;
            return Color.Grey;
        }

        public T GetValueAt(Vector2 pos)
        {
            // Floor, not truncation, keeps negative positions in the right cell. With TileSize 5,
            // position (12, -3) gives 2.4 → 2 and -0.6 → -1, so cell (2, -1).
            return Field[GameMath.FloorInt(pos.X / TileSize), GameMath.FloorInt(pos.Y / TileSize)];
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            // Replays the buffered text; now that serializationData is set, the setter parses
            // instead of storing.
            SerializationData = serializationData;
        }

        [Browsable(false)]
        public string SerializationData
        {
            get
            {
                // {0} is the type name, {1} to {4} are the bounds and {5} is the runs. For
                // example, cells A, A, B become "A*2,B*1". The setter refills rows from MinY with
                // x varying fastest, so Field must enumerate in that order.
                const string resultFormat = "[GridFieldRLE ({1}, {2}, {3}, {4}) {0}[{5}]]";
                string data = string.Join(",",
                    Field.Select(X => GetValueName(X)).RunLengthEncode().Select(X => X.Item1 + "*" + X.Item2.ToString()));
                return string.Format(resultFormat, typeof(T).Name, Field.Bounds.MinX, Field.Bounds.MinY, Field.Bounds.MaxX, Field.Bounds.MaxY, data);
            }
            set
            {
                // The first assignment before creation, normally during load, is only stored. Any
                // later one parses. A null value is only buffered while nothing is stored;
                // otherwise it is passed to the parsers.
                if (serializationData == null && (!Created || value == null))
                {
                    serializationData = value;
                    return;
                }
                {
                    Regex regexRLE =
                        new Regex(@"\s*\[\s*GridFieldRLE\s+\(\s*(?<MinX>-?[0-9]+)\s*,\s*(?<MinY>-?[0-9]+)\s*,\s*(?<MaxX>-?[0-9]+)\s*,\s*(?<MaxY>-?[0-9]+)\s*\)\s+(?<Type>[a-zA-Z_][a-zA-Z_0-9]*)\s*\[(?<Data>.*)\]\s*\]\s*");
                    Match match = regexRLE.Match(value);
                    if (match.Success)
                    {
                        // Each comma-separated entry "name*count" becomes a (value, count) run.
                        var cellType =
                            match.Groups["Data"].Value.Split(',').Select(X =>
                                {
                                    var nameAndCount = X.Split('*');
                                    return Tuple.Create(GetValueFromName(nameAndCount[0]), int.Parse(nameAndCount[1], CultureInfo.InvariantCulture));
                                }).ToArray();
                        int minX = int.Parse(match.Groups["MinX"].Value, CultureInfo.InvariantCulture);
                        int minY = int.Parse(match.Groups["MinY"].Value, CultureInfo.InvariantCulture);
                        int maxX = int.Parse(match.Groups["MaxX"].Value, CultureInfo.InvariantCulture);
                        int maxY = int.Parse(match.Groups["MaxY"].Value, CultureInfo.InvariantCulture);
                        // BeginUpdate comes before Clear so the clear and all writes are batched.
                        // The finally block ends the batch even if a write throws.
                        BeginUpdate();
                        Field.Clear();
                        try
                        {
                            Field.Reserve(new GridFieldBounds() { MinX = minX, MaxX = maxX, MinY = minY, MaxY = maxY });
                            int cellTypeIndex = 0;
                            int cellCounter = 0;
                            // The bounds are inclusive: (0, 0, 2, 1) gives 3 columns by 2 rows,
                            // which is 6 cells.
                            int dy = maxY - minY;
                            int dx = maxX - minX;
                            for (int yr = 0; yr <= dy; yr++)
                            {
                                for (int xr = 0; xr <= dx; xr++)
                                {
                                    Field[xr + minX, yr + minY] = cellType[cellTypeIndex].Item1;
                                    // Counts the cells taken from the current run and moves to the
                                    // next run when the count is reached. For runs A*2,B*4 over 6
                                    // cells, the first two cells get A and the rest get B.
                                    if (++cellCounter == cellType[cellTypeIndex].Item2)
                                    {
                                        ++cellTypeIndex;
                                        cellCounter = 0;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            EndUpdate();
                        }
                        return;
                    }
                }
                {
                    // Legacy form holding one integer per cell. Each integer is boxed and cast to
                    // T.
                    Regex regexInts =
                        new Regex(@"\s*\[\s*GridFieldInt\s+\(\s*(?<MinX>-?[0-9]+)\s*,\s*(?<MinY>-?[0-9]+)\s*,\s*(?<MaxX>-?[0-9]+)\s*,\s*(?<MaxY>-?[0-9]+)\s*\)\s+(?<Type>[a-zA-Z_][a-zA-Z_0-9]*)\s*\[(?<Data>.*)\]\s*\]\s*");
                    Match match = regexInts.Match(value);
                    if (match.Success)
                    {
                        string[] data = match.Groups["Data"].Value.Split(',').Select(s => s.Trim()).ToArray();
                        int minX = int.Parse(match.Groups["MinX"].Value, CultureInfo.InvariantCulture);
                        int minY = int.Parse(match.Groups["MinY"].Value, CultureInfo.InvariantCulture);
                        int maxX = int.Parse(match.Groups["MaxX"].Value, CultureInfo.InvariantCulture);
                        int maxY = int.Parse(match.Groups["MaxY"].Value, CultureInfo.InvariantCulture);
                        BeginUpdate();
                        Field.Clear();
                        try
                        {
                            Field.Reserve(new GridFieldBounds() { MinX = minX, MaxX = maxX, MinY = minY, MaxY = maxY });
                            int dy = maxY - minY;
                            int dx = maxX - minX;
                            for (int yr = 0; yr <= dy; yr++)
                            {
                                for (int xr = 0; xr <= dx; xr++)
                                {
                                    // Row-major index into the flat list. With dx = 2, relative
                                    // cell (1, 1) reads entry 1 + 1 * 3 = 4.
                                    int val = int.Parse(data[xr + yr * (dx + 1)], CultureInfo.InvariantCulture);
                                    Field[xr + minX, yr + minY] = (T)(object)val;
                                }
                            }
                        }
                        finally
                        {
                            EndUpdate();
                        }
                        return;
                    }
                }
                {
                    // Per-cell text parsed with StringConvert, starting from default(T). If none
                    // of the three patterns matches, the field is left unchanged.
                    Regex regexInts =
                        new Regex(@"\s*\[\s*GridField\s+\(\s*(?<MinX>-?[0-9]+)\s*,\s*(?<MinY>-?[0-9]+)\s*,\s*(?<MaxX>-?[0-9]+)\s*,\s*(?<MaxY>-?[0-9]+)\s*\)\s+(?<Type>[a-zA-Z_][a-zA-Z_0-9]*)\s*\[(?<Data>.*)\]\s*\]\s*");
                    Match match = regexInts.Match(value);
                    if (match.Success)
                    {
                        string[] data = match.Groups["Data"].Value.Split(',').Select(s => s.Trim()).ToArray();
                        int minX = int.Parse(match.Groups["MinX"].Value, CultureInfo.InvariantCulture);
                        int minY = int.Parse(match.Groups["MinY"].Value, CultureInfo.InvariantCulture);
                        int maxX = int.Parse(match.Groups["MaxX"].Value, CultureInfo.InvariantCulture);
                        int maxY = int.Parse(match.Groups["MaxY"].Value, CultureInfo.InvariantCulture);
                        BeginUpdate();
                        Field.Clear();
                        try
                        {
                            Field.Reserve(new GridFieldBounds() { MinX = minX, MaxX = maxX, MinY = minY, MaxY = maxY });
                            int dy = maxY - minY;
                            int dx = maxX - minX;
                            for (int yr = 0; yr <= dy; yr++)
                            {
                                for (int xr = 0; xr <= dx; xr++)
                                {
                                    T val = default(T);
                                    StringConvert.TryParseString(data[xr + yr * (dx + 1)], ref val);
                                    Field[xr + minX, yr + minY] = val;
                                }
                            }
                        }
                        finally
                        {
                            EndUpdate();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updating is a flag, not a counter. EndUpdate does nothing unless BeginUpdate was called
        /// since the last EndUpdate.
        /// </summary>
        public void BeginUpdate()
        {
            Updating = true;
            Field.BeginUpdate();
        }

        public void EndUpdate()
        {
            if (!Updating)
                return;
            Updating = false;
            Field.EndUpdate();
        }

        /// <summary>
        /// Lets subclasses raise ClassesRefreshed.
        /// </summary>
        protected void OnRefreshClasses()
        {
            if (ClassesRefreshed != null)
                ClassesRefreshed(this, EventArgs.Empty);
        }

        public GridField<T> Field
        {
            get
            {
                return this.field;
            }
        }
        public event EventHandler ClassesRefreshed;

        [Browsable(false)]
        [TemplateIgnore(true)]
        public float TileSize
        {
            get;
            protected set;
        }

        [Browsable(false)]
        [TemplateIgnore(true)]
        public virtual bool Editable
        {
            get { return true; }
        }

        public bool Updating
        {
            get;
            private set;
        }
    }
}
