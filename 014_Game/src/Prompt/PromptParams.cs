/*
 * Carries the handler and texts for a retry prompt built by TaskProcessor; unlike Prompt, text
 * defaults here are null.
 */
namespace Game.Prompt
{
    public class PromptParams
    {
        public string Title { get; }
        public string SubTitle { get; }
        public string Message { get; }
        public bool CanCancel { get; }
        public IPromptHandler Handler { get; }

        public PromptParams(IPromptHandler handler, string title = null, string subTitle = null, string message = null, bool canCancel = false)
        {
            SubTitle = subTitle;
            Title = title;
            Message = message;
            CanCancel = canCancel;
            Handler = handler;
        }

        /// <summary>
        /// Fills title, subtitle and message with fixed menu keys for a generic unexpected-error
        /// prompt.
        /// </summary>
        public static PromptParams UnexpectedError(
            IPromptHandler handler,
            bool canCancel = false) =>
            new PromptParams(handler,
                "menu.ERROR_UNEXPECTED_TITLE",
                "menu.ERROR_UNEXPECTED_SUBTITLE",
                "menu.ERROR_UNEXPECTED_DESC",
                canCancel);
    }
}
