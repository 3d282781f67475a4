/*
 * Provides a touch button that places its content and its text field in a child sprite, animates
 * that sprite with scale tweens on touch events, and applies one static anti-spam lock shared by
 * every instance. Touch and capture listeners are attached when the button reaches the stage and
 * detached when it leaves, with the Init and Destroy hooks run for subclasses at those points.
 * Ending a touch restarts the shared timer, and while the lock is set the capture listener stops
 * touch events on any button that has not opted out. Debug properties draw translucent overlays of
 * the bounds and the hit rectangle.
 */
namespace UserInterface.Controls;

using System;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Managers;
using UserInterface.Utilities;

[FastAccess]
public partial class ButtonBase : Button, IFastAccess
{
    /// <summary>
    /// Passed to the shared timer only when CreateSpamTimer builds it, so changing it alone does
    /// not alter a timer that already exists.
    /// </summary>
    public static int SpamInterval { get; set; } = 350;
    /// <summary>
    /// Static, so one touch end locks every button at once; FreezeButtons sets it, and the timer
    /// tick, CreateSpamTimer and DestroySpamTimer clear it.
    /// </summary>
    public static bool IsSpamDisabled { get; set; } = false;

    /// <summary>
    /// Stays null until CreateSpamTimer runs, and while it is null FreezeButtons does nothing, so
    /// no lock is ever applied.
    /// </summary>
    public static Timer? SpamTimer { get; set; }

    /// <summary>
    /// When true this button keeps receiving touches while the shared lock is set.
    /// </summary>
    public bool IgnoreSpamDisable { get; set; } = false;

    public RootManager? Root { get; private set; }

    public string? SfxTouchEnd { get; set; }

    /// <summary>
    /// All animations move and scale this sprite rather than the button, so the button's own
    /// transform stays unchanged.
    /// </summary>
    protected Sprite? mc_content;
    protected Sprite? mc_debugBounds;
    protected Sprite? mc_debugHitrect;

    /// <summary>
    /// Each holds the running tween of its kind or null; the animation methods kill the others
    /// before starting a new one, so only one of them drives mc_content.
    /// </summary>
    protected ITween? tween_press;
    protected ITween? tween_release;
    protected ITween? tween_over;
    protected ITween? tween_out;
    protected ITween? tween_tap;

    public bool AnimationEnabled { get; set; } = true;
    public Rectangle? AnimationBounds { get; set; }
    public int PressAnimationDuration { get; set; } = 200;
    public int ReleaseAnimationDuration { get; set; } = 80;
    public int OverAnimationDuration { get; set; } = 200;
    public int OutAnimationDuration { get; set; } = 80;
    /// <summary>
    /// Values below 1 shrink the content on press; ReleaseAnimationScale above 1 overshoots on
    /// release.
    /// </summary>
    public float PressAnimationScale { get; set; } = 0.95f;
    public float ReleaseAnimationScale { get; set; } = 1.05f;

    public int DebugSpamInterval
    {
        get { return SpamInterval; }
        set
        {
            // Rebuilds the shared timer so the new interval takes effect; this affects all
            // buttons, not just this one.
            SpamInterval = value;
            DestroySpamTimer();
            CreateSpamTimer();
        }
    }

    public bool DebugShowBounds
    {
        get { return mc_debugBounds != null; }
        set
        {
            DrawDebugBounds(value);
        }
    }

    public bool DebugShowHitrect
    {
        get { return mc_debugHitrect != null; }
        set
        {
            DrawDebugHitrect(value);
        }
    }

    /// <summary>
    /// Hides the base property, so SetDisabledState only runs when the value is assigned through a
    /// ButtonBase-typed reference.
    /// </summary>
    public new bool MouseEnabled
    {
        get { return base.MouseEnabled; }
        set
        {
            base.MouseEnabled = value;
            SetDisabledState();
        }
    }

    public Sprite? Content
    {
        get { return mc_content; }
    }

    public TextBase? Textfield
    {
        // The cast holds because the constructor puts a TextBase in tf; any other type assigned
        // there later makes this getter throw.
        get { return (TextBase)tf!; }
    }

    public ButtonBase()
    {
        mc_content = new Sprite();
        mc_content.Name = "mc_content";

        AddChild(mc_content);

        AddedToStage += OnAdded;
        RemovedFromStage += OnRemoved;

        // The base text field is replaced by a TextBase placed under mc_content, so the text is
        // scaled together with the content.
        RemoveChild(tf);

        tf = new TextBase();
        tf.Name = "tf";
        mc_content.AddChild(tf);
    }

    #region virtual
    private void OnAdded(object? sender, EventArgs e)
    {
        Root = this.GetRoot();
        // Clears tweens and transform left from an earlier stay on the stage.
        ResetAnimation();

        // These capture-phase listeners let a locked button stop a touch before the regular
        // handlers below receive it.
        CaptureTouchBegin += SpamCaptureTouchHandler;
        CaptureTouchEnd += SpamCaptureTouchHandler;
        CaptureTouchOver += SpamCaptureTouchHandler;

        TouchOver += TouchOverHandler;
        TouchOut += TouchOutHandler;
        TouchBegin += TouchBeginHandler;
        TouchEnd += TouchEndHandler;
        TouchTap += TouchTapHandler;

        // Runs after all listeners are attached, so subclass setup can rely on them.
        Init();
    }

    private void OnRemoved(object? sender, EventArgs e)
    {
        Root = null;
        ResetAnimation();

        CaptureTouchBegin -= SpamCaptureTouchHandler;
        CaptureTouchEnd -= SpamCaptureTouchHandler;
        CaptureTouchOver -= SpamCaptureTouchHandler;

        TouchOver -= TouchOverHandler;
        TouchOut -= TouchOutHandler;
        TouchBegin -= TouchBeginHandler;
        TouchEnd -= TouchEndHandler;
        TouchTap -= TouchTapHandler;

        // Mirrors OnAdded, with the subclass hook run last.
        Destroy();
    }

    protected virtual void Init()
    {
    }

    protected virtual void Destroy()
    {
    }
    #endregion

    #region spam
    public static void CreateSpamTimer()
    {
        IsSpamDisabled = false;
        DestroySpamTimer();
        // The new timer has no Tick handler yet; FreezeButtons attaches UnfreezeButtons each time
        // it restarts the timer.
        SpamTimer = new Timer(SpamInterval);
    }

    public static void DestroySpamTimer()
    {
        IsSpamDisabled = false;
        if (SpamTimer != null)
        {
            SpamTimer.Tick -= UnfreezeButtons;
            SpamTimer = null;
        }
    }

    private static void FreezeButtons()
    {
        if (SpamTimer != null)
        {
            IsSpamDisabled = true;
            // Removing before adding keeps one subscription when repeated touches restart the
            // timer; each restart extends the lock, e.g. touch ends 200 apart with an interval of
            // 350 keep it until 550 after the first.
            SpamTimer.Tick -= UnfreezeButtons;
            SpamTimer.Tick += UnfreezeButtons;
            SpamTimer.Restart();
        }
    }

    private static void UnfreezeButtons(object sender, EventArgs e)
    {
        IsSpamDisabled = false;
        // Stopping here makes the timer fire once per freeze.
        SpamTimer!.Stop();
        SpamTimer.Tick -= UnfreezeButtons;
    }

    private void SpamCaptureTouchHandler(object? sender, TouchEventArgs touchEvent)
    {
        if (IsSpamDisabled && !IgnoreSpamDisable)
        {
            touchEvent.StopImmediatePropaggation();
        }
    }
    #endregion

    #region touch
    protected virtual void TouchOverHandler(object? sender, TouchEventArgs touchEvent)
    {
        if (AnimationEnabled) OverAnimation();
    }

    protected virtual void TouchOutHandler(object? sender, TouchEventArgs touchEvent)
    {
        if (AnimationEnabled) OutAnimation();
    }

    protected virtual void TouchBeginHandler(object? sender, TouchEventArgs touchEvent)
    {
        if (AnimationEnabled) PressAnimation();
    }

    protected virtual void TouchEndHandler(object? sender, TouchEventArgs touchEvent)
    {
        if (AnimationEnabled) ReleaseAnimation();
        // Runs whether or not animation is enabled, so turning animations off does not turn off
        // the lock.
        FreezeButtons();
    }

    protected virtual void TouchTapHandler(object? sender, TouchEventArgs touchEvent)
    {
        if (AnimationEnabled) TapAnimation();
    }
    #endregion

    #region animation
    protected virtual void ResetAnimation()
    {
        if (tween_press != null)
        {
            tween_press.Kill();
            tween_press = null;
        }

        if (tween_release != null)
        {
            tween_release.Kill();
            tween_release = null;
        }

        if (tween_over != null)
        {
            tween_over.Kill();
            tween_over = null;
        }

        if (tween_out != null)
        {
            tween_out.Kill();
            tween_out = null;
        }

        // Moves the content back to the origin at scale 1.
        mc_content!.X = mc_content!.Y = 0;
        mc_content!.ScaleX = mc_content!.ScaleY = 1;
    }

    protected virtual void PressAnimation()
    {
        if (tween_press != null)
            tween_press.Kill();

        tween_press = null;

        if (tween_release != null)
            tween_release.Kill();

        tween_release = null;

        if (tween_out != null)
            tween_out.Kill();

        tween_out = null;

        if (tween_over != null)
            tween_over.Kill();

        tween_over = null;

        // The transform is reset before measuring, so GetBounds and Width are taken from unscaled
        // content.
        mc_content!.ScaleX = 1f;
        mc_content!.ScaleY = 1f;
        mc_content!.X = 1f;
        mc_content!.Y = 1f;

        // A set AnimationBounds replaces the measured bounds as the basis for the offset.
        var bounds = AnimationBounds == null ? mc_content!.GetBounds(this) : AnimationBounds.Value;
        var target_scale = PressAnimationScale;
        // Offset that keeps the shrink centred: width 100, left 0, scale 0.95 gives 100 × 0.05 ×
        // 0.5 = 2.5 to the right.
        var target_x = (mc_content!.Width + bounds.Left * 2) * (1 - PressAnimationScale) * 0.5f;
        var target_y = (mc_content!.Height + bounds.Top * 2) * (1 - PressAnimationScale) * 0.5f;

        // Clearing the field when the tween finishes lets later calls see that no press tween is
        // running.
        TweenDelegate onComplete = (ITween tween, object param) =>
        {
            tween_press = null;
        };

        tween_press = TweenMax.To(mc_content, PressAnimationDuration, new { scaleX = target_scale, scaleY = PressAnimationScale, x = target_x, y = target_y, onComplete = onComplete });
    }

    protected virtual void ReleaseAnimation()
    {
        if (tween_release != null)
            tween_release.Kill();

        tween_release = null;

        if (tween_press != null)
            tween_press.Kill();

        tween_press = null;

        if (tween_out != null)
            tween_out.Kill();

        tween_out = null;

        if (tween_over != null)
            tween_over.Kill();

        tween_over = null;

        mc_content!.ScaleX = 1f;
        mc_content!.ScaleY = 1f;
        mc_content!.X = 1f;
        mc_content!.Y = 1f;

        var bounds = AnimationBounds == null ? mc_content!.GetBounds(this) : AnimationBounds.Value;
        var target_scale = ReleaseAnimationScale;
        // With scale 1.05 the factor is negative: width 100 and left 0 give −2.5, shifting left
        // while the content grows.
        var target_x = (mc_content!.Width + bounds.Left * 2) * (1 - target_scale) * 0.5f;
        var target_y = (mc_content!.Height + bounds.Top * 2) * (1 - target_scale) * 0.5f;

        TweenDelegate onComplete = (ITween tween, object param) =>
        {
            tween_release = null;
        };

        tween_release = TweenLite.To(mc_content, ReleaseAnimationDuration, new TweenLiteArgs(x: target_x, y: target_y, scaleX: target_scale, scaleY: target_scale, onComplete: onComplete));
    }

    protected virtual void OverAnimation()
    {
        // Hovering uses the same shrink as pressing.
        PressAnimation();
    }

    protected virtual void OutAnimation()
    {
        if (tween_release != null)
            tween_release.Kill();

        tween_release = null;

        if (tween_press != null)
            tween_press.Kill();

        tween_press = null;

        if (tween_out != null)
            tween_out.Kill();

        tween_out = null;

        if (tween_over != null)
            tween_over.Kill();

        tween_over = null;

        // Returns the content to the origin at scale 1; with no completion callback, tween_out
        // keeps its reference until the next animation or reset.
        tween_out = TweenLite.To(mc_content!, OutAnimationDuration, new TweenLiteArgs(x: 0, y: 0, scaleX: 1, scaleY: 1));
    }

    protected virtual void TapAnimation()
    {
        // A tap uses the same overshoot as a release.
        ReleaseAnimation();
    }
    #endregion

    #region debug
    protected virtual void DrawDebugBounds(bool show)
    {
        if (show)
        {
            // The sprite is reused and redrawn with the current bounds each time it is shown.
            if (mc_debugBounds == null)
                mc_debugBounds = new Sprite();

            mc_debugBounds.Name = "debugBounds";
            mc_debugBounds.Graphics.Clear();
            mc_debugBounds.Graphics.BeginFill(Color32.Cyan);
            mc_debugBounds.Graphics.DrawRect(GetBounds(this));
            mc_debugBounds.Graphics.EndFill();
            mc_debugBounds.Alpha = 0.2f;
            AddChild(mc_debugBounds);
        }
        else if (mc_debugBounds != null)
        {
            RemoveChild(mc_debugBounds);
            mc_debugBounds = null;
        }
    }

    protected virtual void DrawDebugHitrect(bool show)
    {
        if (show)
        {
            if (mc_debugHitrect == null)
                mc_debugHitrect = new Sprite();

            mc_debugHitrect.Name = "debugHitrect";
            mc_debugHitrect.Graphics.Clear();
            mc_debugHitrect.Graphics.BeginFill(Color32.Magenta);
            mc_debugHitrect.Graphics.DrawRect(HitRect);
            mc_debugHitrect.Graphics.EndFill();
            mc_debugHitrect.Alpha = 0.2f;
            AddChild(mc_debugHitrect);
        }
        else if (mc_debugHitrect != null)
        {
            RemoveChild(mc_debugHitrect);
            mc_debugHitrect = null;
        }
    }
    #endregion

    /// <summary>
    /// Hook for subclasses, called after every assignment to MouseEnabled through this type.
    /// </summary>
    protected virtual void SetDisabledState()
    {
    }
}
