/*
 * Runs the car customization screen: a full-viewport, nearly transparent blocker, a container
 * sized to the close button, and a sub-view stack whose registered sub-view types are all hosted
 * inside this view. Init runs when the view is added to the stage and creates the stack, which
 * OnPush needs. OnPush then opens the body sub-view and snapshots the car's customization, and
 * OnPop reports changes against that snapshot. A Win32-only debug section saves, loads and deletes
 * customizations of the currently pushed view's car in SavedCustomization.json in the working
 * directory, reached through a static reference set while the view is pushed.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Menus.CarCenter.Utils;
using UserInterface.Menus.CarCenter.Customization.SubViews;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine;
using static Game.Components.PlayerProfile.CustomizationComponent;
using Game.Utils;
using Ixtarex.Util;
using Ixtarex.Aspects;
using Newtonsoft.Json.Linq;
using System.IO;
using Newtonsoft.Json;
using System.Text;
using UserInterface.Utilities;
using UserInterface.Prompts;
using Ixtarex.Engine.UI.Diagnostics;

namespace UserInterface.Menus.CarCenter.Customization
{
    public partial class CarCustomizationRootView : CarDetailView
    {
        public delegate void OnColorChanged(MaterialPreset preset);
        public delegate void ToggleHomeButton(bool show);
        public delegate void StackEmpty();
        
        private RectangleSprite _blocker;
        /// <summary>
        /// Raised by ColorChanged and by LoadCustomization with the car's new current preset.
        /// </summary>
        public OnColorChanged onColorChanged;
        public ToggleHomeButton OnToggleHomeButton;
        public StackEmpty OnStackEmpty;

        private const float _buttonCloseWidth = 130;
        private const float _buttonCloseHeight = 93;
        public CarCustomizationSubViewStack ViewStack { get { return _viewStack; } }

        private CarCustomizationSubViewStack _viewStack;
        private CustomizationArgs _args;
        /// <summary>
        /// Snapshot taken in OnPush and handed to TrackCustomizationChanged in OnPop, so changes
        /// are measured against the state the screen opened with.
        /// </summary>
        private CarCustomizationBackup _initialCustomization;

        #region Debug
        /// <summary>
        /// Set in OnPush and cleared in OnPop. Every debug member returns early or lists only a
        /// placeholder while it is null, so they act only on the pushed view. Being static, it
        /// tracks one instance at a time.
        /// </summary>
        private static CarCustomizationRootView customViewFocus = null;
        /// <summary>
        /// Cached file document, filled lazily by the customs getter. Its "data" array holds
        /// entries with carId, carCustomization as a serialized string, and optionally
        /// materialPreset as a serialized string.
        /// </summary>
        private static JObject customDataJson = null;

        /// <summary>
        /// Choices for SaveCustomization's parameter. "New" and the placeholder keys map to null;
        /// the other keys map to existing file entries to overwrite.
        /// </summary>
        private static Dictionary<string, object> customsSave
        {
            get
            {
                if (PlatformInfo.CurrentPlatform != PlatformInfo.PlatformType.Win32)
                    return new Dictionary<string, object>() { { "Win32 only", null } };
                else
                {
                    if (customViewFocus == null)
                        return new Dictionary<string, object>() { { "Only CustomRoot", null } };

                    var dictionary = new Dictionary<string, object>() { { "New", null } };
                    // Reading customs also loads or creates customDataJson. SaveCustomization
                    // needs that to have happened, because it does nothing while the document
                    // lacks "data".
                    foreach (var item in customs)
                        dictionary.Add(item.Key, item.Value);

                    return dictionary;
                }
            }
        }

        [DebugAttribute("CarCustom")]
        public static void SaveCustomization([DebugMethodParam("customsSave")] JObject obj)
        {
            if (PlatformInfo.CurrentPlatform != PlatformInfo.PlatformType.Win32)
                return;

            if (customViewFocus == null)
                return;

            if (customDataJson != null && customDataJson.ContainsKey("data"))
            {
                // When an existing entry is chosen, its fields are written into that same array
                // element, so it is updated in place and not appended again.
                var jobj = obj ?? new JObject();
                jobj["carId"] = customViewFocus._args.car.CarID;
                CarCustomization carCustomization;
                // If the car has no customization record, nothing is written and no prompt is
                // shown.
                if (customViewFocus._args.customization.CarCustomizations.TryGetValue(customViewFocus._args.car.CarID, out carCustomization))
                {
                    // Stored as a JSON string inside the JSON, which LoadCustomization reads back
                    // with SafeGetString and deserializes.
                    jobj["carCustomization"] = Newtonsoft.Json.JsonConvert.SerializeObject(carCustomization);
                    var materialpreset = customViewFocus._args.customization.GetCurrentCustomPreset(customViewFocus._args.car.CarID);
                    // Written only when a custom preset is current. An overwritten entry otherwise
                    // keeps whatever materialPreset it had before.
                    if (materialpreset != null)
                        jobj["materialPreset"] = Newtonsoft.Json.JsonConvert.SerializeObject(materialpreset);

                    if (obj == null)
                        ((customDataJson["data"] as JArray)).Add(jobj);
                    // FileMode.Create truncates, so the whole document is rewritten. The relative
                    // path resolves against the current directory, which is what the prompt shows.
                    using (FileStream fs = File.Open("SavedCustomization.json", FileMode.Create))
                    {
                        byte[] jsonContent = Encoding.UTF8.GetBytes(Json.ToCompactString(customDataJson));
                        fs.Write(jsonContent, 0, jsonContent.Length);
                        fs.Close();
                    }
                    PromptData promptData = new PromptData();
                    promptData.title = "Custom Save File";
                    promptData.desc = "The save file can be found at the same place as the executable\n" + Directory.GetCurrentDirectory() + "\\SavedCustomization.json";
                    DisplayObjectUtilities.GetRoot(customViewFocus.Stage).PromptManager.ShowPrompt(promptData);
                }
            }
        }

        /// <summary>
        /// Same entries as customs but copied, with a "None" key mapping to null when the car has
        /// none, so Load and Delete return early on it.
        /// </summary>
        private static Dictionary<string, object> customsLoad
        {
            get
            {
                if (PlatformInfo.CurrentPlatform != PlatformInfo.PlatformType.Win32)
                    return new Dictionary<string, object>() { { "Win32 only", null } };
                else
                {
                    if (customViewFocus == null)
                        return new Dictionary<string, object>() { { "Only CustomRoot", null } };

                    var d = new Dictionary<string, object>(customs);
                    if (d.Count == 0)
                        d.Add("None", null);

                    return d;
                }
            }
        }

        [DebugAttribute("CarCustom")]
        public static void LoadCustomization([DebugMethodParam("customsLoad")] JObject obj)
        {
            if (PlatformInfo.CurrentPlatform != PlatformInfo.PlatformType.Win32)
                return;

            if (obj == null || customViewFocus == null)
                return;

            CarCustomization carCustomization;
            // The serialized CarCustomization string stored by SaveCustomization, or empty, in
            // which case nothing is loaded.
            var partName = obj.SafeGetString("carCustomization");
            if (customViewFocus._args.customization.CarCustomizations.TryGetValue(customViewFocus._args.car.CarID, out carCustomization))
            {
                if (!string.IsNullOrEmpty(partName))
                {
                    var loadedCarCustomization = (CarCustomization)Newtonsoft.Json.JsonConvert.DeserializeObject(partName, typeof(CarCustomization));
                    // The saved material preset is restored only when the loaded preset name
                    // starts with "custom".
                    if (loadedCarCustomization.MaterialPreset?.StartsWith("custom") == true)
                    {
                        var partMaterial = obj.SafeGetString("materialPreset");
                        if (!string.IsNullOrEmpty(partMaterial))
                        {
                            var materialPreset = (CustomMaterialPreset)Newtonsoft.Json.JsonConvert.DeserializeObject(partMaterial, typeof(CustomMaterialPreset));
                            // Looks for an existing custom preset with the same main color,
                            // secondary color and shader. FirstOrDefault on the key/value pairs
                            // yields a default pair whose Value is null when none matches.
                            var existMat = customViewFocus._args.customization.CustomMaterialPresets.Where(cmp => cmp.Value.MainColor == materialPreset.MainColor && cmp.Value.SecondaryColor == materialPreset.SecondaryColor && cmp.Value.Shader == materialPreset.Shader).FirstOrDefault().Value;
                            if (existMat != null)
                                customViewFocus._args.customization.SaveCustomPreset(existMat, customViewFocus._args.car.CarID);
                            else
                            {
                                // The new preset takes its id from CustomMaterialPresetIndex
                                // before it is saved for this car.
                                materialPreset.Id = customViewFocus._args.customization.CustomMaterialPresetIndex.ToString();
                                customViewFocus._args.customization.SaveCustomPreset(materialPreset, customViewFocus._args.car.CarID);
                            }
                            // The preset name read from the file is replaced with the one in the
                            // car's customization object fetched above, so the file's custom id is
                            // not applied directly.
                            loadedCarCustomization.MaterialPreset = carCustomization.MaterialPreset;
                        }
                    }
                    // Stores the loaded customization, applies it to the car's root object,
                    // recomputes the current preset against the default, and notifies listeners so
                    // the screen shows the result.
                    customViewFocus._args.customization.SaveSpecialCustomization(customViewFocus._args.car.CarID, loadedCarCustomization);
                    customViewFocus._args.customization.ApplyAllCustomization(customViewFocus._args.car.CarID, customViewFocus._args.rootObj);
                    customViewFocus._args.currentPreset = customViewFocus._args.customization.GetCurrentPreset(customViewFocus._args.car.CarID, customViewFocus._args.defaultPreset);
                    customViewFocus.onColorChanged?.Invoke(customViewFocus._args.currentPreset);
                }
            }
        }

        [DebugAttribute("CarCustom")]
        public static void DeleteCustomization([DebugMethodParam("customsLoad")] JObject obj)
        {
            if (PlatformInfo.CurrentPlatform != PlatformInfo.PlatformType.Win32)
                return;

            if (obj == null)
                return;

            var data = customDataJson["data"];
            // The file is rewritten only when the chosen entry was actually found and removed from
            // the array.
            if ((data as JArray).Remove(obj))
            {
                using (FileStream fs = File.Open("SavedCustomization.json", FileMode.Create))
                {
                    byte[] jsonContent = Encoding.UTF8.GetBytes(Json.ToCompactString(customDataJson));
                    fs.Write(jsonContent, 0, jsonContent.Length);
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Entries of the saved file that belong to the focused view's car, keyed for the debug
        /// menu.
        /// </summary>
        private static Dictionary<string, object> customs
        {
            get
            {
                if (PlatformInfo.CurrentPlatform != PlatformInfo.PlatformType.Win32)
                    return new Dictionary<string, object>();
                else
                {
                    if (customViewFocus == null)
                        return new Dictionary<string, object>();

                    // The file is read at most once while the cache is null. A missing or empty
                    // file leaves it null, and the else branch below then creates an empty
                    // {"data": []} document.
                    if (customDataJson == null)
                    {
                        if (File.Exists("SavedCustomization.json"))
                        {
                            using (FileStream fs = File.Open("SavedCustomization.json", FileMode.Open))
                            {
                                if (fs.Length > 0)
                                {
                                    byte[] content = new byte[fs.Length];
                                    fs.Read(content, 0, (int)fs.Length);

                                    var text = Encoding.UTF8.GetString(content);
                                    customDataJson = Json.LoadObject(text);
                                }

                                fs.Close();
                            }
                        }
                    }

                    var dictionary = new Dictionary<string, object>();
                    if (customDataJson != null && customDataJson.ContainsKey("data"))
                    {
                        string carId;
                        int customsIndex = 0;
                        foreach (var d in (customDataJson["data"] as JArray).AsEnumerable().Where(token =>
                        {
                            // carId is assigned inside the filter, so entries without a carId or
                            // for another car are skipped.
                            return !string.IsNullOrEmpty(carId = token.SafeGetString("carId")) && carId == customViewFocus._args.car.CarID;
                        }))
                        {
                            string entryKey;

                            // Without a root-level customName, keys count up per matching entry:
                            // "0", "1", "2"...
                            if (!customDataJson.ContainsKey("customName"))
                                entryKey = (customsIndex++).ToString();
                            else
                                entryKey = customDataJson["customName"].ToString();

                            dictionary.Add(entryKey, d);
                        }
                    }
                    else
                    {
                        customDataJson = new JObject();
                        customDataJson["data"] = new JArray();
                    }

                    return dictionary;
                }
            }
        }
        #endregion

        public CarCustomizationRootView()
        {
            // Setup waits until the view is on the stage, because it sizes itself from
            // LocalViewport.
            AddedToStage += Init;
        }


        public override void OnPush(ViewsStackActionArgs<CarDetailView> actionArgs, params object[] args)
        {
            base.OnPush(actionArgs, args);

            // args[0] must be a CustomizationArgs. _viewStack must already exist, which requires
            // Init to have run first.
            _args = args[0] as CustomizationArgs;
            _viewStack.Push(typeof(CarCustomizationBodySubView), _args);

            _initialCustomization = _args.customization.GetBackup(_args.car.CarID);
            // Enables the debug save/load/delete members for this view until OnPop.
            customViewFocus = this;
        }

        public override void OnPop(ViewsStackActionArgs<CarDetailView> actionArgs)
        {
            base.OnPop(actionArgs);
            // Compares the car's current customization against the backup taken in OnPush.
            _args.customization.TrackCustomizationChanged(_args.car.CarID, _initialCustomization);
            customViewFocus = null;
        }


        private void OnSubViewToggleHomeButton(bool show)
        {
            OnToggleHomeButton?.Invoke(show);
        }

        private void Init(object sender, EventArgs e)
        {
            Rectangle localViewport = LocalViewport;

            AnchorBounds = new Rectangle(0, 0, localViewport.Width, localViewport.Height);

            // Covers the full anchor bounds at near-zero alpha with mouse input disabled on itself
            // and its children.
            _blocker = new RectangleSprite(AnchorBounds, Color32.Black, Color32.Black, 1, -1, -1);
            _blocker.Alpha = 0.0001f;
            _blocker.MouseEnabled = _blocker.MouseChildren = false;
            AddChild(_blocker);

            ContainerControl containerControl = new ContainerControl();
            // Sized from the close-button constants, 130 by 93, at the top-left corner.
            containerControl.AnchorBounds = new Rectangle(0, 0, _buttonCloseWidth, _buttonCloseHeight);
            AddChild(containerControl);

            _viewStack = new CarCustomizationSubViewStack();

            // Each sub-view type gets this view as its container, so sub-views pushed on the stack
            // are shown inside it.
            _viewStack.RegisterTypeContainer(typeof(CarCustomizationOfficialColorsSubView), this);
            _viewStack.RegisterTypeContainer(typeof(CarCustomizationCustomColorsSubView), this);
            _viewStack.RegisterTypeContainer(typeof(CarCustomizationRootSubView), this);
            _viewStack.RegisterTypeContainer(typeof(CarCustomizationBodySubView), this);
            _viewStack.RegisterTypeContainer(typeof(CarCustomizationCarbonPickerSubView), this);
            _viewStack.RegisterTypeContainer(typeof(CarCustomizationPartsCustomColorsSubView), this);
            _viewStack.RegisterTypeContainer(typeof(DecalsSubView), this);
            _viewStack.RegisterTypeContainer(typeof(DecalsCustomSubView), this);

            _viewStack.Change += OnStackChange;
        }

        private void ColorChanged(MaterialPreset preset)
        {
            // Keeps _args.currentPreset in step with the colour shown before forwarding to
            // listeners.
            _args.currentPreset = preset;
            onColorChanged?.Invoke(preset);
        }
    }
}
