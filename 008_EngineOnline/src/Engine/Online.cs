/*
 * Declares shared types for the engine's online layer: callback delegates for store purchase,
 * restore and receipt flows, enums for bans, friend filters, messaging transports and social
 * sign-in results, a struct laid out for native interop, and small interfaces for CRM data, diff
 * events and point cuts.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.InteropServices;
using EngineOnline.OnlinePlatform;
using EngineOnline.OnlinePlatform.Lobby;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static EngineOnline.Engine.IapStoreComponent;

namespace EngineOnline.Engine
{
    public delegate void AppReceiptCheckFunc();
    public delegate void PurchaseResultFunc(PurchaseResult result, string additionalData);
    public delegate void RestoreFailedFunc(int error);
    /// <summary>
    /// The store data arrives as a raw pointer plus a size rather than as a managed array.
    /// </summary>
    public delegate void StoreRefreshedFunc(IntPtr storeData, uint size);

    public enum BanType : int
    {
        /// <summary>
        /// NotBanned is the only negative member, so a value of zero or more means some ban kind
        /// applies.
        /// </summary>
        NotBanned = -1,
        Total = 0,
        Social = 1,
        JailBrokenDevice = 2,
        BannedFromEvents = 3,
    };

    public enum FriendType
    {
        All,
        Playing,
        NotPlaying
    }

    public enum MessagingTransportType
    {
        c2dm,
        apns,
        inbox,
        secured,
        wns,
        mpns,
        gcm,
        adm,
        fcm,
    };

    public enum SnsBridge
    {
        Undefined = 0,
        Facebook = 1,
        GameCenter = 2,
        GameAPI = 3,
        MicrosoftGraph = 4,
        AppleSignIn = 5
    }

    public enum SnsResult
    {
        Ok,
        NotSent,
        Cancelled,
        Failed,
        Connecting,
        Ignored
    }

    public enum SocialRequest
    {
        UnknownRequest,
        Login,
        AuthorizationCode,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Sociallib_RequestResult
    {
        public int id;
        /// <summary>
        /// U1 marshals this bool as one byte instead of the default four-byte BOOL, so the native
        /// field must also be one byte.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool isDialogRequest;
        public SnsResult result;
        public SocialRequest request;
        public SnsBridge sns;
    };

    public interface ICrmStandardDataProvider
    {
        CrmStandardData CrmStandardData { get; }
    }

    public interface IDiffEvent
    {
        bool IsInit { get; }
        IReadOnlyDictionary<string, int> Diff { get; }
    }

    interface IPointCut
    {
        void TriggerPointCut(PointCutTrigger pointCutTrigger);
    }
}
