/*
 * Drives a full-screen black fade overlay on the Flash HUD and forwards scripted commands to HUD
 * display objects by path. On creation it subscribes to scene loads, and each load rebinds it to
 * the world's SWF component. When that component's root is created, the overlay is rebuilt and any
 * HUD command handed over from the previous level is replayed; when the root is destroyed, the
 * path cache is emptied. Show and hide calls cancel any running tween before starting a new one,
 * and the completion handler sets visibility from the final alpha and raises
 * OnFadeScreenCompleted. Commands are resolved by walking a slash-separated path of named children
 * from the stage, cached per path, and invoked by reflection on the target's public method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Aspects;
using Game.Components.Level;

namespace Game.Components.Utils
{
    #region HUDCMDComponent
    /// <summary>
    /// Component to issue HUD Command
    /// </summary>
    [Scriptable]
    [KeepInHeadlessMode(false)]
    public partial class HUDCommandComponent : Component, IFastAccess
    {
        private SWFComponent _swfComponent = null;
        private DataLevelTransfertComponent _dataLevelTransfertComponent = null;

		/// <summary>
		/// Maps a HUD path to the display object last found for it; Execute fills it, and
		/// OnHudUnLoaded clears it when the HUD root is destroyed.
		/// </summary>
		private Dictionary<String, Ixtarex.Engine.UI.Flash.Display.DisplayObject> _cacheReferenceHudElement = null;
        private Sprite _fadeScreen = null;
        private bool _showFadeScreen = false;
        private Ixtarex.Engine.UI.Animation.Tween _anim;
        /// <summary>
        /// Duration that the LaunchStopFade setter passes to both ShowFadeScreen and
        /// HideFadeScreen.
        /// </summary>
        public float FadingTimeDefault { get; set; } = 2000;

        private bool _launchStopFade = false;

        /// <summary>
        /// FadeScreem launched by scripting
        /// </summary>
        [Scriptable]
        public event System.EventHandler<EventArgs> OnFadeScreenCompleted;

        /// <summary>
        /// Indicates if we have to launchStop the Fading during the scene
        /// </summary>
        public bool LaunchStopFade
        {
            get
            {
                return _launchStopFade;
            }
            set
            {
                // Without an overlay the setter does nothing and does not store the value either,
                // so a value set before the HUD root exists is lost.
                if (_fadeScreen != null)
                {
                    _launchStopFade = value;
                    // The overlay is first snapped to the opposite end state so the following fade
                    // runs over the full range: true gives hidden at alpha 0 and then a fade in,
                    // false gives shown at alpha 1 and then a fade out.
                    _fadeScreen.Visible = !_launchStopFade;
                    _fadeScreen.Alpha = _launchStopFade ? 0f : 1f;

                    if (_launchStopFade)
                    {
                        ShowFadeScreen(FadingTimeDefault);
                    }
                    else
                    {
                        HideFadeScreen(FadingTimeDefault);
                    }
                }
            }
        }

        [Debug("Menus")]
        public static void Hide_faceScreem()
        {
            // Debug entry point that hides the overlay of the first active HUDCommandComponent at
            // once; it returns quietly when there is no application, world or such component.
            GameApplication app = GameApplication.Instance;
            if (app == null)
            {
                return;
            }
            World world = app.World;
            if (world == null)
            {
                return;
            }
			HUDCommandComponent hudcompo = world.EnumerateActiveComponents<HUDCommandComponent>().FirstOrDefault();
            hudcompo?.HideFadeScreen(0);
        }

        protected override void OnCreate()
        {
			_cacheReferenceHudElement = new Dictionary<String, Ixtarex.Engine.UI.Flash.Display.DisplayObject>();

            _dataLevelTransfertComponent = base.World.GetGlobalComponent<DataLevelTransfertComponent>();

            // SWF component binding happens in OnLoadedLevel, which runs on every scene load
            // rather than once here.
            base.World.LoadedScene += OnLoadedLevel;
        }

        protected override void OnDestroy()
        {
            if (_fadeScreen != null)
            {
                if (_swfComponent != null && _swfComponent.Stage != null)
                {
                    // Detaches the overlay from the stage before disposing it.
                    _swfComponent.Stage.RemoveChild((DisplayObject)_fadeScreen);
                    _swfComponent.RootCreated -= this.OnHudLoaded;
                    _swfComponent.RootDestroyed -= this.OnHudUnLoaded;
                }
                _fadeScreen.Dispose();
            }
            
            base.World.LoadedScene -= OnLoadedLevel;
        }

        private void OnLoadedLevel(Object sender, EventArgs e)
        {
            if (Created)
            {
                // Unhooks the previously bound SWF component first, so a component that stays the
                // same across scenes does not collect duplicate handlers.
                if (_swfComponent != null)
                {
                    _swfComponent.RootCreated -= this.OnHudLoaded;
                    _swfComponent.RootDestroyed -= this.OnHudUnLoaded;
                }

                _swfComponent = World.GetSWFComponent();
                if (_swfComponent != null)
                {
                    _swfComponent.RootCreated += this.OnHudLoaded;
                    _swfComponent.RootDestroyed += this.OnHudUnLoaded;
                }
            }
        }

        private void OnHudUnLoaded(Object sender, EventArgs e)
        {
			_cacheReferenceHudElement.Clear();
        }

        /// <summary>
        /// Show FadeScreen
        /// </summary>
        /// <param name="timeFade"></param>
        [Scriptable]
        public void ShowFadeScreen(float timeFade)
        {
            if (_fadeScreen != null)
            {
                if (_anim != null)
                {
                    // Stopping the running tween and removing its handler keeps a cancelled fade
                    // from raising OnFadeScreenCompleted.
                    _anim.Stop();
                    _anim.Complete -= OnFadeCompleted;
                }

                if (timeFade > 0f)
                {
                    // An already visible overlay keeps its current alpha, so a fade interrupted
                    // halfway continues from there instead of restarting at 0.
                    if (_fadeScreen.Visible == false)
                    {
                        _fadeScreen.Alpha = 0f;
                        _fadeScreen.Visible = true; 
                    }
                    // Tweens alpha to 1 over timeFade with a cubic ease-out while holding the
                    // scale at 1.
                    _anim = Ixtarex.Engine.UI.Animation.Tween.To(_fadeScreen, timeFade, new Ixtarex.Engine.UI.Animation.TweenProperties(new { scaleX = 1, scaleY = 1, alpha = 1 }, 0f, Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut), null);
                    _anim.Complete += OnFadeCompleted;
                }
                else
                {
                    // A zero or negative time shows the overlay at once and raises no
                    // OnFadeScreenCompleted.
                    _fadeScreen.Visible = true;
                    _fadeScreen.Alpha = 1f;
                }
            }
        }

        /// <summary>
        /// Hide FadeScreen
        /// </summary>
        /// <param name="timeFade"></param>
        [Scriptable]
        public void HideFadeScreen(float timeFade)
        {
            if (_fadeScreen != null)
            {
                if (_anim != null)
                {
                    _anim.Stop();
                    _anim.Complete -= OnFadeCompleted;
                }

                if (timeFade > 0f)
                {
                    // The overlay stays visible during the fade out; OnFadeCompleted hides it once
                    // alpha ends at 0.
                    _anim = Ixtarex.Engine.UI.Animation.Tween.To(_fadeScreen, timeFade, new Ixtarex.Engine.UI.Animation.TweenProperties(new { scaleX = 1, scaleY = 1, alpha = 0 }, 0f, Ixtarex.Engine.UI.Animation.Easing.Cubic.EaseOut), null);
                    _anim.Complete += OnFadeCompleted;

                }
                else
                {
                    _fadeScreen.Visible = false;
                    _fadeScreen.Alpha = 0f;
                }
            }
        }

        private void OnFadeCompleted(Object sender)
        {
            if (_fadeScreen != null)
            {
                _anim.Complete -= OnFadeCompleted;
                // Visibility follows the final alpha: a finished show at alpha 1 stays visible,
                // and a finished hide at alpha 0 becomes hidden.
                _fadeScreen.Visible = _fadeScreen.Alpha == 1f ? true : false;
                OnFadeScreenCompleted?.Invoke(_fadeScreen, new EventArgs());
            }
        }

        public void ShowFadeScreenOnNextLevel(bool show)
        {
            // Only stores the flag; OnHudLoaded reads it for the new overlay's initial visibility
            // and then resets it to false.
            _showFadeScreen = show;
        }

        public bool IsFadeVisible()
        {
            return _fadeScreen?.Visible ?? false;
        }

        private void OnHudLoaded(Object sender, EventArgs e)
        {
            if (_fadeScreen != null)
            {
                // A previous overlay is detached from its parent before a new one is built.
                _fadeScreen.Parent.RemoveChild(_fadeScreen);
            }

            _fadeScreen = new Sprite();

            _fadeScreen.Name = "_fadeScreen";

            _fadeScreen.Graphics.BeginFill(Color32.Black);

            // Size comes from the stage's first child if there is one; otherwise it is stage width
            // times (1 + ScaleX), so a width of 1280 at scale 1 gives 2560.
            float width = _swfComponent.Stage.Children.Length != 0 ? _swfComponent.Stage.Children.FirstOrDefault().Width : _swfComponent.Stage.Width * (1 + _swfComponent.Stage.ScaleX);
            float height = _swfComponent.Stage.Children.Length != 0 ? _swfComponent.Stage.Children.FirstOrDefault().Height : _swfComponent.Stage.Height * (1 + _swfComponent.Stage.ScaleY);
            _fadeScreen.Graphics.DrawRect(0, 0, width, height);
            _fadeScreen.Graphics.EndFill();
            _fadeScreen.Alpha = 1f;
            // Places the overlay at the viewport origin converted into stage coordinates.
            _fadeScreen.X = _swfComponent.Stage.GlobalToLocal(_swfComponent.Stage.GlobalViewport).X;
            _fadeScreen.Y = _swfComponent.Stage.GlobalToLocal(_swfComponent.Stage.GlobalViewport).Y;

            // Inserting at index Children.Count puts the overlay last in the child list, above
            // every other stage child.
            _swfComponent.Stage.AddChildAt(_fadeScreen, _swfComponent.Stage.Children.Count());
            _fadeScreen.Visible = _showFadeScreen;
            _showFadeScreen = false;

            if (_dataLevelTransfertComponent != null)
            {
                DataToTransfert dataToTransfert = null;
                // Replays a HUD command carried over from the previous level when
                // DataLevelTransfertComponent holds one for this type.
                if (_dataLevelTransfertComponent.GetDataForMe(typeof(HUDCommandComponent), out dataToTransfert))
                {
                    HudCommandToTransfert dataSave = dataToTransfert as HudCommandToTransfert;
                    if (dataSave != null && _swfComponent != null && _swfComponent.Stage != null)
                    {
                        Execute(dataSave.hudCmd);
                    }
                }
            }
        }

        [Verb]
        public void TestHudCommand()
        {
            Execute(new HUDCMDEventArgs("root_SWF/layer_menus/menu_HUD", "OpenRaceMenu", new object[] { 0 }));
        }

        public static string HUDPTycoonPath = "root_SWF/layer_menus/menu_HUD";
        public static string HUDRacingPath = "root_SWF/layer_menus/menu_RaceHUD";
        /// <summary>
        /// forceResearchRef skips the cache and walks the path again, and any object found
        /// overwrites the cache entry. For example, the path "root_SWF/layer_menus/menu_HUD" with
        /// function "OpenRaceMenu" resolves menu_HUD and calls its public OpenRaceMenu with the
        /// given parameters. Nothing happens if the object or a public method of that name is not
        /// found.
        /// </summary>
        public void Execute(HUDCMDEventArgs HudCmd, bool forceResearchRef = false)
        {
			Ixtarex.Engine.UI.Flash.Display.DisplayObject d = null;
            if (!forceResearchRef)
            {
				d = _cacheReferenceHudElement.ContainsKey (HudCmd.path) ? _cacheReferenceHudElement [HudCmd.path] : null;
            }

            if (d == null)
            {
				d = GetHudObjectByName(HudCmd.path);
            }

            if (d != null)
            {
				_cacheReferenceHudElement[HudCmd.path] = d;
                Type hudType = d.GetType();

				System.Reflection.MethodInfo methodInfo = hudType.GetMethod(HudCmd.functionName);
                if (methodInfo != default)
                {
					methodInfo?.Invoke (d, HudCmd.paramsOfFunction);
                }
            }
        }

        /// <summary>
        /// Every segment except the last selects a named child container, starting from baseObject
        /// or the stage; the last segment is looked up among any children of the final container.
        /// For "a/b/c", a is found on the stage, b inside a, and c is returned from b.
        /// </summary>
        public DisplayObject GetHudObjectByName(string Path, DisplayObjectContainer baseObject = null)
        {
            if (_swfComponent != null)
            {
                if (baseObject == null)
                {
                    baseObject = _swfComponent.Stage;
                }

                List<string> pathEdited = new List<string>();
                pathEdited = Path.Split('/').ToList();

                DisplayObjectContainer c = baseObject;

                int idx = 0;

                if (c != null)
                {
                    while (idx < pathEdited.Count - 1)
                    {
                        string n = pathEdited[idx];

                        // Returns null when the current container has no child containers;
                        // otherwise the loop body runs once, and GetChildByName either moves on to
                        // the next segment or ends the lookup with null.
                        IEnumerable<DisplayObjectContainer> containers = c.Children.OfType<DisplayObjectContainer>();
                        if (!containers.Any())
                        {
                            return null;
                        }
                        foreach (var i in containers)
                        {
                            c = (DisplayObjectContainer)c.GetChildByName(n);
                            if (c != null)
                            {
                                idx++;
                                break;
                            }

                            return null;
                        }

                    }

                    if (c != null)
                    {
                        string objName = pathEdited[idx];
                        return c.GetChildByName(objName);
                    }
                }
            }
            return null;
        }

        public override void OnStop()
        {
            base.OnStop();
            // Hides the overlay at once when the component stops.
            HideFadeScreen(0);
        }
    }
    #endregion
}
