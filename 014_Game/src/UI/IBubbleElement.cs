namespace Game.UI
{
    /// <summary>
    /// One piece of a bubble's content: an image, a token with its amount, a text, a time or one
    /// of the marker elements. The HUD picks the bubble's look from the elements' types.
    /// </summary>
    public interface IBubbleElement
    {
    }
}
