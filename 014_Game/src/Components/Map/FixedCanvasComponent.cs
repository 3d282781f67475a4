/*
 * Stores one area's ground tile layers as a ushort array under an area id, so they can be kept on
 * the level and copied to and from a GroundComponent.Canvas. Get picks the component for a
 * canvas's area id, claiming one whose id is still 0 if none matches yet. Save and Load then copy
 * tile data between that canvas and this component. In the editor, OnStop stashes the layer data
 * in a static table keyed by id, and OnEditorUpdate restores it once the world is stopped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Templates;
using static Game.Utils.Extensions.GameExt;
using static Ixtarex.Templates.TName;

namespace Game.Components.Map
{
    [Component(@"Level/")]
    public class FixedCanvasComponent : Ixtarex.Engine.Component
    {
        /// <summary>
        /// Shared by every instance; each entry holds one area's layers and is removed once it has
        /// been restored.
        /// </summary>
        private static Dictionary<int, ushort[]> _s_backups = new Dictionary<int, ushort[]>();
        
        private UInt16[] _layerInfo;

        private Boolean UseBackup => MainLoop.IsEditor && GameObject.Parent != null;
        private Boolean UseSave => MainLoop.IsEditor && World.PlayMode == PlayMode.Playing;

        [Browsable(false)]
        public List<UInt16> __Layers
        {
            get => _layerInfo?.ToList();
            set => _layerInfo = value?.ToArray();
        }

        [Browsable(false)]
        public Int32 __Id { get; set; }

        [Browsable(true)]
        public String Info => $"{__Id:X8} : {_layerInfo?.Length ?? 0} tiles";

        private static IEnumerable<FixedCanvasComponent> _GetComponents(World w) => w.Root.FindComponents<FixedCanvasComponent>();

        internal static FixedCanvasComponent Get(GroundComponent.Canvas canvas)
        {
            if (canvas?.Owner?.World != null)
            {
                var components = _GetComponents(canvas.Owner.World);

                // Prefers the component already bound to this area id, otherwise claims the first
                // one whose id is still 0; the id and name are then set and __Id is marked as a
                // template override.
                var component = components.FirstOrDefault(c => c.__Id == canvas.areaId) ?? // cached
                                components.FirstOrDefault(c => c.__Id == 0); // not defined
                if (component != null)
                {
                    component.__Id = canvas.areaId;
                    component.SetName($"{component.__Id:X8}");
                    component.SetTemplateOverride(PropertyName(nameof(__Id)), true);

                    return component;
                }
            }

            return null;
        }

        internal void Save(GroundComponent.Canvas canvas)
        {
            // Writes only in the editor during play mode, and marks __Layers as a template
            // override after copying.
            if (canvas != null && UseSave)
            {
                canvas.CopyTileDataTo(ref _layerInfo);
                SetTemplateOverride(PropertyName(nameof(__Layers)), true);
            }
        }

        internal void Load(GroundComponent.Canvas canvas)
        {
            if (canvas != null && _layerInfo is { } layerInfo)
            {
                canvas.CopyTileDataFrom(layerInfo);
            }
        }

        private void _SaveBackup()
        {
            // Backups are only taken in the editor for components with a parent and with layer
            // data present.
            if (UseBackup && _layerInfo is { } layerInfo)
            {
                ushort[] data = null;
                GroundComponent.Canvas.CopyTileDataTo(layerInfo, ref data);
                _s_backups[__Id] = data;
            }
        }

        private void _LoadBackup()
        {
            if (UseBackup && _s_backups.TryGetValue(__Id, out var data))
            {
                // Restores the stashed layers, marks __Layers as overridden and removes the entry
                // so it is applied only once.
                GroundComponent.Canvas.CopyTileDataTo(data, ref _layerInfo);
                SetTemplateOverride(PropertyName(nameof(__Layers)), true);
                _s_backups.Remove(__Id);
            }
        }

        public override void OnStop()
        {
            _SaveBackup();

            base.OnStop();
        }

        public override void OnEditorUpdate()
        {
            base.OnEditorUpdate();

            // Restore runs only while the world is stopped; with no stored entry for __Id nothing
            // changes.
            if (World.PlayMode == PlayMode.Stopped)
            {
                _LoadBackup();
            }
        }
    }
}
