/*
 * Keeps a list of named cutscenes, plays one at a time through its GameCinematicComponent, and
 * afterwards puts back the property values and main camera the cutscene animated. PlayCutscene
 * only starts when the state is Stop or Skipped. It saves option flags, backs up track values
 * through OnBeforeCutScene, plays the cinematic, subscribes OnCinematicStopped and records the
 * cinematic's name as in play. When the last in-play name is removed, OnAfterCutScene restores the
 * backups and hides the fade, and CinematicStop reports the final state. Each nested CutScene
 * entry resolves its cinematic by name through the first active CinematicManager in the world.
 */
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;

namespace Game.Components.Gameplay.Animations
{

    [KeepInHeadlessMode(false)]
    [Component("Gameplay/Racing/CinematicManager", false)]
    public class CinematicManager: Ixtarex.Engine.Component
    {
      
        /// <summary>
        /// Event payload. Cutscene is the list entry matched by name, so it is null when a start
        /// failed because no entry carried that name.
        /// </summary>
        public class CinematicEventArgs : EventArgs
        {
            #region Properties

            public string CinematicName { get; set; }
            public CinematicManagerState CinematicManagerState { get; set; }
            public CutScene Cutscene { get; set; }
            #endregion Properties
            #region Constructors

            public CinematicEventArgs(string cinematicName, CinematicManagerState cinematicManagerState,CutScene cutscene)
            {
                CinematicName = cinematicName;
                CinematicManagerState = cinematicManagerState;
                Cutscene = cutscene;
            }

            #endregion Constructors
        }

        /// <summary>
        /// One list entry, pairing a name and file with a cinematic component that it finds lazily.
        /// Every lookup goes through the first active CinematicManager in the world, so entries
        /// resolve nothing while no manager is active.
        /// </summary>
        [FastAccess]
        public class CutScene
        {
            public CutScene()
            {
            }
         
            /// <summary>
            /// A null ParametersToNotReset becomes an empty set. A null Cutscene is resolved later
            /// by the Cinematic getter.
            /// </summary>
            public CutScene(GameCinematicComponent Cutscene = null, string CutsceneName = "",string CinematicFile ="", HashSet<string> ParametersToNotReset = null)
            {
                _cinematic = Cutscene;
                _cinematicName = CutsceneName;
                _cinematicFile = CinematicFile;
                _parameterToNotReset = (ParametersToNotReset == null) ? new HashSet<string>() : ParametersToNotReset;
            }
            public string CinematicName
            {
                get
                {
                    return _cinematicName;
                }
                set
                {
                    // A null name is ignored. Any other name re-resolves _cinematic from the
                    // manager's dictionary, and a name with no match sets it to null through
                    // TryGetValue. With no active manager, the old cached cinematic is kept under
                    // the new name.
                    if (value != null)
                    {
                        _cinematicName = value;
                        CinematicManager cinematicInstance = Ixtarex.Engine.GameApplication.Instance.World.EnumerateActiveComponents<CinematicManager>().FirstOrDefault();
                        if (cinematicInstance != null)
                        {
                            cinematicInstance.GetAllCinematics().TryGetValue(_cinematicName, out _cinematic);
                        }
                    }
                }
            }

            /// <summary>
            /// Maps each cinematic name found by the manager to itself. It is empty when no manager
            /// is active.
            /// </summary>
            public Dictionary<string,string> CutScene_Values
            {
                get
                {
                    CinematicManager cinematicInstance = Ixtarex.Engine.GameApplication.Instance.World.EnumerateActiveComponents<CinematicManager>().FirstOrDefault();
                    if(cinematicInstance != null)
                    {
                        return cinematicInstance.GetAllCinematics().ToDictionary(t => t.Key, t => t.Key);
                    }
                    return new Dictionary<string, string>();
                }
                
            }

            [FileName("*.tx")]
            public string CinematicFile
            {
                get
                {
                    return _cinematicFile;
                }
                set
                {
                    _cinematicFile = value;
                }
            }

            public GameCinematicComponent Cinematic
            {
                get
                {
                    // The cached component wins. Otherwise it is looked up by name and cached, and
                    // null is returned when there is no manager, no name or no match.
                    if (_cinematic != null)
                    {
                        return _cinematic;
                    }
                    else
                    {
                        CinematicManager cinematicInstance = Ixtarex.Engine.GameApplication.Instance.World.EnumerateActiveComponents<CinematicManager>().FirstOrDefault();
                        if (cinematicInstance != null && _cinematicName!=null)
                        {
                            cinematicInstance.GetAllCinematics().TryGetValue(_cinematicName, out _cinematic);
                            return _cinematic;
                        }
                    }
                    return null;
                }
                set
                {
                    _cinematic = value;
                }
            }
            /// <summary>
            /// Playback span, for example TimeBegin 2 and TimeEnd 10 give 8. PlayCutscene can
            /// overwrite TimeEnd, which changes this value.
            /// </summary>
            public float CinematicLength => Cinematic.TimeEnd - Cinematic.TimeBegin; 
            
            public List<string> ParametersToNotReset {
                get
                {
                    // The getter hands out a new list, so editing the returned list does not
                    // change the stored set. The setter converts to a hash set, dropping duplicate
                    // names.
                    _parameterToNotReset = _parameterToNotReset ?? new HashSet<string>();
                    return _parameterToNotReset.ToList();
                }
                set
                {
                    _parameterToNotReset = value.ToHashSet();
                }
            }


            private GameCinematicComponent _cinematic;
            private string _cinematicName;
            private string _cinematicFile;
            private HashSet<string> _parameterToNotReset;
      
            /// <summary>
            /// When no cinematic resolves, the manager reloads it from CinematicFile before
            /// playing. That reload needs an entry with this name in the manager's CutSceneList.
            /// </summary>
            [Verb]
            public void PlayThisCutScene()
            {
                CinematicManager manager = Ixtarex.Engine.GameApplication.Instance.World.EnumerateActiveComponents<CinematicManager>().FirstOrDefault();
                if (manager != null)
                {
                    if (Cinematic == null)
                    {
                        manager.ReloadCutScene(_cinematicName);
                    }
                    manager.PlayCutscene(_cinematicName);
                }
            }  
        }
        /// <summary>
        /// A snapshot of one animated property taken before a cutscene. RestoreValueAfterCutScene
        /// writes it back.
        /// </summary>
        public class BackupCurrentPropertyValue
        {
            #region Properties

            public GameObject gameobject { get; set; }
            public PropertyReference property { get; set; }
            public object value { get; set; }

            #endregion Properties
            #region Constructors

            public BackupCurrentPropertyValue(GameObject Gameobject, PropertyReference Property, object Value )
            {
                gameobject = Gameobject;
                property = Property;
                value = Value;
            }

            #endregion Constructors
        }
        /// <summary>
        /// Playing blocks new PlayCutscene calls. Skipped is set by StopCurrentCutScene or when a
        /// cinematic stops before its end time, and it lets a new play start like Stop does.
        /// </summary>
        public enum CinematicManagerState
        {
            Stop,
            Skipped,
            Playing,
            Pause
        };
        #region CutSceneMethodsAndProperties 
        /// <summary>
        /// CinematicStart fires after Play succeeds. CinematicStartFailed fires when no cinematic
        /// resolves or a play is already running. CinematicStop fires once the last in-play
        /// cinematic stops.
        /// </summary>
        public event EventHandler<CinematicEventArgs> CinematicStart;
        public event EventHandler<CinematicEventArgs> CinematicStartFailed;
        public event EventHandler<CinematicEventArgs> CinematicStop;
        #region Properties
        /// <summary>
        /// Starts at Stop so the first PlayCutscene call is accepted.
        /// </summary>
        private CinematicManagerState _cinematicManagerCurrentState = CinematicManagerState.Stop;
        private string _currentCinematicPlaying=string.Empty;
        /// <summary>
        /// Names of cinematics started and not yet stopped. OnCinematicStopped ends the cutscene
        /// when this set becomes empty.
        /// </summary>
        private HashSet<string> _cutSceneListInPlaying = new HashSet<string>();

        /// <summary>
        /// Exclusions for the next backup only. "*" skips every track, "Camera.Main" skips the
        /// camera, and any other entry is matched against a track property's FullName.
        /// </summary>
        private HashSet<string> _parameterToNotReset = new HashSet<string>();
        private List<BackupCurrentPropertyValue> _listOfBackupProperties = new List<BackupCurrentPropertyValue>();
        private CameraComponent _backupCamera = null;

        public List<CutScene> CutSceneList
        {
            get
            {
                return _cutSceneList;
            }
            set
            {
                _cutSceneList = value;
            }
        }
        private List<CutScene> _cutSceneList = new List<CutScene>();
        private bool _showFadeOutAtTheEnd = true;
        private bool _applyResetParameterAtTheEnd = true;

        public string CurrentCinematicPlaying
        {
            get => _currentCinematicPlaying;
            set => _currentCinematicPlaying = value;
        }

        /// <summary>
        /// Asks the components themselves, so it can differ from _cinematicManagerCurrentState, for
        /// example for a cinematic started outside PlayCutscene.
        /// </summary>
        public bool IsPlayingCutscene => CutSceneList.Where(c => c.Cinematic?.IsPlaying??false).Count() > 0;
        #endregion Properties
        #region Methods
        /// <summary>
        /// Saves the current value of each track property in the named cutscene's actor groups,
        /// except excluded ones. No track is backed up if the name has no entry or the entry has no
        /// cinematic.
        /// </summary>
        void BackupValuesBeforeCutScene(string cinematicName)
        {
            _listOfBackupProperties.Clear();
            // A null _backupCamera means RestoreValueAfterCutScene leaves the main camera alone.
            _backupCamera = _parameterToNotReset.Contains("Camera.Main") ? null : World.MainCamera;
            if (!_parameterToNotReset.Contains("*"))
            {
                // No track is backed up if no cutscene has this name.
                CutScene cutscene = _cutSceneList.Where(c => c.CinematicName == cinematicName).FirstOrDefault();
                if (cutscene?.Cinematic != null)
                {
                    foreach (Ixtarex.Engine.ActorGroup actorGroup in cutscene.Cinematic.Cinematic.ActorGroups)
                    {
                        foreach (Ixtarex.Engine.Track track in actorGroup.Tracks)
                        {
                            if (!_parameterToNotReset.Contains(track.Property.FullName))
                            {
                                _listOfBackupProperties.Add(new BackupCurrentPropertyValue(actorGroup.GameObject, track.Property, track.Property.GetValue()));
                            }
                        }
                    }
                }
            }
            // Clearing here makes exclusions apply to one play only. PlayCutscene stores the
            // caller's set by reference, so the set the caller passed is extended and then
            // emptied.
            _parameterToNotReset.Clear();
        }

        public bool HasValueToRestore()
        {
            return _listOfBackupProperties.Count > 0;
        }

        /// <summary>
        /// Writes the saved values back in backup order and then empties the list, so a second call
        /// restores nothing. The saved camera, if any, is made main again.
        /// </summary>
        public void RestoreValueAfterCutScene()
        {
            foreach (BackupCurrentPropertyValue prop in _listOfBackupProperties)
            {
                prop.property.SetValue(prop.value);
            }
            _listOfBackupProperties.Clear();
            if (_backupCamera != null)
            {
                _backupCamera.Main = true;
            }
        }
        /// <summary>
        /// Values are backed up before the fade is hidden, while the scene still shows its
        /// pre-cutscene state.
        /// </summary>
        void OnBeforeCutScene(string cutSceneGroup)
        {
            BackupValuesBeforeCutScene(cutSceneGroup);
            Game.Components.Utils.HUDCommandComponent hudCommandComp = World.GetGlobalComponent<Game.Components.Utils.HUDCommandComponent>();
            if (hudCommandComp != null)
            {
                if (hudCommandComp.IsFadeVisible())
                {
                    hudCommandComp.HideFadeScreen(200);
                }
            }
        }

        void OnAfterCutScene()
        {
            // Uses the flag from the most recent PlayCutscene call. When false, the backups stay
            // in the list until the next backup clears them.
            if (_applyResetParameterAtTheEnd)
            {
                RestoreValueAfterCutScene();
            }
            Game.Components.Utils.HUDCommandComponent hudCommandComp = World.GetGlobalComponent<Game.Components.Utils.HUDCommandComponent>();
            if (hudCommandComp != null)
            {
                if (hudCommandComp.IsFadeVisible())
                {
                    hudCommandComp.HideFadeScreen(500);
                }
            }
        }

        /// <summary>
        /// Sets every track's current keyframe to null, so the next play of this cinematic starts
        /// with none set.
        /// </summary>
        private void _resetAllCurrentKeyFrame(GameCinematicComponent cinematicCmpt)
        {
            foreach ( Ixtarex.Engine.ActorGroup actorGrp in cinematicCmpt.Cinematic.ActorGroups)
            {
                foreach ( Ixtarex.Engine.Track track in actorGrp.Tracks)
                {
                    track.CurrentKeyframe = null;
                }
            }
        }

        void OnCinematicStopped(object sender, EventArgs e)
        {
            GameCinematicComponent cinematicSender = sender as GameCinematicComponent;
            // A looping cinematic's stop is ignored unless the state is Skipped. That keeps the
            // handler subscribed and the name in play.
            if (cinematicSender != null && (cinematicSender.Loop == false || _cinematicManagerCurrentState == CinematicManagerState.Skipped) )
            {
                _resetAllCurrentKeyFrame(cinematicSender);
                Game.Components.Utils.HUDCommandComponent hudCommandComp = World.GetGlobalComponent<Game.Components.Utils.HUDCommandComponent>();
                if (hudCommandComp != null && (!hudCommandComp.IsFadeVisible() && _showFadeOutAtTheEnd))
                {
                    hudCommandComp.ShowFadeScreen(0); //instant fade to fit with end of cutscene
                }
                // Play subscribes once per start, so unsubscribing here stops one start from being
                // handled twice.
                cinematicSender.CinematicStop -= OnCinematicStopped;
                _cutSceneListInPlaying.Remove(cinematicSender.Name);

                // Stopping before the owner's end time counts as a skip, whatever the state was.
                if (cinematicSender.Cinematic.Owner.Time < cinematicSender.Cinematic.Owner.TimeEnd)
                {
                    _cinematicManagerCurrentState = _cinematicManagerCurrentState != CinematicManagerState.Skipped ? CinematicManagerState.Skipped : _cinematicManagerCurrentState;
                }
    
                if (_cutSceneListInPlaying.Count == 0)
                {
                    // Skipped is kept so that CinematicStop reports it. Otherwise the state
                    // returns to Stop.
                    _cinematicManagerCurrentState = _cinematicManagerCurrentState == CinematicManagerState.Skipped ? _cinematicManagerCurrentState : CinematicManagerState.Stop; //keep state to skip on Stop event
                    OnAfterCutScene();
                    if (CinematicStop != null)
                    {
                        // The entry is matched by the component's Name, so the payload's Cutscene
                        // is null when the entry name differs from the component name.
                        CutScene cinematic = _cutSceneList.Where(c => c.CinematicName == cinematicSender.Name).FirstOrDefault();
                        CinematicStop?.Invoke(this, new CinematicEventArgs(_currentCinematicPlaying, _cinematicManagerCurrentState, cinematic));
                    }
                }
            }
        }

        /// <summary>
        /// Only checks that an entry with this name exists, not that it has a cinematic.
        /// HasCutSceneToPlay does the same.
        /// </summary>
        public bool FindCutScene(string cinematicName)
        {
            return _cutSceneList.Where(c => c.CinematicName == cinematicName).Any();
        }

        /// <summary>
        /// The name must exist in the list, or FindIndex returns -1 and the indexing throws. Any
        /// existing cinematic object is destroyed before the file is loaded again under the entry's
        /// name.
        /// </summary>
        public void ReloadCutScene(string cinematicName)
        {
            int index = _cutSceneList.FindIndex( c => c.CinematicName == cinematicName);
            if (_cutSceneList[index].Cinematic != null)
            {
                _cutSceneList[index].Cinematic.GameObject.Destroy();
            }
            GameObject cutscene = GameObject.AddGameObjectFromFile(_cutSceneList[index].CinematicFile, _cutSceneList[index].CinematicName ?? "");
            _cutSceneList[index].Cinematic = cutscene.GetComponent<GameCinematicComponent>();
        }

        public Dictionary<string, GameCinematicComponent> GetAllCinematics()
        {
            // Get All Cinematics
            Dictionary<string, GameCinematicComponent> cinematics = new Dictionary<string, GameCinematicComponent>();
            // Keys are component names, so two cinematics with the same Name make ToDictionary
            // throw. The result is null if FindComponents returns null.
            cinematics = GameObject.FindComponents<GameCinematicComponent>(GameExt.FindDirection.Leaf)?.ToDictionary(c => c.Name);
            return cinematics;
        }

        /// <summary>
        /// Points every actor group whose object path equals oldPath at newOne. String.Replace
        /// changes every occurrence of the old path inside each PropertyPath, not only a leading
        /// one. A null newOne leaves the groups unchanged.
        /// </summary>
        public void ReplaceOldPath(string oldPath,GameObject newOne)
        {
            // Get All Cinematics
            IEnumerable<GameCinematicComponent> cinematicsComps = GameObject.FindComponents<GameCinematicComponent>(GameExt.FindDirection.Leaf);
            foreach (GameCinematicComponent cinematic in cinematicsComps)
            {
                foreach (Ixtarex.Engine.ActorGroup actorGrp in cinematic.Cinematic.ActorGroups)
                {
                    if (actorGrp.GameObject.Path == oldPath)
                    {
                        if(newOne != null)
                        {
                            actorGrp.GameObject = newOne;
                            foreach (Ixtarex.Engine.Track track in actorGrp.Tracks)
                            {
                                track.PropertyPath = track.PropertyPath.Replace(actorGrp.GameObjectPath, newOne.Path);
                            }
                            // This must come after the track loop, which still reads the old
                            // GameObjectPath to know what to replace.
                            actorGrp.GameObjectPath = newOne.Path;
                        }                        
                    }
                }
                cinematic.Cinematic = cinematic.Cinematic; //force re checksum
            }
        }
        /// <summary>
        /// Same retargeting as ReplaceOldPath, but it matches groups against old.Path, which must
        /// not be null.
        /// </summary>
        public void ReplacePlaceHolder(GameObject old, GameObject newOne)
        {
            // Get All Cinematics
            IEnumerable<GameCinematicComponent> cinematicsComps = GameObject.FindComponents<GameCinematicComponent>(GameExt.FindDirection.Leaf);
            foreach (GameCinematicComponent cinematic in cinematicsComps)
            {
                foreach (Ixtarex.Engine.ActorGroup actorGrp in cinematic.Cinematic.ActorGroups)
                {
                    if (actorGrp.GameObject.Path == old.Path)
                    {
                        if (newOne != null)
                        {
                            actorGrp.GameObject = newOne;
                            foreach (Ixtarex.Engine.Track track in actorGrp.Tracks)
                            {
                                track.PropertyPath = track.PropertyPath.Replace(actorGrp.GameObjectPath, newOne.Path);
                            }
                            actorGrp.GameObjectPath = newOne.Path;
                        }
                    }
                }
                cinematic.Cinematic = cinematic.Cinematic; //force re checksum
            }
        }
        /// <summary>
        /// Returns the first entry with this name, or null.
        /// </summary>
        public CutScene GetCutScene(string cinematicName)
        {
            return CutSceneList.Where(c => c.CinematicName == cinematicName).FirstOrDefault();
        }

        /// <summary>
        /// A non-negative cutsceneDuration overwrites the component's TimeEnd, and the new value
        /// persists for later plays. If a play is already running, nothing new starts: the else
        /// branch runs OnAfterCutScene and raises CinematicStartFailed with state Playing.
        /// </summary>
        public void PlayCutscene(string cinematicName, HashSet<string> parameterToNotReset = null, bool showFadeOutAtTheEnd = true, bool applyResetParameterAtTheEnd = true, float cutsceneDuration = -1)
        {
            CutScene cutscene = _cutSceneList.Where(c => c.CinematicName == cinematicName).FirstOrDefault();
            if (_cinematicManagerCurrentState.Equals(CinematicManagerState.Stop) || _cinematicManagerCurrentState.Equals(CinematicManagerState.Skipped))
            {
                _showFadeOutAtTheEnd = showFadeOutAtTheEnd;
                _applyResetParameterAtTheEnd = applyResetParameterAtTheEnd;
                // A null argument keeps the field's current set, which the last backup emptied.
                _parameterToNotReset = (parameterToNotReset != null) ? parameterToNotReset : _parameterToNotReset;
                _currentCinematicPlaying = cinematicName;
                if (cutscene != null && cutscene.ParametersToNotReset.Any())
                {
                    // The entry's own exclusions are added to the caller's set for this play.
                    _parameterToNotReset.UnionWith(cutscene.ParametersToNotReset);
                }

                // The backup runs before the cinematic is checked, so a failed start keeps its
                // backups and HasValueToRestore can return true.
                OnBeforeCutScene(cinematicName);
                // FindCutScene only checks the list entry exists, so a listed cutscene whose
                // Cinematic is still null also fails here before reaching Play below.
                if (cutscene?.Cinematic == null)
                {
                    bool find = FindCutScene(cinematicName);
                    if (!find || cutscene.Cinematic == null)
                    {
                        
                        // Returning here skips the later block, so the failure is raised once,
                        // with the state still Stop or Skipped.
                        CinematicStartFailed?.Invoke(this, new CinematicEventArgs(_currentCinematicPlaying, _cinematicManagerCurrentState, cutscene));
                        
                        return;
                    }
                }
                _cinematicManagerCurrentState = CinematicManagerState.Playing;
                if (cutsceneDuration >= 0f) cutscene.Cinematic.TimeEnd = cutsceneDuration;
                cutscene.Cinematic.Play();
                // Subscribed per start and removed in OnCinematicStopped.
                cutscene.Cinematic.CinematicStop += OnCinematicStopped;
                _cutSceneListInPlaying.Add(cutscene.Cinematic.Name);
            }
            
            // After a successful start this is Playing. It is also Playing when the call arrived
            // during a running cutscene, which did not start anything.
            if (_cinematicManagerCurrentState == CinematicManagerState.Playing)
            {
                if (CinematicStart != null)
                {
                    CinematicStart?.Invoke(this, new CinematicEventArgs(_currentCinematicPlaying, _cinematicManagerCurrentState,cutscene));
                }
            }
            else
            {
                OnAfterCutScene();
                if (CinematicStartFailed != null)
                {
                    CinematicStartFailed?.Invoke(this, new CinematicEventArgs(_currentCinematicPlaying, _cinematicManagerCurrentState, cutscene));
                }
            }
        }

        /// <summary>
        /// Has effect only while Playing. The state is set to Skipped before Stop, so
        /// OnCinematicStopped finishes even a looping cinematic and reports Skipped. Nothing stops
        /// if the current name has no entry with a cinematic.
        /// </summary>
        [Verb]
        public void StopCurrentCutScene()
        {
            if (_cinematicManagerCurrentState.Equals(CinematicManagerState.Playing))
            {
                _cinematicManagerCurrentState = CinematicManagerState.Skipped;
                CutScene cutscene = _cutSceneList.Where(c => c.CinematicName == _currentCinematicPlaying).FirstOrDefault();
                cutscene.Cinematic?.Stop(false);
            }
        }

        public bool HasCutSceneToPlay(string cinematicName)
        {
            return _cutSceneList.Where(c => c.CinematicName == cinematicName).Any();
        }
        #endregion Methods
        #endregion CutSceneMethodsAndProperties

        /// <summary>
        /// When nothing is Playing, this call does nothing.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();
            //stop current cutscene(like of reloading the app that lost the common activity
            StopCurrentCutScene();
        }
    }
}
