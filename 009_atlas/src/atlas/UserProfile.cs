/*
 * Wraps native user-profile calls: setting gender, reading and writing named fields, refreshing
 * the profile, and registering an init callback. Calls that take a callback store it in a static
 * field before handing it to native code; results come back as Int32 codes, except the init
 * registration, which returns a ResponseValue.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using atlas;

namespace atlas
{
    public class UserProfile
    {
        /// <summary>
        /// Explicit values keep the numbers fixed even if members are reordered; (int)GENDER.FEMALE
        /// is 3.
        /// </summary>
        public enum GENDER
        {
            UNSPECIFIED = 0,
            DECLINED = 1,
            MALE = 2,
            FEMALE = 3
        }

        public enum Visibility
        {
            VISIBILITY_PRIVATE = 0,
            VISIBILITY_PUBLIC_READ = 1,
            VISIBILITY_PUBLIC_WRITE = 2,
            VISIBILITY_RESTRICTED = 3,
            VISIBILITY_NONE = 4
        };

        public delegate void UserProfile_RefreshCallback(int status);

        public delegate void UserProfile_SetGenderCallback(int responseCode);

        public delegate void UserProfile_SetFieldCallback(int status);
        public delegate void UserProfile_InitCallback(int responseCode);

        /// <summary>
        /// Like the other static delegate fields, holds the latest callback so it is not
        /// garbage-collected while native code may still call it; each call overwrites the previous
        /// one.
        /// </summary>
        static UserProfile_SetGenderCallback s_SetUserGenderDelegate = null;
        static UserProfile_RefreshCallback s_RefreshSeshatProfileDelegate = null;
        static UserProfile_SetFieldCallback s_SetSeshatFieldDelegate = null;

        static UserProfile_InitCallback s_RegisterUserProfileInitCallbackDelegate = null;

        /// <summary>
        /// isAsync is marshaled as a single byte, 1 for true and 0 for false, instead of the
        /// default four-byte BOOL.
        /// </summary>
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 ATLAS_SetUserGender(Int32 gender, [MarshalAs(UnmanagedType.U1)] Boolean isAsync, UserProfile_SetGenderCallback callback);

        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 ATLAS_ComputeAndGetSeshatFieldSize(string fieldName);

        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 ATLAS_RefreshSeshatProfile(UserProfile_RefreshCallback cb);

        /// <summary>
        /// The StringBuilder is marshaled as an ANSI character buffer that the native side writes
        /// into, so its capacity should be at least size; GetSeshatField returns the Int32 result
        /// unchanged.
        /// </summary>
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 ATLAS_GetSeshatField(string fieldName,
                                                 [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer,
                                                 UInt32 size);

        /// <summary>
        /// visibility is a plain Int32; the Visibility members run 0 to 4, so
        /// (int)Visibility.VISIBILITY_PUBLIC_READ passes 1.
        /// </summary>
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 ATLAS_SetSeshatField(string jsonFields, Int32 visibility, UserProfile_SetFieldCallback cb);

        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        static extern ResponseValue ATLAS_RegisterUserProfileInitCallback(UserProfile_InitCallback cb);

        public static Int32 SetUserGender(Int32 gender, [MarshalAs(UnmanagedType.U1)] Boolean isAsync, UserProfile_SetGenderCallback callback)
        {
            s_SetUserGenderDelegate = callback;
            return ATLAS_SetUserGender(gender, isAsync, callback);
        }

        public static Int32 ComputeAndGetSeshatFieldSize(string fieldName)
        {
            return ATLAS_ComputeAndGetSeshatFieldSize(fieldName);
        }

        public static Int32 RefreshSeshatProfile(UserProfile_RefreshCallback cb)
        {
            s_RefreshSeshatProfileDelegate = cb;
            return ATLAS_RefreshSeshatProfile(cb);
        }

        public static Int32 GetSeshatField(string fieldName, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, UInt32 size)
        {
            return ATLAS_GetSeshatField(fieldName, buffer, size);
        }

        public static Int32 SetSeshatField(string jsonFields, Int32 visibility, UserProfile_SetFieldCallback cb)
        {
            s_SetSeshatFieldDelegate = cb;
            return ATLAS_SetSeshatField(jsonFields, visibility, cb);
        }

        public static ResponseValue RegisterUserProfileInitCallback(UserProfile_InitCallback cb)
        {
            s_RegisterUserProfileInitCallbackDelegate = cb;
            return ATLAS_RegisterUserProfileInitCallback(cb);
        }

    }
}
