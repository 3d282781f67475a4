/*
 * Eases one camera property, chosen by VariableTypeToSmooth, so it trails the value that other
 * behaviours set each frame. OnStart records the starting value. After each update, OnPostUpdate
 * moves the property from the recorded value toward the current one, using the curve's abscissa as
 * the fraction, then ForceUpdateState records the result for the next frame. Once the abscissa
 * reaches 1, the behaviour goes idle and stops blending.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using System.ComponentModel;
using Game.Components;



namespace Game.Components.Gameplay.Camera
{    
    [Ixtarex.Engine.Component( "Gameplay/Camera/CameraEffectSmoothing" )]
    [KeepInHeadlessMode(false)]
    
 public class CameraEffectSmoothing :CameraBehaviorComponent
 {
    /// <summary>
    /// Selects the single property this component smooths; the other properties are left untouched.
    /// </summary>
    public enum EnumTypeToSmooth
    {
        Orientation,
        Position,
        FOV,
        Magnification
    }

    [ProxyLess]
    public EnumTypeToSmooth VariableTypeToSmooth { get { return _variableTypeToSmooth; } set { _variableTypeToSmooth = value;} }
    private EnumTypeToSmooth _variableTypeToSmooth = EnumTypeToSmooth.Orientation;

    /// <summary>
    /// These fields hold the value applied on the previous frame; only the one matching
    /// VariableTypeToSmooth is kept current.
    /// </summary>
    private Ixtarex.Engine.Quaternion _lastOrientation;
    private Ixtarex.Engine.Vector3 _lastPosition;

    private float _lastFOV;
    private float _lastMag;



    public CameraEffectSmoothing() : base(new CameraCurve(true,false,true))
    {
    }

    public override void OnStart()
    {
        base.OnStart();
        if (_camera != null)
        {
            if (VariableTypeToSmooth == EnumTypeToSmooth.Orientation)
            {
                _lastOrientation = _camera.GameObject.WorldRotation;

            }
            else if (VariableTypeToSmooth == EnumTypeToSmooth.Position)
            {
                _lastPosition = _camera.GameObject.WorldPosition;
            }
            else if (VariableTypeToSmooth == EnumTypeToSmooth.FOV)
            {
                _lastFOV = _camera.FOV.Degrees;
            }
            else if (VariableTypeToSmooth == EnumTypeToSmooth.Magnification)
            {
                _lastMag = _camera.Magnification;
            }
        }

    }
    /// <summary>
    /// Reads _camera without a null check, so call it only while a camera is assigned; it snaps the
    /// recorded value to the camera's current one, so the next blend starts there.
    /// </summary>
    public void ForceUpdateState()
    {
        if (VariableTypeToSmooth == EnumTypeToSmooth.Orientation)
        {
            _lastOrientation = _camera.GameObject.WorldRotation;

        }
        else if (VariableTypeToSmooth == EnumTypeToSmooth.Position)
        {
            _lastPosition = _camera.GameObject.WorldPosition;
        }
        else if (VariableTypeToSmooth == EnumTypeToSmooth.FOV)
        {
            _lastFOV = _camera.FOV.Degrees;
        }
        else if (VariableTypeToSmooth == EnumTypeToSmooth.Magnification)
        {
            _lastMag = _camera.Magnification;
        }
    }
    public override void OnPostUpdate()
    {
        base.OnUpdate();
        if (!Idle && _camera != null && Enabled)
        {
            // The fraction comes from Curve.UpdateAbscisseTime with the frame's delta in
            // milliseconds for a time-based curve, otherwise from Curve.Step; 0 keeps the previous
            // value and 1 takes the current value in full.
            float abscissa = Curve.AbscisseType == CameraCurve.abscisseType.Time ? Curve.UpdateAbscisseTime(World.DeltaTime.Milliseconds) : Curve.Step;

            //smoooth out orientation in pitch and yaw 
            if (VariableTypeToSmooth == EnumTypeToSmooth.Orientation)
            {
                Ixtarex.Engine.Angle angleRot = Ixtarex.Engine.Quaternion.AngleBetween(_camera.GameObject.WorldRotation, _lastOrientation);
                if (LogInfo)
                    Ixtarex.Log.Debug(string.Format("CameraRotationSmoothing abscissa={0}  tady={1}(deg)", abscissa, angleRot.Degrees));

                // Rotates from the previous orientation toward the current one by abscissa times
                // the angle between them; orientations 40 degrees apart with abscissa 0.25 turn 10
                // degrees.
                _camera.GameObject.WorldRotation = Ixtarex.Engine.Quaternion.RotateTowards(_lastOrientation, _camera.GameObject.WorldRotation, abscissa * angleRot);

            }
            //smoooth out position
            else  if (VariableTypeToSmooth == EnumTypeToSmooth.Position)
            {
                float dist = Ixtarex.Engine.Vector3.Distance(_camera.GameObject.WorldPosition, _lastPosition);
                if (LogInfo)
                    Ixtarex.Log.Debug(string.Format("CameraRotationSmoothing abscissa={0} posY={1} dist={2}", abscissa, _camera.GameObject.WorldPosition.Y, dist));
                // A zero distance is skipped because its direction cannot be normalised.
                if (dist != 0f)
                {
                    // Works as a linear blend: last (0,0,0), current (4,0,0) and abscissa 0.5 give
                    // (2,0,0).
                    _camera.GameObject.WorldPosition = _lastPosition + (_camera.GameObject.WorldPosition - _lastPosition).GetNormalized() * abscissa * dist;
                }
            }
            //smoooth out FOV
            else if (VariableTypeToSmooth == EnumTypeToSmooth.FOV)
            {
                float distFov = _camera.FOV.Degrees - _lastFOV;
                if (LogInfo)
                    Ixtarex.Log.Debug(string.Format("CameraRotationSmoothing abscissa={0} posY={1} distFOV={2}", abscissa, _camera.FOV.Degrees, distFov));
                // A recorded 60 degrees, a current 70 and abscissa 0.25 give 62.5 degrees.
                _camera.FOV = Ixtarex.Engine.Angle.FromDegrees(_lastFOV + abscissa * distFov);
            }
            else if (VariableTypeToSmooth == EnumTypeToSmooth.Magnification)
            {
                float distMag = _camera.Magnification - _lastMag;
                if (LogInfo)
                    Ixtarex.Log.Debug(string.Format("CameraRotationSmoothing abscissa={0} posY={1} distMag={2}", abscissa, _camera.Magnification, distMag));
                if (distMag != 0f)
                {
                    // Same linear blend as FOV, skipped when the magnification has not changed.
                    _camera.Magnification = _lastMag + abscissa * distMag;
                }
            }
            // A full step means the current value was taken, so blending stops until Idle is
            // cleared.
            if (abscissa >= 1)
            {
                Idle = true;
            }
        }
        // Runs every frame while a camera is assigned, even while idle, so the next frame blends
        // from the value that was actually applied.
        if (_camera != null)
            ForceUpdateState();
    }

}
}
