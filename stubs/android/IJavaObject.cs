// Stand-in for the Android host's Android.Runtime.IJavaObject, the base of every type bound to a
// Java object. The Java runtime is not here; the AppsFlyer listener interfaces (001) derive from it
// and use none of its members.
namespace Android.Runtime
{
	public interface IJavaObject
	{
	}
}
