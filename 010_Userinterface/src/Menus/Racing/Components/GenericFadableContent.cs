/*
 * Wraps one child container in a control that starts fully transparent and tweens its alpha in or
 * out over 420 with a quartic ease-out. Show and Hide flip a shared shown flag and stop any
 * running fade before starting the next one. If the child is a BaseSlide, they also start or stop
 * its animation.
 */
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Popups.RaceTutorial;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.Racing.Components;

public class GenericFadableContent : ContainerControl
{
	private ContainerControl _content;

	private Tween _fadeAnim;

	private bool _isShown = false;

	public bool IsShown => _isShown;

	public GenericFadableContent()
	{
		((Control)this).Alpha = 0f;
	}

	public void Hide(float delay = 350f)
	{
		// Calls while already hidden do nothing, so the delay only applies on a real transition.
		if (_isShown)
		{
			_isShown = false;
			_fadeAnim?.Stop();
			if (_content is BaseSlide)
			{
				(_content as BaseSlide).StopAnim();
			}
			_fadeAnim = Tween.To((object)this, 420f, new TweenProperties((object)new
			{
				alpha = 0f
			}, delay, Easing.Quartic.EaseOut));
		}
	}

	public void Show()
	{
		if (!_isShown)
		{
			_isShown = true;
			_fadeAnim?.Stop();
			if (_content is BaseSlide)
			{
				(_content as BaseSlide).StartAnim();
			}
			_fadeAnim = Tween.To((object)this, 420f, new TweenProperties((object)new
			{
				alpha = 1f
			}, 0f, Easing.Quartic.EaseOut));
		}
	}

	/// <summary>
	/// Bounds are copied from the content's AnchorBounds, so the content needs its size set before
	/// this call.
	/// </summary>
	public void SetContent(ContainerControl content)
	{
		((Control)this).AnchorBounds = new Rectangle(0f, 0f, ((Control)content).AnchorBounds.Width, ((Control)content).AnchorBounds.Height);
		_content = content;
		base.AddChild(_content);
	}
}
