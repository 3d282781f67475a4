namespace UserInterface.Config
{
    /// <summary>
    /// Localisation ids of the menu strings, read with LocString.
    /// </summary>
    public class MenuString
    {
        public const string REWARDS = "menu.REWARDS";
        public const string CONTINUE = "menu.CONTINUE";
        public const string THANKS_FOR_PURCHASE = "menu.THANKS_FOR_PURCHASE";
        public const string SUCCESSFUL_PURCHASE = "menu.SUCCESSFUL_PURCHASE";
    }
}
