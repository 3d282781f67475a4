// Stand-in for the Android host's Android.Runtime.RegisterAttribute, which ties a bound type or
// method to its Java name and JNI signature. The Java runtime is not here, so nothing reads what it
// is given and it keeps none of it; the AppsFlyer listener interfaces (001) carry it.
using System;

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Interface | AttributeTargets.Method)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name, string signature, string connector)
		{
		}
	}
}
