/*
 * An exception type with the four usual exception constructors, including the protected one that
 * rebuilds it from serialized data.
 */
namespace Ixtarex.Engine
{
    [System.Serializable]
    public class GraphicsException : System.Exception
    {
        public GraphicsException() { }
        public GraphicsException(string message) : base(message) { }
        public GraphicsException(string message, System.Exception inner) : base(message, inner) { }
        /// <summary>
        /// Needed so the Serializable attribute's deserialization can restore the base state.
        /// </summary>
        protected GraphicsException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
