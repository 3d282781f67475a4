/*
 * Reads device specifications and tuning options as JSON from the atlas GameOptions library and
 * offers the options to the engine's performance option system. OnCreate runs Initialize first,
 * which fills the static device fields and then rebuilds the options dictionary, so the provider
 * already has its options when it is registered. Each option category goes through the same steps:
 * query the text length, allocate a buffer of that capacity, fetch the text, parse it as a JSON
 * object and copy its entries into the one shared dictionary. OnDestroy unregisters the provider
 * and empties that dictionary.
 */
using System.Collections.Generic;
using System.Text;
using Ixtarex.Engine;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Atlas
{
	public class AtlasPerformanceProvider : IPerformanceOptionProvider
	{
        /// <summary>
        /// These fields are static, so every instance shares one set of device values; each starts
        /// empty and holds what the last successful GetDeviceSpecs call wrote.
        /// </summary>
        public static string DeviceArchitecture = "";
        public static string DeviceBuildDevice = "";
        public static string DeviceBuildProduct = "";
        public static string DeviceChipset = "";
        public static string DeviceClientId = "";
        public static string DeviceCPUNumCores = "";
        public static string DeviceFMax = "";
        public static string DeviceCpuReport = "";
        public static string DeviceId = "";
        public static string DeviceFirmware = "";
        public static string DeviceGPU = "";
        public static string DeviceGPUMaxFrequency = "";
        public static string DeviceFeatureLevel = "";
        public static string DeviceH = "";
        public static string DeviceHighestDirectX = "";
        public static string DeviceIsEmulator = "";
        public static string DeviceManufacturer = "";
        public static string DeviceTotalMemory = "";
        public static string DeviceMicroArchitecture = "";
        public static string DeviceModel = "";
        public static string DevicePerpheralType = "";
        public static string DevicePlatform = "";
        public static string DeviceSOC = "";
        public static string DeviceTotalStorageSize = "";
        public static string DeviceUserFolder = "";
        public static string DeviceW = "";

		public void OnCreate()
		{
            Initialize();

            GameApplication.Instance.GetSystem<Engine.PerformanceOptionSystem>().AddProvider(this);
		}

        /// <summary>
        /// Nothing happens per frame; options change only when GetOptions is called again.
        /// </summary>
        public void OnUpdate(double dt)
        {

        }

        public void Initialize()
        {
            // The result of GetDeviceSpecs is ignored, so options still load when device data is
            // unavailable.
            GetDeviceSpecs();
            GetOptions();
        }

		public void GetOptions()
		{
            // Rebuilding from empty drops any keys the library no longer reports.
            options.Clear();

            StringBuilder strData = new StringBuilder(0);
            int dataSize = 0;

            // The library reports the text length first, and the buffer is created with exactly
            // that capacity before the data call fills it.
            atlas.GameOptions.GetIntEffectsSize(ref dataSize);
            if (dataSize > 0)
            {
                strData = new StringBuilder(dataSize);
                atlas.GameOptions.GetIntEffectsData(strData, (uint)dataSize);
                JObject optionsJson = JObject.Parse(strData.ToString());
                // Each JSON value becomes an int boxed into the object map; for example,
                // {"quality": 2} stores options["quality"] = 2.
                Dictionary<string, int> loadedOptions = optionsJson.ToObject<Dictionary<string, int>>();
                foreach (var kv in loadedOptions)
                {
                    options[kv.Key] = kv.Value;
                }

            }

            atlas.GameOptions.GetBoolEffectsSize(ref dataSize);
            if (dataSize > 0)
            {
                strData = new StringBuilder(dataSize);
                atlas.GameOptions.GetBoolEffectsData(strData, (uint)dataSize);
                JObject optionsJson = JObject.Parse(strData.ToString());
                Dictionary<string, bool> loadedOptions = optionsJson.ToObject<Dictionary<string, bool>>();
                foreach (var kv in loadedOptions)
                {
                    // Categories are copied in the order int, bool, float, string, so a key
                    // present in more than one ends with the value and type of the last.
                    options[kv.Key] = kv.Value;
                }

            }

            atlas.GameOptions.GetFloatEffectsSize(ref dataSize);
            if (dataSize > 0)
            {
                strData = new StringBuilder(dataSize);
                atlas.GameOptions.GetFloatEffectsData(strData, (uint)dataSize);
                JObject optionsJson = JObject.Parse(strData.ToString());
                Dictionary<string, float> loadedOptions = optionsJson.ToObject<Dictionary<string, float>>();
                foreach (var kv in loadedOptions)
                {
                    options[kv.Key] = kv.Value;
                }

            }

            atlas.GameOptions.GetStringEffectsSize(ref dataSize);
            if (dataSize > 0)
            {
                strData = new StringBuilder(dataSize);
                atlas.GameOptions.GetStringEffectsData(strData, (uint)dataSize);
                JObject optionsJson = JObject.Parse(strData.ToString());
                Dictionary<string, string> loadedOptions = optionsJson.ToObject<Dictionary<string, string>>();
                foreach (var kv in loadedOptions)
                {
                    options[kv.Key] = kv.Value;
                }
            }
        }

        public bool GetDeviceSpecs()
        {
            int dataSize = 0;

            atlas.GameOptions.GetDeviceSpecsSize(ref dataSize);
            if (dataSize <= 0)
                return false;

            StringBuilder strData = new StringBuilder(dataSize);
            // The native call returns an int that is read as a ResponseValue; any result other
            // than SUCCESS leaves every device field unchanged.
            atlas.ResponseValue result = (atlas.ResponseValue)atlas.GameOptions.GetDeviceSpecsData(strData, (uint)dataSize);
            if (result != atlas.ResponseValue.SUCCESS)
                return false;

            JObject deviceJson = JObject.Parse(strData.ToString());
            // Every value is read as a string, whatever its JSON type.
            Dictionary<string, string> deviceData = deviceJson.ToObject<Dictionary<string, string>>();

            // TryGetValue sets its out target to null when the key is absent, so a key missing
            // from the JSON turns the matching field from empty to null rather than leaving its
            // earlier value.
            deviceData.TryGetValue("ARCHITECTURE", out DeviceArchitecture);
            deviceData.TryGetValue("BUILD_DEVICE", out DeviceBuildDevice);
            deviceData.TryGetValue("BUILD_PRODUCT", out DeviceBuildProduct);
            deviceData.TryGetValue("CHIPSET", out DeviceChipset);
            deviceData.TryGetValue("CLIENT_ID", out DeviceClientId);
            deviceData.TryGetValue("CORES", out DeviceCPUNumCores);
            deviceData.TryGetValue("CPUFMAX", out DeviceFMax);
            deviceData.TryGetValue("CPU_REPORT", out DeviceCpuReport);
            deviceData.TryGetValue("DEVICE_ID", out DeviceId);
            deviceData.TryGetValue("FIRMWARE", out DeviceFirmware);
            deviceData.TryGetValue("GPU", out DeviceGPU);
            deviceData.TryGetValue("GPU_MAX_FREQ", out DeviceGPUMaxFrequency);
            deviceData.TryGetValue("GRAPHICS_FEATURE_LEVEL", out DeviceFeatureLevel);
            deviceData.TryGetValue("H", out DeviceH);
            deviceData.TryGetValue("HIGHEST_DIRECTX_SUPPORTED", out DeviceHighestDirectX);
            deviceData.TryGetValue("IS_EMULATOR", out DeviceIsEmulator);
            deviceData.TryGetValue("MANUF", out DeviceManufacturer);
            deviceData.TryGetValue("MEM_T", out DeviceTotalMemory);
            deviceData.TryGetValue("MICRO_ARCHITECTURE", out DeviceMicroArchitecture);
            deviceData.TryGetValue("MODEL", out DeviceModel);
            deviceData.TryGetValue("PERIPHERAL_TYPE", out DevicePerpheralType);
            deviceData.TryGetValue("PLATFORM", out DevicePlatform);
            deviceData.TryGetValue("SOC", out DeviceSOC);
            deviceData.TryGetValue("TOTAL_STORAGE_SIZE", out DeviceTotalStorageSize);
            deviceData.TryGetValue("USER_FOLDER", out DeviceUserFolder);
            deviceData.TryGetValue("W", out DeviceW);

            // A true result means the data was fetched and parsed; it says nothing about how many
            // of the keys were found.
            return true;
        }

		public void OnDestroy()
		{
            // The provider is removed from the system before its options are emptied; a later
            // OnCreate registers it again and reloads them.
            GameApplication.Instance.GetSystem<Engine.PerformanceOptionSystem>().RemoveProvider(this);
            options.Clear();
        }

        /// <summary>
        /// This explicit interface member returns the same dictionary object, so readers through
        /// the interface see each later rebuild without needing a new reference.
        /// </summary>
        IReadOnlyDictionary<string, object> IPerformanceOptionProvider.Options => options;
        /// <summary>
        /// Values are boxed int, bool, float or string, depending on which category supplied the
        /// key.
        /// </summary>
        private Dictionary<string, object> options = new Dictionary<string, object>();
	}
}
