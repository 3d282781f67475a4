/*
 * Post-update camera effect that maps a curve value onto the range MinMag to MaxMag and writes it
 * as the camera's magnification. The curve value comes from elapsed time, from the distance
 * between the target and the camera, or from an externally set step. In Additive mode the result
 * is added to the magnification captured when the effect leaves idle.
 */
using System.ComponentModel;

using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Aspects;

namespace Game.Components.Gameplay.Camera
{
	[EditableSingleton, Component( "Gameplay/Camera/CameraEffectMagnification", false )]
	[KeepInHeadlessMode(false)]
	public class CameraEffectMagnification : CameraBehaviorComponent
	{
        [Browsable(true)]
        public bool FrameRateIndependant { get; set; } = false;

		public float MaxMag { get; set; } = 100.0f;
		public float MinMag { get; set; } = 0.01f;
		
		public float _magAtStart = 0.0f;

		public CameraEffectMagnification(): base( new CameraBaseComponent.CameraCurve(true,true,true) )
		{

		}

		protected override void OnCreate()
		{
			base.OnCreate();

			// Shows the target fields in the editor, since the distance-based curve needs a
			// target.
			_targetSupported = true;
		}

		override protected void OnIdleChanged(bool value)
		{
			if( value == false )
			{
				// Captured each time the effect becomes active, as the base for Additive mode.
				_magAtStart = _camera.Magnification;
			}
			
		}

		public override void OnPostUpdate()
		{
			base.OnPostUpdate();
			
            if ( Idle==false && _camera!=null && Enabled==true)
			{
				float percent = 0.0f;
				if( Curve.AbscisseType == CameraCurve.abscisseType.Time)
				{
					percent = Curve.UpdateAbscisseTime( World.DeltaTime.Milliseconds);
					if( Curve.CurrentAbscissePosition >= 1.0f)
					{
						
						// When a timed run reaches the end of the curve it restarts; a non-looping
						// effect then goes idle and returns before writing, so the last
						// magnification stays in place.
						Curve.Reset(); //reset abscissa
						
						if( Loop==false )
						{
							Idle = true;
							return; // on sort directement, on ne veut pas que la camera soit modifiee une fois finie
						}
					}				
				}
				else if( Curve.AbscisseType == CameraCurve.abscisseType.DistanceFromTarget && Target!=null)
				{
					// With no target this branch is skipped and percent stays 0, which gives
					// MinMag.
					percent = Curve.UpdateAbscisseDistance( Target, _camera.GameObject );
				}
				else if( Curve.AbscisseType == CameraCurve.abscisseType.ExternalVariable)
				{
					percent = Curve.Step;
				}

                // With the defaults and percent 0.5 the result is 0.01 + 0.5 × 99.99 = 50.005;
                // with Additive and a captured start of 2 it becomes 52.005.
                _camera.Magnification =  Additive==false ? MinMag + percent * (MaxMag-MinMag) : _magAtStart + (MinMag + percent * (MaxMag-MinMag));

                if (LogInfo) {
                }
			}	
			
		}
	}
}
