using Portal;
using Ixtarex.Engine;
using Game;
using Game.Data.Cells;
using Game.Data.Cars;
using Game.Data.Generic;
using Game.Utils;
using System.Linq;

using Game.Components.Gameplay.MiniGames.racing;
using Game.Utils.TokenTables;
using Game.Data.Racing;
using Game.Utils.Extensions;
using Ixtarex.Atlas;

namespace Game.Data
{
    public static class Tracks
    {
        static GameDataTableDict<string, Track> _table = null;
        /// <summary>
        /// Resolved lazily on first access and cached.
        /// </summary>
        public static GameDataTableDict<string, Track> Table
            => _table ??= GameDatabase.FindDict<string, Track>("Tracks");
    }

    public class Track : Data.Generic.BaseData, Ixtarex.Engine.TableLoader.GenericElement<string>
    {
        public string Id => TrackID; // impl GenericElement<K> = string

        public string TrackID { get; set; } = string.Empty; // M512
        public string TrackName { get; set; } = string.Empty;
        public string SidepanelImg { get; set; } = string.Empty;
        public string LevelPath { get; set; } = string.Empty;
        public string SplineRelatedTx { get; set; } = string.Empty;
        public string StartingLineTx { get; set; } = string.Empty;

        /// <summary>
        /// The Minimap data are used to offset the minimap image and to define the scaling factor to be applied to it
        /// </summary>
        public string MinimapImg { get; set; } = string.Empty;

        public float MinimapStartPosX { get; set; } = 0f;

        public float MinimapStartPosY { get; set; } = 0f;

        /// <summary>
        /// The track width in pixel in the minimap
        /// </summary>
        public float MapSize { get; set; } = 512f;

        /// Defines the ratio to apply on the track width in the minimap P386500
        public float MinimapRatio { get; set; }

        public float XOffset { get; set; }

        public float YOffset { get; set; }

        /// <summary>
        /// maxForceDrifting is used to migrate drift from nfsr to vf. We set a max on force drifting (should ne used for highway and others)
        /// </summary>
        public float MaxForceDrifingOverride { get; set; } = 0f;

        public float TrackDifficulty { get; set; }
    }
}
