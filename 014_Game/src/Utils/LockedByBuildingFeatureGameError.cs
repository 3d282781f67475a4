/*
 * A DataGameError whose title and message are the localized texts of its Data entry, filled with
 * the unlocking building's name and the source name in that order. Both are null when Data is
 * null. The caller-info defaults capture the creation site and pass it to the base.
 */
using System.Runtime.CompilerServices;
using Game.Data;
using Game.Data.Misc;
using Game.UI;
using Game.Utils;

namespace Game.Utils
{
public class LockedByBuildingFeatureGameError : DataGameError
{
    public Building UnlockBuilding { get; }
    public string SourceName { get; }

    public override string Title => Data?.TitleID.LocString(UnlockBuilding.Name, SourceName);
    public override string Message => Data?.DescriptionID.LocString(UnlockBuilding.Name, SourceName);

    public LockedByBuildingFeatureGameError(Building unlockBuilding, string sourceName, Error error, 
        [CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string caller = "") : base(error, file, line, caller)
    {
        UnlockBuilding = unlockBuilding;
        SourceName = sourceName;
    }
    protected LockedByBuildingFeatureGameError() { }
}
}
