/*
 * Camera behaviour base that adds an optional target object and a way to run the post-update step
 * on demand. The target is looked up by path from the world root when the component starts.
 * Subclasses set _targetSupported to show the target fields and read Target during their updates.
 */
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Aspects;

namespace Game.Components.Gameplay.Camera
{
	[EditableSingleton, KeepInHeadlessMode(false) ]
	public class CameraBehaviorComponent : CameraBaseComponent
	{
        public bool Additive { get; set; } = false;
        [VisibleIf( "_targetSupported" )]
		public string TargetPath { get; set; } = string.Empty;

		private GameObject _target = null;
		[VisibleIf( "_targetSupported" )]
		public GameObject Target
		{
			get
			{
                // Returns null both when no target is set and when the stored object has been
                // disposed, so callers only need a null check.
                return !((_target?.IsDisposed()) ?? true) ? _target : null;
			}
			set
			{
				_target = value;
			}
		}
		
		protected bool _targetSupported = false; //les camera peuvent supporter GOActor, mais pas les Fov par exemple

		public CameraBehaviorComponent(CameraCurve curve) : base(curve)
		{

		}

		public CameraBehaviorComponent()
		{

		}

		[Ixtarex.Util.Verb]
		public void ApplyTargetPath()
		{
			// Whatever FindObject returns for the path replaces the current target.
			Target = World.Root.FindObject( TargetPath );
		}

		public override void OnStart()
		{
			base.OnStart();
			ApplyTargetPath();
		}

		public void ForceUpdate()
		{
			OnPostUpdate();
		}
	}
}
