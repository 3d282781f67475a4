namespace UserInterface.Config
{
    /// <summary>
    /// Named text colours of the shop cards, taken from the TextColors palette.
    /// </summary>
    public class Style
    {
        public class Color
        {
            public const uint white = TextColors.BasicWhite;
            public const uint lightGrey = TextColors.MenuLightGrey;
            public const uint midGrey = TextColors.MenuMediumGrey;
            public const uint orange = TextColors.MenuYellow;
            public const uint green = TextColors.MenuGreen;
            public const uint lightBlue = TextColors.MenuLightBlue;
        }
    }
}
