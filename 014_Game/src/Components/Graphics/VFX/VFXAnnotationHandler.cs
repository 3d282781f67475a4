/*
 * Turns animation and cinematic event names into visual-effect spawns, stops and updates through
 * the world's global VFXManager. OnPostStart groups the serialized annotations by id, preloads
 * cached effect paths and, only when the manager exists, subscribes to the
 * AnimationBinderComponent and GameCinematicComponent on the same GameObject. Each event is parsed
 * into an annotation id, an action and an optional index, matched against the grouped annotations,
 * and resolved to an asset through the VfxCache entries. Effects that can outlive a single play
 * are kept in _activeVfx per annotation id, so that later stop and update events can reach them.
 * Cinematic stop and component destruction unspawn everything in _activeVfx.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.Gameplay.Animations;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json;

namespace Game.Components.Graphics.VFX
{
    [Component("Graphics/VFXAnnotationHandler")]
    [KeepInHeadlessMode(false)]
    class VFXAnnotationHandler : Component
    {
        // Define action to do with the vfx annotation
        public enum VfxAction
        {
            play,  // To play or instantiate vfx
            stop,  // To stop vfx
            update // To update vfx
        }

        /// <summary>
        /// Maps an effect id to the asset path and clip used when spawning. IdVfx must be unique
        /// across VfxCacheList, because the lookup dictionary is built with ToDictionary, which
        /// throws on a duplicate key.
        /// </summary>
        [FastAccess]
        public class VfxCache
        {
            public string IdVfx { get; set; } = string.Empty;
            [FileName("Vfx", "*.bdae;*.tx")]
            public string VfxPath { get; set; } = string.Empty;
            public string VfxClipName { get; set; } = string.Empty;
            /// <summary>
            /// When true, OnPostStart asks the manager to load VfxPath up front, and only does so
            /// if the manager was found.
            /// </summary>
            public bool preLoadVfx { get; set; } = true;

            public VfxCache() { }

            public VfxCache(string id, string vfxPath)
            {
                IdVfx = id;
                VfxPath = vfxPath;
            }
        }

        /// <summary>
        /// Describes the reaction to an event that names AnnotationId. Several annotations may
        /// share one id, and each matching one is acted on for the same event.
        /// </summary>
        [FastAccess]
        public class VfxAnnotation
        {
            public string AnnotationId { get; set; } = string.Empty;
            public string IdVfx { get; set; } = string.Empty;
            public string VfxClipName { get; set; } = string.Empty;
            /// <summary>
            /// Root and Child are joined by plain concatenation and are read only by the cinematic
            /// branch. AttachedGameObjectPath is read only by the animation branch.
            /// </summary>
            public string AttachedGameObjectPathRoot { get; set; } = string.Empty;
            public string AttachedGameObjectPathChild { get; set; } = string.Empty;
            public string AttachedGameObjectPath { get; set; } = string.Empty;
            /// <summary>
            /// True spawns the effect on the found object with Offset. False spawns it once at that
            /// object's world position plus Offset.
            /// </summary>
            public bool Attached { get; set; } = true;
            public Vector3 Offset { get; set; }
            /// <summary>
            /// Used only when no attachment path is set.
            /// </summary>
            public Vector3 PositionToSpawn { get; set; }
            public Quaternion Rotation { get; set; } = GameExQuat.FromEuler(Angle.FromDegrees(0), Angle.FromDegrees(0), Angle.FromDegrees(0));
            public float Scale { get; set; } = 1;
            public bool Loop { get; set; } = true;
            /// <summary>
            /// Read only on update, and then from the annotation that spawned the effect, not from
            /// the one carrying the update.
            /// </summary>
            public float Speed { get; set; } = 1;
            public VFXManager.Vfx.vfxDestroyOption DestroyOption { get; set; } = VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd;
            public VfxAction AnnotationAction { get; set; } = VfxAction.play;
            /// <summary>
            /// With the default of -1, this annotation is picked for an event of its own action
            /// only when the event carries no index, or an index that fails to parse.
            /// </summary>
            public int Index { get; set; } = -1;

            /// <summary>
            /// These flags are read only by the update action. A false flag sends null for that
            /// setting.
            /// </summary>
            public bool ChangeScale { get; set; }
            public bool ChangeLoop { get; set; }
            public bool ChangeRotation { get; set; }
            public bool ChangeDestroyOption { get; set; }
            public bool ChangeOffset { get; set; }
        }

        private AnimationBinderComponent _animBinderCmpt = null;
        private GameCinematicComponent _gameCinematicComponent = null;
        private VFXManager _vfxManager = null;
        private Dictionary<string, VfxCache> _vfxCacheDict;
        /// <summary>
        /// Built on first access and never rebuilt, so entries added to VfxCacheList after the
        /// first play are not found. VfxCache objects are shared with the list, so changing a field
        /// through one is seen through the other.
        /// </summary>
        private Dictionary<string, VfxCache> _vfxCacheDictAcc => _vfxCacheDict ?? (_vfxCacheDict = VfxCacheList.ToDictionary(p => p.IdVfx, p => p));
        /// <summary>
        /// Filled in OnPostStart from AnnotationList. Annotations with the same AnnotationId end up
        /// in one list, in list order.
        /// </summary>
        private Dictionary<string, List<VfxAnnotation>> _annotationDictAcc = new Dictionary<string, List<VfxAnnotation>>();
        /// <summary>
        /// Keyed by the spawning annotation's id. Each play of a tracked effect appends to the
        /// list. Stop leaves the entries in place, and only removeAllTheVfx empties the lists.
        /// </summary>
        private Dictionary<string, List<ActiveVfx>> _activeVfx = new Dictionary<string, List<ActiveVfx>>();
        [TemplateIgnore]
        public bool ShowEventInConsole { get; set; } = false;
        public List<VfxCache> VfxCacheList { get; set; } = new List<VfxCache>();
        public List<VfxAnnotation> AnnotationList { get; set; } = new List<VfxAnnotation>();

        /// <summary>
        /// The new lists hold the same VfxCache and VfxAnnotation objects as the source, since
        /// List&lt;T&gt; copies references. The private dictionaries start empty and are rebuilt in
        /// OnPostStart.
        /// </summary>
        public VFXAnnotationHandler(VFXAnnotationHandler pSource)
        {
            VfxCacheList = new List<VfxCache>(pSource.VfxCacheList);
            AnnotationList = new List<VfxAnnotation>(pSource.AnnotationList);
            ShowEventInConsole = pSource.ShowEventInConsole;
        }

        public VFXAnnotationHandler() { }

        private class ActiveVfx
        {
            // Save created vfx with related annotation
            public VfxAnnotation VfxAnnotation { get; set; }
            /// <summary>
            /// A field rather than a property so it can be passed by ref to UnSpawn, which C# does
            /// not allow for properties.
            /// </summary>
            public GameObject _vfxGo;

            public ActiveVfx(GameObject vfx, VfxAnnotation vfxAnnotation)
            {
                _vfxGo = vfx;
                VfxAnnotation = vfxAnnotation;
            }
        }

        /// <summary>
        /// Removing a handler that was never added is a no-op for C# events, so this is harmless
        /// when subscription was skipped.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();

            if(_animBinderCmpt != null)
            {
                _animBinderCmpt.EventHandlers -= OnAnimEventTriggered;
            }
            if(_gameCinematicComponent != null)
            {
                _gameCinematicComponent.OnEventTrigger -= OnAnimEventTriggered;
            }
        }

        public override void OnPostStart()
        {
            // Check in structure and serialize in a dictionnary for faster access
            foreach (var annot in AnnotationList)
            {
                // Groups annotations sharing an id. With two entries whose id is the same, one key
                // is created and both are appended.
                if (!_annotationDictAcc.ContainsKey(annot.AnnotationId))
                {
                    _annotationDictAcc.Add(annot.AnnotationId, new List<VfxAnnotation>());
                }
                _annotationDictAcc[annot.AnnotationId].Add(annot);
            }

            // Everything below depends on the manager. Without it nothing is preloaded or
            // subscribed, so no event ever reaches the handlers and _activeVfx stays empty.
            _vfxManager = World.GetGlobalComponent<VFXManager>();

            if (_vfxManager != null)
            {
                foreach (var vfxCache in VfxCacheList)
                {
                    if (vfxCache.preLoadVfx)
                    {
                        _vfxManager.LoadVfx(vfxCache.VfxPath, "", CreateOptions.DontInitializeObjectNow);
                    }
                }

                _animBinderCmpt = GameObject.GetComponent<AnimationBinderComponent>();
                //Cinematic
                _gameCinematicComponent = GameObject.GetComponent<GameCinematicComponent>();

                if(_animBinderCmpt != null)
                {
                    // The compiler picks the OnAnimEventTriggered overload whose signature matches
                    // each event's delegate type.
                    _animBinderCmpt.EventHandlers += OnAnimEventTriggered;
                }

                if(_gameCinematicComponent != null)
                {
                    _gameCinematicComponent.OnEventTrigger += OnAnimEventTriggered;
                    _gameCinematicComponent.CinematicStop += OnCinematicStop;
                }
            }
        }

        private void OnCinematicStop(object sender, EventArgs e)
        {
            removeAllTheVfx();
        }

        /// <summary>
        /// _vfxManager is used without a null check. This holds because entries only exist after
        /// handlers, which are subscribed only when the manager was found, have spawned something.
        /// </summary>
        private void removeAllTheVfx()
        {
            foreach (KeyValuePair<string, List<ActiveVfx>> activeVfx in _activeVfx)
            {
                foreach (ActiveVfx vfx in activeVfx.Value)
                {
                    if (vfx != null && vfx._vfxGo != null)
                    {
                        _vfxManager.UnSpawn(ref vfx._vfxGo);
                    }
                }

                // Entries are cleared per list before the whole dictionary is emptied. Only
                // tracked effects are reached here; self-destroying one-shots never enter
                // _activeVfx.
                activeVfx.Value?.Clear();
            }

            _activeVfx.Clear();
        }

        private void OnAnimEventTriggered(string eventName)
        {
            if (ShowEventInConsole)
            {
            }

            // For AnimationBinderComponent
            if (eventName.StartsWith("vfxd*"))
            {
                // The expected format is vfxd*id*action*index, with the last two optional. For
                // example, vfxd*hit*stop*2 splits into [vfxd, hit, stop, 2], giving id hit, action
                // stop and index 2.
                string[] animEventParam = eventName.Split('*');

                string annotationId = animEventParam.Length > 1 ? animEventParam[1] : string.Empty;

                // The text must match a VfxAction member name exactly, since this Enum.Parse
                // overload is case-sensitive and throws on unknown names. A missing action
                // defaults to play.
                VfxAction action = animEventParam.Length > 2
                    ? (VfxAction) Enum.Parse(typeof (VfxAction), animEventParam[2])
                    : VfxAction.play;

                //In case there is several annotation with same type and annotationId, we want to use a specific one
                //Parameter index , can be set depending of annotation in the air or on the ground
                int index = -1;
                // A non-numeric index is swallowed and treated as -1, meaning no index filter.
                try
                {
                    if (animEventParam.Length > 3)
                    {
                        index = int.Parse(animEventParam[3]);
                    }
                }
                catch (Exception) { index = -1; }

                // An unknown id leaves annotations null, so the event is ignored.
                _annotationDictAcc.TryGetValue(annotationId, out var annotations);
                // If several annotation with same annotationId found, we will play one vfx for each annotation
                if (annotations != null && annotations.Count > 0)
                {
                    // An annotation passes when its own action differs from the event's action, or
                    // when no index was given; otherwise its Index must equal the event index. For
                    // a play event with index 1, A(play, 0) is skipped, B(play, 1) passes and
                    // C(stop, 0) passes. The branch below uses the event's action, not the
                    // annotation's.
                    foreach (VfxAnnotation vfxAnnotation in annotations.Where(a => (a.AnnotationAction != action || index == -1)?true:a.Index == index))
                    {
                        // Vfx Play action
                        if (action.Equals(VfxAction.play))
                        {
                            // An IdVfx missing from VfxCacheList leaves vfxCache null and skips
                            // this annotation silently.
                            _vfxCacheDictAcc.TryGetValue(vfxAnnotation.IdVfx, out VfxCache vfxCache);

                            if (vfxCache != null)
                            {
                                GameObject vfxGo = null;

                                // With no attachment path, the effect is placed at the
                                // annotation's fixed PositionToSpawn.
                                if (vfxAnnotation.AttachedGameObjectPath.Length == 0)
                                {
                                    vfxGo = _vfxManager.SpawnVFXAtPosition(vfxAnnotation.PositionToSpawn, vfxCache.VfxPath, vfxCache.VfxClipName, vfxAnnotation.Scale, true,
                                        vfxAnnotation.Loop, vfxAnnotation.Rotation,
                                        vfxAnnotation.DestroyOption, CreateOptions.DontInitializeObjectNow);
                                }
                                else
                                {
                                    GameObject attachedGo = GameObject.FindObject(vfxAnnotation.AttachedGameObjectPath);

                                    if (vfxAnnotation.Attached)
                                    {
                                        vfxGo = _vfxManager.SpawnVFXOnObject(attachedGo, vfxCache.VfxPath, vfxCache.VfxClipName, vfxAnnotation.Scale, true,
                                            vfxAnnotation.Loop, vfxAnnotation.Offset, vfxAnnotation.Rotation,
                                            vfxAnnotation.DestroyOption, CreateOptions.DontInitializeObjectNow);
                                    }
                                    else
                                    {
                                        // The effect is placed at the object's current position
                                        // and does not follow it afterwards.
                                        vfxGo = _vfxManager.SpawnVFXAtPosition(attachedGo.WorldPosition + vfxAnnotation.Offset, vfxCache.VfxPath, vfxCache.VfxClipName, vfxAnnotation.Scale, true,
                                            vfxAnnotation.Loop, vfxAnnotation.Rotation,
                                            vfxAnnotation.DestroyOption, CreateOptions.DontInitializeObjectNow);
                                    }
                                }

                                // Only looping effects, or ones not set to destroy themselves at
                                // the end, are tracked. A non-looping DestroyAtTheEnd effect
                                // cannot be stopped or updated later.
                                if (vfxGo != null && (vfxAnnotation.Loop || vfxAnnotation.DestroyOption != VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd))
                                {
                                    if (!_activeVfx.ContainsKey(vfxAnnotation.AnnotationId))
                                    {
                                        _activeVfx[vfxAnnotation.AnnotationId] = new List<ActiveVfx> { new ActiveVfx(vfxGo, vfxAnnotation) };
                                    }
                                    else
                                    {
                                        _activeVfx[vfxAnnotation.AnnotationId].Add(new ActiveVfx(vfxGo, vfxAnnotation));
                                    }
                                }
                            }
                        }
                        // Vfx Stop action
                        else if (action.Equals(VfxAction.stop))
                        {
                            // Unspawns every tracked effect filed under this annotation's id. The
                            // list entries are left in place.
                            List<ActiveVfx> vfxToStop = _activeVfx.ContainsKey(vfxAnnotation.AnnotationId) ? _activeVfx[vfxAnnotation.AnnotationId] : null;

                            if (vfxToStop != null)
                            {
                                foreach (ActiveVfx activeVfx in vfxToStop)
                                {
                                    if (activeVfx._vfxGo != null && activeVfx.VfxAnnotation.AnnotationId == vfxAnnotation.AnnotationId)
                                    {
                                        _vfxManager.UnSpawn(ref activeVfx._vfxGo);
                                    }
                                }
                            }

                        }
                        // Vfx Update action
                        else if (action.Equals(VfxAction.update))
                        {
                            // Update sends the settings of the annotation matched by this update
                            // event, while clip name and speed stay those of the spawning one; only
                            // values whose Change flag is set are sent, nulls leave the rest untouched.
                            List<ActiveVfx> vfxToStop = _activeVfx.ContainsKey(vfxAnnotation.AnnotationId) ? _activeVfx[vfxAnnotation.AnnotationId] : null;

                            if (vfxToStop != null)
                            {
                                foreach (ActiveVfx activeVfx in vfxToStop)
                                {
                                    if (activeVfx._vfxGo != null && activeVfx.VfxAnnotation.AnnotationId == vfxAnnotation.AnnotationId)
                                    {
                                        _vfxManager.UpdateVfx(activeVfx._vfxGo,
                                            vfxAnnotation.ChangeScale ? vfxAnnotation.Scale : (float?)null,
                                            vfxAnnotation.ChangeLoop ? vfxAnnotation.Loop : (bool?)null,
                                            vfxAnnotation.ChangeRotation ? vfxAnnotation.Rotation : (Quaternion?)null,
                                            vfxAnnotation.ChangeDestroyOption ? vfxAnnotation.DestroyOption : (VFXManager.Vfx.vfxDestroyOption?)null,
                                            vfxAnnotation.ChangeOffset ? vfxAnnotation.Offset : (Vector3?)null,
                                            activeVfx.VfxAnnotation.VfxClipName, activeVfx.VfxAnnotation.Speed, false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // For cinematic have put another list to avoid too much code rework
            else if (eventName.StartsWith("vfxd|"))
            {
                // The expected format is vfxd|name*id*action*index. For example,
                // vfxd|Car*door*play splits on '*' into [vfxd|Car, door, play], giving id door and
                // action play, in the same positions as the animation format.
                string[] animEventParam = eventName.Split('*');

                string annotationId = animEventParam.Length > 1 ? animEventParam[1] : string.Empty;

                VfxAction action = animEventParam.Length > 2
                    ? (VfxAction) Enum.Parse(typeof (VfxAction), animEventParam[2])
                    : VfxAction.play;

                string[] splittedEvents = eventName.Split('|');

                // The part between '|' and the first '*' is the cinematic or asset name, which is
                // Car in the example above.
                string cinematicOrAssetName = animEventParam.Length > 1 ? splittedEvents[1].Split('*')[0] : string.Empty;

                //In case there is several annotation with same type and annotationId, we want to use a specific one
                //Parameter index , can be set depending of annotation in the air or on the ground
                int index = -1;
                try
                {
                    if (animEventParam.Length > 3)
                    {
                        index = int.Parse(animEventParam[3]);
                    }
                }
                catch (Exception) { index = -1; }

                _annotationDictAcc.TryGetValue(annotationId, out var annotations);
                // If several annotation with same annotationId found, we will play one vfx for each annotation
                if (annotations != null && annotations.Count > 0)
                {
                    // Same annotation filter as in the animation branch.
                    foreach (VfxAnnotation vfxAnnotation in annotations.Where(a => (a.AnnotationAction != action || index == -1)?true:a.Index == index))
                    {
                        // Vfx Play action
                        if (action.Equals(VfxAction.play))
                        {
                            VfxCache vfxCache = null;

                            // For Car, the effect path comes from the car data table instead of
                            // the cache entry.
                            if (cinematicOrAssetName != string.Empty && cinematicOrAssetName == "Car")
                            {
                                GameObject root = GameObject.FindObject(vfxAnnotation.AttachedGameObjectPathRoot);
                                // The model file name comes from the root's template source name.
                                // If there is none, it falls back to NodeNameId on a live root,
                                // and otherwise to an empty string.
                                var fileName = root?.Template != null && root.Template.SourceName != null ? root.Template.SourceName : !(root == null || root.Destroyed) && !String.IsNullOrEmpty(root.NodeNameId) ? root.NodeNameId : String.Empty;

                                // A Cars row with this ModelPath and at least one VfxTableRef
                                // entry must exist, since [0] on an empty list throws
                                // ArgumentOutOfRangeException.
                                string additionalAccessory = Game.Data.Cars.Cars.Table.Where(c => c.ModelPath == fileName).ToList()[0].VfxTableRef.ToList()[0].VFXPath;

                                _vfxCacheDictAcc.TryGetValue(vfxAnnotation.IdVfx, out vfxCache);

                                if (vfxCache != null)
                                {
                                    // This overwrites the shared cache entry, so later plays of
                                    // the same IdVfx, from either branch, use this path until it
                                    // is overwritten again.
                                    vfxCache.VfxPath = additionalAccessory;
                                }
                            }
                            else
                            {
                                _vfxCacheDictAcc.TryGetValue(vfxAnnotation.IdVfx, out vfxCache);
                            }

                            if (vfxCache != null)
                            {
                                GameObject vfxGo = null;

                                // An empty result from both parts means a fixed-position spawn.
                                // Root and child are joined with no separator, so any separator
                                // must already be in the strings.
                                if ((vfxAnnotation.AttachedGameObjectPathRoot + vfxAnnotation.AttachedGameObjectPathChild).Length == 0)
                                {
                                    vfxGo = _vfxManager.SpawnVFXAtPosition(vfxAnnotation.PositionToSpawn, vfxCache.VfxPath, vfxCache.VfxClipName, vfxAnnotation.Scale, true,
                                        vfxAnnotation.Loop, vfxAnnotation.Rotation,
                                        vfxAnnotation.DestroyOption, CreateOptions.DontInitializeObjectNow);
                                }
                                else
                                {
                                    GameObject attachedGo = GameObject.FindObject(vfxAnnotation.AttachedGameObjectPathRoot + vfxAnnotation.AttachedGameObjectPathChild);

                                    if (vfxAnnotation.Attached)
                                    {
                                        vfxGo = _vfxManager.SpawnVFXOnObject(attachedGo, vfxCache.VfxPath, vfxCache.VfxClipName, vfxAnnotation.Scale, true,
                                            vfxAnnotation.Loop, vfxAnnotation.Offset, vfxAnnotation.Rotation,
                                            vfxAnnotation.DestroyOption, CreateOptions.DontInitializeObjectNow);
                                    }
                                    else
                                    {
                                        vfxGo = _vfxManager.SpawnVFXAtPosition(attachedGo.WorldPosition + vfxAnnotation.Offset, vfxCache.VfxPath, vfxCache.VfxClipName, vfxAnnotation.Scale, true,
                                            vfxAnnotation.Loop, vfxAnnotation.Rotation,
                                            vfxAnnotation.DestroyOption, CreateOptions.DontInitializeObjectNow);
                                    }
                                }

                                // Same tracking rule as in the animation branch: only effects that
                                // can outlive one play are kept.
                                if (vfxGo != null && (vfxAnnotation.Loop || vfxAnnotation.DestroyOption != VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd))
                                {
                                    if (!_activeVfx.ContainsKey(vfxAnnotation.AnnotationId))
                                    {
                                        _activeVfx[vfxAnnotation.AnnotationId] = new List<ActiveVfx> { new ActiveVfx(vfxGo, vfxAnnotation) };
                                    }
                                    else
                                    {
                                        _activeVfx[vfxAnnotation.AnnotationId].Add(new ActiveVfx(vfxGo, vfxAnnotation));
                                    }
                                }
                            }
                        }
                        // Vfx Stop action
                        else if (action.Equals(VfxAction.stop))
                        {
                            List<ActiveVfx> vfxToStop = _activeVfx.ContainsKey(vfxAnnotation.AnnotationId) ? _activeVfx[vfxAnnotation.AnnotationId] : null;

                            if (vfxToStop != null)
                            {
                                foreach (ActiveVfx activeVfx in vfxToStop)
                                {
                                    if (activeVfx._vfxGo != null && activeVfx.VfxAnnotation.AnnotationId == vfxAnnotation.AnnotationId)
                                    {
                                        _vfxManager.UnSpawn(ref activeVfx._vfxGo);
                                    }
                                }
                            }
                        }
                        // Vfx Update action
                        else if (action.Equals(VfxAction.update))
                        {
                            List<ActiveVfx> vfxToStop = _activeVfx.ContainsKey(vfxAnnotation.AnnotationId) ? _activeVfx[vfxAnnotation.AnnotationId] : null;

                            if (vfxToStop != null)
                            {
                                foreach (ActiveVfx activeVfx in vfxToStop)
                                {
                                    if (activeVfx._vfxGo != null && activeVfx.VfxAnnotation.AnnotationId == vfxAnnotation.AnnotationId)
                                    {
                                        _vfxManager.UpdateVfx(activeVfx._vfxGo,
                                            vfxAnnotation.ChangeScale ? vfxAnnotation.Scale : (float?) null,
                                            vfxAnnotation.ChangeLoop ? vfxAnnotation.Loop : (bool?) null,
                                            vfxAnnotation.ChangeRotation ? vfxAnnotation.Rotation : (Quaternion?) null,
                                            vfxAnnotation.ChangeDestroyOption ? vfxAnnotation.DestroyOption : (VFXManager.Vfx.vfxDestroyOption?) null,
                                            vfxAnnotation.ChangeOffset ? vfxAnnotation.Offset : (Vector3?) null,
                                            activeVfx.VfxAnnotation.VfxClipName, activeVfx.VfxAnnotation.Speed, false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on events whose sender is this component's own GameObject, and only while the
        /// component is enabled.
        /// </summary>
        private void OnAnimEventTriggered(object sender, AnimatorEventArgs e)
        {
            if (Enabled && _animBinderCmpt != null && sender == GameObject)
            {
                if (ShowEventInConsole)
                {
                }

                OnAnimEventTriggered(e.Name);
            }
        }

        /// <summary>
        /// Passes on every cinematic event it receives, with no Enabled or sender check.
        /// </summary>
        private void OnAnimEventTriggered(object sender, GameCinematicComponent.GameCinematicEventArgs e)
        {
            if (ShowEventInConsole)
            {
            }

            OnAnimEventTriggered(e.EventName);
        }

        /// <summary>
        /// The handlers are removed first, then every tracked effect is unspawned before the base
        /// cleanup runs.
        /// </summary>
        protected override void OnDestroy()
        {
            if (_animBinderCmpt != null)
            {
                _animBinderCmpt.EventHandlers -= OnAnimEventTriggered;
            }

            if (_gameCinematicComponent != null)
            {
                _gameCinematicComponent.OnEventTrigger -= OnAnimEventTriggered;
            }

            removeAllTheVfx();

            base.OnDestroy();
        }

        protected override void OnCreate()
        {
            base.OnCreate();
        }
    }
}
