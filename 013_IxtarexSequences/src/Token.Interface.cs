namespace Ixtarex.Sequences
{
    /// <summary>
    /// Item of a tokenized expression: a value, a variable, an operator or a parenthesis marker.
    /// </summary>
    public interface Token
    {
    }
}
