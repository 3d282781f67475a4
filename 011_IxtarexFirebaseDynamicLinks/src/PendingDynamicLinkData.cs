using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class PendingDynamicLinkData
    {
        public string link;
        public UInt64 clickTimestamp;
        public string minimumAppVersion;
        public LinkMatchType matchType;
        public string exceptionMessage;
 
        /// <summary>
        /// The native record is read field by field at fixed offsets, in order: link pointer,
        /// 64-bit timestamp, version pointer, 32-bit match type, message pointer. On 64-bit this is
        /// offsets 0, 8, 16, 24 and 32; any change to the native layout must be mirrored here.
        /// </summary>
        public unsafe PendingDynamicLinkData(IntPtr nativePendingDynamicLinkData)
        {
            // A zero pointer leaves every field at its default, with null strings.
            if (nativePendingDynamicLinkData != IntPtr.Zero)
            {
                IntPtr ptr = IntPtr.Add(nativePendingDynamicLinkData, 0 * Marshal.SizeOf(typeof(char*)));
                link = StringFromNativeUtf8(Marshal.ReadIntPtr(ptr));

                ptr = IntPtr.Add(ptr, Marshal.SizeOf(typeof(char*)));
                clickTimestamp = (UInt64)Marshal.ReadInt64(ptr);

                ptr = IntPtr.Add(ptr, Marshal.SizeOf(typeof(Int64)));
                minimumAppVersion = StringFromNativeUtf8(Marshal.ReadIntPtr(ptr));

                ptr = IntPtr.Add(ptr, Marshal.SizeOf(typeof(char*)));
                matchType = (LinkMatchType)Marshal.ReadInt32(ptr);

                ptr = IntPtr.Add(ptr, Marshal.SizeOf(typeof(char*)));
                exceptionMessage = StringFromNativeUtf8(Marshal.ReadIntPtr(ptr));

                // The native record is deleted only after all fields are copied into managed
                // strings; reading after this point would touch freed memory.
                FirebaseDynamicLinksManager.DeletePendingDynamicLink(nativePendingDynamicLinkData);
            }
        }

        /// <summary>
        /// Scans up to the terminating zero byte and decodes as UTF-8; a zero pointer gives null
        /// and an empty native string gives "".
        /// </summary>
        private string StringFromNativeUtf8(IntPtr nativePtr)
        {
            if (nativePtr == IntPtr.Zero)
                return null;

            int len = 0;
            while (Marshal.ReadByte(nativePtr, len) != 0)
                ++len;

            byte[] buffer = new byte[len];
            Marshal.Copy(nativePtr, buffer, 0, buffer.Length);
            return encoding.GetString(buffer);
        }

        /// <summary>
        /// Invalid UTF-8 bytes are replaced rather than throwing, since throwOnInvalidBytes is
        /// false.
        /// </summary>
        private Encoding encoding = new UTF8Encoding(false, false);
    }
}
