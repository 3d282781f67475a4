/*
 * A DataGameError whose title and message are its Data entry's localized texts, filled in order
 * with the unlock level, the unlock token's name and the source name. Both are null when Data is
 * null. The caller-info defaults record where the error was created.
 */
using System.Runtime.CompilerServices;
using Game.Data;
using Game.Data.Misc;
using Game.UI;
using Game.Utils;

namespace Game.Utils
{
public class LockedFeatureGameError : DataGameError
{
    public int UnlockLevel { get; }
    public Token UnlockToken { get; }
    public string SourceName { get; }

    public override string Title => Data?.TitleID.LocString(UnlockLevel, UnlockToken.Name, SourceName);
    public override string Message => Data?.DescriptionID.LocString(UnlockLevel, UnlockToken.Name, SourceName);

    public LockedFeatureGameError(int unlockLevel, Token unlockToken, string sourceName, Error error, 
        [CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string caller = "") : base(error, file, line, caller)
    {
        UnlockLevel = unlockLevel;
        UnlockToken = unlockToken;
        SourceName = sourceName;
    }
    protected LockedFeatureGameError() { }
}
}
