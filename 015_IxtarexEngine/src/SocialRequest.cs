/*
 * Social request kinds as ints, with UnknownRequest at 0, then Login and AuthorizationCode.
 */
namespace Ixtarex.Engine
{
    public enum SocialRequest : int
    {
        UnknownRequest = 0, 
        Login,
        AuthorizationCode
    }
}
