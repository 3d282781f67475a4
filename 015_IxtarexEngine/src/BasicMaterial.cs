/*
 * Wraps a native material created from the Basic.bdae asset and exposes its shader parameters as
 * typed properties. The private constructor looks up each named parameter once and caches it in a
 * field. Most properties then read or write through those cached parameters, while CancelExposure
 * looks up its parameter on every access. The public constructors either create a new owned
 * material and apply its material states, or wrap an existing BasicMaterial's handle without
 * owning it. The three directional light slots are read and written as whole DirectionalLight
 * values.
 */
namespace Ixtarex.Engine
{
    public class BasicMaterial : Material
    {
        /// <summary>
        /// Cached parameter objects, filled once in the private constructor; every property except
        /// CancelExposure goes through one of these.
        /// </summary>
        private IMaterialParameter ambiantLightColor = null;
        private IMaterialParameter light0Direction = null;
        private IMaterialParameter light0DiffuseColor = null;
        private IMaterialParameter light0SpecularColor = null;
        private IMaterialParameter light1Direction = null;
        private IMaterialParameter light1DiffuseColor = null;
        private IMaterialParameter light1SpecularColor = null;
        private IMaterialParameter light2Direction = null;
        private IMaterialParameter light2DiffuseColor = null;
        private IMaterialParameter light2SpecularColor = null;
        private IMaterialParameter specularPower = null;
        private IMaterialParameter specularAmount = null;
        private IMaterialParameter specularColor = null;
        private IMaterialParameter diffuseColor = null;
        private IMaterialParameter whiteAmount = null;
        private IMaterialParameter opacity = null;


        /// <summary>
        /// autoRelease is passed to the base class and also decides whether the default values
        /// below are written.
        /// </summary>
        private BasicMaterial(System.IntPtr handle, bool autoRelease) : base(handle, autoRelease)
        {
            this.ambiantLightColor = GetParameter("ambiantLightColor");
            this.light0Direction = GetParameter("l0Direction");
            this.light0DiffuseColor = GetParameter("l0DiffuseColor");
            this.light0SpecularColor = GetParameter("l0SpecularColor");
            this.light1Direction = GetParameter("l1Direction");
            this.light1DiffuseColor = GetParameter("l1DiffuseColor");
            this.light1SpecularColor = GetParameter("l1SpecularColor");
            this.light2Direction = GetParameter("l2Direction");
            this.light2DiffuseColor = GetParameter("l2DiffuseColor");
            this.light2SpecularColor = GetParameter("l2SpecularColor");
            this.specularPower = GetParameter("specPower");
            this.specularAmount = GetParameter("specAmount");
            this.specularColor = GetParameter("specColor");
            this.diffuseColor = GetParameter("diffuseColor");
            this.opacity = GetParameter("opacity");
            this.whiteAmount = GetParameter("whiteAmount");

            // Defaults are applied after every lookup because the setters write through the cached
            // parameters; they are applied only to an owned handle, so the copy constructor keeps
            // the shared handle's ambient, diffuse and opacity.
            if (autoRelease)
            {
                AmbiantLightColor = Color32.White;
                DiffuseColor = Color32.White;
                Opacity = 1.0f;
            }
        }

        /// <summary>
        /// Creates a new owned material from the asset file, so the private constructor's defaults
        /// are already in place when the given states are applied.
        /// </summary>
        public BasicMaterial(MaterialStates materialStates) : this(CreateMaterialFromFile_private("Basic.bdae"), true)
        {
            SetMaterialStates_protected(materialStates);
        }

        /// <summary>
        /// Starts from MaterialStates.Opaque.
        /// </summary>
        public BasicMaterial() : this(MaterialStates.Opaque)
        {

        }

        /// <summary>
        /// Reuses the given material's handle with autoRelease false, so the private constructor
        /// writes no defaults over the shared values.
        /// </summary>
        public BasicMaterial(BasicMaterial material) : this(material.Handle, false)
        {
        }

        /// <summary>
        /// One light slot's values copied into a plain struct; it keeps no link back to the
        /// material.
        /// </summary>
        public struct DirectionalLight
        {
            public Vector3 Direction;
            public Color32 DiffuseColor;
            public Color32 SpecularColor;
        }

        /// <summary>
        /// Stored as a float flag that is looked up by name on each access instead of being cached.
        /// Only an exact 1.0 reads as true, so a stored 0.5 reads as false.
        /// </summary>
        public bool CancelExposure
        {
            get
            {
                return GetParameter("cancelExposure").GetFloat() == 1.0f;
            }
            set
            {
                // Skips the write when the flag already matches, at the cost of one extra lookup
                // and read.
                if (CancelExposure == value) return;

                GetParameter("cancelExposure").SetValue(value ? 1f : 0f);
            }
        }

        public float Opacity
        {
            get
            {
                return opacity.GetFloat();
            }
            set
            {
                opacity.SetValue(value);
            }
        }

        public Color32 AmbiantLightColor
        {
            get
            {
                return ambiantLightColor.GetColor32();
            }
            set
            {
                ambiantLightColor.SetValue(value);
            }
        }

        /// <summary>
        /// Builds a new struct from three reads. DirectionalLight is a value type, so changing
        /// fields on the returned copy leaves the material unchanged; assign a whole value back to
        /// update it.
        /// </summary>
        public DirectionalLight Light0
        {
            get
            {
                return new DirectionalLight
                {
                    DiffuseColor = light0DiffuseColor.GetColor32(),
                    SpecularColor = light0SpecularColor.GetColor32(),
                    Direction = light0Direction.GetVector3()
                };
            }
            // Writes all three fields of the given value, so unset fields overwrite the slot with
            // their defaults.
            set
            {
                light0DiffuseColor.SetValue(value.DiffuseColor);
                light0SpecularColor.SetValue(value.SpecularColor);
                light0Direction.SetValue(value.Direction);
            }
        }

        /// <summary>
        /// Same pattern as Light0, on the l1 parameters.
        /// </summary>
        public DirectionalLight Light1
        {
            get
            {
                return new DirectionalLight
                {
                    DiffuseColor = light1DiffuseColor.GetColor32(),
                    SpecularColor = light1SpecularColor.GetColor32(),
                    Direction = light1Direction.GetVector3()
                };
            }
            set
            {
                light1DiffuseColor.SetValue(value.DiffuseColor);
                light1SpecularColor.SetValue(value.SpecularColor);
                light1Direction.SetValue(value.Direction);
            }
        }

        /// <summary>
        /// Same pattern as Light0, on the l2 parameters.
        /// </summary>
        public DirectionalLight Light2
        {
            get
            {
                return new DirectionalLight
                {
                    DiffuseColor = light2DiffuseColor.GetColor32(),
                    SpecularColor = light2SpecularColor.GetColor32(),
                    Direction = light2Direction.GetVector3()
                };
            }
            set
            {
                light2DiffuseColor.SetValue(value.DiffuseColor);
                light2SpecularColor.SetValue(value.SpecularColor);
                light2Direction.SetValue(value.Direction);
            }
        }

        /// <summary>
        /// Maps onto whiteAmount inverted: true stores 0 and false stores 1. Only an exact 0 reads
        /// as true, so a value such as 0.25 written elsewhere reads as false.
        /// </summary>
        public bool UseVertexColor
        {
            get
            {
                return whiteAmount.GetFloat() == 0.0f;
            }
            set
            {
                whiteAmount.SetValue(value ? 0.0f : 1.0f);
            }
        }

        /// <summary>
        /// Passed straight through to the specPower parameter with no range check.
        /// </summary>
        public float SpecularPower
        {
            get
            {
                return specularPower.GetFloat();
            }
            set
            {
                specularPower.SetValue(value);
            }
        }

        public float SpecularAmount
        {
            get
            {
                return specularAmount.GetFloat();
            }
            set
            {
                specularAmount.SetValue(value);
            }
        }

        public Color32 SpecularColor
        {
            get
            {
                return specularColor.GetColor32();
            }
            set
            {
                specularColor.SetValue(value);
            }
        }

        public Color32 DiffuseColor
        {
            get
            {
                return diffuseColor.GetColor32();
            }
            set
            {
                diffuseColor.SetValue(value);
            }
        }
    }
}
