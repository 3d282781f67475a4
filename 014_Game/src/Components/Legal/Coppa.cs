/*
 * Applies one age cut-off to every rule this rule set overrides. Each override answers true while
 * UserAge is below 13, so an age of 12 turns every listed rule on and 13 turns them all off. Game
 * access and the IAP check are not overridden and keep the LegalBase behaviour.
 */
using Ixtarex.Util;

namespace Game.Components.Legal
{
    class Coppa : LegalBase
    {
        /// <summary>
        /// UserAge stays at the LegalBase default of 0 here, so every overridden rule answers true
        /// until an age is assigned.
        /// </summary>
        public Coppa() {}
        public Coppa(int userAge)
        {UserAge = userAge;}

        public override bool IsForbiddenOnlinePN()
        {return UserAge < 13 ;}

        public override bool IsForbiddenPersonalInfomation()
        {return UserAge < 13;}

        public override bool IsForbiddenAccessChat()
        {return UserAge < 13;}

        public override bool IsForbiddenSocialFeatures()
        {return UserAge < 13;}

        public override bool IsForbiddenSocialNetworks()
        {return UserAge < 13;}

        public override bool IsForbiddenQuestRequireSNS()
        {return UserAge < 13;}

        public override bool IsAllowedSkipFreeQuests()
        {return UserAge < 13;}

        public override bool IsForbiddenEncouragingAddFriend()
        {return UserAge < 13;}

        public override bool IsForbiddenSocialTutorial()
        {return UserAge < 13;}

        public override bool IsAllowedAICharactersForSocialMenu()
        {return UserAge < 13;}

        public override bool IsAllowedSocialMissionWithAI()
        {return UserAge < 13;}

        public override bool IsForbiddenSocialMissionsWithFriends()
        {return UserAge < 13;}

        public override bool IsForbiddenSNSOption()
        {return UserAge < 13;}

        public override bool IsForbiddenShareButton()
        {return UserAge < 13;}

        public override bool IsForbiddenTrackingAge()
        {return UserAge < 13;}

        public override bool IsForbiddenSortTracking()
        {return UserAge < 13;}
    }
}
