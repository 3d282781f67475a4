/*
 * Describes a path segment as a line from this object's world position to its first child's world
 * position, together with the path it belongs to. The owning PathComponent is found through
 * FindComponent in the Root direction. Each segment carries a reservation flag and a list of clip
 * entries. Each entry names a clip, its start and end sockets, a swap flag, and whether it is
 * initial or final.
 */
using Game.Components.Gameplay.Buildings.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using Game.Utils;
using Game.Utils.TokenTables;
using PlayerProfile = Game.Components.PlayerProfile;
using Building = Game.Data.Building;
using Game.Data;
using Ixtarex.Engine;
using Ixtarex.Aspects;
using Game.Utils.Extensions;

namespace Game.Components.Gameplay.Buildings
{
    [KeepInHeadlessMode(false), Component(path: "Buildings/")]
    public class PathSegmentComponent : Ixtarex.Engine.Component, IFastAccess
    {
        /// <summary>
        /// A segment needs at least one child, because its end point is taken from the first child.
        /// </summary>
        public bool IsValid => GameObject.ChildrenCount > 0;

        public PathComponent Owner => GameObject.FindComponent<PathComponent>(GameExt.FindDirection.Root);
        public Ixtarex.Engine.Vector3 StartPoint => GameObject.WorldPosition;
        /// <summary>
        /// With no children, the end point falls back to the start point, so the segment has zero
        /// length.
        /// </summary>
        public Ixtarex.Engine.Vector3 EndPoint => GameObject.Children.FirstOrDefault()?.WorldPosition ?? StartPoint;

        [Browsable(true)]
        public bool NeedReservation { get; set; }

        [Browsable(true)]
        public List<SegmentData> Data { get; set; } = new List<SegmentData>();

        public enum ESocket : int
        {
            None = 0,
            Universal,
            Socket_A,
            Socket_B,
            Socket_C,
            Socket_D,
            Socket_E,
            Socket_F,
            Socket_G,
            Socket_H,
            Socket_I,
            Socket_J,
            Socket_K,
            Socket_L,
            Socket_M,
            Socket_N,
            Socket_O,
            Socket_P,
            Socket_Q,
            Socket_R,
            Socket_S,
            Socket_T,
            Socket_U,
            Socket_V,
            Socket_W,
            Socket_X,
            Socket_Y,
            Socket_Z,
        }

        /// <summary>
        /// IsInitial and IsFinal use this three-valued type instead of bool, so Either is a third
        /// value beside No and Yes.
        /// </summary>
        public enum EBoolean : int
        {
            No = 0,
            Yes,
            Either
        }

        public class SegmentData
        {
            public bool SwapPosition { get; set; }

            public string ClipName { get; set; }

            public ESocket StartSocket { get; set; }

            public ESocket EndSocket { get; set; }

            public EBoolean IsInitial { get; set; }

            public EBoolean IsFinal { get; set; }

            /// <summary>
            /// An entry with a null, empty or whitespace-only clip name is invalid, whatever its
            /// sockets hold.
            /// </summary>
            public bool IsValid => !string.IsNullOrWhiteSpace(ClipName);

            /// <summary>
            /// Returns ClipName unchanged, so an entry with no clip name returns null.
            /// </summary>
            public override string ToString() => ClipName;
        }
    }
}
