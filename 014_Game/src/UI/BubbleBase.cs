using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;

namespace Game.UI
{
    public static class BubbleManager
    {
        /// <summary>
        /// Raised for every set or clear; a null bubble means the anchor's bubble is removed.
        /// </summary>
        public delegate void BubbleHandler(GameObject anchor, Vector3 position, IBubble bubble);
        public static event BubbleHandler OnBubble;
        internal static void _SetBubble(GameObject definitiveAnchor, Bubble bubble)
        {
            // A bubble with no elements is sent as null, which clears the anchor rather than
            // showing an empty bubble.
            if (bubble != null && bubble.ElementCount == 0)
            {
                bubble = null;
            }
            bubble?.SetAnchor(definitiveAnchor);
            OnBubble?.Invoke(definitiveAnchor, definitiveAnchor.WorldPosition, bubble);
        }
        internal static void SetBubble(GameObject anchor, Bubble bubble = null)
        {
            if (anchor != null)
            {
                // The first IBubbleAnchor component on the object may redirect the bubble to
                // another object; without one, or when it returns null, the object itself is used.
                _SetBubble(
                        anchor
                            .Components.OfType<IBubbleAnchor>()
                            .FirstOrDefault()?
                            .BubbleAnchor ?? anchor,
                        bubble);
            }
        }
        /// <summary>
        /// A component that is itself an IBubbleAnchor may redirect; otherwise its GameObject is
        /// the anchor.
        /// </summary>
        internal static void SetBubble(Component anchor, Bubble bubble = null)
        {
            if (anchor != null)
            {
                if (anchor is IBubbleAnchor resolver)
                    _SetBubble(
                        resolver.BubbleAnchor ??
                        anchor.GameObject,
                        bubble);
                else
                    _SetBubble(
                        anchor.GameObject,
                        bubble);
            }
        }


    }
    public abstract class EmptyBubbleElement : IBubbleElement
    {
    }
    public abstract class BaseImageBubbleElement : IBubbleElement
    {
        public abstract string ImagePath { get; }
    }
    public class ImageBubbleElement : BaseImageBubbleElement
    {
        string _imagePath;
        public override string ImagePath { get => _imagePath; }
        public ImageBubbleElement() { }
        public ImageBubbleElement(string imagePath)
        {
            _imagePath = imagePath;
        }
    }
    public class TokenBubbleElement : BaseImageBubbleElement
    {
        /// <summary>
        /// Holds the token being represented
        /// </summary>
        public Data.Token Token { get; }
        /// <summary>
        /// Holds the amount of the token, if given
        /// </summary>
        public int? Amount { get; }
        /// <summary>
        /// Used to group amounts together (mainly for trade)
        /// </summary>
        public int? Group { get; }
        /// <summary>
        /// Returns the <see cref="Data.Token.BubbleImagePath"/> of the token or null if the token is null
        /// </summary>
        public override string ImagePath
        { get => Token?.BubbleImagePath; }
        public TokenBubbleElement() { }
        public TokenBubbleElement(Data.Token t)
        {
            Token = t;
        }
        public TokenBubbleElement(Data.Token t, int a)
        {
            Token = t;
            Amount = a;
        }
        public TokenBubbleElement(Data.Token t, int a, int g)
        {
            Token = t;
            Amount = a;
            Group = g;
        }
    }
    public class TextBubbleElement : IBubbleElement
    {
        public string Text { get; }
        public TextBubbleElement()
        {
            Text = string.Empty;
        }
        public TextBubbleElement(string text)
        {
            Text = text;
        }
    }
    public class TimeBubbleElement : IBubbleElement
    {
        public DateTime Time { get; }
        public TimeBubbleElement()
        {
            Time = Utils.ServerTime.Epoch;
        }
        public TimeBubbleElement(DateTime dt)
        {
            Time = dt;
        }
    }
    /// <summary>
    /// Represents the common class for a Bubble
    /// </summary>
    public class Bubble : IBubble
    {
        List<IBubbleElement> _elements =
            new List<IBubbleElement>();
        /// <summary>
        /// The anchor is held by weak reference, so Position falls back to Vector3.Zero once the
        /// anchor is gone.
        /// </summary>
        Utils.WeakRef<GameObject> _anchor =
            new Utils.WeakRef<GameObject>(null);
        /// <summary>
        /// Constructs the base bubble
        /// </summary>
        /// <param name="hints">A hint for the states of the bubble</param>
        /// <param name="colourTint">For manually tinting the icon elements</param>
        /// <param name="borderImagePath">For manualy overwriting the border</param>
        public Bubble(
            EBubbleHint hints = EBubbleHint.NONE,
            int colourTint = 0xffffff, // White
            string borderImagePath = null // Uses predefined borders
            )
        {
            Hints = hints;
            ColourTint = colourTint;
            BorderImagePath = borderImagePath;
        }
        internal void SetAnchor(GameObject anchor) =>
            _anchor.Target = anchor;
        /// <summary>
        /// One of <see cref="EBubbleHint"/> constants or <see cref="EBubbleHint.NONE"/>
        /// </summary>
        public EBubbleHint Hints { get; }
        /// <summary>
        /// Colour used for tinting the icon elements
        /// </summary>
        public int ColourTint { get; }
        /// <summary>
        /// Can actually return <see langword="null"/>
        /// Giving a <see cref="string.Empty"/> will not display a border
        /// Giving a non-empty string will show the border image
        /// </summary>
        public string BorderImagePath { get; }
        /// <summary>
        /// The list of elements added.
        /// Read-Only version
        /// </summary>
        public IEnumerable<IBubbleElement> Elements
        { get => _elements; }
        public int ElementCount
        { get => _elements.Count; }
        public Vector3 Position
        {
            get => _anchor.Target?.WorldPosition
                ?? Vector3.Zero;
        }
        /// <summary>
        /// Adds an element to the list
        /// </summary>
        /// <param name="element">Element to add</param>
        internal Bubble AddElement(IBubbleElement element)
        {
            _elements.Add(element);
            return this;
        }
        internal Bubble AddElements(IEnumerable<IBubbleElement> elements)
        {
            _elements.AddRange(elements);
            return this;
        }
        /// <summary>
        /// Adds the element only when no element of the same runtime type is present; null is
        /// ignored.
        /// </summary>
        internal Bubble AddUniqueElement(IBubbleElement element)
        {
            var t = element?.GetType();
            if (t != null && !_elements.Any(e => e.GetType() == t))
            {
                AddElement(element);
            }
            return this;
        }
        internal Bubble AddAchievement()
            => AddElement(
                new ImageBubbleElement("Menus/assets/png/notification/notification_achievement.png"));
        internal Bubble AddNew()
            => AddElement(
                new ImageBubbleElement("Menus/assets/png/notification/notification_new.png"));
        internal static Bubble CreateAchievement() =>
            new Bubble().AddAchievement();
        internal static Bubble CreateNew() =>
            new Bubble().AddNew();
        internal static Bubble CreateMissingPower() =>
            new Bubble(EBubbleHint.Blinking).AddElement(new MissingPowerElement());
        internal static Bubble CreateSoftCurrency() =>
            new Bubble().AddElement(new SoftCurrencyElement());
        /// <summary>
        /// Explicit interface members route through the protected virtual hooks, so subclasses
        /// override Opened, Closed and Discarded, not these.
        /// </summary>
        void IBubble.Open() => Opened();
        void IBubble.Close() => Closed();
        void IBubble.Discard(bool result) => Discarded(result);
        protected virtual void Opened() { }
        protected virtual void Closed() { }
        protected virtual void Discarded(bool result) { }
    }
}
