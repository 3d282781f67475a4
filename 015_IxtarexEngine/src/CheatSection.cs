/*
 * Defines a profile section named "_cheatProfile" that starts as an empty JSON object and is
 * stored with private visibility under the "storage_admin" scope.
 */
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using StorageApi = Ixtarex.OnlinePlatform.StorageApi;

namespace Ixtarex.Engine
{
	public class CheatSection : ProfileSection
	{
		public CheatSection(Profile profile) : base(profile, "_cheatProfile")
		{
			ProfileString = "{}";
		}

		public override StorageApi.Visibility? Visibility => StorageApi.Visibility.Private;

		public override string Scope => "storage_admin";
	}
}
