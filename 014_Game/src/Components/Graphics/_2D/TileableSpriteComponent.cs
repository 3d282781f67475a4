/*
 * Lays out the children of its game object as a row of tiles followed by an end piece. OnCreate
 * captures the children once, treating the last one as the end piece and every earlier one as a
 * tile. RefreshVisual enables the first NumTilesActive tiles and moves the end piece back one
 * TileOffset for each tile switched off. The IFastAccess members read and write the same members
 * by numeric token and pass tokens they do not own to the base class.
 */
using System.Collections.Generic;
using System.Linq;

using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Aspects;
using Game.Utils.Extensions;

namespace Game.Components.Graphics._2D
{
    /// <summary>
    /// Displays the child objects as tiles: only the active number of tiles stays enabled, the rest are disabled
    /// and the last child is offset so that it follows the last active tile
    /// </summary>
    [KeepInHeadlessMode(false)]
    public class TileableSpriteComponent : GameComponent, IFastAccess
    {
        #region public methods
        [Verb]
        public void RefreshVisual()
        {
            if (IsValid() == false)
                return;

            // Only indexes below NumTiles are touched, so the end piece is never disabled here,
            // and a negative NumTilesActive disables every tile.
            for (int eC = 0; eC < NumTiles; eC++)
                Tiles[eC].Enabled = (eC < NumTilesActive);

            // Example: five children give NumTiles 4; with NumTilesActive 1 and TileOffset 32,
            // three tiles are hidden and the end piece goes to Y = -96. If NumTilesActive exceeds
            // NumTiles, the count turns negative and the end piece moves to positive Y.
            int numberTileComponentsToMove = NumTiles - NumTilesActive;
            // Y is negative because GO','s children are tiles layed out after each other
            float pixelsToMoveTileComponentsWith = -(numberTileComponentsToMove * TileOffset);
            // This is an absolute position, so any X or Z offset of the end piece is replaced by
            // zero.
            TileEnd.LocalPosition = new Vector3(0, pixelsToMoveTileComponentsWith, 0);

            // fix sprites pos because they don't move together ids they don't have this component
            foreach (SpriteGenericComponent sprite in TileEndSprites)
                sprite.OnMoveAndOrResizeInternal();
        }
        #endregion
        #region protected methods
        protected override void OnCreate()
        {
            base.OnCreate();
            // Captured once, so children added or removed later are not seen by NumTiles or
            // TileEnd.
            foreach (GameObject child in GameObject.Children)
                Tiles.Add(child);

            // Needs at least one child, because TileEnd uses Last(), which throws on an empty
            // list.
            TileEndSprites = TileEnd.FindComponents<SpriteGenericComponent>(GameExt.FindDirection.Leaf).ToList();
        }
        #endregion
        #region private methods
        private bool IsValid()
        {
            // True only with at least two children, one tile plus the end piece, and with fewer
            // RefreshVisual does nothing.
            return (NumTiles >= 1);
        }
        #endregion
        #region public properties
        /// <summary>
        /// the offset between items on Y 
        /// </summary>
        public float TileOffset { get; set; } = 0;

        /// <summary>
        /// how many active element should we display
        /// </summary>
        public int NumTilesActive { get; set; } = 0;

        /// <summary>
        /// number of elements existing as child at this point
        /// </summary>
        public int NumTiles { get { return Tiles.Count - 1; } }
        #endregion
        #region private properties
        private GameObject TileEnd { get { return Tiles.Last(); } }
        #endregion
        #region private data
        private List<GameObject> Tiles = new List<GameObject>();
        private List<SpriteGenericComponent> TileEndSprites = new List<SpriteGenericComponent>();
        #endregion

        #region IFastAccess
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            { base.SetFastValueAtLevel(token, level - 1, value); return; }
            switch (token)
            {
            // Tokens 5 and 6 name the computed NumTiles and TileEnd, which have no setter, so
            // writes to them are accepted and ignored.
            case 5: break;
            case 6: break;
            case 1: Tiles = (System.Collections.Generic.List<Ixtarex.Engine.GameObject>)value; break;
            case 2: TileEndSprites = (System.Collections.Generic.List<SpriteGenericComponent>)value; break;
            case 3: TileOffset = (float)value; break;
            case 4: NumTilesActive = (int)value; break;
            default: throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0) return base.GetFastValueAtLevel(token, level - 1);
            switch (token)
            {
            case 1: return Tiles;
            case 2: return TileEndSprites;
            case 3: return TileOffset;
            case 4: return NumTilesActive;
            case 5: return NumTiles;
            case 6: return TileEnd;
            default: throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }
    
    
        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
    
        /// <summary>
        /// The map is built on the first call, and Synchronized on a static method locks the type,
        /// so concurrent first calls cannot build it twice.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(6)
            {
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.TileableSpriteComponent", "Tiles")] = 1,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.TileableSpriteComponent", "TileEndSprites")] = 2,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.TileableSpriteComponent", "TileOffset")] = 3,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.TileableSpriteComponent", "NumTilesActive")] = 4,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.TileableSpriteComponent", "NumTiles")] = 5,
                [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._2D.TileableSpriteComponent", "TileEnd")] = 6,
            };
            int token;
            // A name not declared here is looked up in GameComponent one level higher. A local hit
            // keeps its number in the low bits and the level from bit 24 up, e.g. TileOffset at
            // level 1 gives 3 | (1 << 24) = 16777219.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = GameComponent.GetFastAccessToken(fastTokenKey, level + 1);
            else token |= (level << 24);
            return token;
        }

        #endregion
    }
}
