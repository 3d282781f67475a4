/*
 * Holds an optional set of tween settings as public fields, where a null value means that setting
 * is not given. The constructor copies its named optional arguments one-to-one into the fields of
 * the same name, so a caller can name only the settings it needs.
 */
namespace UserInterface.Utilities
{
	public class TweenLiteArgs
	{
		/// <summary>
		/// Target values for position, scale, size and the three rotation axes; each stays null
		/// unless passed.
		/// </summary>
		public float? X;
		public float? Y;
		public float? ScaleX;
		public float? ScaleY;
		public float? Width;
		public float? Height;
		public float? RotationX;
		public float? RotationY;
		public float? RotationZ;
		public float? Alpha = null;

		/// <summary>
		/// Colour adjustment targets; like the values above, null means the adjustment is not
		/// requested.
		/// </summary>
		public float? Brightness = null;
		public float? Saturation = null;
		public float? Contrast = null;

		public int? Tint = null;

		public float[] BezierProp = null;
		/// <summary>
		/// Unlike the nullable values, these always carry a value: Delay and Repeat default to 0
		/// and both flags to false.
		/// </summary>
		public int Delay = 0;
		public int Repeat = 0;
		public bool UseFrame = false;
		public bool UseYoyo = false;
		/// <summary>
		/// Left null unless a caller supplies an easing function.
		/// </summary>
		public Ixtarex.Engine.UI.Animation.Tween.EaseDelegate Ease;

		/// <summary>
		/// Each callback has a matching Param field holding the object that goes with it.
		/// </summary>
		public TweenDelegate OnComplete = null;
		public object OnCompleteParam = null;

		public TweenDelegate OnStart = null;
		public object OnStartParam = null;

		public TweenDelegate OnUpdate = null;
		public object OnUpdateParam = null;

		public TweenDelegate OnRepeat = null;
		public object OnRepeatParam = null;

		/// <summary>
		/// Every argument defaults to its field's initial value, so an argument left out leaves
		/// that field unset.
		/// </summary>
		public TweenLiteArgs(
			float? x = null, float? y = null,
			float? scaleX = null, float? scaleY = null,
			float? width = null, float? height = null,
			float? rotationX = null, float? rotationY = null, float? rotationZ = null,
			float? alpha = null,
			float? brightness = null, float? saturation = null, float? contrast = null,
			int? tint = null,
			float[] bezierProp = null,
			int delay = 0, int repeat = 0, bool useFrame = false, bool useYoyo = false,
			Ixtarex.Engine.UI.Animation.Tween.EaseDelegate ease = null,
			TweenDelegate onComplete = null, object onCompleteParam = null,
			TweenDelegate onStart = null, object onStartParam = null,
			TweenDelegate onUpdate = null, object onUpdateParam = null,
			TweenDelegate onRepeat = null, object onRepeatParam = null)
		{
			X = x;
			Y = y;
			ScaleX = scaleX;
			ScaleY = scaleY;
			Width = width;
			Height = height;
			RotationX = rotationX;
			RotationY = rotationY;
			RotationZ = rotationZ;
			Alpha = alpha;
			Brightness = brightness;
			Saturation = saturation;
			Contrast = contrast;
			Tint = tint;
			BezierProp = bezierProp;
			Delay = delay;
			Repeat = repeat;
			UseFrame = useFrame;
			UseYoyo = useYoyo;
			Ease = ease;

			OnComplete = onComplete;
			OnCompleteParam = onCompleteParam;
			OnStart = onStart;
			OnStartParam = onStartParam;
			OnUpdate = onUpdate;
			OnUpdateParam = onUpdateParam;
			OnRepeat = onRepeat;
			OnRepeatParam = onRepeatParam;
		}
	}
}
