/*
 * Bridges device utility calls to native NativeAtlas code and declares the enums the utility layer
 * uses. Most public static methods forward straight to a cdecl extern, while GetGeoLocation reads
 * a native ANSI string and parses it as JSON. The nested DeviceInfo helpers build on the outer
 * wrappers: DeviceInfo.GetConnectivityType reads the raw integer through GetConnectivityType and
 * remaps it between two enums that order their last members differently. Enums sit either inside
 * wrapper classes, referenced as for example File.SeekMode, or directly in OnlineLibsUtils. Names
 * such as ConnectivityType, LaunchResumeType, Error and Status recur in different classes with
 * different values.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;

namespace atlas {
    public class OnlineLibsUtils
    {
        /// <summary>
        /// Returns a pointer to a native ANSI string, which only GetGeoLocation reads.
        /// </summary>
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ATLAS_GetGeoLocation();
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ATLAS_GetConnectivityType();
        /// <summary>
        /// The two country code calls pass the StringBuilder as an ANSI buffer with no separate
        /// length argument.
        /// </summary>
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_GetCountryCode([MarshalAs(UnmanagedType.LPStr)] StringBuilder countryCode);
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_SetCountryCode([MarshalAs(UnmanagedType.LPStr)] StringBuilder countryCode);
        /// <summary>
        /// With no CharSet given, the DllImport default of Ansi applies, so the three strings go
        /// out as null-terminated ANSI strings; delay is an unsigned 32-bit value.
        /// </summary>
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_SendLocalNotification(string subject, string body, string type, uint delay);
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_RegisterForPushNotifications();
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_RegisterPNEndpoint(string endpoint);
        /// <summary>
        /// Marshal.PtrToStringAnsi copies the native string into a managed one and returns null for
        /// a zero pointer. Json.NET then fills accuracy, altitude, latitude and longitude from JSON
        /// keys of the same names.
        /// </summary>
        public static OnlineLibsUtils.GeoLocation GetGeoLocation()
        {
            return JsonConvert.DeserializeObject<OnlineLibsUtils.GeoLocation>(Marshal.PtrToStringAnsi(OnlineLibsUtils.ATLAS_GetGeoLocation()));
        }

        /// <summary>
        /// Returns the raw integer from native code; DeviceInfo.GetConnectivityType maps it onto
        /// its own enum.
        /// </summary>
        public static int GetConnectivityType()
        {
            return OnlineLibsUtils.ATLAS_GetConnectivityType();
        }

        public static ResponseValue GetCountryCode([MarshalAs(UnmanagedType.LPStr)] StringBuilder countryCode)
        {
            return OnlineLibsUtils.ATLAS_GetCountryCode(countryCode);
        }

        public static ResponseValue SetCountryCode([MarshalAs(UnmanagedType.LPStr)] StringBuilder countryCode)
        {
            return OnlineLibsUtils.ATLAS_SetCountryCode(countryCode);
        }

        public static ResponseValue SendLocalNotification(string subject, string body, string type, uint delay)
        {
            return OnlineLibsUtils.ATLAS_SendLocalNotification(subject, body, type, delay);
        }

        public static ResponseValue RegisterForPushNotifications()
        {
            return OnlineLibsUtils.ATLAS_RegisterForPushNotifications();
        }

        public static ResponseValue RegisterPNEndpoint(string endpoint)
        {
            return OnlineLibsUtils.ATLAS_RegisterPNEndpoint(endpoint);
        }

        public class DeviceInfo
        {
            /// <summary>
            /// This enum lists _LOCAL_ACCESS_CONNECTIVITY last, unlike DeviceInfoBase.ConnectivityType.
            /// Both agree from 0 to 7 (_ETHERNET_CONNECTIVITY), but from 8 on the same integer
            /// names different members. For example, 8 is _MOBILE_CONNECTIVITY here but
            /// _LOCAL_ACCESS_CONNECTIVITY there.
            /// </summary>
            public enum ConnectivityType
            {
                _NOT_IMPLEMENTED,
                _NO_CONNECTIVITY,
                _UNKNOWN_CONNECTIVITY,
                _2G_CONNECTIVITY,
                _3G_CONNECTIVITY,
                _4G_CONNECTIVITY,
                _BLUETOOTH_CONNECTIVITY,
                _ETHERNET_CONNECTIVITY,
                _MOBILE_CONNECTIVITY,
                _WIFI_CONNECTIVITY,
                _WIMAX_CONNECTIVITY,
                _LOCAL_ACCESS_CONNECTIVITY,
            }

            /// <summary>
            /// Starts the buffer with a capacity of 2, passes it to the outer GetCountryCode and
            /// returns its text; the ResponseValue from that call is not used.
            /// </summary>
            public static string GetCountryCode()
            {
                StringBuilder stringBuilder = new StringBuilder(2);
                OnlineLibsUtils.GetCountryCode(stringBuilder);
                return stringBuilder.ToString();
            }

            /// <summary>
            /// Inside DeviceInfo the unqualified ConnectivityType resolves to
            /// DeviceInfo.ConnectivityType, while the native value is read in DeviceInfoBase order.
            /// </summary>
            public static OnlineLibsUtils.DeviceInfo.ConnectivityType GetConnectivityType()
            {
				Bridge.PrintLog("OLU: In function GetConnectivityType from OLU api.");
                int raw = OnlineLibsUtils.GetConnectivityType();
                // Values 8 to 11 are read as DeviceInfoBase members, turned into their names and
                // parsed into this enum, so each keeps its name while its number changes. For
                // example, raw 8 gives _LOCAL_ACCESS_CONNECTIVITY, which is 11 here, and raw 9
                // gives _MOBILE_CONNECTIVITY, which is 8 here. Parse finds a match because all
                // four names exist in both enums.
                if (raw >= (int)DeviceInfoBase.ConnectivityType._LOCAL_ACCESS_CONNECTIVITY && raw <= (int)DeviceInfoBase.ConnectivityType._WIMAX_CONNECTIVITY)
                    return (ConnectivityType)Enum.Parse(typeof(ConnectivityType), ((DeviceInfoBase.ConnectivityType)raw).ToString());
                // Values 0 to 7 are cast directly, since both enums agree there; a value outside 0
                // to 11 is cast as well and names no member.
                return (ConnectivityType)raw;
            }
        }

        [Serializable]
        public class GeoLocation
        {
            public double accuracy;
            public double altitude;
            public double latitude;
            public double longitude;
        }

        public class Path
        {
            public enum Location
            {
                PathStorage,
                PathSave,
                PathAbsolute,
            }
        }

        public class File
        {
            /// <summary>
            /// The base values are single bits, so the named combinations are sums: RW is 3, WC is
            /// 6, WA is 10 and WCA is 14. The enum has no Flags attribute, so an unnamed
            /// combination such as Read plus Create prints as 5 from ToString.
            /// </summary>
            public enum FileOperationMode
            {
                Read = 1,
                Write = 2,
                Create = 4,
                Append = 8,

                RW = Read + Write,
                WC = Write + Create,
                WA = Write + Append,
                WCA = Write + Create + Append,
            }

            public enum SeekMode
            {
                SeekBegin = 0,
                SeekEnd
            }
        }

        public class FileReturnCode
        {
            public enum FileErrors
            {
                /// <summary>
                /// Numbering starts at 4097 and rises by one to EndOfFile at 4104, so these values
                /// do not overlap FileSystemBase.Status, whose values run 0 to 7.
                /// </summary>
                InvalidName = 4097,
                NotImplemented,
                FileClosed,
                InvalidParameter,
                FailedToCreatePath,
                WriteIncomplete,
                FileNotFound,
                EndOfFile,
            }
        }

        public class FileSystemManagerInterface
        {
            public enum FileOperation
            {
                Read,
                Write,
            }
        }

        public class GeoLocatorBase
        {
            public enum State
            {
                FEATURE_DISABLED,
                DISABLED,
                ENABLED,
                HAS_VALID_COORDINATES,
                HAS_EXPIRED_COORDINATES,
                HAS_ACCESS_DENIED,
                HAS_LOCATION_SERVICE_DISABLED,
                HAS_ERRORS
            }
        };

        public class DeviceInfoBase
        {
            /// <summary>
            /// This enum declares _LOCAL_ACCESS_CONNECTIVITY at 8, before _MOBILE_CONNECTIVITY, and
            /// DeviceInfo.GetConnectivityType reads raw values 8 to 11 in this order.
            /// </summary>
            public enum ConnectivityType
            {
                _NOT_IMPLEMENTED,
                _NO_CONNECTIVITY,
                _UNKNOWN_CONNECTIVITY,
                _2G_CONNECTIVITY,
                _3G_CONNECTIVITY,
                _4G_CONNECTIVITY,
                _BLUETOOTH_CONNECTIVITY,
                _ETHERNET_CONNECTIVITY,
                _LOCAL_ACCESS_CONNECTIVITY,
                _MOBILE_CONNECTIVITY,
                _WIFI_CONNECTIVITY,
                _WIMAX_CONNECTIVITY
            };

            public enum CountryCodeSource
            {
                SIM_CARD,
                DEVICE_SETTINGS
            };
        };

        public class FileSystemBase
        {
            public enum Status
            {
                SUCCESS,
                INVALID_FILEINFO,
                FAILED_TO_OPEN_FILE,
                FAILED_TO_READ_FROM_FILE,
                FAILED_TO_WRITE_IN_FILE,
                FILE_PATH_NOT_UTF8,
                FAILED_TO_CREATE_PATH,
                NOT_IMPLEMENTED
            }
        };

        public class AntiHackingBase
        {
            public enum State
            {
                FEATURE_DISABLED,
                ENABLED,
                DISABLED
            };
        };

        public class NotificationsBase
        {
            /// <summary>
            /// Members count from 0 to 12 (UNKNOWN), unlike OnlineFramework.LaunchResumeType, whose
            /// values start at 264305.
            /// </summary>
            public enum LaunchResumeType
            {
                LAUNCH_NORMAL,
                LAUNCH_FROM_LN,
                LAUNCH_FROM_PN,
                LAUNCH_FROM_URL,
                RESUME_NORMAL,
                RESUME_FROM_LN,
                RESUME_FROM_PN,
                RESUME_FROM_URL,
                LAUNCH_FROM_SPRINGBOARD,
                RESUME_FROM_SPRINGBOARD,
                LAUNCH_FROM_SHORTCUT,
                RESUME_FROM_SHORTCUT,
                UNKNOWN
            };

            public enum RegistrationStatus
            {
                SUCCESS,
                ALREADY_REGISTERED,
                FAILED,
                FEATURE_DISABLED
            };

            public enum Status
            {
                BOTH_DISABLED,
                ONLY_LN_ENABLED,
                ONLY_PN_ENABLED,
                BOTH_ENABLED,
                FEATURE_DISABLED
            };
        };

        public class ReturnCode
        {
            public enum ReturnCodes
            {
                SUCCESS,
                LAST
            };
        };

        public enum RefreshStatus
        {
            NEW_CONFIG,
            CONFIG_UNCHANGED,
            REFRESH_ERROR,
            INVALID_JSON
        };

        public enum AdvertisingIdStatus
        {
            Enabled,
            Disabled,
            Processing
        };

        public enum AttributionReturnCode
        {
            Success,
            NotImplemented
        };

        public enum Base64Status
        {
            SUCCESS,
            INPUT_SAME_AS_OUTPUT,
            INVALID_ENCODED_SIZE,
            NOT_BASE64_ENCODED
        };

        public enum CipherAlgorithm
        {
            XXTEA,
            DES,
            AES_256
        };

        public enum CipherStatus
        {
            SUCCESS,
            INVALID_INPUT,
            INVALID_KEY,
            LIBRARY_ERROR,
            NOT_IMPLEMENTED
        };

        public enum CreateXXTEAKeyStatus
        {
            SUCCESS,
            UUID_IS_INVALID
        };

        public enum DESStatus
        {
            SUCCESS,
            INPUT_SAME_AS_OUTPUT,
            ENCRYPTED_INPUT_HAS_INVALID_SIZE
        }

        public enum EncodeStatus
        {
            SUCCESS,
            INVALID_INPUT_DATA,
            ALGORITHM_NOT_IMPLEMENTED
        };

        public enum EncodingAlgorithm
        {
            Base64,
            Hex
        };

        public enum EncodingStatus
        {
            SUCCESS,
            INVALID_URL_ENCODED_STRING
        };

        /// <summary>
        /// Distinct from OnlineFramework.Error: both use 0 for success, but the other values name
        /// different members.
        /// </summary>
        public enum Error
        {
            SUCCESS,
            NOT_FOUND,
            PTR_NOT_VALID,
            INIT_FAILED,
            LOGGER_ALREADY_ADDED
        };

        /// <summary>
        /// Values are explicit and not in order, so casting an integer that matches none of them
        /// yields an unnamed value rather than an error.
        /// </summary>
        public enum EventIDs
        {
            ANTIHACK_BATMAN_EVENT = 223837,
            ANTIHACK_DYLIBS_EVENT = 228397,
            ANTIHACK_ZORO_EVENT = 168904,
            ANTIHACK_ROBIN_EVENT = 247502,
            ANTIHACK_THOR_EVENT = 352942,
            APP_DETECTION_EVENT = 187089,
            BROWSER_SPY_EVENT = 211453,
            GLADS_START_AD_REQUEST_EVENT = 219666,
            GLADS_START_AD_LOADING_EVENT = 219672,
            GLADS_VIEW_AD_EVENT = 165062,
            GLADS_DISPLAY_AD_FAILED_EVENT = 209318,
            GLADS_CACHE_REQUEST_EVENT = 222353,
            GLADS_ASSET_DOWNLOAD_EVENT = 222356,
            LAUNCH_RESUME_OPTIONS_EVENT = 254523,
            NOTIFICATIONS_STATUS_EVENT = 255057,
            CONNECT_TO_SOCIAL_EVENT = 51820
        }

        public enum FileSystemUtilsErrorCode
        {
            InvalidFileSystem,
            FileSystemError,
            StreamError,
            InvalidParameters,
            WroteShortData
        };

        public enum GameControllerEvent
        {
            UNDEFINED,
            LEFT_TRIGGER,
            RIGHT_TRIGGER,
            LEFT_STICK_X,
            LEFT_STICK_Y,
            RIGHT_STICK_X,
            RIGHT_STICK_Y,
            DPAD_UP,
            DPAD_DOWN,
            DPAD_LEFT,
            DPAD_RIGHT,
            LEFT_BUMPER,
            RIGHT_BUMPER,
            BUTTON_Y,
            BUTTON_A,
            BUTTON_X,
            BUTTON_B,
            BUTTON_START,
            BUTTON_SELECT,
            BUTTON_BACK,
            BUTTON_LEFT_STICK,
            BUTTON_RIGHT_STICK
        };

        public enum GetMD5Status
        {
            SUCCESS,
            MD5_OUTPUT_INVALID
        };

        public enum HashMethod
        {
            MD5,
            SHA1
        };

        /// <summary>
        /// Levels 0 to 3 rise from debug to error. OLU_LOG_NO_LEVEL is 254 and OLU_LOG_NONE follows
        /// as 255, so in a numeric comparison both sit above every real level.
        /// </summary>
        public enum Level
        {
            OLU_LOG_DEBUG,
            OLU_LOG_INFO,
            OLU_LOG_WARNING,
            OLU_LOG_ERROR,
            OLU_LOG_NO_LEVEL = 254,
            OLU_LOG_NONE
        };

        public enum LoggingErrorCodes
        {
            INVALID_LOGGER,
            INVALID_FILE_SYSTEM,
            INVALID_LOGGER_MANAGER,
            FAILED_TO_INITIALIZE_LOGGER,
            LOGGER_ALREADY_EXIST,
            LOGGER_NOT_FOUND,
            TOPIC_NOT_FOUND
        };

        public enum RemoveLeftPadWithSizeStatus
        {
            SUCCESS,
            INVALID_INPUT,
            ORIGINAL_SIZE_INVALID
        };

        public enum SecureStorageErrors
        {
            StorageNoError,
            StorageNoUserDefaultsError,
            StorageInvalidParams,
            StorageCannotSave,
            StorageCannotDelete,
            StorageCannotUpdate,
            StorageUpdateNotNeeded,
            StorageInvalidPlatform
        };

        public enum Utf16ToUtf8Status
        {
            SUCCESS,
            INPUT_NOT_UTF16
        };
        public enum Utf8ToUtf16Status
        {
            SUCCESS,
            INPUT_NOT_UTF8
        };

        /// <summary>
        /// Values step by 16, from BANNER at 0 to INGAMEBROWSER at 48, leaving gaps between
        /// members.
        /// </summary>
        public enum ViewZPriority
        {
            BANNER,
            POPUP = 16,
            INTERSTITIAL = 32,
            INGAMEBROWSER = 48
        }

        /// <summary>
        /// INPUT_SAME_AS_OUTPUT is 1 here, as it is in Base64Status and DESStatus, while the third
        /// member differs in each of the three enums.
        /// </summary>
        public enum XXTEAStatus
        {
            SUCCESS,
            INPUT_SAME_AS_OUTPUT,
            KEY_IS_INVALID
        };

        /// <summary>
        /// Unlike most enums in this class, 0 is not a SUCCESS member but NoMoreEntries. This
        /// shifts InvalidFileSystem, FileSystemError and StreamError to 1, 2 and 3, one higher than
        /// in FileSystemUtilsErrorCode and ZipEntryWriterErrorCode.
        /// </summary>
        public enum ZipEntryReaderReturnCode
        {
            NoMoreEntries,
            InvalidFileSystem,
            FileSystemError,
            StreamError,
            StreamNotOpened,
            InvalidVersion,
            InvalidSignature,
            FailedToReadFileHeader,
            FailedToReadEntryHeader,
            FailedToReadEntryData,
            InvalidEntrySize,
            InvalidEntryChecksum,
            InvalidEntryZipFormat
        };

        public enum ZipEntryWriterErrorCode
        {
            InvalidFileSystem,
            FileSystemError,
            StreamError,
            FailedToCompressEntry,
            StreamNotOpened
        };

        public enum ZipStatus
        {
            SUCCESS,
            FAILED_TO_ACQUIRE_ZLIB_BUFFER,
            EXCEPTION_IN_ZLIB_STREAM,
            EMPTY_INPUT
        };
    }
}
