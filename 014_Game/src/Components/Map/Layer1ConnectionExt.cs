/*
 * Extension helpers that test bits of an ELayer1Connections flag value. IsAll is true only when
 * every bit of the mask is set, so an empty mask always gives true; IsAny needs at least one
 * shared bit, so an empty mask always gives false. The direction helpers each test one bit: IsWest
 * reads ConnXPos, IsEast reads ConnXNeg, IsNorth reads ConnZPos and IsSouth reads ConnZNeg.
 */
using static Game.Components.Map.GroundComponent.TileInfo;

namespace Game.Components.Map
{
    public static class Layer1ConnectionExt
    {
        public static bool IsAll(this ELayer1Connections self, ELayer1Connections mask) => (self & mask) == mask;
        public static bool IsAny(this ELayer1Connections self, ELayer1Connections mask) => (self & mask) != 0;
        public static bool IsXPos(this ELayer1Connections self) => self.IsAny(ELayer1Connections.ConnXPos);
        public static bool IsXNeg(this ELayer1Connections self) => self.IsAny(ELayer1Connections.ConnXNeg);
        public static bool IsZPos(this ELayer1Connections self) => self.IsAny(ELayer1Connections.ConnZPos);
        public static bool IsZNeg(this ELayer1Connections self) => self.IsAny(ELayer1Connections.ConnZNeg);
        public static bool IsWest( this ELayer1Connections self ) { return self.IsAny( ELayer1Connections.ConnXPos ); }
        public static bool IsEast( this ELayer1Connections self ) { return self.IsAny( ELayer1Connections.ConnXNeg ); }
        public static bool IsNorth( this ELayer1Connections self ) { return self.IsAny( ELayer1Connections.ConnZPos ); }
        public static bool IsSouth( this ELayer1Connections self ) { return self.IsAny( ELayer1Connections.ConnZNeg ); }
    }
}
