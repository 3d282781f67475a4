/*
 * Kinds of building bubble in alphabetical order. Their values are implicit, starting at 0 for
 * Ads, so inserting a name shifts later values.
 */
namespace Game.Components.Gameplay.Buildings
{
    public enum BubbleType
    {
        Ads,
        Achievement,
        Car,
        Complete,
        Fuel,
        Gift,
        Mandatory,
        Market,
        New,
        Race,
        Sleeping,
        Trade,
        Traffic,
        Tutorial,
        Upgrade,
    }
}
