/*
 * Serves a native QA automation manager by answering its requests with data read from the running
 * game. Each instance gets an integer id kept in a static map; native code calls the static
 * callbacks with that id, and they route the call to the matching instance. Information requests
 * name a public parameterless method, which is found and invoked by reflection. That method builds
 * JSON and hands it back through SetMethodInfoData. Hierarchy requests walk a scene's display
 * tree, marshal each accepted object into unmanaged memory, and push it to native code one object
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Ixtarex.Util;
using EngineOnline.Engine;


namespace Ixtarex.Engine
{
	[Component("QA Automation", true)]
	public partial class QAAutomationComponent : Component
	{
		/// <summary>
		/// Holds the names of the fields/properties of the array of displayObjects that should be ignored
		/// </summary>
		private HashSet<string> blacklistedProperties = new HashSet<string>(){
			"Mask",
			"Template",
			"RotationX",
			"RotationY",
			"RotationZ",
			"ScaleX",
			"ScaleY",
			"ScaleZ"
		};

		/// <summary>
		/// The id must be assigned before ConstructNative, because the native object is created
		/// with it; the Disposing handler removes the id from the map again.
		/// </summary>
		public QAAutomationComponent()
		{
			instanceId = AssignInstanceId(this);
			Disposing += QAAutomationComponent_Disposing;
			ConstructNative(instanceId, OnAskForInformationDelegate, OnGetHierarchyDelegate, OnRenderForScreenshotDelegate);
		}

		private void QAAutomationComponent_Disposing()
		{
			UnassignInstanceId(instanceId);
		}
		
		/// <summary>
		/// Every scene load then calls StartManager_private, until OnStop unsubscribes.
		/// </summary>
		public override void OnStart()
		{
			base.OnStart();

			World.LoadedScene += Scene_loadedScene;
		}

		public override void OnStop()
		{
			base.OnStop();

			World.LoadedScene -= Scene_loadedScene;
		}

		/// <summary>
		/// Runs the native manager once per engine update.
		/// </summary>
		public override void OnUpdate()
		{
			base.OnUpdate();

			UpdateQAAutomation_private();
        }

		public void GetGeneralInfo()
        {
			JToken jToken = Json.Load("{}");
			jToken["gameName"] = (JToken)GameApplication.Instance.GetSystem<GameDefinitionSystem>().GameName;
			jToken["gameVersion"] = (JToken)GameApplication.Instance.Version;
			jToken["firmwareVersion"] = (JToken)GameApplication.Instance.Firmware;
			// The null-conditional chain produces null instead of throwing when there is no
			// authentication or no device info.
			jToken["deviceModel"] = (JToken)World.GetAuthentication()?.DeviceInfos?.Model.ToString();
			jToken["deviceName"] = (JToken)PlatformInfo.DeviceName;
			jToken["deviceLanguage"] = (JToken)World.GetAuthentication()?.DeviceInfos?.Language;
			jToken["deviceCountry"] = (JToken)World.GetAuthentication()?.DeviceInfos?.Country;
			SetMethodInfoData(jToken.ToCompactString());
		}

		/// <summary>
		/// The screenshot callback ignores the instance id and renders one full frame of the
		/// current world, then reports success.
		/// </summary>
		[MonoTouch.MonoPInvokeCallback(typeof(OnRenderForScreenshot))]
		private static bool RenderForScreenshotStatic(int instance)
		{
			GameApplication.Instance.BeginRenderFrame();
			GameApplication.Instance.World.Render(RenderFilter.All);
			GameApplication.Instance.SwapBuffers();
			GameApplication.Instance.EndRenderFrame();
			
			return true;
		}

		public void GetIsInitialized()
		{
			// nextInstanceId only grows, so this reports 1 once any instance has ever been
			// constructed, even if it was later disposed.
			int isInit = nextInstanceId > 0 ? 1 : 0;
			SetMethodInfoData(" { \"init\": " + isInit + "}");
		}

		public void GetOnlineData()
		{
			JToken jToken = Json.Load("{}");
			// If any step throws, for example Session being null, nothing is sent for this
			// request.
			try
			{
				jToken["datacenter"] = (JToken)(World.GetAuthentication()?.Session?.Federation?.DatacenterName ?? "");
				jToken["environment"] = (JToken)(World.GetAuthentication()?.Session.Silo ?? "");
				jToken["clientId"] = (JToken)GameApplication.Instance.ClientId;
				SetMethodInfoData(jToken.ToCompactString());
			}
			catch
			{
			}
		}

		public void GetSNSInfo()
		{
			// The array is built as text. With two bridges that have info, the result is "[{...},
			// {...}]", and the comma goes only before the second and later entries.
			string snsInfos = "[";
			try
			{
				var social = World.GetSocial().GetUserComponent<SocialComponent>();
				int goodSnsInfos = 0;
				foreach (SnsBridge value in Enum.GetValues(typeof(SnsBridge)))
				{
					var snsInfo = social.GetUserInfos(value);
					if (snsInfo != null)
					{
						if (goodSnsInfos > 0)
						{
							snsInfos += ", ";
						}
						goodSnsInfos++;

						snsInfos += "{\"sns\": \"" + value.ToString() + "\", \"credential\": \"" + (string)snsInfo.Credential + "\" }";
					}
				}
			}
			catch
			{
			}
			// The closing bracket is added after the try, so an exception partway through still
			// sends whatever entries were already built, as a closed array.
			snsInfos += "]";
			SetMethodInfoData(snsInfos);
		}

		public void GetSceneNames()
		{
			var sceneNames = new JArray();
			IEnumerable<SWFComponent> swfComponentList = new List<SWFComponent>();
			// When the world or its level components are missing, the NullReferenceException is
			// swallowed and an empty array "[]" is sent.
			try {
				swfComponentList = GameApplication.Instance.World.LevelComponents.GetComponents<SWFComponent>();
			}
			catch (System.NullReferenceException)
			{ };

			foreach (SWFComponent swfComponent in swfComponentList)
			{
				sceneNames.Add(swfComponent.Name);
			}
			SetMethodInfoData(sceneNames.ToCompactString());
		}

        // NOTIFICATION HIERARCHY
        public event Action PopulateNotificationListEvent;
		public event Action PopulateActiveEventsListEvent;

		public void PopulateNotificationList()
        {
			if (PopulateNotificationListEvent != null)
            {
				PopulateNotificationListEvent();
            }
        }

		public void PopulateActiveEventsList()
		{
			if (PopulateActiveEventsListEvent != null)
			{
				PopulateActiveEventsListEvent();
			}
		}

		public void Scene_loadedScene(object sender, EventArgs e)
		{
			StartManager_private();
		}

		public void GetLocalizerTexts()
		{
			// Unnamed objects are numbered in traversal order from zero on every call, so the same
			// tree gets the same made-up names each time.
			automationIdCounter = 0;  // reset each time we get the hierarchy
			JArray jArray = new JArray();
			foreach (var swfComponent in GameApplication.Instance.World.LevelComponents.GetComponents<SWFComponent>())
			{
				if (swfComponent.Stage != null)
				{
					jArray.Merge(BrowseLocalizerTexts(swfComponent.Stage, swfComponent.Name));
				}
			}
			string jsonData = jArray.ToString();
			// The buffer is one byte longer than the encoded text, and that last byte stays zero.
			var bytes = new byte[Encoding.UTF8.GetByteCount(jsonData) + 1];
			Encoding.UTF8.GetBytes(jsonData, 0, jsonData.Length, bytes, 0);
			SetMethodInfoData(Encoding.UTF8.GetString(bytes));
		}

		/// <summary>
		/// Collects the text of every visible descendant, together with its parent's path, which
		/// starts at the scene name. An invisible object is skipped together with its whole
		/// subtree.
		/// </summary>
		private JArray BrowseLocalizerTexts(Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer item, string path)
		{
			var jArray = new JArray();
			foreach (Ixtarex.Engine.UI.Flash.Display.DisplayObject displayObject in item.Children)
			{
				if (!displayObject.Visible)
				{
					continue;
				}
					
				string displayObjectName = displayObject.Name;
				if (displayObjectName.Length <= 0)
				{
					displayObjectName = automationDefaultId + automationIdCounter;
					automationIdCounter++;
				}

				string text = "";
				// These checks are not exclusive: when an object matches several types, the last
				// matching check sets the text.
				if (displayObject is Ixtarex.Engine.UI.Controls.Button)
				{
					text = (displayObject as Ixtarex.Engine.UI.Controls.Button).Text;
				}
				if (displayObject is Ixtarex.Engine.UI.Controls.TextAnimated)
				{
					text = (displayObject as Ixtarex.Engine.UI.Controls.TextAnimated).Text;
				}
				if (displayObject is Ixtarex.Engine.UI.Controls.TextPane)
				{
					var textPane = displayObject as Ixtarex.Engine.UI.Controls.TextPane;
					if (textPane.Lines != null)
					{
						text = string.Join("", textPane.Lines.ToArray());
					}
				}
				if (displayObject is Ixtarex.Engine.UI.Flash.Text.Textfield)
				{
					text = (displayObject as Ixtarex.Engine.UI.Flash.Text.Textfield).Text;
				}

				// Objects without text add no entry, but their children are still searched.
				if (text.Length > 0)
				{
					jArray.Add(JObject.FromObject(new {path = path, text = text}));
				}

				if (displayObject is Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer)
				{
					jArray.Merge(BrowseLocalizerTexts(displayObject as Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer, path + "/" + displayObjectName));
					Console.Write(path + "/" + displayObjectName + "\n");
				}
			}
			return jArray;
		}

		/// <summary>
		/// Returns false when no SWF component has this name or when its Stage is null. Otherwise
		/// it streams the objects to native code through BrowseHierarchy and returns true. Each
		/// entry in the filters JSON must have filter_prop, filter_op and filter_val, because
		/// SelectToken returns null for a missing key and ToString on that null throws.
		/// </summary>
		public bool GetHierarchy(string sceneName, string path, string extraPropertiesJsonStr, int maxDepth, string filtersJsonStr)
		{
			automationIdCounter = 0;  // reset each time we get the hierarchy
			foreach (var item in GameApplication.Instance.World.LevelComponents.GetComponents<SWFComponent>())
			{
				if (item.Name == sceneName)
				{
					// Extra String to JArray for BrowseHierarchy()
					HashSet<string> extraProperties = null;
					// A null extraPropertiesJsonStr leaves extraProperties null, which tells
					// BrowseHierarchy to report every public member except the blacklisted ones.
					if (extraPropertiesJsonStr != null)
					{
						extraProperties = new HashSet<string>();
						JArray extraPropertiesJArr = Json.LoadArray(extraPropertiesJsonStr);
						foreach (var extraProp in extraPropertiesJArr)
						{
							extraProperties.Add(extraProp.ToString());
						}
					}

					// Filter User Props String to Filter Array
					List<PropertyFilter> filters = new List<PropertyFilter>();
					JArray filtersJsonArr = Json.LoadArray(filtersJsonStr);
					foreach (var filterJS in filtersJsonArr)
					{
						var filter = new PropertyFilter();
						filter.propName = filterJS.SelectToken("filter_prop").ToString();
						filter.operatorType = filterJS.SelectToken("filter_op").ToString();
						filter.propValue = filterJS.SelectToken("filter_val").ToString();
						filters.Add(filter);
					}

					if (item.Stage != null)
					{
						// Objects directly under the stage are reported with path "/", and each
						// deeper level appends "/" and the parent's name to the path it was given.
						BrowseHierarchy(item.Stage, "/", extraProperties, filters);
						return (true);
					}
					else
					{
						return (false);
					}
				}
			}
			return (false);
		}

		public struct PropertyFilter
		{
			public string propName;
			public string operatorType;
			public string propValue;
		};

		const string propFilterDisplayed = "<composite displayed>";

		/// <summary>
		/// Returns a zero-terminated UTF-8 copy in unmanaged memory, which the caller must release
		/// with Marshal.FreeHGlobal. A null string returns IntPtr.Zero.
		/// </summary>
		public static IntPtr NativeUtf8FromString(string managedString)
		{
			if (managedString == null)
			{
				return IntPtr.Zero;
			}
			// The extra byte stays zero and becomes the terminator.
			var bytes = new byte[Encoding.UTF8.GetByteCount(managedString) + 1];
			Encoding.UTF8.GetBytes(managedString, 0, managedString.Length, bytes, 0);
			var nativeUtf8 = Marshal.AllocHGlobal(bytes.Length);
			Marshal.Copy(bytes, 0, nativeUtf8, bytes.Length);
			return nativeUtf8;
		}

		/// <summary>
		/// The pointer must be non-zero and point to a zero-terminated buffer. Bytes are counted up
		/// to the first zero, then decoded as UTF-8.
		/// </summary>
		public static string StringFromNativeUtf8(IntPtr nativeUtf8)
		{
			int len = 0;
			while (Marshal.ReadByte(nativeUtf8, len) != 0) len++;
			byte[] buffer = new byte[len];
			Marshal.Copy(nativeUtf8, buffer, 0, buffer.Length);
			return Encoding.UTF8.GetString(buffer);
		}

		public bool evaluateFilterCond(Ixtarex.Engine.UI.Flash.Display.DisplayObject item, PropertyFilter filter)
		{
			// Only the displayed pseudo-property is understood; a filter on any other name always
			// fails. For value "true" with "==", Visible must be true; "false" with "==" or "true"
			// with "!=" requires Visible to be false.
			if (filter.propName == propFilterDisplayed)
			{
				var filterDisplay = (filter.propValue == "true");
				var filterEval = (filter.operatorType == "==");
				return (item.Visible == (filterDisplay && filterEval));
			}
			else
			{
				return (false);
			}
		}

		/// <summary>
		/// All filters must pass. An empty list accepts every object.
		/// </summary>
		public bool evaluateFilters(Ixtarex.Engine.UI.Flash.Display.DisplayObject item, List<PropertyFilter> filters)
		{
			foreach (var f in filters)
            {
				if (!evaluateFilterCond(item, f))
                {
					return (false);
                }
            }
			return (true);
		}

		/// <summary>
		/// Holds one object's data in managed form. AllocMarshal copies it into a GUIItemPhantom_c
		/// in unmanaged memory, and the finalizer frees that memory.
		/// </summary>
		public class GUIItemWrapper
		{
			GUIItemPhantom_c item;
			public string name;
			public string text;
			public float x;
			public float y;
			public float w;
			public float h;
			public bool visible;
			public JObject properties;
			public IntPtr ptr;

			public GUIItemWrapper()
			{
				item = new GUIItemPhantom_c();
				ptr = IntPtr.Zero;
				item.text = IntPtr.Zero;
				item.visible = false;

				properties = new JObject();
			}
			/// <summary>
			/// FreeHGlobal on IntPtr.Zero does nothing, so a wrapper that was never marshaled, or
			/// has a null name or text, is released without error.
			/// </summary>
			~GUIItemWrapper()
			{
				Marshal.FreeHGlobal(item.name);
				Marshal.FreeHGlobal(item.text);
				Marshal.FreeHGlobal(item.propertiesJsonStr);
				Marshal.FreeHGlobal(ptr);
			}

			/// <summary>
			/// This must be called after every field is set, because the struct is copied once into
			/// memory at ptr.
			/// </summary>
			public void AllocMarshal()
			{
				item.name = NativeUtf8FromString(name);
				item.text = NativeUtf8FromString(text);
				item.x = x;
				item.y = y;
				item.w = w;
				item.h = h;
				item.visible = visible;
				item.propertiesJsonStr = NativeUtf8FromString(properties.ToCompactString());

				ptr = Marshal.AllocHGlobal(Marshal.SizeOf(item));
				Marshal.StructureToPtr(item, ptr, true);
			}
		}

		/// <summary>
		/// Field order and types define the unmanaged layout that native code reads through the
		/// pointer passed to addObjectAtPath_Marshal.
		/// </summary>
		public struct GUIItemPhantom_c
		{
			public IntPtr name;
			public IntPtr text;
			public float x;
			public float y;
			public float w;
			public float h;
			public bool visible;
			public IntPtr propertiesJsonStr;
		};

		public void BrowseHierarchy(Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer item, string path, HashSet<string> extraProperties, List<PropertyFilter> filters)
		{
			foreach (Ixtarex.Engine.UI.Flash.Display.DisplayObject displayObject in item.Children)
			{
				// A rejected object is skipped together with its whole subtree, because the
				// recursion happens only inside this branch.
				if (evaluateFilters(displayObject, filters))
                {
					var _item = new GUIItemWrapper();

					if (displayObject.Name.Length <= 0)
					{
						_item.name = automationDefaultId + automationIdCounter;
						automationIdCounter++;
					}
					else
					{
						_item.name = displayObject.Name;
					}

					// Bounds are measured in the stage's coordinate space.
					var bounds = displayObject.GetBounds(displayObject.Stage);
					_item.x = bounds.X;
					_item.y = bounds.Y;
					_item.w = bounds.Width;
					_item.h = bounds.Height;

					// When the object has no measured height, its height times its absolute Y
					// scale is used instead, and the box is moved up by half of it. With scale 0.5
					// and Height 40, h becomes 20 and y drops by 10.
					if (_item.h == 0)
					{
						// get localizer text height
						var scale = displayObject.AbsoluteScale;
						var scaledHeight = scale[1] * displayObject.Height;
						if (scaledHeight > 0)
						{
							Console.Write(_item.name + ": recalculated height to " + scaledHeight + " and repositioned higher\n");
							_item.h = scaledHeight;
							_item.y -= _item.h / 2;
						}
					}

					_item.visible = displayObject.Visible;

					// Any exception here is swallowed, and whatever text and properties were
					// already set are kept.
					try
					{
						if (displayObject is Ixtarex.Engine.UI.Controls.Button)
						{
							var button = displayObject as Ixtarex.Engine.UI.Controls.Button;
							_item.text = button.Text;
							// The as cast gives null when LabelSprite is not a Textfield; reading
							// StyleSheet on that null throws, and the surrounding catch absorbs
							// it.
							var textFieldStyle = button.LabelSprite as Ixtarex.Engine.UI.Flash.Text.Textfield;
							if (textFieldStyle.StyleSheet != null)
							{
								_item.properties.Add(new JProperty("StyleSheet_ToCSS", textFieldStyle.StyleSheet.ToCSS()));
							}
						}

						if (displayObject is Ixtarex.Engine.UI.Controls.TextAnimated)
						{
							var text = displayObject as Ixtarex.Engine.UI.Controls.TextAnimated;
							_item.text = text.Text;

							if (text.StyleSheet != null)
							{
								_item.properties.Add(new JProperty("StyleSheet_ToCSS", text.StyleSheet.ToCSS()));
							}
						}

						if (displayObject is Ixtarex.Engine.UI.Controls.TextPane)
						{
							var textPane = displayObject as Ixtarex.Engine.UI.Controls.TextPane;
							if (textPane.Lines != null)
							{
								_item.text = string.Join("", textPane.Lines.ToArray());
							}

							if (textPane.StyleSheet != null)
							{
								_item.properties.Add(new JProperty("StyleSheet_ToCSS", textPane.StyleSheet.ToCSS()));
							}
						}

						if (displayObject is Ixtarex.Engine.UI.Flash.Text.Textfield)
						{
							var text = displayObject as Ixtarex.Engine.UI.Flash.Text.Textfield;
							_item.text = text.Text;

							if (text.HtmlText.Length > 0)
							{
								_item.properties.Add(new JProperty("HtmlText", text.HtmlText));
							}

							if (text.StyleSheet != null)
							{
								_item.properties.Add(new JProperty("StyleSheet_ToCSS", text.StyleSheet.ToCSS()));
							}
						}
					}
					catch
					{ };
					
					if (displayObject is Ixtarex.Engine.UI.Flash.Display.Bitmap)
                    {
						try
						{
							var thisbitmapdata = displayObject as Ixtarex.Engine.UI.Flash.Display.Bitmap;
							_item.properties.Add(new JProperty("BitmapData.Path", thisbitmapdata.BitmapData.Path));
						}
						catch
						{ };
                    }
					// The entries added above take priority: the GetValue check skips names that
					// are already present, and JObject.Add would throw on a duplicate.
					var props = displayObject.GetType().GetFieldsOrProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);

					// LEGACY (fixed properties)
					if (extraProperties == null)
					{ 
						// When extraProperties is null, every public member is reported except the
						// blacklisted ones; otherwise only the requested names are reported. Null
						// values are left out, and members whose getters throw are skipped.
						foreach (var prop in props)
						{
							if (!blacklistedProperties.Contains(prop.Name) && _item.properties.GetValue(prop.Name) == null)
							{
								try
								{
									var propValue = prop.GetValue(displayObject);
									if (propValue != null)
									{
										_item.properties.Add(new JProperty(prop.Name, propValue.ToString()));
									}
								}
								catch { };
							}
						}
					}
					// END LEGACY
					// BEGIN GENERICS
					else
					{
						foreach (var prop in props)
						{
							if (extraProperties.Contains(prop.Name) && _item.properties.GetValue(prop.Name) == null)
							{
								try
								{
									var propValue = prop.GetValue(displayObject);
									if (propValue != null)
									{
										_item.properties.Add(new JProperty(prop.Name, propValue.ToString()));
									}
								}
								catch { };
							}
						}
					}
					// END GENERICS

					var methodObj = this.GetType().GetMethod("addObjectAtPath_Marshal");
					// Invokes the native push by reflection with the parent's path, so the native
					// side receives each object under its parent before the object's own children.
					if (methodObj != null)
					{
						var builder = new StringBuilder(path);
						_item.AllocMarshal();
						methodObj.Invoke(this, new object[] { builder, _item.ptr });
					}

					if (displayObject is Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer)
					{
						BrowseHierarchy(displayObject as Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer, path + "/" + _item.name, extraProperties, filters);
					}
				}
			}
		}


		private int instanceId;

		private static int nextInstanceId = 0;

		/// <summary>
		/// Maps the ids given to native code back to instances. Ids are never reused, because
		/// nextInstanceId only grows.
		/// </summary>
		private static Dictionary<int, QAAutomationComponent> instancesIdMap = new Dictionary<int, QAAutomationComponent>();

		public delegate void OnAskForInformation(int instance, string methodName);

		public delegate bool OnGetHierarchy(int instance, string sceneName, string path, string extraPropertiesJson, int maxDepth, string filtersJson);

		public delegate bool OnRenderForScreenshot(int instance);

		/// <summary>
		/// Static fields keep the delegates reachable for as long as native code may call them.
		/// </summary>
		private static OnAskForInformation OnAskForInformationDelegate = AskForInformationStatic;

		private static OnGetHierarchy OnGetHierarchyDelegate = GetHierarchyStatic;

		private static OnRenderForScreenshot OnRenderForScreenshotDelegate = RenderForScreenshotStatic;

		/// <summary>
		/// Shared by both tree walks and reset at the start of each one.
		/// </summary>
		private int automationIdCounter = 0;

		private const string automationDefaultId = "automationMadeUpId_";

		private static int AssignInstanceId(QAAutomationComponent qaAutomationComponent)
		{
			int result = nextInstanceId;
			instancesIdMap[result] = qaAutomationComponent;
			nextInstanceId++;
			return result;
		}

		private static void UnassignInstanceId(int instanceId)
		{
			instancesIdMap.Remove(instanceId);
		}

		[MonoTouch.MonoPInvokeCallback(typeof(OnAskForInformation))]
		private static void AskForInformationStatic(int instance, string methodName)
		{
			if (instancesIdMap.ContainsKey(instance))
			{
				instancesIdMap[instance].AskForInformation(methodName);
			}
		}

		/// <summary>
		/// GetMethod finds only public methods by name. The method is invoked without arguments, so
		/// it must take no parameters, and it reports its result through SetMethodInfoData. Unknown
		/// names are ignored.
		/// </summary>
		private void AskForInformation(string methodName)
		{
			var method = GetType().GetMethod(methodName);
			if (method != null)
			{
				method.Invoke(this, null);
			}
		}

		[MonoTouch.MonoPInvokeCallback(typeof(OnGetHierarchy))]
		private static bool GetHierarchyStatic(int instance, string sceneName, string path, string extraPropertiesJson, int maxDepth, string filtersJson)
		{
			// An id that was never assigned, or was removed by dispose, answers false.
			if (!instancesIdMap.ContainsKey(instance))
				return false;

			return instancesIdMap[instance].GetHierarchy(sceneName, path, extraPropertiesJson, maxDepth, filtersJson);
		}
	}
}
