namespace Ixtarex.Engine
{
    /// <summary>
    /// Polygon mode : draw line, point or fill polygons
    /// </summary>
    public enum PolygonMode
    {
        /// <summary>
        /// Ordinal values are implicit, so new modes should be appended so that existing ones keep
        /// their numbers.
        /// </summary>
        Fill,
        Line,
        Point
    }
}
