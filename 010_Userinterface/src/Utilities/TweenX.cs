namespace UserInterface.Utilities
{
    /// <summary>
    /// The end value of a horizontal move tween; Tween reads the public field by name.
    /// </summary>
    public class TweenX<T>
    {
        public T X;

        public TweenX(T x)
        {
            X = x;
        }
    }
}
