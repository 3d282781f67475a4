/*
 * Bridges a key-value preference store in the native engine library to managed code and mirrors
 * attributed settings properties into it. LoadPreferences and SavePreferences scan the settings
 * components whose class carries AppPreferencesClassAttribute and pick the members tagged with a
 * subclass of AppPreferencesPropertyAttribute. They hand each member to LoadProperty or
 * SaveProperty, which choose the typed Get or Set wrapper from the property type. Each typed
 * wrapper marshals its string arguments through UTF8StringMarshaler, calls the native entry point
 * and then frees those buffers. The static constructor ties LoadPreferences to the application
 * resume event, and the instance part keeps a native handle under a Dispose pattern.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	public class AppPreferences:INativeReference, IDisposable
	{
		#region Constructors
		/// <summary>
		/// Set by Dispose2 once cleanup has run, so a second Dispose call does nothing.
		/// </summary>
		private bool disposed=false;
		#endregion
		#region Destructors
		/// <summary>
		/// Frees the native object behind self; only CloseHandle calls it, and only when this
		/// wrapper owns the handle.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "AppPreferences_Destruct", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		static extern void AppPreferences_Destruct(IntPtr self);
		#endregion
		#region Static
		/// <summary>
		/// Every static entry point below takes the key as a managed string passed through the
		/// default interop marshaler; bool results and bool arguments use one-byte I1 marshaling.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "AppPreferences_PreferenceExists", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		[return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I1)]
		static extern bool AppPreferences_PreferenceExists(string key);
		/// <summary>
		/// Returns a raw native pointer instead of a string, so GetPreferenceAsString can convert
		/// it with UTF8StringMarshaler.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "AppPreferences_GetPreferenceAsString", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		static extern IntPtr AppPreferences_GetPreferenceAsString(string key, string defaultValue);
		[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "AppPreferences_GetPreferenceAsInt", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		static extern int AppPreferences_GetPreferenceAsInt(string key, int defaultValue);
		[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "AppPreferences_GetPreferenceAsFloat", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		static extern float AppPreferences_GetPreferenceAsFloat(string key, float defaultValue);
		[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "AppPreferences_GetPreferenceAsBool", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		[return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I1)]
		static extern bool AppPreferences_GetPreferenceAsBool(string key, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I1)] bool defaultValue);
		/// <summary>
		/// The four setters map to distinct native names (no suffix, 0, 1, 2) for bool, int, float
		/// and string; the parameter named defaultValue is the value that gets stored.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "AppPreferences_SetPreference", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		static extern void AppPreferences_SetPreference(string key, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I1)] bool defaultValue);
		[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "AppPreferences_SetPreference0", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		static extern void AppPreferences_SetPreference0(string key, int defaultValue);
		[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "AppPreferences_SetPreference1", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		static extern void AppPreferences_SetPreference1(string key, float defaultValue);
		[System.Runtime.InteropServices.DllImportAttribute("nativeengine", EntryPoint = "AppPreferences_SetPreference2", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		static extern void AppPreferences_SetPreference2(string key, string defaultValue);
		
		/// <summary>
		/// A static constructor runs once, before the first use of AppPreferences, so reloading on
		/// resume is only wired up after something has touched this class.
		/// </summary>
		static AppPreferences()
		{
			GameApplication.Instance.AppResumed += GameApplication_AppResumed;
		}

		//App Resume
		private static void GameApplication_AppResumed()
		{
			// Re-reads every attributed property from the native store each time the application
			// resumes.
			LoadPreferences();
		}
				
		public static void LoadPreferences()
		{ 
			// Only components whose runtime type carries AppPreferencesClassAttribute itself take
			// part; the attribute type is compared with ==, so subclasses of that attribute do not
			// count.
			foreach(var comp in  (from x in GameApplication.Instance.Settings.AllComponents.OfType<AbstractSettingsComponent>()
								  where Ixtarex.Util.MoreReflection.CustomAttributes(x.GetType()).Any(y=>y.AttributeType == typeof(AppPreferencesClassAttribute)) select x))
			 {
				var type = comp.GetType();
				// A member qualifies when one of its attributes is a strict subclass of
				// AppPreferencesPropertyAttribute; public static and instance members are both
				// searched, and the list is built in full before any property is loaded.
				foreach(var prop in (from x in Ixtarex.Util.MoreReflection.GetFieldsOrProperties(type, System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Instance) 
				          where x.MemberInfo.CustomAttributes.Any(z=>z.AttributeType.IsSubclassOf(typeof(AppPreferencesPropertyAttribute))) select x).ToList())
				{
				  // Only the type is passed; LoadProperty looks up the component instance from
				  // Settings by that type.
				  LoadProperty(type, (System.Reflection.PropertyInfo)prop.MemberInfo);
				}
			} 
		}

		/// <summary>
		/// Same selection of components and members as LoadPreferences, but each property's current
		/// value is written to the native store.
		/// </summary>
		public static void SavePreferences()
		{
			foreach(var comp in  (from x in GameApplication.Instance.Settings.AllComponents.OfType<AbstractSettingsComponent>()
			                      where Ixtarex.Util.MoreReflection.CustomAttributes(x.GetType()).Any(y=>y.AttributeType == typeof(AppPreferencesClassAttribute)) select x))
			{
				var type = comp.GetType();
				foreach(var prop in (from x in Ixtarex.Util.MoreReflection.GetFieldsOrProperties(type, System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Instance) 
				                     where x.MemberInfo.CustomAttributes.Any(z=>z.AttributeType.IsSubclassOf(typeof(AppPreferencesPropertyAttribute))) select x).ToList())
				{
					SaveProperty(comp, type, (System.Reflection.PropertyInfo)prop.MemberInfo);
				}
			}
		}

		/// <summary>
		/// Writes one property's current value under its attribute's key. Static properties are
		/// read without an instance; instance properties are read from the component that Settings
		/// returns for classType, and the method returns silently when there is none.
		/// </summary>
		private static void SaveProperty(AbstractSettingsComponent comp, System.Type classType, System.Reflection.PropertyInfo property)
		{
			var attribute = (AppPreferencesPropertyAttribute)property.GetCustomAttribute(typeof(AppPreferencesPropertyAttribute));
			// A null or empty key means the property is not persisted.
			if(string.IsNullOrEmpty(attribute.Key))
				return; 
			
			object inst = null;
			object value = null;
			// Static properties store their current value, read without an instance.
			if(property.GetMethod.IsStatic)
			{
				value = property.GetValue(null);
			}
			else
			{
				inst = GameApplication.Instance.Settings.GetComponent(classType);
				if(inst == null)
					return;
				value = property.GetValue(inst);
			}
			// Value types get a typed setter below; strings are stored as they are, and every
			// other type is stored as the text Convert.ToString gives for it.
			if(Ixtarex.Util.MoreReflection.IsValueType(property.PropertyType))
			{   
		      // bool goes to the bool setter; float, double and decimal are narrowed with
		      // Convert.ToSingle (2.5m becomes 2.5f); any other value type is unboxed as int, so
		      // the boxed value has to be an int or an int-backed enum.
		      if(property.PropertyType == typeof(bool))
				SetPreference(attribute.Key, (bool)value);
			  else if(property.PropertyType == typeof(float) || property.PropertyType == typeof(double) || property.PropertyType == typeof(decimal))
				SetPreference(attribute.Key, Convert.ToSingle(value));
			  else
				SetPreference(attribute.Key, (int)value);
			}
			// string
		    else if(property.PropertyType == typeof(string))
				SetPreference(attribute.Key, (string)value);
			// others
		    else
				SetPreference(attribute.Key, Convert.ToString(value));
		}

		/// <summary>
		/// Reads one property back from the native store and assigns it. The value passed to the
		/// native getter as the default is the attribute's GetDefaultValue for static properties
		/// and the current property value for instance properties.
		/// </summary>
		private static void LoadProperty(System.Type classType, System.Reflection.PropertyInfo property)
		{
			var attribute = (AppPreferencesPropertyAttribute)property.GetCustomAttribute(typeof(AppPreferencesPropertyAttribute));
			if(string.IsNullOrEmpty(attribute.Key))
				return; 
			
			object inst = null;
			object value = null;
			// For static properties inst stays null, so every SetValue below assigns the static
			// property.
			if(property.GetMethod.IsStatic)
			{
				value = attribute.GetDefaultValue();
			}
			else
			{
				inst = GameApplication.Instance.Settings.GetComponent(classType);
				if(inst == null)
					return;
				value = property.GetValue(inst);
			}
			// Float and double use the float getter; decimal is read as float and rebuilt with new
			// decimal(float), which keeps about seven significant digits (a stored 0.1f returns as
			// 0.1m); other value types use the int getter. For reference types, a property whose
			// type string is assignable to (such as object) is loaded as text, and its current
			// value serves as the default only if it is already a string; any other type is left
			// unchanged.
			if(Ixtarex.Util.MoreReflection.IsValueType(property.PropertyType))
			{   
		      if(property.PropertyType == typeof(bool))
				 property.SetValue(inst, GetPreferenceAsBool(attribute.Key, (bool)value));
			  else if(property.PropertyType == typeof(float) || property.PropertyType == typeof(double))
				 property.SetValue(inst, GetPreferenceAsFloat(attribute.Key, Convert.ToSingle(value)));
			  else if(property.PropertyType == typeof(decimal))
                 property.SetValue(inst, new decimal(GetPreferenceAsFloat(attribute.Key, Convert.ToSingle(value))));
			  else 
				 property.SetValue(inst, GetPreferenceAsInt(attribute.Key, (int)value));
			}
            // string      
		    else if(property.PropertyType == typeof(string))
				  property.SetValue(inst,  GetPreferenceAsString(attribute.Key, (string)value));
			// others
		    else if(property.PropertyType.IsAssignableFrom(typeof(string)))
				  property.SetValue(inst,  GetPreferenceAsString(attribute.Key, value as string));
		}

		/// <summary>
		/// Each public wrapper follows the same steps: encode the key into a native UTF-8 buffer,
		/// replace the managed key with the text PtrToStringAnsi reads back from that buffer when
		/// the pointer is non-zero, call native code with that string, then release the buffer
		/// after the call has returned.
		/// </summary>
		public static bool PreferenceExists(string key)
		{
			IntPtr keyPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
			if (keyPtr != IntPtr.Zero)
			{
				key = Marshal.PtrToStringAnsi(keyPtr);
			}
			bool exists = AppPreferences_PreferenceExists(key);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(keyPtr);
			return exists;
		}

		/// <summary>
		/// Key and defaultValue both take the UTF-8 round trip; the native result pointer is
		/// converted by the same marshaler before the two argument buffers are released.
		/// </summary>
		public static string GetPreferenceAsString(string key, string defaultValue)
		{
			IntPtr keyPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
			if (keyPtr != IntPtr.Zero)
			{
				key = Marshal.PtrToStringAnsi(keyPtr);
			}
			IntPtr defaultValuePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(defaultValue);
			if (defaultValuePtr != IntPtr.Zero)
			{
				defaultValue = Marshal.PtrToStringAnsi(defaultValuePtr);
			}
			IntPtr resultPtr = AppPreferences_GetPreferenceAsString(key, defaultValue);
			string result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(resultPtr);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(keyPtr);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(defaultValuePtr);
			return result;
		}

		/// <summary>
		/// Only the key needs marshaling; LoadProperty passes the property's current value as
		/// defaultValue.
		/// </summary>
		public static int GetPreferenceAsInt(string key, int defaultValue)
		{
			IntPtr keyPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
			if (keyPtr != IntPtr.Zero)
			{
				key = Marshal.PtrToStringAnsi(keyPtr);
			}
			int result = AppPreferences_GetPreferenceAsInt(key, defaultValue);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(keyPtr);
			return result;
		}

		/// <summary>
		/// LoadProperty also uses this for double and decimal properties, so their values pass
		/// through float precision.
		/// </summary>
		public static float GetPreferenceAsFloat(string key, float defaultValue)
		{
			IntPtr keyPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
			if (keyPtr != IntPtr.Zero)
			{
				key = Marshal.PtrToStringAnsi(keyPtr);
			}
			float result = AppPreferences_GetPreferenceAsFloat(key, defaultValue);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(keyPtr);
			return result;
		}

		public static bool GetPreferenceAsBool(string key, bool defaultValue)
		{
			IntPtr keyPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
			if (keyPtr != IntPtr.Zero)
			{
				key = Marshal.PtrToStringAnsi(keyPtr);
			}
			bool result = AppPreferences_GetPreferenceAsBool(key, defaultValue);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(keyPtr);
			return result;
		}

		/// <summary>
		/// SaveProperty calls this overload and the int, float and string overloads with the key
		/// taken from the property's attribute.
		/// </summary>
		public static void SetPreference(string key, bool defaultValue)
		{
			IntPtr keyPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
			if (keyPtr != IntPtr.Zero)
			{
				key = Marshal.PtrToStringAnsi(keyPtr);
			}
			AppPreferences_SetPreference(key, defaultValue);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(keyPtr);
		}

		public static void SetPreference(string key, int defaultValue)
		{
			IntPtr keyPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
			if (keyPtr != IntPtr.Zero)
			{
				key = Marshal.PtrToStringAnsi(keyPtr);
			}
			AppPreferences_SetPreference0(key, defaultValue);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(keyPtr);
		}

		public static void SetPreference(string key, float defaultValue)
		{
			IntPtr keyPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
			if (keyPtr != IntPtr.Zero)
			{
				key = Marshal.PtrToStringAnsi(keyPtr);
			}
			AppPreferences_SetPreference1(key, defaultValue);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(keyPtr);
		}

		/// <summary>
		/// The stored string takes the same UTF-8 round trip as the key, and both buffers are
		/// released after the native call.
		/// </summary>
		public static void SetPreference(string key, string defaultValue)
		{
			IntPtr keyPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(key);
			if (keyPtr != IntPtr.Zero)
			{
				key = Marshal.PtrToStringAnsi(keyPtr);
			}
			IntPtr defaultValuePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(defaultValue);
			if (defaultValuePtr != IntPtr.Zero)
			{
				defaultValue = Marshal.PtrToStringAnsi(defaultValuePtr);
			}
			AppPreferences_SetPreference2(key, defaultValue);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(keyPtr);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(defaultValuePtr);
		}
		#endregion
		#region Functions
		#endregion
		#region Properties
		#endregion
		#region Events/Delegates
		#endregion
		#region Fields
		/// <summary>
		/// Native handle; zero means not yet set or already released.
		/// </summary>
		[Ixtarex.Templates.TemplateIgnoreAttribute( true )]
		private IntPtr self = IntPtr.Zero;
		[Ixtarex.Templates.TemplateIgnoreAttribute( true )]
		IntPtr INativeReference.Self
		{
			get
			{
				// A zero handle is reported as disposed, so any use of Self after CloseHandle
				// throws ObjectDisposedException before native code is reached.
				if (this.self == IntPtr.Zero)
				{
			throw new ObjectDisposedException("Object "+GetType().Name+" is disposed.");
				}
				return self;
			}
		}
		/// <summary>
		/// Raised from Dispose2 only on an explicit Dispose and before the handle is closed, so
		/// handlers can still use Self.
		/// </summary>
		protected event Action Disposing;
		
		/// <summary>
		/// Stores the handle and whether this wrapper owns it; a borrowed handle (autoDestroy
		/// false) is never destructed, and the finalizer is suppressed for it.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy=true)
		{

			self=_self;
			this.autoDestroy=autoDestroy;
			if (!this.autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}
		/// <summary>
		/// Destructs only a non-zero, owned handle, then zeros self so later calls through Self see
		/// the object as disposed.
		/// </summary>
		private void CloseHandle()
		{
        if(this.self != IntPtr.Zero && this.autoDestroy == true)
        {
		    AppPreferences_Destruct(self);
		    this.self = IntPtr.Zero;
		    }
		}
		/// <summary>
		/// Runs the cleanup once and suppresses the finalizer, so the warning in ~AppPreferences is
		/// not printed after a proper Dispose.
		/// </summary>
		void IDisposable.Dispose()
		{
			Dispose2(disposing : true);
			GC.SuppressFinalize(this);
		}
		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// The disposed flag keeps this to one run; the Disposing event fires only when disposing
		/// is true, while CloseHandle runs in either case.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					Action action = this.Disposing;
					if (action != null)
					{
						action();
					}
				}
				CloseHandle();
				disposed = true;
			}
		}

		/// <summary>
		/// Only logs; it calls neither Dispose2 nor CloseHandle, so an owned handle that was never
		/// disposed is not destructed here.
		/// </summary>
		~AppPreferences()
		{
			// Do not re-create Dispose clean-up code here.
			// Finalizer. Dispose() must be called manually!
			System.Console.WriteLine("WARNING: Object of type AppPreferences was not disposed");
		}
		/// <summary>
		/// Ownership defaults to true until InitSelf states otherwise.
		/// </summary>
		private bool autoDestroy = true;
		#endregion
}
}
