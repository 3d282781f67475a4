namespace Ixtarex.Aspects
{
    public interface IFastAccess
    {
        /// <summary>
        /// The level selects which part of the type hierarchy the token refers to.
        /// </summary>
        void SetFastValue(int token, int level, object value);
        object GetFastValue(int token, int level);

        /// <summary>
        /// The first token of the implementing class; the tokens below it belong to its bases.
        /// </summary>
        int FA_TokenStart => 0;
    }
}
