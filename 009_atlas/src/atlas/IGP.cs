/*
 * Exposes two NativeAtlas calls: one starts IGP, and one registers a callback that receives
 * MoreFreeGamesStatus values. Both return the native ResponseValue unchanged.
 */
using System.Runtime.InteropServices;

namespace atlas {
	public class IGP {
	    public enum MoreFreeGamesStatus {
	        NOT_AVAILABLE               = 0,
	        AVAILABLE_WITH_NEW_GAMES    = 1,
	        AVAILABLE                   = 2
	    }
		
		public delegate void IGP_FreeGamesStatusChangedCallback(MoreFreeGamesStatus stats);
		
		
		/// <summary>
		/// The static reference keeps the registered delegate alive while native code holds its
		/// function pointer; each new registration replaces it.
		/// </summary>
		private static IGP_FreeGamesStatusChangedCallback s_RegisterIGPFreeGamesStatusChangedDelegate;
		
		
		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_LaunchIGP();
		public static ResponseValue LaunchIGP() {
			return ATLAS_LaunchIGP();
		}
		
		[DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_RegisterIGPFreeGamesStatusChanged(IGP_FreeGamesStatusChangedCallback cb);
		public static ResponseValue RegisterIGPFreeGamesStatusChanged(IGP_FreeGamesStatusChangedCallback cb) {
			s_RegisterIGPFreeGamesStatusChangedDelegate = cb;
			return ATLAS_RegisterIGPFreeGamesStatusChanged(cb);
		}
	};

}
