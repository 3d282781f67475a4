/*
 * Provides overridable hooks for asset browser settings: a provider receives the asset type set at
 * initialization, filters assets by name and keywords, and may supply a sprite path, while the
 * default component keeps every base behaviour.
 */
using Ixtarex.Aspects;
using Ixtarex.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	public abstract class AssetBrowserSettingsComponentProvider : AbstractSettingsComponent
	{
		#region Init
		public virtual void Initialize(HashSet<AssetTypeInfo> listAssetType) {}
		#endregion

		#region Asset's filtering
		/// <summary>
		/// The base version matches no asset.
		/// </summary>
		public virtual bool IsMatchAsset(string name, string nameLower, string[] keywords) {
			return false;
		}
		#endregion

		#region Asset's Accessors
		public virtual String ProvideSpritePath(String path) { return null; }
		#endregion
	}

	[KeepInHeadlessMode(true)]
	[Component("Settings/Default AssetBrowser SettingsComponent", true)]
	public class DefaultAssetBrowserSettings : AssetBrowserSettingsComponentProvider
	{
	}
}
