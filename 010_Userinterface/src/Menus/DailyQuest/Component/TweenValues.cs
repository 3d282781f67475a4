namespace UserInterface.Menus.DailyQuest.Component
{
    /// <summary>
    /// The value objects the entry's tweens take: one number is an alpha, two are a scale.
    /// </summary>
    internal static class TweenValues
    {
        public static object For(this float alpha)
        {
            return new { Alpha = alpha };
        }

        public static object For(this float scaleX, float scaleY)
        {
            return new { ScaleX = scaleX, ScaleY = scaleY };
        }
    }
}
