/*
 * Casts a line from each rendering camera to the game object and eases a per-camera value between
 * VisibleValue and HiddenValue. Update advances a frame counter and, each time it wraps, marks
 * every camera's cached visibility dirty. OnBeforeRender then recomputes visibility for dirty
 * cameras, eases the value by the last stored delta and hands changed values to the subclass
 * through UpdateValue.
 */
using System.Collections.Generic;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
	[Component("VisibilityRayCastComponent", true)]
	public abstract class VisibilityRayCastComponent : Component
	{
		private class ValueInfo
		{
			public bool Visible;
			public float Value;
			public bool Dirty;
		}

		public VisibilityRayCastComponent()
		{
			Importance = VisibilityRayCastImportance.Medium;
			TransitionHalfLife = Time.FromSeconds(1f);
			// The starting count comes from a static counter, so instances created one after
			// another begin at different counts.
			currentFrameId = nextInstanceId++;
		}

		public float VisibleValue { get; set; } = 1;

		public float HiddenValue { get; set; }

		public float Epsilon { get; set; } = 0.001f;

		public bool InfiniteRay { get; set; }

		public Time TransitionHalfLife { get; set; }

		public VisibilityRayCastImportance Importance
		{
			get
			{
				return importance;
			}
			set
			{
				if (importance != value)
				{
					importance = value;
					// High marks cameras dirty on every update, Medium on every 8th and Low on
					// every 16th.
					maxFrameId = importance == VisibilityRayCastImportance.High ? 1 :
						importance == VisibilityRayCastImportance.Low ? 16 : 8;
				}
			}
		}

		public override void OnEditorUpdate()
		{
			if (World.PlayMode == PlayMode.Stopped)
			{
				Update(GameApplication.Instance.ApplicationDeltaTime);
			}
		}

		public override void OnUpdate()
		{
			Update(World.DeltaTime);
		}

		private void Update(Time delta)
		{
			currentFrameId++;

			// With maxFrameId 8, the counter runs up to 7 and resets on the update that would
			// reach 8.
			if (currentFrameId >= maxFrameId)
			{
				currentFrameId = 0;

				foreach (var info in cameraValues.Values)
				{
					info.Dirty = true;
				}
			}

			currentDelta = delta;
		}

		public override void OnBeforeRender(RenderInfo renderInfo)
		{
			if (renderInfo.Camera == null)
			{
				return;
			}

			ValueInfo valueInfo;

			// A camera seen for the first time takes its target value at once, with no easing.
			if (!cameraValues.TryGetValue(renderInfo.Camera, out valueInfo))
			{
				valueInfo = new ValueInfo();
				valueInfo.Dirty = false;
				valueInfo.Visible = IsVisibleFrom(renderInfo.Camera);
				valueInfo.Value = valueInfo.Visible ? VisibleValue : HiddenValue;
				cameraValues[renderInfo.Camera] = valueInfo;
			}
			else
			{
				if (valueInfo.Dirty)
				{
					valueInfo.Visible = IsVisibleFrom(renderInfo.Camera);
				}

				UpdateValueInfo(valueInfo, currentDelta);
			}

			// lastValue starts as NaN, which never compares equal, so the first render always
			// calls UpdateValue; it is shared by all cameras.
			if (lastValue != valueInfo.Value)
			{
				lastValue = valueInfo.Value;
				UpdateValue(valueInfo.Value);
			}
		}

		protected abstract void UpdateValue(float value);
		
		private void UpdateValueInfo(ValueInfo info, Time delta)
		{
			if (delta == Time.Zero)
			{
				return;
			}

			float target = info.Visible ? VisibleValue : HiddenValue;
			float difference = target - info.Value;

			// Exponential easing: a delta equal to the half-life closes half the gap, e.g. 0
			// toward 1 gives 0.5.
			info.Value += difference * (1 - GameMath.Pow(2, -delta / TransitionHalfLife));

			// Once within Epsilon of the target, the value snaps to it so the easing ends.
			if ((difference > 0 && info.Value > target - Epsilon) ||
				(difference < 0 && info.Value < target + Epsilon))
			{
				info.Value = target;
			}
		}

		private bool IsVisibleFrom(CameraComponent camera)
		{
			var position = GameObject.WorldPosition;

			if (InfiniteRay)
			{
				position -= camera.GameObject.WorldPosition;
				// For infinite rays the point is moved along the camera-to-object direction to
				// 10,000,000 units from the camera.
				position.SetLength(infiniteLength);
				position += camera.GameObject.WorldPosition;
			}
			
			var inFrustum = camera.IsInFrustum(position);

			// Visible only when the point is in the frustum and no collider blocks the line.
			return inFrustum && !World.CollideAnyWithLine(Line3.FromPoints(camera.GameObject.WorldPosition, position), CollisionMask.DefaultQuery);
		}

		private float infiniteLength = 10000000;
		private float lastValue = float.NaN;
		private Time currentDelta;
		private int maxFrameId;
		private int currentFrameId;

		private static int nextInstanceId;

		private VisibilityRayCastImportance importance;

		private Dictionary<CameraComponent, ValueInfo> cameraValues = new Dictionary<CameraComponent, ValueInfo>();
	}
}
