/*
 * Records which pairs of the 16 collision layers collide as a symmetric bit matrix: Data holds one
 * mask per layer, bit i stands for layer i, and each pair write updates both layers' masks and
 * raises Changed.
 */
using System;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
    public class CollisionMatrix
    {
        [TemplateIgnore(clone: false)]
        public int[] Data = new int[16];

		public CollisionMask this[CollisionLayer index]
		{
			get { return (CollisionMask)this.Data[(int)index]; }
			set
			{
				// Each bit goes through the pair setter, so the column is mirrored and Changed
				// fires sixteen times.
				for (int i = 0; i < 16; ++i)
				{
					this[index, (CollisionLayer)i] = (((int)value & (1 << i)) != 0);
				}
			}
		}
		public bool this[CollisionLayer indexA, CollisionLayer indexB]
		{
			get
			{
				return (this.Data[(int)indexA] & (1 << (int)indexB)) != 0;
			}
			set
			{
				if (value)
				{
					this.Data[(int)indexA] |= 1 << (int)indexB;
					this.Data[(int)indexB] |= 1 << (int)indexA;
				}
				else
				{
					this.Data[(int)indexA] &= ~(1 << (int)indexB);
					this.Data[(int)indexB] &= ~(1 << (int)indexA);
				}
				this.Changed?.Invoke();
			}
		}

		public event Action Changed;
    }
}
