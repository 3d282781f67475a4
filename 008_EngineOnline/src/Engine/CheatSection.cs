/*
 * Defines a profile section built with "_cheatProfile" as its base-constructor argument, starting
 * from an empty JSON object, with hidden visibility and the "storage_admin" scope.
 */
using EngineOnline.OnlinePlatform;
using static EngineOnline.OnlinePlatform.StorageApi;

namespace EngineOnline.Engine
{
    public class CheatSection : ProfileSection
    {
        public CheatSection(Profile profile) :base(profile, "_cheatProfile")
        {
            ProfileString = "{}";
        }

        public override Visibility? Visibility { get => OnlinePlatform.StorageApi.Visibility.Hidden; }

        public override string Scope { get => "storage_admin"; }
    }
}
