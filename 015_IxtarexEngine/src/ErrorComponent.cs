using Ixtarex.Aspects;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.ComponentModel;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Internal Error Component wrapper used by the  editor
    /// </summary>
    [TemplateIgnore]
    [Component("Error")]
    public class ErrorComponent : Component
    {
        /// <remarks>Please don't use this constructor in any project, this is meant to be used by the editor</remarks>
        public ErrorComponent(Exception exception, string message = null, string details = null, object data = null)
        {
            // Turning off CanSave keeps this error placeholder from being written out when the
            // scene is saved.
            SetFlag(FlagsType.CanSave, false);

            // Both constructors end here, so Exception is null when only a message was given.
            Exception = exception;
            // Explicit message and details win; otherwise the exception's message and its full
            // text are used, and both stay null when neither is given.
            Message = message ?? Exception?.Message;
            Details = details ?? Exception?.ToString();
            Data = data;
        }

        /// <remarks>Please don't use this constructor in any project, this is meant to be used by the editor</remarks>
        public ErrorComponent(string message, string details = null, object data = null) : this(null, message, details, data)
        {
        }

        [InfoText]
        public string Message { get; private set; }

        [InfoText]
        public string Details { get; private set; }

        [Browsable(false)]
        public object Data { get; private set; }

        /// <summary>
        /// This is built from Exception on each read, so it is null whenever Exception is null.
        /// </summary>
        [InfoText]
        public string ExceptionString => Exception?.ToString();

        [Browsable(false)]
        public Exception Exception { get; private set; }

    }
}
