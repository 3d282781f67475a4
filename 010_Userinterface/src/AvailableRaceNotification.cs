using System;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Assets;
using UserInterface.Controls;

/// <summary>
/// A badge that pulses twice, then pauses, on a loop while shown.
/// </summary>
public class AvailableRaceNotification : ContainerControl
{
    private BitmapBase _img;
    private TweenSequence _animSequence;
    private float _restScale;

    public AvailableRaceNotification(float size)
    {
        AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, size, size);
        Visible = false;

        _img = new BitmapBase();
        _img.Img = "Menus/assets/png/" + Hud.promo_mark;
        _img.Width = size;
        // Setting Width changes ScaleX, so copying it to ScaleY keeps the image square-scaled.
        _img.ScaleY = _img.ScaleX;
        _restScale = _img.ScaleX;
        // Pivot at the centre, so the pulse grows outward from the middle.
        _img.NormalizedPivot = new Ixtarex.Engine.Vector2(.5f,.5f);
        AddChild(_img);
    }

    public void Show()
    {
        Visible = true;
        // The scale recorded at construction is used as the resting size, so a scale left
        // enlarged by an interrupted pulse is not taken as the base.
        var currentScale = _restScale;
        // The tweens read the image's members by these names (a pair's Item1 and Item2 name none).
        var normalScale = new { ScaleX = currentScale, ScaleY = currentScale };
        var overScale = new { ScaleX = currentScale + 0.4f, ScaleY = currentScale + 0.4f };

        // Holding at normal scale for 1000 ms produces the pause before the pulses.
        var tween1 = Tween.FromTo(_img, 1000, new TweenProperties(), normalScale, normalScale);
        // The delays chain the tweens end to end: 1000, then 1000+200, then 1200+150, then
        // 1350+200, ending at 1700 ms.
        var tween2 = Tween.FromTo(_img, 200, new TweenProperties() {Ease = Quartic.EaseIn, Delay = 1000}, normalScale,
            overScale);
        var tween3 = Tween.FromTo(_img, 150, new TweenProperties() {Ease = Quartic.EaseInOut, Delay = 1200}, overScale,
            normalScale);
        var tween4 = Tween.FromTo(_img, 200, new TweenProperties() {Ease = Quartic.EaseIn, Delay = 1350}, normalScale,
            overScale);
        var tween5 = Tween.FromTo(_img, 150, new TweenProperties() {Ease = Quartic.EaseInOut, Delay = 1550}, overScale,
            normalScale);

        _animSequence = new TweenSequence(new[] {tween1, tween2, tween3, tween4, tween5});
        _animSequence.Loop = true;
        _animSequence.Play();
    }

    public void Hide()
    {
        Visible = false;
        // Null-conditional, because Hide may be called before Show ever created the sequence.
        _animSequence?.Stop();
    }
}
