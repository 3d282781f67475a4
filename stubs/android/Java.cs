// Stand-in for the Android host's Java binding types (Java.Lang, Java.IO): the base of the objects
// handed to Java, the exception an asset that cannot be opened throws, and System.loadLibrary.
namespace Java.Lang
{
	public class Object : global::Android.Runtime.IJavaObject
	{
	}

	public static class JavaSystem
	{
		/// <summary>
		/// Android loads the named native library of the package here. The runtime and the native
		/// libraries are already loaded in this process (the libraries at their first call), so there is
		/// nothing left to load.
		/// </summary>
		public static void LoadLibrary(string libname)
		{
		}
	}
}

namespace Java.IO
{
	public class IOException : System.Exception
	{
		public IOException(string message) : base(message)
		{
		}
	}
}
