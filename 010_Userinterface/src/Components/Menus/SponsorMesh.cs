/*
 * Shows a sponsor texture on a mesh material and swaps it as racing events start and end. Textures
 * are loaded once per SponsorTextureId into a static dictionary shared by all instances. Each
 * TextureHandler records which components use its texture, and the texture is disposed when the
 * last one detaches. OnActivate applies the current or default sponsor and subscribes to the event
 * manager's state changes, either at once or when the manager loads. OnDeactivate detaches and
 * unsubscribes. A static semaphore serialises changes to the shared dictionary, but each waiter
 * gives up after 500 ms and carries on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.Data.MiniGameEvents.Extensions;
using Game.Data.SemEvents;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.Threading;

namespace UserInterface.Components.Menus
{
    public class SponsorMesh : Ixtarex.Engine.Component
    {
        //this allows us to switch between multiple sponsors materials/textures at each turn
        //we will have a dictionary to get the material for the appropriate slot
        private static Dictionary<SponsorData.SponsorTextureId, TextureHandler> s_textures = new Dictionary<SponsorData.SponsorTextureId, TextureHandler>();

        private static SemaphoreSlim mutex = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Pairs a loaded texture with the distinct components currently using it.
        /// </summary>
        public class TextureHandler
        {
            public Texture Texture;
            public String HandlerId;
            List<object> _handles = new List<object>();

            public TextureHandler(Texture t, string id)
            {
                Texture = t;
                HandlerId = id;
            }

            /// <summary>
            /// Adding the same owner twice counts once, so repeated applies by one component do not
            /// inflate the list; returning this allows chaining at creation.
            /// </summary>
            public TextureHandler AddHandler(object o)
            {
                if (!_handles.Contains(o))
                {
                    _handles.Add(o);
                }

                return this;
            }

            /// <summary>
            /// Returns true once no owners remain, which tells the caller to dispose the texture
            /// and drop the dictionary entry.
            /// </summary>
            public bool RemoveHandler(object o)
            {
                if (_handles.Contains(o))
                {
                    _handles.Remove(o);
                }

                return (_handles.Count <= 0);
            }

            /// <summary>
            /// Disposes the texture whatever owners remain; used when the sponsor file for a slot
            /// changes.
            /// </summary>
            public void CLear()
            {
                _handles.Clear();
                Texture.Dispose();
            }
        }



        [Browsable(true)]
        public MaterialComponent MeshMaterial
        {
            get;
            set;
        }


        [Browsable(true)]
        public String ParameterName { get; set; } = "DiffuseSampler";

        /// <summary>
        /// Used both as the dictionary key and as the slot passed to GetTexturePath, so instances
        /// with the same id share one texture.
        /// </summary>
        [Browsable(true)]
        public SponsorData.SponsorTextureId sponsorTextureId { get; set; } = SponsorData.SponsorTextureId.None;


        public override void OnActivate()
        {
            base.OnActivate();
            // If the manager is not loaded yet, the mini-game's sponsor is applied now, and the
            // active event's sponsor is applied again once the manager loads.
            var eventManager = Game.Components.Gameplay.Buildings.Events.EventManagerComponent.SafeLoader.Client;
            if (eventManager == null)
            {
                Applytexture(World.CurrentMiniGameComponent()?.Data?.Sponsor);
                Game.Components.Gameplay.Buildings.Events.EventManagerComponent.SafeLoader.OnClientLoad(evtMgr =>
                {
                    Applytexture((evtMgr.ActiveEvent as Game.Components.Gameplay.MiniGames.Events.FaceOff.RacingEventComponent)?.Event.Sponsor);
                    evtMgr.OnStateChanged += OnEventStateChange;
                });
            }
            else
            {
                Applytexture((eventManager.ActiveEvent as Game.Components.Gameplay.MiniGames.Events.FaceOff.RacingEventComponent)?.Event.Sponsor);
                eventManager.OnStateChanged += OnEventStateChange;
            }
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            bool entered = mutex.Wait(500);
            try
            {
                UnMapMaterial();
            }
            finally
            {
                if (entered) mutex.Release();
            }
            // Unsubscribes only if a manager instance can be found for this component.
            if (Game.Components.Gameplay.Buildings.Events.EventManagerComponent.SafeLoader.GetInst(this) is var mgr && mgr != null)
            {
                mgr.OnStateChanged -= OnEventStateChange;
            }
        }

        private void OnEventStateChange(Game.Components.Gameplay.Buildings.Events.EventManagerComponent mgr, Game.Components.Gameplay.MiniGames.Events.EventComponent ev, Game.Components.Gameplay.MiniGames.Events.EventComponent.EEventState oldState)
        {
            // Only an event in the InProgress state contributes its sponsor; any other state
            // passes null, which Applytexture turns into SponsorData.Default.
            Applytexture(ev != null && ev.State == Game.Components.Gameplay.MiniGames.Events.EventComponent.EEventState.InProgress ? (mgr?.ActiveEvent as Game.Components.Gameplay.MiniGames.Events.FaceOff.RacingEventComponent)?.Event.Sponsor : null);
        }

        [Verb("Refresh")]
        public void Refresh() => Applytexture((Game.Components.Gameplay.Buildings.Events.EventManagerComponent.SafeLoader.GetInst(this)?.ActiveEvent as Game.Components.Gameplay.MiniGames.Events.FaceOff.RacingEventComponent)?.Event.Sponsor);

        private void Applytexture(SponsorData evt = null)
        {
            // After 500 ms the code continues even without the semaphore, and releases it only if
            // it was taken.
            bool entered = mutex.Wait(500);
            // The following null check still covers a null Default.
            evt = evt ?? SponsorData.Default;
            if (evt != null)
            {
                if (s_textures.Keys.Contains(sponsorTextureId))
                {
                    // The shared entry is dropped for every instance only when the cached file
                    // differs and the new file exists. For example, cached "a" with a new existing
                    // "b" clears and reloads; if "b" is missing, the old texture stays and this
                    // component joins it.
                    if (s_textures[sponsorTextureId].Texture.SourceFileName != evt.GetTexturePath(sponsorTextureId) && TalrolinStream.Exists(evt.GetTexturePath(sponsorTextureId))) //if its the same texture, we dont need to do anything
                    {
                        UnMapAllMaterial();
                    }
                }
                ApplytextureInternal(ref evt);
            }
            if (entered) mutex.Release();
        }



        /// <summary>
        /// Needs MeshMaterial. It reuses the cached texture or loads one from file; if the file is
        /// missing or loading yields null, no entry exists and MapMaterial does nothing.
        /// </summary>
        private void ApplytextureInternal(ref SponsorData evt)
        {
            if (MeshMaterial != null)
            {
                Texture tex;

                string path = evt.GetTexturePath(sponsorTextureId);

                if (s_textures.Keys.Contains(sponsorTextureId))
                {
                    //we dont need to create other instance
                    var handl = s_textures[sponsorTextureId];
                    handl.AddHandler(this);
                    tex = handl.Texture;
                }
                else
                {
                    if (TalrolinStream.Exists(path))
                    {
                        tex = Texture.FromFile(path, Texture.CreateOptions.Default);

                        if (tex != null)
                        {
                            //if its the first time we assin the texture we keep track of it
                            s_textures.Add(sponsorTextureId, new TextureHandler(tex, path).AddHandler(this));
                        }
                    }
                }


                MapMaterial();
            }
        }

        /// <summary>
        /// Removes this component as an owner only when it has a material; the last owner disposes
        /// the texture and removes the entry.
        /// </summary>
        private void UnMapMaterial()
        {
            if ((MeshMaterial?.Material != null) && s_textures.Keys.Contains(sponsorTextureId))
            {
                var handl = s_textures[sponsorTextureId];
                if (handl.RemoveHandler(this))
                {
                    handl.Texture.Dispose();
                    s_textures.Remove(sponsorTextureId);
                }
            }
        }


        /// <summary>
        /// Drops the entry for all owners at once, regardless of who still uses it.
        /// </summary>
        private void UnMapAllMaterial()
        {
            if (s_textures.Keys.Contains(sponsorTextureId))
            {
                s_textures[sponsorTextureId].CLear();
                s_textures.Remove(sponsorTextureId);
            }
        }

        private void MapMaterial()
        {
            if ((MeshMaterial?.Material != null) && s_textures.Keys.Contains(sponsorTextureId))
            {
                TextureHandler handl = s_textures[sponsorTextureId];
                // An empty ParameterName is reset to the default sampler name before use.
                if (String.IsNullOrEmpty(ParameterName)) ParameterName = "DiffuseSampler";

                // The material parameter is set to the texture's Name, not the texture object.
                MeshMaterial.SetPropertyValue(ParameterName, handl.Texture.Name);
            }
        }
    }
}
