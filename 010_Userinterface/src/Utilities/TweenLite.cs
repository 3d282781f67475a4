/*
 * Animates chosen properties of one display object over time or over frames. The constructor
 * records which properties the args set and captures their start values from the target. To or
 * From then starts the tween and registers it with TweenMax, which is expected to call Update
 * repeatedly. Each Update turns elapsed time into an eased Ratio from 0 to 1 and writes start +
 * Ratio × (end − start) to every enabled property, along with Bezier, tint and colour-matrix
 * effects. Repeat, yoyo and the start, update, repeat and complete callbacks are driven from that
 * same call, and Kill stops the tween.
 */
using Ixtarex.Engine.UI.Flash.Display;
namespace UserInterface.Utilities
{
  public class TweenLite : ITween
  {
    private Ixtarex.Engine.UI.Animation.Tween.EaseDelegate ease;
    private long startTime;
    private long startAndDelayTime;
    private bool useBrightness;
    private bool useSaturation;
    private bool useContrast;
    private bool useTint;
    private bool useX;
    private bool useY;
    private bool useScaleX;
    private bool useScaleY;
    private bool useWidth;
    private bool useHeight;
    private bool useRotationX;
    private bool useRotationY;
    private bool useRotationZ;
    private bool useAlpha;
    /// <summary>
    /// For each property, start is read from the target at construction and factor = end − start,
    /// so Ratio 1 lands exactly on the end value.
    /// </summary>
    private float startX;
    private float factorX;
    private float endX;
    /// <summary>
    /// Brightness, contrast and saturation keep no start value. The amount applied is factor ×
    /// Ratio, which grows from 0 regardless of how the target currently looks.
    /// </summary>
    private float factorBrightness = 0.0f;
    private float endBrightness = 0.0f;
    private float startY;
    private float factorY;
    private float endY;
    private float factorContrast = 0.0f;
    private float endContrast = 0.0f;
    private float factorSaturation = 0.0f;
    private float endSaturation = 0.0f;
    private float startScaleX;
    private float factorScaleX;
    private float endScaleX;
    private float startScaleY;
    private float factorScaleY;
    private float endScaleY;
    private float startWidth;
    private float factorWidth;
    private float endWidth;
    private float startHeight;
    private float factorHeight;
    private float endHeight;
    private float startRotationX;
    private float factorRotationX;
    private float endRotationX;
    private float startRotationY;
    private float factorRotationY;
    private float endRotationY;
    private float startRotationZ;
    private float factorRotationZ;
    private float endRotationZ;
    private float startAlpha;
    private float factorAlpha;
    private float endAlpha;
    private int tagNum;
    /// <summary>
    /// Number of cycles restarted so far; its parity decides whether yoyo plays a cycle backwards.
    /// </summary>
    private int repeatCount;
    private long delay;
    private bool isBackward;
    private bool useFrame;
    private bool useYoyo;
    private bool useBezier;
    private float[] bezierProp;
    /// <summary>
    /// Indexed [axis, 0, k], with axis 0 for X and 1 for Y, and k = 0, 1, 2 for the start, control
    /// and end points of a quadratic curve.
    /// </summary>
    private float[,,] beziers;
    private int tintColor;
    private float tintR;
    private float tintG;
    private float tintB;
    /// <summary>
    /// Together these flags make OnStart fire only on the first in-progress frame after Start.
    /// OnUpdate fires on that frame and on every later call that reaches the end of Update.
    /// </summary>
    private bool isStartFrame;
    private bool isUpdateFrame;
    public TweenDelegate OnStart;
    public object OnStartParam;
    public TweenDelegate OnUpdate;
    public object OnUpdateParam;
    public TweenDelegate OnComplete;
    public object OnCompleteParam;
    public TweenDelegate OnRepeat;
    public object OnRepeatParam;
    public bool IsComplete;

    public float Duration { get; set; } = 0.0f;

    public float CurrentTime { get; private set; } = 0.0f;

    public float Ratio { get; private set; } = 0.0f;

    public int Repeat { get; private set; } = 0;

    public int FrameCount { get; private set; } = 0;

    bool ITween.IsComplete
    {
      get { return IsComplete; }
      set { IsComplete = value; }
    }

    public int TagNum
    {
      get { return tagNum; }
      set { tagNum = value; }
    }

    int ITween.Repeat
    {
      get { return Repeat; }
      set { Repeat = value; }
    }

    private Ixtarex.Engine.UI.Flash.Display.DisplayObject target;

    public Ixtarex.Engine.UI.Flash.Display.DisplayObject Target
    {
      get { return target; }
      set { target = value; }
    }
    /// <summary>
    /// Duration is measured in TweenMax.ticker elapsed-time units, or in frames when UseFrame is
    /// set. The target must be non-null whenever any property is enabled, because start values are
    /// read from it here.
    /// </summary>
    public TweenLite(Ixtarex.Engine.UI.Flash.Display.DisplayObject target, int duration, TweenLiteArgs args, bool isBackward, int tagNum)
    {
      this.tagNum = tagNum;
      this.target = target;
      this.Duration = duration;
      this.InitProperties(args, isBackward);
      Ixtarex.Engine.FlashEngine.Instance.OnObjectCreated((object)this);
    }
    ~TweenLite()
    {
      this.target = (Ixtarex.Engine.UI.Flash.Display.DisplayObject)null;
    }
    /// <summary>
    /// tagNum defaults to int.MinValue.
    /// </summary>
    public static TweenLite To(Ixtarex.Engine.UI.Flash.Display.DisplayObject target, int duration, TweenLiteArgs vars, int tagNum = -2147483648)
    {
      TweenLite tweenLite = new TweenLite(target, duration, vars, false, tagNum);
      tweenLite.Start();
      return tweenLite;
    }
    /// <summary>
    /// From sets isBackward, which only X, Y and the Bezier path honour: they run from the given
    /// values to the target's current ones. All other properties still run forwards.
    /// </summary>
    public static TweenLite From(Ixtarex.Engine.UI.Flash.Display.DisplayObject target, int duration, TweenLiteArgs vars, int tagNum = -2147483648)
    {
      TweenLite tweenLite = new TweenLite(target, duration, vars, true, tagNum);
      tweenLite.Start();
      return tweenLite;
    }
    private void InitProperties(TweenLiteArgs args, bool isBackward)
    {
      this.isBackward = isBackward;
      useX = args.X.HasValue;
      useY = args.Y.HasValue;
      useScaleX = args.ScaleX.HasValue;
      useScaleY = args.ScaleY.HasValue;
      useWidth = args.Width.HasValue;
      useHeight = args.Height.HasValue;
      useRotationX = args.RotationX.HasValue;
      useRotationY = args.RotationY.HasValue;
      useRotationZ = args.RotationZ.HasValue;
      useAlpha = args.Alpha.HasValue;
      useFrame = args.UseFrame;
      useYoyo = args.UseYoyo;
      Repeat = args.Repeat;
      useBrightness = args.Brightness.HasValue;
      useSaturation = args.Saturation.HasValue;
      useContrast = args.Contrast.HasValue;
      useBezier = (args.BezierProp != null);
      useTint = args.Tint.HasValue;
      OnComplete = args.OnComplete;
      OnCompleteParam = args.OnCompleteParam;
      OnStart = args.OnStart;
      OnStartParam = args.OnStartParam;
      OnUpdate = args.OnUpdate;
      OnUpdateParam = args.OnUpdateParam;
      OnRepeat = args.OnRepeat;
      OnRepeatParam = args.OnRepeatParam;
      if (useX)
      {
        // Backward swaps the ends, so the target's current X becomes the end and args.X becomes
        // the start.
        this.endX = isBackward ? this.target.X : (float)args.X.Value;
        this.startX = isBackward ? (float)args.X.Value : this.target.X;
        factorX = this.endX - this.startX;
      }
      if (useY)
      {
        this.endY = isBackward ? this.target.Y : (float)args.Y.Value;
        this.startY = isBackward ? (float)args.Y.Value : this.target.Y;
        factorY = this.endY - this.startY;
      }
      if (useScaleX)
      {
        this.endScaleX = (float)args.ScaleX.Value;
        this.startScaleX = this.target.ScaleX;
        factorScaleX = this.endScaleX - this.startScaleX;
      }
      if (useScaleY)
      {
        this.endScaleY = (float)args.ScaleY.Value;
        this.startScaleY = this.target.ScaleY;
        factorScaleY = this.endScaleY - this.startScaleY;
      }
      if (useWidth)
      {
        this.endWidth = (float)args.Width.Value;
        this.startWidth = this.target.Width;
        factorWidth = this.endWidth - this.startWidth;
      }
      if (useHeight)
      {
        this.endHeight = (float)args.Height.Value;
        this.startHeight = this.target.Height;
        factorHeight = this.endHeight - this.startHeight;
      }
      if (useRotationX)
      {
        endRotationX = (float)args.RotationX.Value;
        startRotationX = this.target.RotationX;
        factorRotationX = endRotationX - startRotationX;
      }
      if (useRotationY)
      {
        endRotationY = (float)args.RotationY.Value;
        startRotationY = this.target.RotationY;
        factorRotationY = endRotationY - startRotationY;
      }
      if (useRotationZ)
      {
        endRotationZ = (float)args.RotationZ.Value;
        startRotationZ = this.target.RotationZ;
        factorRotationZ = endRotationZ - startRotationZ;
      }
      if (useAlpha)
      {
        endAlpha = (float)args.Alpha.Value;
        startAlpha = this.target.Alpha;
        factorAlpha = endAlpha - startAlpha;
      }
      if (useBezier)
      {
        this.bezierProp = args.BezierProp;
        // BezierProp must hold at least four values: control X, control Y, end X and end Y.
        this.InitBezierProp(this.target.X, this.target.Y, new float[2, 2] { { args.BezierProp[0], args.BezierProp[1] }, { args.BezierProp[2], args.BezierProp[3] } });
      }
      if (useBrightness)
      {
        factorBrightness = (float)(args.Brightness.Value);
        endBrightness = (float)(args.Brightness.Value);
      }
      if (useSaturation)
      {
        factorSaturation = (float)(args.Saturation.Value);
        endSaturation = (float)(args.Saturation.Value);
      }
      if (useContrast)
      {
        factorContrast = (float)(args.Contrast.Value);
        endContrast = (float)(args.Contrast.Value);
      }
      if (useTint)
      {
        tintColor = args.Tint.Value;
      }
      // Without a custom ease, Tween.DefaultEase is used.
      ease = ((object)args.Ease == null) ? new Ixtarex.Engine.UI.Animation.Tween.EaseDelegate(Ixtarex.Engine.UI.Animation.Tween.DefaultEase) : args.Ease;
    }
    protected void InitBezierProp(float startX, float startY, float[,] beziers)
    {
      // Backward starts at the given end point and finishes at the target's current position,
      // keeping the same control point.
      if (this.isBackward)
      {
        startX = this.bezierProp[2];
        startY = this.bezierProp[3];
        beziers[0, 0] = this.bezierProp[0];
        beziers[0, 1] = this.bezierProp[1];
        beziers[1, 0] = this.target.X;
        beziers[1, 1] = this.target.Y;
      }
      float[,] numArray = new float[2, 3] { { startX, beziers[0, 0], beziers[1, 0] }, { startY, beziers[0, 1], beziers[1, 1] } };
      this.beziers = new float[2, 1, 3] { { { numArray[0, 0], numArray[0, 1], numArray[0, 2] } }, { { numArray[1, 0], numArray[1, 1], numArray[1, 2] } } };
    }
    private void Start()
    {
      this.FrameCount = 0;
      // In frame mode the clock starts at 0 and counts Update calls, so the first Update below
      // sees time 1.
      this.startTime = this.useFrame ? (long)FrameCount : TweenMax.ticker.GetElapsedTime();
      this.startAndDelayTime = this.startTime + this.delay;
      this.isStartFrame = false;
      this.isUpdateFrame = false;
      this.IsComplete = false;
      // Updating once before registering applies the starting values immediately.
      this.Update();
      TweenMax.Add((ITween)this);
    }
    public void Update()
    {
      if (this.IsComplete)
      {
        // A negative Repeat is never decremented, so it loops forever; a positive one counts down
        // by one per restart. Restarting does not reset the start and update flags, so OnStart
        // does not fire again.
        if (Repeat != 0)
        {
          FrameCount = 0;
          this.repeatCount++;
          this.startTime = this.useFrame ? (long)FrameCount : TweenMax.ticker.GetElapsedTime();
          this.startAndDelayTime = this.startTime + this.delay;
          this.IsComplete = false;
          if (this.Repeat > 0)
            --this.Repeat;
          if (this.OnRepeat != null)
            this.OnRepeat(this, this.OnRepeatParam);
        }
        else
        {
          // With no repeats left, each call made while complete invokes OnComplete, if set, and
          // returns without touching the target.
          if (this.OnComplete == null)
            return;
          this.OnComplete(this, this.OnCompleteParam);
          return;
        }
      }
      long now = !this.useFrame ? TweenMax.ticker.GetElapsedTime() : (long)(++this.FrameCount);
      this.CurrentTime = (float)(now - this.startAndDelayTime);
      // Reaching Duration marks the tween complete but still applies Ratio 1 in this call. The
      // repeat or completion handling happens on the next call.
      if (this.CurrentTime >= this.Duration)
      {
        this.IsComplete = true;
        this.CurrentTime = this.Duration;
        this.Ratio = 1f;
      }
      else if (this.CurrentTime <= 0.0)
      {
        this.Ratio = 0.0f;
        if (this.delay > 0L) return;
      }
      else
      {
        if (!this.isStartFrame && !this.isUpdateFrame)
          this.isStartFrame = this.isUpdateFrame = true;
        else if (this.isStartFrame && this.isUpdateFrame)
          this.isStartFrame = false;
        // The ease receives time, begin 0, change 1 and Duration, so it returns a progress
        // fraction.
        this.Ratio = (float)ease(CurrentTime, 0.0d, 1.0d, Duration);
      }
      // On odd cycles yoyo mirrors the ratio, so 0.25 becomes 0.75 and the property moves back
      // toward its start.
      if (this.useYoyo && this.repeatCount % 2 == 1)
        this.Ratio = 1f - this.Ratio;
      if (this.useX)
        this.target.X = this.startX + this.Ratio * this.factorX;
      if (this.useY)
        this.target.Y = this.startY + this.Ratio * this.factorY;
      if (this.useScaleX)
        this.target.ScaleX = this.startScaleX + this.Ratio * this.factorScaleX;
      if (this.useScaleY)
        this.target.ScaleY = this.startScaleY + this.Ratio * this.factorScaleY;
      if (this.useWidth)
        this.target.Width = this.startWidth + this.Ratio * this.factorWidth;
      if (this.useHeight)
        this.target.Height = this.startHeight + this.Ratio * this.factorHeight;
      if (this.useRotationX)
        this.target.RotationX = this.startRotationX + this.Ratio * this.factorRotationX;
      if (this.useRotationY)
        this.target.RotationY = this.startRotationY + this.Ratio * this.factorRotationY;
      if (this.useRotationZ)
        this.target.RotationZ = this.startRotationZ + this.Ratio * this.factorRotationZ;
      if (this.useAlpha)
        this.target.Alpha = this.startAlpha + this.Ratio * this.factorAlpha;
      if (this.useBezier)
        this.ChangeBezierFactor(this.Ratio);
      if (this.useTint)
      {
        // The ratio is passed as the scale, so the channels are interpolated.
        this.ChangeTintFactor(this.Ratio);
        TweenMax.Tint(this.target, this.tintR, this.tintG, this.tintB);
      }
      // All three effects share one colour-matrix call; an unused one has factor 0 and so
      // contributes 0.
      if (this.useBrightness || this.useContrast || this.useSaturation)
        TweenMax.SetColorMatrix(this.target, this.factorBrightness * this.Ratio, this.factorContrast * this.Ratio, this.factorSaturation * this.Ratio);
      if (this.isStartFrame && this.OnStart != null)
        this.OnStart(this, this.OnStartParam);
      if (!this.isUpdateFrame || this.OnUpdate == null)
        return;
      this.OnUpdate(this, this.OnUpdateParam);
    }
    private void ChangeTintFactor(float n)
    {
      // Splits tintColor as 0xRRGGBB and scales each channel by n. A red byte of 255 at n = 0.5
      // gives tintR = 127.5.
      this.tintR = (float)((this.tintColor >> 16 & (int)byte.MaxValue) * n);
      this.tintG = (float)((this.tintColor >> 8 & (int)byte.MaxValue) * n);
      this.tintB = (float)((this.tintColor & (int)byte.MaxValue) * n);
    }
    private void ChangeBezierFactor(float n)
    {
      // At n = 1 the end point is written directly, so float error cannot leave the target short
      // of it.
      if (n == 1.0)
      {
        this.target.X = this.beziers[0, 0, 2];
        this.target.Y = this.beziers[1, 0, 2];
      }
      else
      {
        // P0 + n(2(1−n)(P1−P0) + n(P2−P0)) equals the quadratic Bezier (1−n)²P0 + 2n(1−n)P1 +
        // n²P2. With P0 = 0, P1 = 10, P2 = 0 and n = 0.5 it gives 5.
        this.target.X = this.beziers[0, 0, 0] + n * (float)(2.0 * (1.0 - (double)n) * ((double)this.beziers[0, 0, 1] - (double)this.beziers[0, 0, 0]) + (double)n * ((double)this.beziers[0, 0, 2] - (double)this.beziers[0, 0, 0]));
        this.target.Y = this.beziers[1, 0, 0] + n * (float)(2.0 * (1.0 - (double)n) * ((double)this.beziers[1, 0, 1] - (double)this.beziers[1, 0, 0]) + (double)n * ((double)this.beziers[1, 0, 2] - (double)this.beziers[1, 0, 0]));
      }
    }
    public void Kill()
    {
      // Clearing Repeat as well as setting IsComplete keeps a later Update from restarting the
      // tween.
      this.IsComplete = true;
      this.Repeat = 0;
      TweenMax.Remove((ITween)this);
    }
  }
}
