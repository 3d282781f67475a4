/*
 * Registers an engine component entry and declares the managed FirebaseDynamicLinks object, which
 * creates its native counterpart from a FirebaseApp's native instance.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Firebase.App;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
    [Component("Online/Firebase/Firebase DynamicLinks", true)]
    public class FirebaseDynamicLinksComponent : Component
    {
        public FirebaseDynamicLinksComponent() : base()
        {
        }
    }

    public partial class FirebaseDynamicLinks : IDisposable, INativeReference
    {
        #region Constructors
        public FirebaseDynamicLinks(FirebaseApp firebaseApp)
        {
            // firebaseApp must be non-null and still hold a live native instance, because its
            // NativeInstance is read here.
            ConstructNative(firebaseApp.NativeInstance);
        }
        #endregion
    }
}
