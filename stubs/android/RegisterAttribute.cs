// Stand-in for the Android host's Android.Runtime.RegisterAttribute, which ties a bound type or
// method to its Java name and JNI signature. The Java runtime is not here, so it only keeps what it
// is given; the AppsFlyer listener interfaces (001) carry it.
using System;

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Interface | AttributeTargets.Method)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name, string signature, string connector)
		{
			Name = name;
			Signature = signature;
			Connector = connector;
		}

		public string Name { get; }
		public string Signature { get; }
		public string Connector { get; }
	}
}
