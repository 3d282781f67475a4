/*
 * Describes one customizable car part, loaded from the "CustomizationPart" table. Each part is
 * keyed by its SpecialCustomization flag. A part also has a placement offset, a flag for using the
 * mesh centre, material parameters and object paths.
 */
using System.Collections.Generic;

using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

using Game.Data.Generic;
using Game.Utils;

namespace Game.Data.Cars
{
    public static class CarCustomizationParts
    {
        private static GameDataTableDict<string, CarCustomizationPart> _table = null;
        public static GameDataTableDict<string, CarCustomizationPart> Table { get { return (_table == null ? (_table = GameDatabase.FindDict<string, CarCustomizationPart>("CustomizationPart")) : _table); } }
    }

    public class CarCustomizationPart : BaseData, GenericElement<string>
    {
        string  _name = string.Empty;
        CarCustomization.SpecialCustomization _partId = CarCustomization.SpecialCustomization.None;
        bool    _useMeshCenter = false;
        float   _offsetX = 0.0f;
        float   _offsetY = 0.0f;
        float   _offsetZ = 0.0f;

        /// <summary>
        /// The key is derived from PartID rather than stored, so rows are told apart only by their
        /// part flag.
        /// </summary>
        public string   Id              { get { return _partId.Name(); } }
        public string   Name            { get { return _name; } set { _name = value; } }
        public CarCustomization.SpecialCustomization PartID { get { return _partId; } set { _partId = value; } }

        /// <summary>
        /// A new vector is built from the three floats on every read. To move a part, set OffsetX,
        /// OffsetY and OffsetZ.
        /// </summary>
        public Vector3          Offset              { get { return new Vector3(OffsetX, OffsetY, OffsetZ); } }

        public bool     UseMeshCenter           { get { return _useMeshCenter;  } set { _useMeshCenter = value;  } }
        public float    OffsetX                 { get { return _offsetX;        } set { _offsetX = value;       } }
        public float    OffsetY                 { get { return _offsetY;        } set { _offsetY = value;       } }
        public float    OffsetZ                 { get { return _offsetZ;        } set { _offsetZ = value;       } }

        /// <summary>
        /// Has no default, so it stays null until the loader or a caller sets it.
        /// </summary>
        public Dictionary<string, string> MaterialParameters { get; set; }

        /// <summary>
        /// Also starts as null, unlike the string fields above, which start empty.
        /// </summary>
        public List<string> ObjectsPath { get; set; }
    }
}
