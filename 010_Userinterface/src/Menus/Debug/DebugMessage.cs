// DebugMessage.cs
//
// Summary: user interface class: debug message

using Game.Utils;

using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Menus.Debug
{
    /// <summary>
    /// Displays a debug message.
    /// </summary>
    public class DebugMessage : ContainerBase
    {
        #region Fields

        /// <summary>
        /// Close button for the debug message.
        /// </summary>
        private ActionButton close = new ActionButton(ActionButton.ButtonType.Close);

        /// <summary>
        /// Touch to close.
        /// </summary>
        private bool touchToClose_ = false;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the debug message blocker.
        /// </summary>
        public Sprite Blocker { get; private set; }

        /// <summary>
        /// Gets the debug message window.
        /// </summary>
        public Sprite Window { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the debug message
        /// can be closed by clicking on the close button.
        /// </summary>
        public bool CanClose
        {
            // Reports false when there is no close button.
            get { return close?.Visible ?? false; }
            set { if (close != null) close.Visible = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating the title displayed
        /// by the debug message.
        /// </summary>
        public TextBase Title { get; private set; } = new TextBase();

        /// <summary>
        /// Gets or sets a value indicating the message displayed
        /// by the debug message.
        /// </summary>
        public TextBase Message { get; private set; } = new TextBase();

        /// <summary>
        /// Gets or sets a <see cref="BitmapBase"/> used to display
        /// an image.
        /// </summary>
        public BitmapBase Content { get; private set; } = new BitmapBase();

        /// <summary>
        /// Gets the <see cref="TaskCompletionSource{TResult}"/>.
        /// </summary>
        public TaskCompletionSource<bool> Closed { get; private set; } = new TaskCompletionSource<bool>();

        /// <summary>
        /// Gets or sets a value indicating whether a touch anywhere
        /// on the stage will close the message.
        /// </summary>
        public bool TouchToClose
        {
            set
            {
                // Only a real change touches the stage subscription, so repeated sets never add
                // OnCloseTap twice.
                if (value != touchToClose_)
                {
                    // Without a stage nothing is subscribed and the stored flag stays unchanged,
                    // so a later set with the same value still tries again.
                    if (Stage != null)
                    {
                        if (value)
                        {
                            Stage.TouchEnd += OnCloseTap;
                        }
                        else
                        {
                            Stage.TouchEnd -= OnCloseTap;
                        }
                        touchToClose_ = value;
                    }
                }
            }
        }

        #endregion Properties

        #region Method

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="UserInterface.Menus.Debug.DebugMessage"/> class.
        /// </summary>
        /// <param name="title">
        /// A <see cref="System.String"/> denoting the title of the message.
        /// </param>
        /// <param name="message">
        /// A <see cref="System.String"/> denoting the text of the message.
        /// </param>
        /// <param name="filename">
        /// A <see cref="System.String"/> denoting the filename of the image
        /// to be shown on the message.
        /// </param>
        internal DebugMessage(string title, string message, string filename = null)
        {
            Initialize();
            Title.Text = title.LocString();
            Message.Text = message.LocString();
            if (!String.IsNullOrWhiteSpace(filename))
            {
                Content.Img = filename;
            }
        }

        /// <summary>
        /// Called when the message needs to be initialized
        /// </summary>
        private void Initialize()
        {
            // The 100 × 100 rectangle is only a starting size; Show stretches it to the stage.
            Blocker = Draw.DrawRectangle(0, 0, 100, 100, 0x1C1F34);
            Blocker.Name = "mc_blocker";
            Blocker.Alpha = 0.6f;
            // Index 0 keeps the blocker behind every other child.
            AddChildAt(Blocker, 0);

            Title.TextColor = Message.TextColor = 0x3A3532;
            Title.FontSize = Message.FontSize = 35;
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        public override void Show()
        {
            // The stage is needed here, so the blocker is stretched over it on show rather than in
            // Initialize.
            PositionUtilities.SetFullScreen(Blocker, Stage, 0, 0, 0, 0);
            TouchToClose = true;
            base.Show();
        }

        /// <summary>
        /// Called after the dialog has been added.
        /// </summary>
        protected override void OnAdded()
        {
            base.OnAdded();

            bool hasTitle = !String.IsNullOrWhiteSpace(Title.Text);
            bool hasMessage = !String.IsNullOrWhiteSpace(Message.Text);
            bool hasContentImg = !String.IsNullOrWhiteSpace(Content.Img);

            // Padding is 10% of width when there is text and 1% for an image alone. The allowed
            // image width is then 1 - 1.5 × padding: 0.85 or 0.985 of the viewport.
            float paddingPercent = (hasTitle || hasMessage) ? 0.1f : 0.01f;
            float widthPercent = 1 - 1.5f * paddingPercent;
            // The viewport is converted into the parent's local coordinates so it compares with
            // the image size in the same space.
            float contentMaxWidth = Parent.GlobalToLocal(Parent.Stage.GlobalViewport).Width;
            // Only oversized images are scaled. For example, a 1200-wide image in a 1000-wide
            // viewport with text gets a scale of 850 / 1200 ≈ 0.708.
            if (Content.Width > widthPercent * contentMaxWidth)
            {
                // The same factor on both axes keeps the image's aspect ratio.
                Content.ScaleX = Content.ScaleY = widthPercent * contentMaxWidth / Content.Width;
            }

            Title.Width = Title.TextWidth + 50;
            Title.Height = Title.TextHeight + 50;
            // The space above the image is twice the title's text height, which leaves room for
            // the title inside the window.
            float titleMarginBottom = 2 * Title.TextHeight;
            float messageMarginTop = 2 * Message.TextHeight;

            if (hasContentImg)
            {
                if (hasTitle || hasMessage)
                {
                    // The window is (1 + padding) × image width wide and adds a title margin of
                    // height twice, so it frames the image with room above and below.
                    Window = Utilities.Draw.DrawRectangle(0, 0,
                        (1 + paddingPercent) * Content.Width,
                        Content.Height + 2 * titleMarginBottom, 0xD5CCB2);
                }
                else
                {
                    // An image with no text gets an empty sprite, so no panel is drawn behind it.
                    Window = new Sprite();
                }
            }
            else
            {
                Window = Utilities.Draw.DrawRectangle(0, 0, 800, 300, 0xD5CCB2);
            }

            // The window is only added to the display list when there is text to frame.
            if (hasTitle || hasMessage)
            {
                Window.Name = "mc_window";
                mc_content.AddChild(Window);
            }

            if (hasTitle)
            {
                mc_content.AddChild(Title);
            }

            Message.Width = Message.TextWidth + 50;
            Message.Height = Message.TextHeight + 50;

            if (hasMessage)
            {
                mc_content.AddChild(Message);
            }

            Rectangle mcViewpoint = Parent.GlobalToLocal(Parent.Stage.GlobalViewport);

            if (hasContentImg)
            {
                mc_content.AddChild(Content);

                Content.X = (mcViewpoint.Right - Content.Width) / 2;
                Content.Y = (mcViewpoint.Bottom - Content.Height) / 2;

                // Half the horizontal padding on the left matches the (1 + padding) window width,
                // so the image sits centred inside it.
                Window.X = Content.X - 0.5f * paddingPercent * Content.Width;
                Window.Y = Content.Y - titleMarginBottom;

                Title.X = Window.X + 20;
                Title.Y = Window.Y + 20;

                Message.X = Window.X + (Content.Width - Message.Width) / 2;
                Message.Y = Content.Y + Content.Height + 0.25f * messageMarginTop;
            }
            else
            {
                Window.X = (mcViewpoint.Right - Window.Width) / 2;
                Window.Y = (mcViewpoint.Bottom - Window.Height) / 2;

                Title.X = Window.X + 20;
                Title.Y = Window.Y + 20;

                // 800 and 300 match the fixed window size drawn for the no-image case.
                Message.X = Window.X + (800 - Message.Width) / 2;
                Message.Y = Window.Y + (300 - Message.Height) / 2;
            }

            // The close button is centred on the window's top-right corner.
            close.X = Window.X + Window.Width - close.Width / 2;
            close.Y = Window.Y - close.Height / 2;
            close.TouchTap += OnCloseTap;
            mc_content.AddChild(close);

            // The button and stage handlers start disabled, whatever was set before the dialog was
            // added.
            RegisterEventListeners();
            CanClose = false;
            TouchToClose = false;
        }

        /// <summary>
        /// Called after the dialog has been removed.
        /// </summary>
        protected override void OnRemoved()
        {
            UnregisterEventListeners();
            base.OnRemoved();
        }

        /// <summary>
        /// Handler for closing a message.
        /// </summary>
        /// <param name="sender">
        /// A <see cref="System.Object"/> encapsulating the event sender.
        /// </param>
        /// <param name="touchEvent">
        /// A <see cref="Ixtarex.Engine.UI.Flash.Display.TouchEventArgs"/>
        ///  encapsulating the event arguments, when available.
        /// </param>
        private void OnCloseTap(object sender, TouchEventArgs touchEvent)
        {
            // The stage handler is removed first, so a later touch anywhere cannot run this
            // handler again.
            TouchToClose = false;
            Hide();
            // The dialog may already be detached, hence the null check.
            Parent?.RemoveChild(this);
            // This completes the task that waiting code awaits for the close.
            Closed.SetResult(true);
        }

        /// <summary>
        /// Registers the event listeners.
        /// </summary>
        protected override void RegisterEventListeners()
        {
            base.RegisterEventListeners();
        }

        /// <summary>
        /// Unregisters the event listeners.
        /// </summary>
        protected override void UnregisterEventListeners()
        {
            // Removing the dialog also drops the stage touch handler, so the stage holds no
            // handler pointing at a removed dialog.
            TouchToClose = false;
            base.UnregisterEventListeners();
        }

        #endregion Methods
    }
}
