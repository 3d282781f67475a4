/*
 * Acts as the root of a group of sprite components. It keeps the list of SpriteBaseComponents
 * registered with it and queues itself with SpriteAdvancedManager for rebuilding whenever that
 * list changes. It is registered for DAG rendering only while at least one of those sprites uses
 * the AlphaBlend layer, and it re-checks this on registration changes and on activation. Moves and
 * resizes, including those raised by an attached building, are queued in the manager and passed on
 * to every child. Changing CameraDistanceLayer shifts the object along the camera's rotated Front
 * axis by the difference between the layer values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Components.Gameplay.Buildings.Generic;

namespace Game.Components.Graphics._2D
{
#pragma warning disable CS0219 // Variable is assigned but its value is never used
    [KeepInHeadlessMode(false)]
    public class RootSpriteController : SpriteRenderableComponent, IFastAccess
    {
#region Member Declarations

        /// <summary>
        /// The numeric values are distances used directly by OnLayerChanged, so changing them
        /// changes how far objects move.
        /// </summary>
        public enum CameraDistanceLayers
        {
            Default = 0,
            Selected =  8
        }


        CameraDistanceLayers _camlayer = CameraDistanceLayers.Default;

        public List<SpriteBaseComponent> SpriteListCache = new List<SpriteBaseComponent>();
        #endregion
        /// <summary>
        /// Only AlwaysOnTop maps to Selected. FromRenderLayer throws KeyNotFoundException for any
        /// layer missing from this table.
        /// </summary>
        private static Dictionary<SpriteBaseComponent.SpriteRenderLayer, RootSpriteController.CameraDistanceLayers> mapping = new Dictionary<SpriteBaseComponent.SpriteRenderLayer, CameraDistanceLayers>()
        {
            { SpriteBaseComponent.SpriteRenderLayer.AlwaysOnTop, CameraDistanceLayers.Selected },
            { SpriteBaseComponent.SpriteRenderLayer.Base, CameraDistanceLayers.Default },
            { SpriteBaseComponent.SpriteRenderLayer.AlphaBlend, CameraDistanceLayers.Default },
            { SpriteBaseComponent.SpriteRenderLayer.AlphaTest, CameraDistanceLayers.Default },
            { SpriteBaseComponent.SpriteRenderLayer.AlphaTest_No_Bend, CameraDistanceLayers.Default },
        };

        public static RootSpriteController.CameraDistanceLayers FromRenderLayer(SpriteBaseComponent.SpriteRenderLayer layer)
        {
            return mapping[layer];
        }


        [System.ComponentModel.Browsable(true)]
        public CameraDistanceLayers CameraDistanceLayer
        {
            get
            {
                return _camlayer;
            }
            set
            {
                // Runs before the field is updated, while _camlayer still holds the old layer.
                OnLayerChanged(_camlayer, value);


                _camlayer = value;
            }
        }

        /// <summary>
        /// For example, Default to Selected gives dir = rotated Front × 8, and the position moves 8
        /// units against it. Going back reverses the move exactly. Equal layers return early
        /// without moving.
        /// </summary>
        protected void OnLayerChanged(CameraDistanceLayers oldLayer, CameraDistanceLayers newLayer)
        {
            if (oldLayer == newLayer)
            {
                return;
            }

            var trot = World.MainCamera.GameObject.WorldRotation;
            Vector3 vec3 = Vector3.Front;
            vec3 = trot * vec3;

            Vector3 dir = vec3 * (-(int)oldLayer + (int)newLayer);

            GameObject.WorldPosition -= dir;

            // Passes the new position on to the manager and all child sprites.
            OnMoveAndOrResizeInternal();

        }

        //WARNING : As the render will process all data queued in one pass, this should always be called when un/register is called
        public void RegisterSpriteBase(SpriteBaseComponent sbc)
        {
            // Duplicates are ignored. The registration is updated after the add, so an AlphaBlend
            // child registers the root for DAG rendering straight away.
            if (!SpriteListCache.Contains(sbc))
            {
                SpriteListCache.Add(sbc);
            }

            UpdateRegistrationForRendering(false, false);
            MarkCacheDirty();
        }

        public void UnregisterSpriteBase(SpriteBaseComponent sbc)
        {
            // This runs before the removal, so the sprite being removed still counts in the layer
            // check.
            UpdateRegistrationForRendering(false, false);
            SpriteListCache.Remove(sbc);
            MarkCacheDirty();
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RootSpriteControllerCache = this;

            SpriteAdvancedManager.GetInstance();

            // Forcing both flags drops any earlier DAG registration and re-evaluates, even if
            // Active is not yet true.
            UpdateRegistrationForRendering(true, true);
        }
        public override void OnDeactivate()
        {
            base.OnDeactivate();
            // Without forceRegister, the re-check is skipped unless the component still reports
            // Active.
            UpdateRegistrationForRendering(true, false);
        }

        /// <summary>
        /// Every layer other than AlphaBlend counts as opaque. An empty list leaves both false.
        /// </summary>
        private void HasRenderLayer(ref bool opaque, ref bool alpha)
        {
            opaque = false;
            alpha = false;
            for (int i = 0, count = SpriteListCache.Count; i < count; ++i)
            {
                SpriteBaseComponent sbase = SpriteListCache[i];

                if (sbase.RenderLayer == SpriteBaseComponent.SpriteRenderLayer.AlphaBlend)
                {
                    alpha = true;
                }
                else
                {
                    opaque = true;
                }
            }
        }
        /// <summary>
        /// GraphAccessId of -1 is read as "not registered". The method registers when an alpha
        /// child exists and the root is unregistered, and unregisters when none remains. It does
        /// nothing when no manager instance exists.
        /// </summary>
        public void UpdateRegistrationForRendering(bool forceUnregisterFirst, bool forceRegister)
        {
            bool opaque = false;
            bool alpha = false;
            SpriteAdvancedManager sam = SpriteAdvancedManager.GetInstance(); if (sam == null) return;


            if (forceUnregisterFirst)
            {
                sam.UnregisterForDagRendering(this);
            }

            if (Active || forceRegister)
            {
                HasRenderLayer(ref opaque, ref alpha);

                if (alpha && GraphAccessId == -1)
                {
                    sam.RegisterForDagRendering(this);
                }
                else if (!alpha && GraphAccessId > -1)
                {
                    sam.UnregisterForDagRendering(this);
                }
            }
        }
        /// <summary>
        /// Sorts children ascending by LayerPriorityDeterminedByPosY. Math.Sign reduces the float
        /// difference to -1, 0 or 1, so equal priorities compare as 0 and their order is not
        /// guaranteed.
        /// </summary>
        public void UpdateSpriteBaseList()
        {
            if (SpriteListCache.Count() > 1)
            {
                SpriteListCache.Sort((a, b) =>
                {
                    GameObject oa = a.GameObject;
                    GameObject ob = b.GameObject;

                    float futureLayerPriorityA = a.LayerPriorityDeterminedByPosY;
                    float futureLayerPriorityB = b.LayerPriorityDeterminedByPosY;
                    return Math.Sign(futureLayerPriorityA - futureLayerPriorityB);
                });
            }
        }
        /// <summary>
        /// The base update runs first, then the root is queued in the manager, then each child
        /// recomputes itself.
        /// </summary>
        public override void OnMoveAndOrResizeInternal()
        {
            base.OnMoveAndOrResizeInternal();

            SpriteAdvancedManager sam = SpriteAdvancedManager.GetInstance();

            sam.AddToSpriteRenderableUpdatePositionList(this);
            for (int i = 0, count = SpriteListCache.Count; i < count; ++i)
            {
                SpriteBaseComponent sbase = SpriteListCache[i];
                sbase.OnMoveAndOrResizeInternal();
            }
        }

        /// <summary>
        /// Handlers are detached from the previous building before base replaces it and attached to
        /// the new one, so no building keeps notifying this controller twice. A null value only
        /// detaches.
        /// </summary>
        public override void SetBuildingComponentCache (BuildingComponent value)
        {
            if (BuildingComponentCache != null)
            {
                BuildingComponentCache.OnMoved -= OnMoveAndOrResize;
                BuildingComponentCache.OnMoving -= OnMoveAndOrResize;
                BuildingComponentCache.OnRotated -= OnMoveAndOrResize;
                BuildingComponentCache.OnVariantChanged -= OnMoveAndOrResize;
            }

            base.SetBuildingComponentCache(value);

            if (BuildingComponentCache != null)
            {
                BuildingComponentCache.OnMoved += OnMoveAndOrResize;
                BuildingComponentCache.OnMoving += OnMoveAndOrResize;
                BuildingComponentCache.OnRotated += OnMoveAndOrResize;
                BuildingComponentCache.OnVariantChanged += OnMoveAndOrResize;
            }
        }

        public void MarkCacheDirty()
        {
            var sam = SpriteAdvancedManager.GetInstance();
            if (sam == null) return;
            sam.AddToRootSpriteControllerUpdateList(this);

        }

        /// <summary>
        /// Sets one manager-wide flag instead of queuing each controller.
        /// </summary>
        public static void MarkAllCacheDirty()
        {
            var sam = SpriteAdvancedManager.GetInstance();
            if (sam == null) return;
            sam.m_bRootSpriteControllerSetDirty = true;

        }

        /// <summary>
        /// Token 2 writes the field without moving anything. Token 3 goes through the setter and
        /// moves the object.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); return; }
            switch (token)
            {
                case 1: SpriteListCache = (List<SpriteBaseComponent>)value; break;
                case 2: _camlayer = (CameraDistanceLayers)value; break;
                case 3: CameraDistanceLayer = (CameraDistanceLayers)value; break;
                default: throw new FastAccessException(token);
            }
        }

        object IFastAccess.GetFastValue(int token,int level)
        {
            if (level != 0) return base.GetFastValueAtLevel(token, level - 1);
            switch (token)
            {
                case 1: return SpriteListCache;
                case 2: return _camlayer;
                case 3: return CameraDistanceLayer;
                default: throw new FastAccessException(token);
            }
        }

        static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(FastTokenKey fastTokenKey,int level)
        {
            // Tokens 1 to 3 carry the level in bits 24 and up. Unknown keys go to
            // SpriteRenderableComponent with level + 1.
            if (__FastAccessMap == null)
                __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(3)
                {
                    [new FastTokenKey("[Game.dll]Game.Components.Graphics._2D.RootSpriteController", "SpriteListCache")] = 1,
                    [new FastTokenKey("[Game.dll]Game.Components.Graphics._2D.RootSpriteController", "_camlayer")] = 2,
                    [new FastTokenKey("[Game.dll]Game.Components.Graphics._2D.RootSpriteController", "CameraDistanceLayer")] = 3,
                };
            int token;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = SpriteRenderableComponent.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else token |= level << 24;
            return token;
        }
    }
#pragma warning restore CS0219 // Variable is assigned but its value is never used

}
