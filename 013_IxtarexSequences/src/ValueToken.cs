namespace Ixtarex.Sequences
{
	/// <summary>
	/// Token interface
	/// </summary>
    public interface ValueToken : Token
    {
        /// <summary>
        /// Value of the token
        /// </summary>
        /// <value>Value of the token</value>
        object Value { get; }
    }
}
