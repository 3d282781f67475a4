/*
 * Loads a baked point cloud field and one element of type T per point from a data file when the
 * component is created. ReadDataFile checks a four-byte code and a version number, reads the
 * field, then passes the same reader to ReadElements, which derived classes override to parse
 * their extra data. OnCreate falls back to a default field when no field is read, and to
 * default-constructed elements when none are read. The WorldToObject helpers forward to the owning
 * GameObject so callers can query the field in object space.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// T needs a parameterless constructor because OnCreate creates default elements with new T().
    /// </summary>
    abstract public class PointCloudFieldComponent<T> : Component, IBakeable where T : new()
    {
        private static readonly int fileCode = FileUtils.FourCC("PCFD");
        /// <summary>
        /// A file whose second Int32 differs from this is treated like a missing file, not as an
        /// error.
        /// </summary>
        private static readonly int fileVersion = 1;
        private string dataFilePath;

        [Category("100.Bake")]
        [FileName("Point Cloud Field Data File", "*.pcf")]
        public string DataFilePath
        {
            // With no path set, null or empty, the path is the baked-data path with ".pcf"
            // appended.
            get { return string.IsNullOrEmpty(dataFilePath) ? this.GetBakedDataPath() + ".pcf" : dataFilePath; }
            set
            {
                if (value != dataFilePath)
                {
                    dataFilePath = value;
                }
            }
        }

        protected override void OnCreate()
        {
            var (pcf, elements) = ReadDataFile(DataFilePath);
            PointCloudField = pcf ?? Engine.PointCloudField.CreateDefault();
            // Elements is null when the file is missing, has another version, ReadElements returns
            // null as in the base class, or ReadElements throws; each case yields one new T per
            // position, e.g. eight default elements for a field of eight points.
            if (elements == null)
            {
                var list = new List<T>(PointCloudField.Positions.Count);
                for (var i = 0; i < PointCloudField.Positions.Count; i++)
                    list.Add(new T());
                Elements = list;
            }
            else
                Elements = elements;
        }

        virtual public List<T> ReadElements(BinaryReader reader)
        {
            // Returning null makes OnCreate build default elements; overrides read from the reader
            // placed just after the field data.
            return null;
        }

        /// <summary>
        /// Transforms a point from world space to object space.
        /// </summary>
        public Vector3 WorldToObject(Vector3 position)
        {
            return GameObject.WorldToObject(position);
        }

        /// <summary>
        /// Transforms a line from world space to object space.
        /// </summary>
        public Line3 WorldToObject(Line3 line)
        {
            return GameObject.WorldToObject(line);
        }

        /// <summary>
        /// Loads from a binary file the point cloud-field and optional additional elements.
        /// </summary>
        /// <param name="relativeToDataPath">File path which represents information about data's location</param>
        /// <returns>Tuple&lt;PointCloudField, List&lt;T&gt;&gt;</returns>
        public Tuple<PointCloudField, List<T>> ReadDataFile(string relativeToDataPath)
        {
            if (TalrolinStream.Exists(relativeToDataPath))
            {
                using (Stream s = AssetStream.OpenRead(relativeToDataPath, false))
                using (var reader = new BinaryReader(s))
                {
                    // A wrong code throws, while a wrong version returns an empty pair.
                    if (reader.ReadInt32() != fileCode)
                        throw new InvalidOperationException("Invalid point cloud field data file format.");

                    if (reader.ReadInt32() != fileVersion)
                        return new Tuple<PointCloudField, List<T>>(null, null);

                    var pcf = Engine.PointCloudField.Read(reader);
                    List<T> moreElements = null;
                    try
                    {
                        // Any exception here is caught and leaves moreElements null, so a field
                        // that was read is still returned.
                        moreElements = ReadElements(reader);
                    }
                    catch
                    {
                    }
                    return Tuple.Create(pcf, moreElements);
                }
            }
            return new Tuple<PointCloudField, List<T>>(null, null);
        }

        /// <summary>
        /// PointCloudField instance that contains the data
        /// </summary>
        [Browsable(false)]
        public IPointCloudField PointCloudField { get; set; }
        /// <summary>
        /// When OnCreate builds defaults, index i matches PointCloudField.Positions[i]; a list from
        /// ReadElements is used as returned, with no count check.
        /// </summary>
        [Browsable(false)] public IReadOnlyList<T> Elements { get; set; }

        /// <summary>
        /// Always reports dirty, whatever the state of the data.
        /// </summary>
        public bool IsDirty => true;

        #region IBakeable implementation

        public void Bake()
        {
        }

        [Browsable(false)]
        public bool UseBaseFileName { get; set; }

        #endregion
    }
}
