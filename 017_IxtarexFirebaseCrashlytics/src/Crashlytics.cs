/*
 * Bridges managed code to a native crash-reporting library through P/Invoke calls into
 * NativeFirebaseCrashlytics. A lazily created singleton wraps the native instance pointer. Start
 * waits for Fabric.Instance to finish initializing, then marks the wrapper ready and raises
 * OnReady and the obsolete OnStarted. LogException flattens an exception chain into parsed stack
 * frames, copies them into a CrashlyticsStackTrace and records them through a static native entry
 * point. Instance methods pass the wrapped pointer obtained through INativeReference.Self, while
 * static methods call native functions with no handle, and every string argument first goes
 * through UTF8StringMarshaler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.Crashlytics
{
	/// <summary>
	/// The only instance the shown code creates is the singleton, which does not own its native
	/// pointer, so disposing it releases nothing natively and only runs the Disposing handlers.
	/// </summary>
	public class Crashlytics : IDisposable, INativeReference
	{
		/// <summary>
		/// Set while Start has subscribed to Fabric's initialization event and that event has not
		/// fired yet; it keeps repeated Start calls from subscribing the handler twice or starting
		/// native twice, and Start_Managed clears it.
		/// </summary>
		private bool IsWaitingForAPI = false;
		
		private static Crashlytics _Instance = null;
		/// <summary>
		/// Created on first read; the constructor asks the native side for its instance pointer, so
		/// the first access already calls into the native library.
		/// </summary>
		public static Crashlytics Instance {
			get {
				if( _Instance == null )
					_Instance = new Crashlytics();

				return _Instance;
			}
		}

		/// <summary>
		/// Defaults to true, but the private constructor passes false through InitSelf, so for the
		/// singleton CloseHandle never calls Crashlytics_Destruct.
		/// </summary>
		private bool autoDestroy = true;

		private Crashlytics()
		{
			// False marks the pointer as borrowed from the native side, so InitSelf suppresses
			// finalization and the finalizer warning is not printed for the singleton.
			InitSelf( InstancePtr, false );
		}

		#region Callbacks
		[Obsolete("Use Instance.OnReady instead.")]
		public static event OnStartedDelegate OnStarted;
		[Obsolete("Use Instance.IsReady instead.")]
		public static bool Started {
			get { return Instance.IsReady; }
		}
		
		public delegate void OnStartedDelegate();
		public event OnStartedDelegate OnReady;
		/// <summary>
		/// Set only by Start_Managed and never cleared in this class, so OnReady fires at most
		/// once.
		/// </summary>
		public bool IsReady { get; private set; }
		#endregion

		[Obsolete("Use Instance.Start")]
		public static void StartAndNotify()
		{
			Instance.Start();
		}

		public void Start()
		{
			// Returns early when the native side reports it unavailable, when already ready, or
			// while a Fabric-triggered start is pending; a Start call made before availability
			// does nothing and has to be repeated later.
			if( !IsAvailable || IsReady || IsWaitingForAPI )
				return;

			// If Fabric is already initialized, readiness is signalled at once and the native
			// start entry point is not called on this path.
			if( Fabric.Instance.IsInitialized )
				Start_Managed();
			else
			{
				IsWaitingForAPI = true;
				// The handler removes itself when it fires and then completes the start through
				// Start_Managed.
				Fabric.Instance.OnInitialized += Fabric_OnInitialized_Native;
				// On PS3 the native start is handed to MainLoop.InstallCrashReporter as a delegate
				// instead of being called here; when it runs is up to that method.
				if( PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.PS3 )
					MainLoop.InstallCrashReporter( delegate() { Start_Native(); } );
				else
					Start_Native();
			}
		}

		void Start_Managed()
		{
			// Guards against a second notification if the Fabric handler fires after readiness was
			// already set.
			if( IsReady )
				return;
			
			IsWaitingForAPI = false;
			IsReady = true;

			// OnReady subscribers run before the obsolete static OnStarted ones; handlers added
			// after readiness are not called retroactively, so callers also need to check IsReady.
			if( OnReady != null )
				OnReady();
		
			if( OnStarted != null )
				OnStarted();
		}

		void Fabric_OnInitialized_Native()
		{
			// Unsubscribes first so the handler runs only once even if Fabric raises the event
			// again.
			Fabric.Instance.OnInitialized -= Fabric_OnInitialized_Native;
			Start_Managed();
		}

		public void LogException( Exception e )
		{
			try
			{		
				// ToList forces the lazy iterator inside the try. A parsing failure therefore
				// lands in the catch below, for example when an exception that was never thrown
				// has a null StackTrace and Regex.Matches throws.
				List<StackTraceInfo> stackList = ListStackTraceInfos( e );
				// With no parsed frames nothing is recorded, not even the exception type and
				// message.
				if( stackList.Count > 0 )
				{
					// get the Crashlytics wrapper for the stack trace
					var callStack = new CrashlyticsStackTrace( stackList.Count );
					
					// Slot order follows the list: innermost exception frames first, then each
					// separator entry, then outer frames.
					int i=0;
					foreach( StackTraceInfo entry in stackList )
					{
						// Each frame goes into slot i of a native stack-trace object sized to the
						// list. The call after the loop passes its Ptr to the static
						// RecordCustomException rather than going through the instance handle.
						callStack.SetEntry( i, entry.cls, entry.method, entry.file, entry.line );
						i++;
					}
					
					// log the exception with the stack-trace in Crashlytics
					RecordCustomException( e.GetType().ToString(), e.Message, callStack.Ptr );
				}
			}
			catch(Exception exc)
			{
				// Parsing errors are reported as a plain log message through the instance handle
				// instead of being rethrown.
				LogMessage("Managed exception could not be parsed. : " + exc.ToString());
			}			
		}		
		
		internal struct StackTraceInfo
		{
			internal string cls;
			internal string method;
			internal string file;
			internal int line;
		}
		
		List<StackTraceInfo> ListStackTraceInfos( Exception e )
		{
			return CollectStackTraceInfos( e ).ToList();
		}
		
		static Regex StackTraceRegex = new Regex(@"\s*at\s*((\S+)\.(\S+\s?\(.*\)))\s?(<0x\w+\s?\+\s?0x\w+>)?(?:\s\[\S+\])?\sin\s+(.*):\w*\s?(\d+)");
	
		IEnumerable<StackTraceInfo> CollectStackTraceInfos( Exception e )
		{
			// Recursion emits the deepest inner exception's frames first, each inner level
			// followed by a separator entry. Example: A wrapping B yields B's frames, the
			// separator, then A's frames.
			if( e.InnerException != null )
			{
				foreach( StackTraceInfo sti in CollectStackTraceInfos( e.InnerException ) )
					yield return sti;
					
				yield return new StackTraceInfo { cls = " --- End of inner exception stack trace ---", method = "", file = "", line = 0 };
			}
					
			// Matches are found anywhere in the trace text; lines that do not fit the pattern are
			// dropped without notice.
			MatchCollection ms = StackTraceRegex.Matches( e.StackTrace );
			if( ms.Count > 0 )
			{
				foreach( Match m in ms )
				{
					string cls = m.Groups[ 2 ].Value;
					string method  = m.Groups[ 3 ].Value;
					string file = m.Groups[ 5 ].Value;
					// Invariant culture keeps the digit parsing independent of the current locale.
					int line = Convert.ToInt32( m.Groups[ 6 ].Value, System.Globalization.CultureInfo.InvariantCulture );
					
					// If a jitted stack-trace has no debug symbols, the file name will be the type name
					if( string.IsNullOrEmpty( file ) || ( file.StartsWith( "<" ) && file.EndsWith( ">" ) ) )
					{
						if( line == 0 )
							file = "";
						else
							file = cls + " in <unknown>";
					}
						
					yield return new StackTraceInfo { cls = cls, method = method, file = file, line = line };
				}
			}
		}
		
		[Obsolete("Use Instance.LogException")]
		public static void LogManagedException( Exception e )
		{
			Instance.LogException( e );
		}

		[TemplateIgnore( true )]
		IntPtr INativeReference.Self { get { if( self == IntPtr.Zero ) throw new ObjectDisposedException( "Object " + GetType().Name + " is disposed." ); return self; } }
		[TemplateIgnore( true )]
		IntPtr self;

		protected event Action Disposing;
		/// <summary>
		/// When autoDestroy is false the pointer is treated as not owned: finalization is
		/// suppressed and CloseHandle later leaves it alone.
		/// </summary>
		protected void InitSelf( IntPtr _self, bool autoDestroy=true )
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if( !autoDestroy )
				GC.SuppressFinalize( this );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_Destruct( IntPtr self );

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr Crashlytics_GetInstancePtr();
		
		void CloseHandle()
		{
			// Only owned, still-set handles are destroyed. Zeroing afterwards makes a second call
			// a no-op and makes Self throw.
			if( self != IntPtr.Zero && autoDestroy )
			{
				Crashlytics_Destruct( self );
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			Dispose2( true );
			// Suppressing finalization after an explicit dispose keeps the finalizer warning from
			// appearing.
			GC.SuppressFinalize( this );
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		bool disposed;
		/// <summary>
		/// The disposed flag makes repeated calls harmless. Disposing handlers run only when
		/// disposing is true, and the handle is closed in both cases.
		/// </summary>
		protected virtual void Dispose2( bool disposing )
		{
			if( !disposed )
			{
				if( disposing )
				{
					Action d = Disposing;
					if( d != null )
						d();
				}

				CloseHandle();
				disposed = true;
			}
		}

		~Crashlytics()
		{
			// The finalizer only prints a warning; it does not call Dispose2 or release the native
			// handle.
			Console.WriteLine( "WARNING: Object of type Crashlytics was not disposed" );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_Native_Start( IntPtr self );
		
		public void Native_Start()
		{
			IntPtr param_self = ((INativeReference)this).Self;
			Crashlytics_Native_Start( param_self );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_Native_Stop( IntPtr self );
		
		public void Native_Stop()
		{
			IntPtr param_self = ((INativeReference)this).Self;
			Crashlytics_Native_Stop( param_self );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs( UnmanagedType.U1 )]
		static extern bool Crashlytics_GetEnabled( IntPtr self );
		
		/// <summary>
		/// Queries the native instance through its handle, while the static IsEnabled below queries
		/// without one.
		/// </summary>
		public bool Enabled
		{
			get
			{
				IntPtr param_self = ((INativeReference)this).Self;
				return Crashlytics_GetEnabled( param_self );
			}
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs( UnmanagedType.U1 )]
		static extern bool Crashlytics_GetAvailable( IntPtr self );
		
		public bool Available
		{
			get
			{
				IntPtr param_self = ((INativeReference)this).Self;
				return Crashlytics_GetAvailable( param_self );
			}
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_SetString( IntPtr self, string str, string key );
		
		/// <summary>
		/// Each string goes to the shared UTF8StringMarshaler. When it returns a non-zero buffer,
		/// the string actually passed on is read back from that buffer with PtrToStringAnsi; a zero
		/// pointer leaves the original string unchanged. Both buffers are released after the native
		/// call, and the same pattern repeats in every string-taking wrapper below.
		/// </summary>
		public void SetString( string str, string key )
		{
			IntPtr param_self = ((INativeReference)this).Self;
			IntPtr param_strPtr = UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( str );
			str = param_strPtr == IntPtr.Zero? str : Marshal.PtrToStringAnsi( param_strPtr );
			IntPtr param_keyPtr = 
					UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( key );
			key = param_keyPtr == IntPtr.Zero? key : Marshal.PtrToStringAnsi( param_keyPtr );

			Crashlytics_SetString( param_self, str, key );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData( param_strPtr );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData(  param_keyPtr );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_SetObject( IntPtr self, string json, string key );
		
		public void SetObject( string json, string key )
		{
			IntPtr param_self = ((INativeReference)this).Self;
			IntPtr param_jsonPtr = UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( json );
			json = param_jsonPtr == IntPtr.Zero? json : Marshal.PtrToStringAnsi( param_jsonPtr );
			IntPtr param_keyPtr = 
					UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( key );
			key = param_keyPtr == IntPtr.Zero? key : Marshal.PtrToStringAnsi( param_keyPtr );

			Crashlytics_SetObject( param_self, json, key );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData( param_jsonPtr );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData(  param_keyPtr );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_SetInt( IntPtr self, int value, string key );
		
		public void SetInt( int value, string key )
		{
			IntPtr param_self = ((INativeReference)this).Self;
			IntPtr param_keyPtr = 
					UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( key );
			key = param_keyPtr == IntPtr.Zero? key : Marshal.PtrToStringAnsi( param_keyPtr );

			Crashlytics_SetInt( param_self, value, key );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData(  param_keyPtr );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_SetBool( IntPtr self, [MarshalAs( UnmanagedType.U1 )] bool value, string key );
		
		/// <summary>
		/// MarshalAs U1 sends the bool as one byte, matching the native import's declaration.
		/// </summary>
		public void SetBool( [MarshalAs( UnmanagedType.U1 )] bool value, string key )
		{
			IntPtr param_self = ((INativeReference)this).Self;
			IntPtr param_keyPtr = 
					UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( key );
			key = param_keyPtr == IntPtr.Zero? key : Marshal.PtrToStringAnsi( param_keyPtr );

			Crashlytics_SetBool( param_self, value, key );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData(  param_keyPtr );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_SetFloat( IntPtr self, float value, string key );
		
		public void SetFloat( float value, string key )
		{
			IntPtr param_self = ((INativeReference)this).Self;
			IntPtr param_keyPtr = 
					UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( key );
			key = param_keyPtr == IntPtr.Zero? key : Marshal.PtrToStringAnsi( param_keyPtr );

			Crashlytics_SetFloat( param_self, value, key );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData(  param_keyPtr );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_LogCustomException( IntPtr self, string name, string reason, IntPtr CrashlyticsStackTrace_Ptr );
		
		/// <summary>
		/// This instance-bound variant passes the handle, whereas RecordCustomException below,
		/// which LogException uses, calls without one. The stack-trace pointer is forwarded
		/// unchanged.
		/// </summary>
		public void LogCustomException( string name, string reason, IntPtr CrashlyticsStackTrace_Ptr )
		{
			IntPtr param_self = ((INativeReference)this).Self;
			IntPtr param_namePtr = UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( name );
			name = param_namePtr == IntPtr.Zero? name : Marshal.PtrToStringAnsi( param_namePtr );
			IntPtr param_reasonPtr = UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( reason );
			reason = param_reasonPtr == IntPtr.Zero? reason : Marshal.PtrToStringAnsi( param_reasonPtr );

			Crashlytics_LogCustomException( param_self, name, reason, CrashlyticsStackTrace_Ptr );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData( param_namePtr );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData( param_reasonPtr );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_LogMessage( IntPtr self, string message );
		
		public void LogMessage( string message )
		{
			IntPtr param_self = ((INativeReference)this).Self;
			IntPtr param_messagePtr = 
					UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( message );
			message = param_messagePtr == IntPtr.Zero? message : Marshal.PtrToStringAnsi( param_messagePtr );

			Crashlytics_LogMessage( param_self, message );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData( param_messagePtr );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern int Crashlytics_VoluntarilyProvokeAFatalNativeCrashFromUnhandled( IntPtr self );
		
		/// <summary>
		/// Returns the native function's int result unchanged.
		/// </summary>
		public int VoluntarilyProvokeAFatalNativeCrashFromUnhandled()
		{
			IntPtr param_self = ((INativeReference)this).Self;
			return Crashlytics_VoluntarilyProvokeAFatalNativeCrashFromUnhandled( param_self );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_SetUserIdentifier( IntPtr self, string id );
		
		public void SetUserIdentifier( string id )
		{
			IntPtr param_self = ((INativeReference)this).Self;
			IntPtr param_idPtr = UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( id );
			id = param_idPtr == IntPtr.Zero? id : Marshal.PtrToStringAnsi( param_idPtr );

			Crashlytics_SetUserIdentifier( param_self, id );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData( param_idPtr );
		}
		
		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_Start_Native(  );
		
		/// <summary>
		/// Static and handle-free, so it can be called without the singleton. Start calls it only
		/// when Fabric is not yet initialized.
		/// </summary>
		public static void Start_Native(  )
		{
			Crashlytics_Start_Native(  );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_Stop_Native(  );
		
		public static void Stop_Native(  )
		{
			Crashlytics_Stop_Native(  );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs( UnmanagedType.U1 )]
		static extern bool Crashlytics_GetIsEnabled(  );
		
		public static bool IsEnabled
		{
			get
			{
				return Crashlytics_GetIsEnabled(  );
			}
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs( UnmanagedType.U1 )]
		static extern bool Crashlytics_GetIsAvailable(  );
		
		/// <summary>
		/// Start checks this first, so a false result turns Start into a no-op.
		/// </summary>
		public static bool IsAvailable
		{
			get
			{
				return Crashlytics_GetIsAvailable(  );
			}
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_SetStringValue( string str, string key );
		
		public static void SetStringValue( string str, string key )
		{
			IntPtr param_strPtr = UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( str );
			str = param_strPtr == IntPtr.Zero? str : Marshal.PtrToStringAnsi( param_strPtr );
			IntPtr param_keyPtr = 
					UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( key );
			key = param_keyPtr == IntPtr.Zero? key : Marshal.PtrToStringAnsi( param_keyPtr );

			Crashlytics_SetStringValue( str, key );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData( param_strPtr );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData(  param_keyPtr );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_SetObjectValue( string json, string key );
		
		public static void SetObjectValue( string json, string key )
		{
			IntPtr param_jsonPtr = UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( json );
			json = param_jsonPtr == IntPtr.Zero? json : Marshal.PtrToStringAnsi( param_jsonPtr );
			IntPtr param_keyPtr = 
					UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( key );
			key = param_keyPtr == IntPtr.Zero? key : Marshal.PtrToStringAnsi( param_keyPtr );

			Crashlytics_SetObjectValue( json, key );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData( param_jsonPtr );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData(  param_keyPtr );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_SetIntValue( int value, string key );
		
		public static void SetIntValue( int value, string key )
		{
			IntPtr param_keyPtr = 
					UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( key );
			key = param_keyPtr == IntPtr.Zero? key : Marshal.PtrToStringAnsi( param_keyPtr );

			Crashlytics_SetIntValue( value, key );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData(  param_keyPtr );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_SetBoolValue( [MarshalAs( UnmanagedType.U1 )] bool value, string key );
		
		public static void SetBoolValue( [MarshalAs( UnmanagedType.U1 )] bool value, string key )
		{
			IntPtr param_keyPtr = 
					UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( key );
			key = param_keyPtr == IntPtr.Zero? key : Marshal.PtrToStringAnsi( param_keyPtr );

			Crashlytics_SetBoolValue( value, key );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData(  param_keyPtr );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_SetFloatValue( float value, string key );
		
		public static void SetFloatValue( float value, string key )
		{
			IntPtr param_keyPtr = 
					UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( key );
			key = param_keyPtr == IntPtr.Zero? key : Marshal.PtrToStringAnsi( param_keyPtr );

			Crashlytics_SetFloatValue( value, key );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData(  param_keyPtr );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_RecordCustomException( string name, string reason, IntPtr CrashlyticsStackTrace_Ptr );
		
		/// <summary>
		/// On LogException's path, name is the exception's type name and reason is its message,
		/// both marshaled like the other strings.
		/// </summary>
		public static void RecordCustomException( string name, string reason, IntPtr CrashlyticsStackTrace_Ptr )
		{
			IntPtr param_namePtr = UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( name );
			name = param_namePtr == IntPtr.Zero? name : Marshal.PtrToStringAnsi( param_namePtr );
			IntPtr param_reasonPtr = UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( reason );
			reason = param_reasonPtr == IntPtr.Zero? reason : Marshal.PtrToStringAnsi( param_reasonPtr );

			Crashlytics_RecordCustomException( name, reason, CrashlyticsStackTrace_Ptr );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData( param_namePtr );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData( param_reasonPtr );
		}

		[DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
		static extern void Crashlytics_LogDebugMessage( string message );
		
		public static void LogDebugMessage( string message )
		{
			IntPtr param_messagePtr = 
					UTF8StringMarshaler.GetInstance( "empty" ).MarshalManagedToNative( message );
			message = param_messagePtr == IntPtr.Zero? message : Marshal.PtrToStringAnsi( param_messagePtr );

			Crashlytics_LogDebugMessage( message );
			UTF8StringMarshaler.GetInstance( "empty" ).CleanUpNativeData( param_messagePtr );
		}
		
		/// <summary>
		/// Each read calls into the native library; the constructor reads it once to obtain the
		/// pointer the singleton wraps.
		/// </summary>
		public static IntPtr InstancePtr
		{
			get
			{
				return Crashlytics_GetInstancePtr(  );
			}
		}
	}
}
