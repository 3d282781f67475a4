/*
 * Holds editable copies of the saved graphics settings. The constructor copies them from the
 * application's GreaseSettingsComponent and reloads its save file and GPU override, and Save
 * writes the copies back and persists them.
 */
using Ixtarex.Engine;
using Game.Components.Settings;

namespace UserInterface.Bridges.Setting
{
	public class GraphicsSettingsBridge : Bridge
	{
		#region variables
		public float _renderTargetSizeScale;
		public string _GPUProfile = "";
		public bool _EnableFXAA;
		public bool _isFullScreen;

		public GreaseSettingsComponent _greaseSettingComponent;
		#endregion

		#region functions
		public GraphicsSettingsBridge(UserInterface.Managers.RootManager root)
			: base(root)
		{
			_greaseSettingComponent = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
			// Without the component or its saved settings, the fields keep their defaults: scale
			// 0, an empty profile, and FXAA and full screen off.
			if (_greaseSettingComponent != null && _greaseSettingComponent.SavedSettings != null)
			{
				_GPUProfile = _greaseSettingComponent.SavedSettings.GPUSetting;
				_renderTargetSizeScale = _greaseSettingComponent.SavedSettings.RenderTargetSizeScale;
				_EnableFXAA = _greaseSettingComponent.SavedSettings.EnableFXAA;
				_isFullScreen = _greaseSettingComponent.SavedSettings.FullScreen;

				_greaseSettingComponent.LoadSaveFile();
				_greaseSettingComponent.LoadGPUOverrideSettingUser(_greaseSettingComponent.SavedSettings.GPUSetting);
			}
		}

		/// <summary>
		/// Needs the component and SavedSettings to exist, since both are used without a check.
		/// </summary>
		public void Save()
		{
			_greaseSettingComponent.SavedSettings.RenderTargetSizeScale = _renderTargetSizeScale;
			_greaseSettingComponent.SavedSettings.GPUSetting = _GPUProfile;
			_greaseSettingComponent.SavedSettings.EnableFXAA = _EnableFXAA;
			_greaseSettingComponent.SavedSettings.FullScreen = _isFullScreen;
			_greaseSettingComponent.SaveToFile();
		}
		#endregion
	}
}
