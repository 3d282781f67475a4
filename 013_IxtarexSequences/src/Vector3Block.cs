/*
 * A value block holding a single Vector3 on the block itself, not in the script context. Set and
 * the X, Y and Z setters change the vector and then raise VectorChanged. Its handler re-runs Init
 * so the label shows vector.ToString(), and OnChanged follows. Assigning the Value property
 * changes only the vector and raises neither event.
 */
using System;

using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
    [SequenceBlock("Vector3", "Value")]
    public class Vector3Block : ValueBlock
    {
        public Vector3Block()
        {
            getConnection = AddResult("get", null);

            VectorChanged += Vector3Block_VectorChanged;
        }

        public override void Init()
        {
            base.Init();
            Text = vector.ToString();
        }

        public override void Init(IScriptContext context)
        {
            base.Init(context);
        }

        /// <summary>
        /// The handler unsubscribes while Init runs, so an event raised inside Init does not call
        /// it again.
        /// </summary>
        void Vector3Block_VectorChanged(object sender, EventArgs e)
        {
            VectorChanged -= Vector3Block_VectorChanged;

            Init();

            VectorChanged += Vector3Block_VectorChanged;
        }

        private void OnVectorChanged()
        {
            if (VectorChanged != null)
                VectorChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The context is ignored, so every context reading this block sees the same vector. The
        /// value must be a boxed Vector3, or the cast throws.
        /// </summary>
        public override void Set(IScriptContext context, Object value)
        {
            vector = (Vector3)value;
            OnVectorChanged();
            OnChanged();
        }

        public override Object Get(IScriptContext context)
        {
            return vector;
        }

        public override bool CanWrite
        {
            get { return true; }
        }
        
        #region Attributes

        /// <summary>
        /// Not serialized and hidden from the grid, so X, Y and Z are the stored and edited form.
        /// This setter leaves Text unchanged until the next Init.
        /// </summary>
        [BlockProperty(Order = 0, Serializable = false, Exposable = true, HideInPropertyGrid = true)]
        public Vector3 Value
        {
            get { return vector; }
            set
            {
                vector = value;
            }
        }

        [BlockProperty]
        public float X
        {
            get { return vector.X; }
            set 
            { 
                // VectorChanged fires before OnChanged, so the label is already updated when
                // general change handlers run.
                vector.X = value;
                OnVectorChanged();
                OnChanged();
            }
        }

        [BlockProperty]
        public float Y
        {
            get { return vector.Y; }
            set { 
                vector.Y = value;
                OnVectorChanged();
                OnChanged();
            }
        }

        [BlockProperty]
        public float Z
        {
            get { return vector.Z; }
            set { 
                vector.Z = value;
                OnVectorChanged();
                OnChanged();
            }
        }

        [BlockProperty]
        public override string Name
        {
            get { return name; }
            set 
            { 
                name = value; 
                OnChanged();
            }
        }

        #endregion

        private event EventHandler VectorChanged;

        private Vector3 vector;
        private Connection getConnection;
    }


}
