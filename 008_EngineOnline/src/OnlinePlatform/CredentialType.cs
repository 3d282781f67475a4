/*
 * Enumerates credential kinds; the lowercase members give ToString output exactly as written, and
 * none is the default.
 */
namespace EngineOnline.OnlinePlatform
{
    public enum CredentialType
    {
        none,
        anonymous,
        fed_id,
        game,
        dev,
        me,
        facebook,
        gamecenter,
        googleplaygames,
        gllive,
        gamecircle,
        ghost,
        xboxlive,
        msnlive,
        group,
        microsoftgraph,
        apple,
    }
}
