/*
 * Defines a named time range inside a cinematic, and the event arguments that Cinematic passes to
 * its editing events: the item, its index and whether views should refresh.
 */
using System;

namespace Ixtarex.Engine
{
    public class Clip
    {
        public string Name;
        public float TimeBegin;
        public float TimeEnd;

        public Clip()
        {
        }

        public Clip(Clip clip)
        {
            Name = clip.Name;
            TimeBegin = clip.TimeBegin;
            TimeEnd = clip.TimeEnd;
        }

        /// <summary>
        /// Clips compare equal by Name alone, so clips with the same name but different ranges are
        /// equal; GetHashCode matches this.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Clip)
                return Name.Equals((obj as Clip).Name);
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
    }

    public class CinematicEvent<T>: EventArgs
    {
        public T Item { get; protected set; }
        public int Index { get; protected set; }
        public bool UpdateView { get; protected set; }

        /// <summary>
        /// Index is the item's position; updateView defaults to true.
        /// </summary>
        public CinematicEvent(T item, int index, bool updateView = true)
        {
            Item = item;
            Index = index;
            UpdateView = updateView;
        }
    }
}
