using System;
using System.Runtime.CompilerServices;
using Ixtarex;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Templates;
using Ixtarex.Util;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using System.ComponentModel;
using Component = Ixtarex.Engine.Component;

namespace EngineOnline.Engine
{
    [Component("Network/Client", false)]
    public class ClientComponent : Component
    {
        #region debug

        /// <summary>
        /// Each read builds a fresh context tagged as client-side; overrides replace the tag for
        /// subclasses.
        /// </summary>
        public virtual LogContext LocalLogContext
        {
            get
            {
                return new LogContext("ClientComponent", new { Client = true });
            }
        }

        /// <summary>
        /// Always delegates to LocalLogContext, so an override there changes this value too.
        /// </summary>
        public LogContext LogContext
        {
            get
            {
                return LocalLogContext;
            }
        }

        #endregion

        public enum ClientMode {Undefined, Offline, Embedded, Remote, Connectionless, Online, Replay, DEV_SERVER, STATIC_LOBBY_SERVER, NONE_LOBBY_SERVER, MATCH_LOBBY_SERVER, LOBBY_CREATE_ROOM, LOBBY_JOIN_ROOM, UTILS_COMMANDS}

        #region autoconnect

        [Category("Servers")]
        [Browsable(true)]
        public bool AutoConnect { get; set; }

        [Browsable(false)]
        public bool AutoConnected { get; set; }

        [Category("Servers")]
        [Choice("Server_Names")]
        public string DefaultServerId { get; set; }

        #endregion

        #region component

        [Browsable(true)]
        public AuthenticationComponent Authentication
        {
            get { return World.GetAuthentication(); }
        }

        #endregion

        #region events

        public event EventHandler Connected;

        public event EventHandler<Exception> ConnectionFailed;


        #endregion

        #region mode

        /// <summary>
        /// Always reports Connectionless, whatever AutoConnect or DefaultServerId hold.
        /// </summary>
        public ClientMode CurrentClientMode
        {
            get { return ClientMode.Connectionless; }
        }

        #endregion

        #region componentbase

        /// <summary>
        /// The component starts enabled and is updated when loaded, with no setup needed first.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            Enabled = true;
            UpdateOnLoad = true;
        }

        #endregion

        #region service

        /// <summary>
        /// The message and caller details are taken but not passed on; subscribers get only the
        /// exception.
        /// </summary>
        protected virtual void OnConnectionError(Exception e, string message,
            [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            // Copying the delegate first keeps an unsubscribe on another thread from nulling it
            // between the check and the call.
            var handler = ConnectionFailed;
            if (handler != null) handler(this, e);
        }

        protected virtual void OnConnected()
        {
            var handler = Connected;
            // Subscribers receive null event args, not EventArgs.Empty.
            if (handler != null) handler(this, null);
        }
        #endregion
    }
}
