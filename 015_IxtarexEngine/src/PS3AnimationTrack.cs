/*
 * Holds one curve for an animation sampler and raises Changed on every Curve assignment, even the
 * same curve, so subscribers resample.
 */
using System;
using Ixtarex.Util;
namespace Ixtarex.Engine
{
	public class PS3AnimationTrack
	{
		[AllowNull(false)]
		public Curve Curve
		{
			get { return m_curve; }
			set
			{
				m_curve = value;
				if (Changed != null)
				{
					Changed(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler Changed;

		public PS3AnimationTrack(Curve curve)
		{
			m_curve = curve;
		}
		public PS3AnimationTrack()
		{
		}
		Curve m_curve;
	}
}
