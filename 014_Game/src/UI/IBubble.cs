/*
 * A bubble exposes its flags, tint, border image, elements and position and can be opened, closed
 * or discarded; IBubbleAnchor supplies a separate GameObject.
 */
using System.Collections.Generic;
using Game;
using Ixtarex.Engine;

namespace Game.UI
{
    public interface IBubble
    {
        EBubbleHint Hints { get; }
        int ColourTint { get; }
        string BorderImagePath { get; }
        IEnumerable<IBubbleElement> Elements { get; }
        int ElementCount { get; }
        Vector3 Position { get; }

        void Open();
        void Close();

        void Discard(bool result);
    }

    public interface IBubbleAnchor
    {
        GameObject BubbleAnchor { get; }
    }
}
