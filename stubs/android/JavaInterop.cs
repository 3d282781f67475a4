// Stand-in for the Android host's Java.Interop namespace: the AppsFlyer listener interfaces (001)
// name it in a using and use none of its types.
namespace Java.Interop
{
}
