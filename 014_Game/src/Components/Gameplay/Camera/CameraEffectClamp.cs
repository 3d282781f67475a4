/*
 * Post-update camera effect that keeps one camera quantity between configured bounds: the camera
 * object's world position on each axis, its field of view in degrees, or its magnification.
 * VariableTypeToClamp picks which quantity is bounded. Nothing changes while the effect is idle,
 * disabled or has no camera.
 */
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Aspects;

namespace Game.Components.Gameplay.Camera
{
	[ Ixtarex.Engine.EditableSingleton, Ixtarex.Engine.Component( "Gameplay/Camera/CameraEffectClamp", false ), Ixtarex.Engine.KeepInHeadlessMode(false) ]
	public class CameraEffectClamp : CameraBehaviorComponent
	{
		public enum EnumTypeToClamp 
		{
			Position,
			FOV,
			Magnification
		};

		public EnumTypeToClamp VariableTypeToClamp { get { return _variableTypeToclamp; } set { _variableTypeToclamp = value; } }

		private EnumTypeToClamp _variableTypeToclamp = EnumTypeToClamp.Position;

		public float MinFov { get; set; }
		public float MaxFov { get; set; }

		public Vector3 MinPosition { get; set; }
		public Vector3 MaxPosition { get; set; }

		public float MinMagnification { get; set; }
		public float MaxMagnification { get; set; }

		public CameraEffectClamp() :base(new Game.Components.Gameplay.Camera.CameraBaseComponent.CameraCurve(false,false,false))
		{

		}
		
		public override void OnStart()
		{
			base.OnStart();
		}
				

		public override void OnPostUpdate()
		{
			base.OnUpdate();

            if (Idle == false && _camera != null && Enabled == true) 
            {
				if( VariableTypeToClamp == EnumTypeToClamp.Position)
				{
					// Each axis is clamped on its own, so the camera stays inside the box spanned
					// by MinPosition and MaxPosition; with bounds 0 and 8 on every axis, a
					// position of (5, -2, 10) becomes (5, 0, 8).
					_camera.GameObject.WorldPosition = new Vector3( 
						Ixtarex.Engine.GameMath.Clamp(_camera.GameObject.WorldPosition.X, MinPosition.X, MaxPosition.X), 
						Ixtarex.Engine.GameMath.Clamp(_camera.GameObject.WorldPosition.Y, MinPosition.Y, MaxPosition.Y),
						Ixtarex.Engine.GameMath.Clamp(_camera.GameObject.WorldPosition.Z, MinPosition.Z, MaxPosition.Z) );
				}
				else if( VariableTypeToClamp == EnumTypeToClamp.FOV)
				{
                    // The angle is clamped in degrees, so MinFov and MaxFov are degree values, and
                    // it is rebuilt with Angle.FromDegrees afterwards.
                    _camera.FOV = Angle.FromDegrees(GameMath.Clamp( _camera.FOV.Degrees, MinFov, MaxFov ))
                        ;
				}
				else if( VariableTypeToClamp == EnumTypeToClamp.Magnification)
				{
					_camera.Magnification = GameMath.Clamp( _camera.Magnification, MinMagnification, MaxMagnification );
				}

			}
		}
	}
}
