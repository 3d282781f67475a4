namespace Ixtarex.Aspects
{
    public interface IFastAccess
    {
        /// <summary>
        /// The level selects which part of the type hierarchy the token refers to.
        /// </summary>
        void SetFastValue(int token, int level, object value);
        object GetFastValue(int token, int level);
    }
}
