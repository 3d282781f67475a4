/*
 * Declares an internal class with no members in the analytics namespace.
 */
namespace Ixtarex.Firebase.Analytics
{
	class FirebaseAnalyticsDll
	{
	}
}
