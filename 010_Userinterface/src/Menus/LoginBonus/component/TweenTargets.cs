namespace UserInterface.Menus.LoginBonus.component
{
    /// <summary>
    /// The end values of a scale tween; Tween reads the public fields by name.
    /// </summary>
    public class TweenScaleXY<TX, TY>
    {
        public TX ScaleX;
        public TY ScaleY;

        public TweenScaleXY(TX scaleX, TY scaleY)
        {
            ScaleX = scaleX;
            ScaleY = scaleY;
        }
    }

    /// <summary>
    /// The end value of an alpha tween; Tween reads the public field by name.
    /// </summary>
    public class TweenAlpha<T>
    {
        public T Alpha;

        public TweenAlpha(T alpha)
        {
            Alpha = alpha;
        }
    }
}
