namespace Ixtarex.Aspects
{
    public class Aspect
    {
        /// <summary>
        /// Empty hook body, so inserted interception calls cost only the call itself.
        /// </summary>
        public static void InvokeIntercept(MethodContext context)
        { }

        public static void InvokeIntercept()
        { }
    }
}
