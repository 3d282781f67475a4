/*
 * Detects when target game objects enter or leave a zone and raises Entered and Exited events.
 * Each update, TriggerComponent tests every target against the zone and compares the result with
 * the set of targets it considers inside; subclasses supply the targets and the geometric test.
 * TriggerZoneComponent resolves targets from path strings once at start. The box variant tests
 * points in the object's own space, and the radius variant tests distance from the object's world
 * position.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	[ComponentAttribute("Scripting/Trigger Zone Box", false)]
	[ScriptableAttribute]
	public class TriggerZoneBoxComponent : TriggerZoneComponent
	{
		public AxisBox3 Zone { get; set; }

		public TriggerZoneBoxComponent()
		{
			// The default zone is a unit box at the local origin.
			Zone = AxisBox3.FromPointSize(Vector3.Zero, Vector3.One);
		}

		protected override bool IsInZone(Vector3 position)
		{
			// Zone is expressed in the object's own space, so the point is converted into that
			// space before the test.
			var pointRelativeToBox = GameObject.WorldToObject(position);
			return Zone.Contains(pointRelativeToBox);
		}
	}

	[ScriptableAttribute]
	[ComponentAttribute("Scripting/Trigger Zone Radius", false)]
	public class TriggerZoneRadiusComponent : TriggerZoneComponent
	{
		float radius;
		float radiusSQ;

		[RadiusAttribute]
		public float Radius
		{
			get
			{
				return radius;
			}

			set
			{
				radius = value;
				// The squared radius is cached so IsInZone can compare squared distance without a
				// square root; if the radius is never set it stays 0, so no point is inside.
				radiusSQ = value * value;
			}
		}

		public TriggerZoneRadiusComponent()
		{
		}

		protected override bool IsInZone(Vector3 position)
		{
			if (Vector3.DistanceSq(position, GameObject.WorldPosition) < radiusSQ)
			{
				return true;
			}
			return false;
		}
	}

	public class TriggerZoneEventArgs : System.EventArgs
	{
		public TriggerZoneEventArgs(GameObject gameObject)
		{
			this.GameObject = gameObject;
		}

		public GameObject GameObject { get; private set; }
	}

	[Ixtarex.Util.EditorLayer("TriggerZone")]
	[Ixtarex.Sequences.ScriptableAttribute]
	public abstract class TriggerZoneComponent : TriggerComponent
	{
		protected List<GameObject> targets;

		public List<string> TargetPaths { get; set; }

		public override void OnStart()
		{
			base.OnStart();
			targets = new List<GameObject>();
			refreshTargets();
		}

		/// <summary>
		/// Needs targets to exist first, as OnStart ensures; paths that resolve to nothing, or to
		/// an object already listed, are skipped.
		/// </summary>
		protected void refreshTargets()
		{
			if (TargetPaths != null)
			{
				foreach (var path in TargetPaths)
				{
					var targetGameObject = GameObject.FindObject(path);
					if (targetGameObject != null && !targets.Contains(targetGameObject))
					{
						targets.Add(targetGameObject);
					}
				}
			}
		}

		protected override IEnumerable<GameObject> GetTargets()
		{
			return targets.Where(x => x != null);
		}
	}

	[ScriptableAttribute]
	public abstract class TriggerComponent : Component
	{
		List<GameObject> targetsAlreadyTriggeredEntered = new List<GameObject>();
		List<GameObject> targetsAlreadyTriggeredExited = new List<GameObject>();
		/// <summary>
		/// Targets currently counted as inside; an event fires only when this membership changes.
		/// </summary>
		protected HashSet<GameObject> enteredTargets = new HashSet<GameObject>();

		public bool TriggerOncePerTarget { get; set; }

		[Scriptable]
		public event System.EventHandler<TriggerZoneEventArgs> Entered;

		[Scriptable]
		public event System.EventHandler<TriggerZoneEventArgs> Exited;

		protected abstract IEnumerable<GameObject> GetTargets();

		public override void OnUpdate()
		{
			var targets = GetTargets();
			foreach (var potentialTarget in targets)
			{
				var gameObjectInZone = IsInZone(potentialTarget.WorldPosition);
				var objectOnTheList = enteredTargets.Contains(potentialTarget);

				if (gameObjectInZone && !objectOnTheList)
				{
					if (Entered != null)
					{
						// Once-per-target only suppresses repeated events, and enteredTargets is
						// still updated each time. The already-triggered lists are filled only
						// while a handler is attached.
						if (TriggerOncePerTarget)
						{
							if (!targetsAlreadyTriggeredEntered.Contains(potentialTarget))
							{
								Entered(this, new TriggerZoneEventArgs(potentialTarget));
								targetsAlreadyTriggeredEntered.Add(potentialTarget);
							}
						}
						else
						{
							Entered(this, new TriggerZoneEventArgs(potentialTarget));
						}
					}

					enteredTargets.Add(potentialTarget);
					continue;
				}

				if (!gameObjectInZone && objectOnTheList)
				{
					if (Exited != null)
					{
						if (TriggerOncePerTarget)
						{
							if (!targetsAlreadyTriggeredExited.Contains(potentialTarget))
							{
								Exited(this, new TriggerZoneEventArgs(potentialTarget));
								targetsAlreadyTriggeredExited.Add(potentialTarget);
							}
						}
						else
						{
							Exited(this, new TriggerZoneEventArgs(potentialTarget));
						}
					}
					enteredTargets.Remove(potentialTarget);
				}
			}
		}


		protected abstract bool IsInZone(Vector3 position);
	}
}
