/*
 * A purchasable piece of locked map. While the component is active, its child MapAreaComponents
 * are switched on, buildings overlapping their combined region are disabled, and a hidden
 * collision mesh with a selector is added. When it is deactivated, all of this is undone. Buying
 * it checks the expansion data, the player level and contact with already unlocked ground, then
 * withdraws the cost from the inventory. On success it raises OnPurchased, disables the game
 * object and records a transaction event. Areas and overlapping buildings are collected once and
 * cached, and setup runs from OnSceneLoaded, or also from OnPostStart when FastLoading is set.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using Game.Utils.Extensions;
using Game.Data.Misc;
using Game.Utils;
using Game.Data.Economy;
using Game.Data.Economy.Extensions;
using Ixtarex.Engine;

namespace Game.Components.Map
{
    [Ixtarex.Engine.ComponentAttribute("Map/")]
    public class MapExpansionComponent : Game.Components.Gameplay.Utils.InteractableComponent
    {
        /// <summary>
        /// _CreateCollisionMesh creates a child under this name and _DestroyCollisionMesh finds it
        /// by the same name, so both must agree on it.
        /// </summary>
        private const string COLLISION_OBJECT_NAME = "CollisionObject";

        /// <summary>
        /// Filled once by _GetAreas and never refreshed. _IsAdjacentToUnlockedArea and
        /// _CreateCollisionMesh read it directly, so it must already have been filled by then.
        /// </summary>
        private List<MapAreaComponent> _areas;
        /// <summary>
        /// Held weakly. On every call after the first, _GetBuildings drops entries whose Target is
        /// null.
        /// </summary>
        private List<WeakRef<Game.Components.Gameplay.Buildings.Generic.BuildingComponent>> _buildings;

        public System.Collections.Generic.IEnumerable<MapAreaComponent> Areas{ get{ return _GetAreas(); } }

        public System.Collections.Generic.IEnumerable<Game.Components.Gameplay.Buildings.Generic.BuildingComponent> Buildings{ get{ return ( from r in _GetBuildings() select r.Target ).Where( b => b != null ); } }

        /// <summary>
        /// An empty value means no expansion is chosen, and Data then resolves from the empty id.
        /// </summary>
        private string _expansionId = string.Empty;

        /// <summary>
        /// Cached lookup result. It is reset when ExpansionID changes.
        /// </summary>
        private GameData<Expansion> _data;

        private Ixtarex.Engine.Material _collisionMaterial;

        public MapExpansionComponent()
        {
            MarkPropAsOverridden( "Enabled", true );
            MarkPropAsOverridden( "Enabled", true, true, this.GameObject );
            // Requests the OnSceneLoaded callback, which is where _Init normally runs.
            NeedOnSceneLoaded = true;
        }

        public delegate void MapExpansionHandler( MapExpansionComponent mapExpCmp );
        public static event MapExpansionHandler OnPurchased;

        public Expansion Data {
            // A null lookup result is not kept, so the lookup is retried on the next access. The
            // ?. makes Data null in that case.
            get { return ( _data ??( _data = _expansionId.ToExpansionData() )) ?.Data; }
        }

        /// <summary>
        /// Rebuilt from the current areas on every read.
        /// </summary>
        public override MapComponent.Area MapArea{ get{ return _CreateRegion().GlobalArea; } }

        private bool _IsUnlockedCellArea( MapComponent.Area area, MapComponent map )
        {
            var state = map.GetAreaState( area );
            // Any state other than OutOfBound counts as unlocked.
            return state != MapComponent.EAreaState.OutOfBound;
        }

        /// <summary>
        /// Checks every sub-area of every area by shifting a copy one step along -X, +X, -Z and +Z,
        /// and returns true at the first neighbour the map reports as not OutOfBound. For example,
        /// a sub-area at x=5 tests x=4 and x=6. Y is never shifted. Returns false when there is no
        /// map or no sub-areas.
        /// </summary>
        public bool _IsAdjacentToUnlockedArea()
        {
            var map = this.Map;
            if ( map != null )
            {
                foreach ( var areaCmp in _areas.Where( a => a.Area != null ) )
                    foreach ( var area in areaCmp.Area.GetSubAreas() )
                    {
                        var adjXNeg = new MapComponent.Area( area );
                        adjXNeg.MoveBy( -1, 0, 0 );
                        var adjXPos = new MapComponent.Area( area );
                        adjXPos.MoveBy( 1, 0, 0 );
                        var adjZNeg = new MapComponent.Area( area );
                        adjZNeg.MoveBy( 0, 0, -1 );
                        var adjZPos = new MapComponent.Area( area );
                        adjZPos.MoveBy( 0, 0, 1 );

                        if ( _IsUnlockedCellArea( adjXNeg, map ) || _IsUnlockedCellArea( adjXPos, map ) ||
                             _IsUnlockedCellArea( adjZNeg, map ) || _IsUnlockedCellArea( adjZPos, map ) )
                            return true;
                    }
            }

            return false;
        }

        [System.ComponentModel.Browsable( true )]
        [Game.Attributes.TemplateOverride(true)]
        [Ixtarex.Util.Choice("Expansion_Choices")]
        public string ExpansionID {
            // Can be empty.
            get { return _expansionId; }
            set { 
                if( _expansionId != value )
                {
                    _expansionId = value;
                    // Clearing the cache makes Data resolve again with the new id.
                    _data = null;
                }
            }
        }

        [Ixtarex.Templates.TemplateIgnore(true)]
        public Dictionary<string, string> Expansion_Choices => Game.Data.Economy.Expansions.ChoicesWithEmpty;

        private void _Init()
        {
            if ( Active )
                _BlockRegion();
            else
                _FreeRegion();
        }

        private MapComponent.Region _CreateRegion()
        {
            var areas = _GetAreas();
            var finalRegion = new MapComponent.Region();
            // The region is the union of each area's CreateArea result.
            for ( int i = 0, count = areas.Count; i < count; ++i )
                finalRegion.Add( areas[ i ].CreateArea() );
            
            return finalRegion;
        }

        private List<MapAreaComponent> _GetAreas() {
            if ( _areas == null ) {
                _areas = new List<MapAreaComponent>();
                // Only leaf-direction descendants are searched, and only on the first call.
                var areas = this.GameObject.FindComponents<MapAreaComponent>( GameExt.FindDirection.Leaf );
                foreach ( var area in areas )
                    _areas.Add( area );
            }

            return _areas;
        }

        private List<WeakRef<Game.Components.Gameplay.Buildings.Generic.BuildingComponent>> _GetBuildings()
        {
            if ( _buildings == null )
            {
                // Without a map, an empty list is returned and nothing is cached, so a later call
                // made once a map exists will collect buildings.
                if ( this.Map == null )
                    return new List<WeakRef<Game.Components.Gameplay.Buildings.Generic.BuildingComponent>>();
                
                var finalRegion = _CreateRegion();

                _buildings = new List<WeakRef<Game.Components.Gameplay.Buildings.Generic.BuildingComponent>>();
                var buildings = this.Map.GetBuildings();
                foreach ( var building in buildings )
                    if ( finalRegion.Overlaps( building.Area ) )
                        _buildings.Add( new WeakRef<Game.Components.Gameplay.Buildings.Generic.BuildingComponent>( building ) );
            }
            else
                _buildings = _buildings.Where( r => r.Target != null ).ToList();
            return _buildings;
        }

        /// <summary>
        /// Enables the areas, disables the overlapping buildings, then rebuilds the collision mesh.
        /// </summary>
        private void _BlockRegion() {
            var areas = _GetAreas();
            var buildings = _GetBuildings();

            for ( int i = 0, count = areas.Count; i < count; ++i ) {
                areas[i].Enabled = true;
                areas[i].SetActive( true );
            }

            for ( int i = 0, count = buildings.Count; i < count; ++i )
                buildings[i].Target.Enabled = false;
            
            _CreateCollisionMesh();
        }

        private void _FreeRegion() {
            var areas = _GetAreas();
            var buildings = _GetBuildings();

            // The mesh is removed first, then the areas and buildings are switched the opposite
            // way to _BlockRegion.
            _DestroyCollisionMesh();

            for ( int i = 0, count = areas.Count; i < count; ++i ) {
                areas[i].SetActive( false );
                areas[i].Enabled = false;
            }

            for ( int i = 0, count = buildings.Count; i < count; ++i )
                buildings[i].Target.Enabled = true;
        }

        private void _Deactivate() {
            // Retiring the whole game object is how a purchase ends this expansion.
            GameObject.Enabled = false;
        }

        private async Task<Online.RequestResponse> _Purchase() {
            // The checks run in order and the first one that fails returns its error: disabled,
            // missing data, player or inventory, level too low, then not touching unlocked ground.
            if ( !Enabled )
                return RespondError( new GameError() );
            else if ( Data == null || Player == null || Inventory == null )
                return RespondError( new GameError() );
            else if ( Data.UnlockLevel > Player.Level )
                return RespondError( new LockedFeatureGameError( Data.UnlockLevel, Game.Data.Token.PrimaryLevelToken, string.Empty, Game.Data.Misc.Extensions.ErrorExtensions.ToError( "MAP_EXPANSION_LOCKED" ) ) );
            else if ( !_IsAdjacentToUnlockedArea() )
                return RespondError( new SimpleGameError( "menu.land_not_connected" ) );

            // The cost is resolved with CreateContextualValue, which adds NumCells, so the cost
            // can depend on how many cells the expansion covers.
            var costTable = new Game.Utils.TokenTables.ResolvedTokenTable( Data.CostTable, CreateContextualValue() );
            var opContext = new Game.Components.PlayerProfile.InventoryComponent.OperationContext(
                                    costTable,
                                    trackName : "mapext_" + Path,
                                    origin : GameObject );
            // OnPurchased is raised before _Deactivate, so handlers run while the object is still
            // enabled.
            if ( ( await Inventory.WithdrawAsync( opContext ) ).IsSuccess )
            {
                OnPurchased?.Invoke( this );
                _Deactivate();
                _TRACK_Purchase( opContext );

                return new Game.Online.RequestResponse();
            }
            else
                return RespondError( (string)null );
        }

        /// <summary>
        /// Purchase starts the operation without waiting for it; PurchaseAsync returns a task that
        /// callers can await.
        /// </summary>
        public void Purchase() { TryRun( () => _Purchase() ); }

        public Task PurchaseAsync() { return TryRunAsync( () => _Purchase() ); }

        private void _CreateCollisionMesh() {
            // Removing any previous mesh first means repeated calls leave only one collision
            // object.
            _DestroyCollisionMesh();

            var collisionObject = this.GameObject.AddGameObject( null, COLLISION_OBJECT_NAME );
            if ( collisionObject == null )
                return;

            // The generated object and mesh are kept out of saved data.
            collisionObject.CanSave = false;

            var mesh = collisionObject.AddComponent<Ixtarex.Engine.MeshComponent>();
            if ( mesh == null )
                return;
            mesh.Name = "CollisionMesh";
            mesh.CanSave = false;
            // Each area gets two triangles, which is six vertices. For example, 3 areas give
            // numQuads 6, numVertices 18 and a PrimitiveCount of 6.
            var numQuads = _areas.Count * 2;
            var numVertices = ( int )( numQuads * 3 );

            _collisionMaterial = new Ixtarex.Engine.BasicMaterial( Ixtarex.Engine.MaterialStates.Opaque );
            var part = mesh.AddPart<Game.Components.Graphics._3D.VertexUtils.VertexPC_cl>( Ixtarex.Engine.PrimitiveType.TriangleList, numVertices, 0, _collisionMaterial );

            var vertices = new Game.Components.Graphics._3D.VertexUtils.VertexPC_cl[numVertices];
            Ixtarex.Engine.Color32 blue = Ixtarex.Engine.Color32.Blue;

            int totalVertexPosition = 0;
            foreach ( var area in _areas ) {
                var finalArea = area.Area;

                var maxP = finalArea.MaxBounds;
                var minP = finalArea.MinBounds;

                // The bounds are halved and then made relative to this object's world position.
                // For example, maxP.x 10 becomes 5 before the offset is applied.
                var max = new Ixtarex.Engine.Vector3( maxP.x / 2f, maxP.y / 2f, maxP.z / 2f ) - this.GameObject.WorldPosition;
                var min = new Ixtarex.Engine.Vector3( minP.x / 2f, minP.y / 2f, minP.z / 2f ) - this.GameObject.WorldPosition;

                // The six vertices form two triangles spanning the top face at max.Y:
                // (max,max),(max,min),(min,max) and (min,max),(max,min),(min,min) in X,Z.
                vertices[totalVertexPosition].Position = new Ixtarex.Engine.Vector3( max.X, max.Y, max.Z );
                vertices[totalVertexPosition].Color = blue;

                vertices[1 + totalVertexPosition].Position = new Ixtarex.Engine.Vector3( max.X, max.Y, min.Z );
                vertices[1 + totalVertexPosition].Color = blue;

                vertices[2 + totalVertexPosition].Position = new Ixtarex.Engine.Vector3( min.X, max.Y, max.Z );
                vertices[2 + totalVertexPosition].Color = blue;

                vertices[3 + totalVertexPosition].Position = new Ixtarex.Engine.Vector3( min.X, max.Y, max.Z );
                vertices[3 + totalVertexPosition].Color = blue;

                vertices[4 + totalVertexPosition].Position = new Ixtarex.Engine.Vector3( max.X, max.Y, min.Z );
                vertices[4 + totalVertexPosition].Color = blue;

                vertices[5 + totalVertexPosition].Position = new Ixtarex.Engine.Vector3( min.X, max.Y, min.Z );
                vertices[5 + totalVertexPosition].Color = blue;

                totalVertexPosition += 6;
            }

            part.SetVertices( vertices, Ixtarex.Engine.MeshVertexOptions.None );

            part.PrimitiveCount = ( int )( numVertices / 3 );
            mesh.AllowImplicitBoundingBoxUpdate = true;
            mesh.UpdateBoundingBox();
            // The mesh is disabled and not rendered; the CustomSelector added next on the same
            // object is non-renderable as well.
            mesh.Enabled = false;
            mesh.SetRenderable( false );

            var selector = collisionObject.AddComponent<Game.Components.Gameplay.Buildings.Utils.CustomSelector>();
            selector.SetRenderable( false );
            selector.CanSave = false;
        }

        private void _DestroyCollisionMesh() {
            // The ?. covers the case where no mesh, and so no material, was ever built.
            _collisionMaterial?.Dispose();
            _collisionMaterial = null;

            var collisionObject = this.GameObject.FindObject( COLLISION_OBJECT_NAME );
            if ( collisionObject != null )
                collisionObject.Destroy();
        }

        protected override void DoInteraction() {
            // While the expansion is still enabled, interacting with it starts a purchase.
            if ( Enabled )
                Purchase();
            else
                base.DoInteraction();
        }

        protected override void OnSceneLoaded() {
            base.OnSceneLoaded();

            _Init();
        }

        public override ContextualValue CreateContextualValue(params object[] args)
        {
            var value = base.CreateContextualValue(args);
            var finalRegion = _CreateRegion();
            // NumCells is the number of sub-areas in the combined region.
            var numAreas = finalRegion.GetSubAreas().Count();
            value.PushContext("NumCells", numAreas);

            return value;
        }

        public override void OnActivate() {
            base.OnActivate();

            // Before start, the initial state is set by _Init instead.
            if ( this.Started )
                _BlockRegion();
        }

        public override void OnDeactivate() {
            // Before start, only the collision mesh is removed.
            if ( this.Started )
                _FreeRegion();
            else
                _DestroyCollisionMesh();

            base.OnDeactivate();
        }

        public override void OnPostStart()
        {
            base.OnPostStart();

            // With FastLoading set, the initial block or free step also runs here.
            if ( FastLoading )
                _Init();

            var root = this.GameObject.GetChildByName( "GeneratedComposedRoot" );
            if ( root == null )
                return;

            // The generated child is excluded from saving.
            root.SetCanSave( false );
        }

        private void _TRACK_Purchase( Game.Components.PlayerProfile.InventoryComponent.OperationContext opContext ) {
            // Logs a trade in which the tokens taken from opContext.OriginalTokens are spent and
            // an empty product is received.
            var playerProgress = new Ixtarex.DeltaDNA.GameEvent( "transaction" ).AddPlayerProgress( Player );
            playerProgress.AddTransaction( "trade", "map_expansion", GameObject )
            .AddProduct( "productsSpent", opContext.OriginalTokens )
            .AddParam( "productsReceived", new Ixtarex.DeltaDNA.Product() )
            .Record();
        }

        /// <summary>
        /// Skips the cost and all purchase checks. It does nothing when disabled, raises an error
        /// when there is no data, and otherwise deactivates the expansion.
        /// </summary>
        public void DEBUG_Unlock() {
            if ( !Enabled )
                return;
            else if ( Data == null )
                RaiseGameError( new GameError() );
            else
                _Deactivate();
        }
    }
}
