/*
 * Keeps a lazily created singleton that tracks managed FirebaseApp wrappers for the native apps.
 * Init creates the default app once. UpdateApps rebuilds the list from the native app array, and
 * GetAppInstanceByName refreshes the list before searching it by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ixtarex.Firebase.App
{
    public class FirebaseAppManager
    {
        public static FirebaseAppManager Instance => instance.Value;

        public FirebaseApp AppInstance => currentFirebaseApp;
        FirebaseApp currentFirebaseApp;

        private List<FirebaseApp> FirebaseAppList = new List<FirebaseApp>();

        private FirebaseAppManager()
        {
            
        }

        public void Init()
        {
            // Repeat calls keep the first app. This app is not added to FirebaseAppList, so
            // UpdateApps makes its own wrapper for it.
            if (currentFirebaseApp == null)
                currentFirebaseApp = new FirebaseApp();
        }

        public FirebaseApp GetAppInstanceByName(string name) {
            // A null name returns null without refreshing the list.
            if (name != null) {
                UpdateApps();

                return FirebaseAppList.Where(firApp => firApp.Name == name).FirstOrDefault();
            }

            return null;
        }

        public void UpdateApps()
        {
            var FirsebaseNativeApps = ManagedArrayFromNativeArray(FirebaseApp.NativeApps)?.ToList();
            // Reuses a wrapper whose NativeInstance equals the native pointer and creates one
            // otherwise. Wrappers whose app is no longer listed are dropped from the list without
            // being disposed.
            var firApps = FirsebaseNativeApps.GroupJoin(FirebaseAppList,
                        nativeFirApp => nativeFirApp, //outer key
                        firApp => firApp.NativeInstance, //inner key
                        (nativeFirApp, firApps) => firApps.Count() > 0 ? firApps.First() : new FirebaseApp(nativeFirApp)) //result
                    .ToList();
            FirebaseAppList = firApps;
        }

        IntPtr[] ManagedArrayFromNativeArray(IntPtr nativeArray)
        {
            if (nativeArray == IntPtr.Zero)
                return new IntPtr[0];
            int count = 0;
            // Counts entries up to the first zero pointer, for example [a, b, 0] gives 2. A zero
            // array pointer yields an empty array.
            while (Marshal.ReadIntPtr(nativeArray, count * IntPtr.Size).ToInt64() != 0)
                ++count;
            IntPtr[] aux = new IntPtr[count];
            Marshal.Copy(nativeArray, aux, 0, aux.Length);
            return aux;
        }

        private static readonly Lazy<FirebaseAppManager> instance = new Lazy<FirebaseAppManager>(() => new FirebaseAppManager());
    }
}
