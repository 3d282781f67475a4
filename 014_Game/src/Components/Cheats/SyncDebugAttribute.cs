/*
 * Declares an empty marker attribute whose only member is a parameterless constructor.
 */
using System;

namespace Game.Components.Cheats {
    public class SyncDebugAttribute : System.Attribute {
        public SyncDebugAttribute() : base() {}
    }
}
