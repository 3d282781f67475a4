/*
 * Animates a visual effect trail that flies from its current position to a target point and then
 * reports which destination it reached. Being added to the stage creates the effect holder.
 * SetContent needs that holder: it loads an effect chosen by destination, then starts X and Y
 * tweens with the same duration and delay, using easing curves picked by destination. When the X
 * tween starts it shows and plays the trail, and when it completes it invokes the callback and
 * detaches the control. Removal from the stage stops both tweens and unloads the effect.
 */
using System;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.VFX;
using Newtonsoft.Json;
using UserInterface.Utilities;
using Vector2 = Ixtarex.Engine.Vector2;

namespace UserInterface.Menus.CarCenter.CarUpgrade
{
    public class CarUpgradeTrail:Ixtarex.Engine.UI.Controls.ContainerControl
    {
	    private Vector2 _position;
	    /// <summary>
	    /// Invoked with _destination when the X tween finishes.
	    /// </summary>
	    private Action<Destination> _action;
	    
	    /// <summary>
	    /// Both tweens are kept so OnDestroy can stop them if they are still running when the
	    /// control leaves the stage.
	    /// </summary>
	    private Tween _animX;
	    private Tween _animY;

	    private WorldDisplay _trailContainer;
	    private VFX _trail;

	    /// <summary>
	    /// SetContent sets this before calling StartVfx, which reads it to pick the effect asset.
	    /// </summary>
	    private Destination _destination;
	    
	    public enum Destination
	    {
		    Stars,
		    Acceleration,
		    TopSpeed,
		    Braking,
		    Grip,
		    AllStats,
		    Pr,
		    Tier
	    }

	    public CarUpgradeTrail()
	    {
		    // The effect holder exists only between these two stage events.
		    AddedToStage += Init;
		    RemovedFromStage += OnDestroy;
	    }

	    private void OnDestroy(object sender, EventArgs e)
	    {
		    _animX?.Stop();
		    _animY?.Stop();
		    
		    Destroy();
	    }

	    private void Init(object sender, EventArgs e)
        {
	        _trailContainer = new WorldDisplay();
			_trailContainer.Name = "mc_vfxHolder";
			_trailContainer.MouseChildren = false;
			_trailContainer.MouseEnabled = false;
			AddChild(_trailContainer);
        }
	    
	    /// <summary>
	    /// The control must already be on the stage, because StartVfx adds the effect to the
	    /// _trailContainer that Init creates.
	    /// </summary>
	    public void SetContent(Destination destination, Vector2 position, Action<Destination> action, int delay,
		    bool doReverse)
	    {
		    _action = action;
		    _destination = destination;
		    
		    StartVfx();
		    
		    // Both tweens share this duration and the same delay, so X and Y reach the target
		    // together and the X tween's completion marks the end of the whole flight.
		    int mod = 750;

		    // There are three motion styles. The four single stat destinations use Quartic
		    // ease-out on X, and on Y they use Quartic ease-out when doReverse is true or
		    // NormalBack otherwise. Stars uses ReverseBack on X and NormalBack on Y. AllStats, Pr
		    // and Tier use ReverseBack on both axes.
		    if(destination == Destination.Stars ||
		       _destination == Destination.Acceleration || _destination == Destination.Braking ||
		       _destination == Destination.TopSpeed || _destination == Destination.Grip)
		    {
			    if(_destination == Destination.Acceleration || _destination == Destination.Braking ||
			       _destination == Destination.TopSpeed || _destination == Destination.Grip)
			    {
				    // Only the X tween carries OnStart and OnComplete, so the trail starts once
				    // and the callback fires once per flight.
				    _animX = Tween.To(this,  mod,
					    new TweenProperties(new {X = position.X}, delay, Quartic.EaseOut)
					    {
						    OnStart = new Action<object>(OnStart),
						    OnComplete = new Action<object>(OnComplete)
					    });

				    if (doReverse)
				    {
					    _animY = Tween.To(this,  mod,
						    new TweenProperties(new {Y = position.Y}, delay, Quartic.EaseOut));

				    }
				    else
				    {
					    _animY = Tween.To(this, mod,
						    new TweenProperties(new {Y = position.Y}, delay, NormalBack));
				    }
			    } 
			    else
			    {
				    _animX = Tween.To(this, mod,
					    new TweenProperties(new {X = position.X}, delay, ReverseBack)
					    {
						    OnStart = new Action<object>(OnStart),
						    OnComplete = new Action<object>(OnComplete)
					    });

				    _animY = Tween.To(this,  mod,
					    new TweenProperties(new {Y = position.Y}, delay, NormalBack));
			    }
		    }
		    else
		    {
			    _animX = Tween.To(this, mod,
				    new TweenProperties(new {X = position.X}, delay, ReverseBack)
				    {
					    OnStart = new Action<object>(OnStart),
					    OnComplete = new Action<object>(OnComplete)
				    });
			    
			    _animY = Tween.To(this, mod,
				    new TweenProperties(new {Y = position.Y}, delay, ReverseBack));
		    }
	    }

	    private void StartVfx()
	    {
		    // Stars, Pr and Tier keep this default trail, while AllStats and the four single stat
		    // destinations get their own assets.
		    string name = "3d/VFX/ui/UI_upgrade_trail_00.tx";
		    
		    if(_destination == Destination.AllStats)
		    {
				name = "3d/VFX/ui/UI_upgrade_stats_trail.tx";
		    }
		    else if(_destination == Destination.Acceleration || _destination == Destination.Braking ||
		            _destination == Destination.TopSpeed || _destination == Destination.Grip)
		    {
				name = "3d/VFX/ui/UI_upgrade_specific_stat_trail.tx";
		    }
		    _trail = this.LoadVFX(name, VFXManager.ReleaseMode.Native);
			// The effect is loaded disabled, frozen at time scale 0 and not looping, so nothing
			// shows during the tween delay until StartTrail turns it on.
			_trail.GameObject.Enabled = false;
			_trail.AnimatorComponent.TimeScale = 0;
			_trail.AnimatorComponent.CurrentClipName = "loop";
			_trail.Loop = false;
			_trailContainer.AddChild(_trail);
	    }
	    
	    /// <summary>
	    /// An easing function in (t, b, c, d) form. After t /= d, t runs from 0 to 1; f is t
	    /// squared and c1 is t cubed, giving a fifth degree polynomial that equals 0 at t=0 and 1
	    /// at t=1. Its starting slope is -3.35, so the value first moves away from the target: at
	    /// t=0.2 it is about -0.39 of the change.
	    /// </summary>
	    public double ReverseBack (double t, double b, double c, double d) {
		    double f = (t /= d) * t;
		    double c1 =  f * t;
		    return b + c * (0.550000000000001 * c1 * f + 7 * f * f + -12.4 * c1 + 9.2 * f + -3.35 * t);
	    }
	    
	    /// <summary>
	    /// Has the same form as ReverseBack but starts forward with slope 6 and passes the target:
	    /// at t=0.8 it is about 1.23 of the change, then it settles to exactly 1 at t=1.
	    /// </summary>
	    private double NormalBack (double t, double b, double c, double d) {
		    double f = (t /= d) * t;
		    double c1 =  f * t;
		    return b + c * (1.3475 * c1 * f + -3.84249999999999 * f * f + 6.495 * c1 + -9 * f + 6 * t);
	    }

	    private void OnStart(object sender)
	    {
		    StartTrail();
	    }

	    private void StartTrail()
	    {
		    // Skips the trail when the effect or its parts are null, as after Destroy has cleared
		    // _trail.
		    if(_trail?.GameObject != null && _trail?.AnimatorComponent != null)
		    {
			    _trail.GameObject.Enabled = true;
			    _trail.AnimatorComponent.FakeUpdate(0);
			    _trail.NeedsAdvance = true;
			    _trail.AnimatorComponent.TimeScale = 1;
			    // Restarting from time 0 with looping on keeps the trail playing for the whole
			    // flight.
			    _trail.AnimatorComponent.Time = 0;
			    _trail.Loop = true;
		    }
	    }
	    
	    private void OnComplete(object sender)
	    {
		    // The callback runs before the control detaches, so the handler still sees it
		    // parented.
		    _action?.Invoke(_destination);

		    // Parent may already be null if the trail was detached elsewhere.
		    if(Parent != null)
		    {
			    Parent.RemoveChild(this);
		    }
	    }

	    private void Destroy()
	    {
			this.UnloadVFX(ref _trail);
			// Cleared so StartTrail's null guard skips the unloaded effect.
			_trail = null;
		    _trailContainer?.Dispose();
	    }
    }
}
