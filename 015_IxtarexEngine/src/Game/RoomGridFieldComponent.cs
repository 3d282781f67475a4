/*
 * A byte grid in which each cell value is a position in RoomDefinitions. That position picks the
 * room definition for that tile. The constructor puts two unsaved built-in definitions at
 * positions 0 and 1. OnCreate then appends the matching definitions found in the world. World X/Z
 * positions map to cells by flooring over TileSize. GetTilesInfos walks the tile centres within a
 * radius and looks each one up the same way. The editor members expose the list positions as
 * editable values, with names and colors taken from the definitions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

using Aspects = Ixtarex.Aspects;
using Jsonal = Ixtarex.Util.Json;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;


namespace Game
{
    [Component("Scripting/Room Grid Field", false)]
    [FastAccess]
    public class RoomGridFieldComponent : GridFieldComponent<byte>
    {
        protected RoomDefinitionComponent NearestDefinition { get; private set; }
        protected RoomDefinitionComponent InterpolateDefinition { get; private set; }

        protected List<RoomDefinitionComponent> RoomDefinitions { get; private set; }

        /// <summary>
        /// OnCreate compares each component's exact runtime type with this value, so subclasses of
        /// RoomDefinitionComponent are not gathered unless a derived field overrides it.
        /// </summary>
        public virtual Type definitionType
        {
            get { return typeof(RoomDefinitionComponent); }
        }

        public RoomGridFieldComponent() : base()
        {
            // Both built-ins live on this field's own GameObject and have CanSave false. They sit
            // at positions 0 and 1, so a cell value of 0 means Nearest and 1 means Interpolate.
            NearestDefinition = GameObject.AddComponent<RoomDefinitionComponent>();
            NearestDefinition.Name = "Nearest";
            NearestDefinition.Color = Color.Black;
            NearestDefinition.CanSave = false;

            InterpolateDefinition = GameObject.AddComponent<RoomDefinitionComponent>();
            InterpolateDefinition.Name = "Interpolate";
            InterpolateDefinition.Color = Color.Yellow;
            InterpolateDefinition.CanSave = false;

            RoomDefinitions = new List<RoomDefinitionComponent>();
            RoomDefinitions.Add(NearestDefinition);
            RoomDefinitions.Add(InterpolateDefinition);

            // Seeds cell (0,0) with 1, the Interpolate entry, and sets each cell to 0.5 world
            // units wide.
            this.Field[0, 0] = 1;
            TileSize = 0.5f;
        }

        public override void OnStart()
        {
            base.OnStart();
        }


        protected override void OnCreate()
        {
            // Drops the two built-ins so they are not added a second time after positions 0 and 1.
            // This runs before base.OnCreate and RefreshClasses, so both see the full list.
            RoomDefinitions.AddRange(World.Root.AllComponents.Where(x => x.GetType() == definitionType).Cast<RoomDefinitionComponent>().Where(x => x != NearestDefinition && x != InterpolateDefinition));
            base.OnCreate();
            RefreshClasses();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        private void Component_Changed(object sender, EventArgs e)
        {
            RefreshClasses();
        }

        private void RefreshClasses( IEnumerable<string> newClasses = null )
        {
            OnRefreshClasses();
        }


        public override void OnUpdate()
        {
            base.OnUpdate();
        }

        protected RoomDefinitionComponent GetDefinitionComponent(Vector3 position)
        {
            return GetDefinitionComponent(new Vector2(position.X, position.Z));
        }

        /// <summary>
        /// Floor, not a cast, so negative coordinates round down. With TileSize 0.5, (1.3, -0.2)
        /// gives cell [2, -1]. The cell's byte is used directly as a list position.
        /// </summary>
        protected RoomDefinitionComponent GetDefinitionComponent( Vector2 position )
        {
            return RoomDefinitions[Field[(int)System.Math.Floor(position.X / TileSize), (int)System.Math.Floor(position.Y / TileSize)]];
        }

        public struct TileInfo
        {
            public float DistanceSq { get; set; }
            public RoomDefinitionComponent DefinitionComponent { get; set; }
        }

        protected IEnumerable<TileInfo> GetTilesInfos(Vector3 position, float radius)
        {
            // These are the world coordinates of the field's first cell, used to snap begin and
            // end to tile edges.
            float start_x = Field.Bounds.MinX * TileSize;
            float start_y = Field.Bounds.MinY * TileSize;

            // Example with start 0, TileSize 0.5, X 1.3, radius 0.4: begin is 0.9 - 0.4 = 0.5, and
            // end is 1.7 + 0.5 - 0.2 = 2.0. Columns centred at 0.75, 1.25 and 1.75 are visited.
            Vector2 begin = new Vector2(position.X - radius - (position.X - radius - start_x) % TileSize,
                                        position.Z - radius - (position.Z - radius - start_y) % TileSize);
            
            Vector2 end = new Vector2(position.X + radius + TileSize - (position.X + radius - start_x) % TileSize,
                                      position.Z + radius + TileSize - (position.Z + radius - start_y) % TileSize);

            Vector2 size = (end - begin) / TileSize;

            float radiusSq = radius * radius;

            Vector2 current = begin;
            // Each step tests a tile centre, half a tile in from the edge. Y restarts at begin for
            // every column.
            for (current.X += TileSize / 2f; current.X < end.X; current.X += TileSize)
            {
                for (current.Y = begin.Y + TileSize / 2f; current.Y < end.Y; current.Y += TileSize)
                {
                    var size_x = position.X - current.X;
                    var size_y = position.Z - current.Y;
                    float distSq = size_x * size_x + size_y * size_y;
                    // The comparison is strict, so a centre exactly at the radius is skipped.
                    // Results are yielded lazily, tile by tile.
                    if (distSq < radiusSq)
                    {
                        yield return new TileInfo { DistanceSq = distSq, DefinitionComponent = GetDefinitionComponent(current) };
                    }
                }
            }
        }


#region Editor

        /// <summary>
        /// Editable values are simply the positions 0 to Count-1 of RoomDefinitions.
        /// </summary>
        public override byte[] Editables
        {
            //value(inside this class) = index(in the RoomDefinitions list)
            get { 
                byte[] list = new byte[RoomDefinitions.Count];
                for (byte i = 0; i < RoomDefinitions.Count; i++)
                {
                    list[i] = i;
                }
                return list;
            }
        }

        public override string GetValueName(byte value)
        {
            return RoomDefinitions[value].Name;
        }

        /// <summary>
        /// Returns the position of the first definition whose name matches. An unknown name falls
        /// back to 0, the Nearest entry.
        /// </summary>
        protected override byte GetValueFromName(string name)
        {
            byte i = 0;
            foreach (string componentDefinition in RoomDefinitions.Select(c => c.Name))
            {
                if (componentDefinition == name)
                {
                    return i;
                }
                i++;
            }
            return 0;
        }

        /// <summary>
        /// Gives Grey when the list is not built yet or the value is past its end.
        /// </summary>
        public override Color GetValueColor(byte value)
        {
            if (RoomDefinitions != null&& value< RoomDefinitions.Count)
                return RoomDefinitions[value].Color;
            return Color.Grey;
        }

#endregion
    }
}
