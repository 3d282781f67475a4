/*
 * Double-buffers two instances of T: writers change Mutable while readers use Presentable, and
 * Swap exchanges the roles only when Dirty is set.
 */
using System;
using System.Collections.Generic;
namespace Ixtarex.Engine
{
    public class PresentableObject<T>
        where T: new()
    {
        int MutableIdx = 0;
        List<T> Objects;

        public PresentableObject(T mutable, T presentable)
        {
            Objects = new List<T>(2) { mutable, presentable };
        }

        public PresentableObject() : this(Activator.CreateInstance<T>(), Activator.CreateInstance<T>()) { }

        public bool Dirty { get; set; } = false;
        public T Mutable => Objects[MutableIdx];
        /// <summary>
        /// With two objects this is always the other index, e.g. MutableIdx 0 gives 1.
        /// </summary>
        public T Presentable => Objects[(MutableIdx + 1) % Objects.Count];

        public void ForEach(Action<T> action)
        {
            foreach (var obj in Objects)
                action(obj);
        }

        /// <summary>
        /// Returns true and clears Dirty after flipping; a clean buffer stays unchanged.
        /// </summary>
        public bool Swap()
        {
            if (Dirty)
            {
                MutableIdx = (MutableIdx + 1) % Objects.Count;
                Dirty = false;
                return true;
            }

            return false;
        }
    }
}
