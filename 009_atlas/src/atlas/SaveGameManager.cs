/*
 * Wraps native save-game calls: local save and load run directly, while the three cloud calls take
 * a callback that the native side invokes later with a status. Each cloud wrapper first stores its
 * callback in a static field, then passes it on, and returns the native Int32 result.
 */
using System;
using atlas;
using System.Runtime.InteropServices;

namespace atlas
{
    public class SaveGameManager
    {
        /// <summary>
        /// These fields use the CallbackDelegate_ types, which are distinct from the SaveGameLib_
        /// types passed to native code even though the signatures match; C# does not convert
        /// between them implicitly.
        /// </summary>
        internal static CallbackDelegate_SaveToCloud s_SaveToCloudCallback;
        internal static CallbackDelegate_LoadFromCloud s_LoadFromCloudCallback;
        internal static CallbackDelegate_GetCloudSaves s_GetCloudSavesCallback;


        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 ATLAS_SaveGame(string saveFile, string data, Int32 size);

        /// <summary>
        /// Both data and size are passed by reference, so the native call can write a pointer and a
        /// length back into the caller's variables.
        /// </summary>
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 ATLAS_LoadGame(string saveFile, ref IntPtr data, ref Int32 size);

        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 ATLAS_SaveGameToCloud(string saveFile, string data, Int32 size, SaveGameLib_SaveToCloudCallback callback);

        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 ATLAS_GetCloudSaves(SaveGameLib_GetCloudSavesCallback callback);

        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 ATLAS_LoadGameFromCloud(UInt32 index, string saveFile, SaveGameLib_LoadFromCloudCallback callback);

        public delegate void SaveGameLib_SaveToCloudCallback(Int32 status);

        public delegate void SaveGameLib_GetCloudSavesCallback(Int32 NumberOfSaves, Int32 status);

        public delegate void SaveGameLib_LoadFromCloudCallback(IntPtr data, Int32 size, Int32 status);

        public enum OpCode
        {
            /// <summary>
            /// No explicit values are given, so members number from 0: OP_UNDEFINED is 0 and
            /// OP_RESTORE_CLOUD_SAVE_BY_TOKEN is 6.
            /// </summary>
            OP_UNDEFINED,

            OP_GET_CLOUD_SAVES,
            OP_UPLOAD_SAVE_TO_CLOUD,
            OP_RESTORE_CLOUD_SAVE_BY_KEY,
            OP_RESTORE_CLOUD_SAVE_BY_VALUE,
            OP_RESTORE_CLOUD_BY_CC_MESSAGE,
            OP_RESTORE_CLOUD_SAVE_BY_TOKEN,
        }

        public enum E_BanType
        {
            E_FULL_BAN = 0,
            E_SOCIAL_BAN = 1,
            E_JAILBREAK_BAN = 2,
            E_NONE = -1
        }


        public delegate void CallbackDelegate_SaveToCloud(Int32 status);
        public delegate void CallbackDelegate_LoadFromCloud(IntPtr ptr, Int32 size, Int32 status);
        public delegate void CallbackDelegate_GetCloudSaves(Int32 count, Int32 status);

        public static Int32 SaveGame(string saveFile, string data, Int32 size)
        {
            return ATLAS_SaveGame(saveFile, data, size);
        }

        public static Int32 LoadGame(string saveFile, ref IntPtr data, ref Int32 size)
        {
            return ATLAS_LoadGame(saveFile, ref data, ref size);
        }

        /// <summary>
        /// A delegate handed to native code is kept from garbage collection only while managed code
        /// references it, so these fields hold the latest callback until the native side uses it; a
        /// second call replaces the only reference held here to the first delegate.
        /// </summary>
        static SaveGameLib_SaveToCloudCallback s_SaveGameToCloudDelegate = null;
        static SaveGameLib_GetCloudSavesCallback s_GetCloudSavesDelegate = null;
        static SaveGameLib_LoadFromCloudCallback s_LoadGameFromCloudDelegate = null;

        public static Int32 SaveGameToCloud(string saveFile, string data, Int32 size, SaveGameLib_SaveToCloudCallback callback)
        {
            s_SaveGameToCloudDelegate = callback;
            return ATLAS_SaveGameToCloud(saveFile, data, size, callback);
        }

        public static Int32 GetCloudSaves(SaveGameLib_GetCloudSavesCallback callback)
        {
            s_GetCloudSavesDelegate = callback;
            return ATLAS_GetCloudSaves(callback);
        }

        public static Int32 LoadGameFromCloud(UInt32 index, string saveFile, SaveGameLib_LoadFromCloudCallback callback)
        {
            s_LoadGameFromCloudDelegate = callback;
            return ATLAS_LoadGameFromCloud(index, saveFile, callback);
        }

    }
}
