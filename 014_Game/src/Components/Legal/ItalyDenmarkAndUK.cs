/*
 * Blocks game access, online push notifications and social networks while UserAge is below 16;
 * every other rule keeps the LegalBase default of false.
 */
using Ixtarex.Engine;
namespace Game.Components.Legal
{
    class ItalyDenmarkAndUK : LegalBase
    {
        public override bool IsForbbidenAccessGame()
        {
            return UserAge < 16;
        }
        
        public override bool IsForbiddenOnlinePN()
        {
            return UserAge < 16;
        }

        public override bool IsForbiddenSocialNetworks()
        {
            return UserAge < 16;
        }
    }
}
