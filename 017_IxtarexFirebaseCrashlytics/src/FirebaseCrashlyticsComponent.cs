/*
 * An empty engine component registered through the Component attribute; it holds no state or
 * behavior.
 */
using Ixtarex.Engine;

namespace Ixtarex.Firebase.Crashlytics {
[Component("Online/Firebase/Firebase Crashlytics", true)]
public class FirebaseCrashlyticsComponent : Component
{
	public FirebaseCrashlyticsComponent()
	{
	}
}
}  // namespace Ixtarex.Firebase.Crashlytics
