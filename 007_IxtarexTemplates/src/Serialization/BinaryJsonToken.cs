namespace Ixtarex.Templates.Serialization
{
    /// <summary>
    /// The byte that precedes each token in the "Rson" binary format.
    /// </summary>
    public enum BinaryJsonToken : byte
    {
        Null,
        Object,
        Array,
        String,
        Integer,
        Float,
        Boolean
    }
}
