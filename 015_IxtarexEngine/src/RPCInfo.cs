/*
 * Bundles a method marked for remote calls with its RemoteAttribute, its parameters read once at
 * construction, and an index that stays 0 unless the three-argument constructor sets it.
 */
using System.Reflection;
using Ixtarex.Collections;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    public class RPCInfo
    {
        public readonly MethodInfo MethodInfo;
        public readonly RemoteAttribute RemoteAttribute;
        public readonly ParameterInfo[] Parameters;
        public readonly int MethodIndex = 0;

        public RPCInfo(MethodInfo methodInfo, RemoteAttribute remoteAttribute)
        {
            this.MethodInfo = methodInfo;
            this.RemoteAttribute = remoteAttribute;
            // A null method leaves Parameters null instead of throwing.
            this.Parameters = methodInfo?.GetParameters();
        }

        public RPCInfo(MethodInfo methodInfo, RemoteAttribute remoteAttribute, int methodIndex) 
            : this(methodInfo, remoteAttribute)
        {
            this.MethodIndex = methodIndex;
        }
    }
}
