/*
 * Serves as the base for CRM configuration sections. Each section has a selector, fetches its JSON
 * through the owning Crm's session, and keeps the parsed object together with the response ETag.
 * Load sends the stored ETag with its request and replaces JsonConfig and Etag from the reply.
 * Subclasses can change the parsing by overriding ConfigString. The static GetCrmConfig fetches a
 * selector once and keeps no section state.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;

namespace EngineOnline.OnlinePlatform
{
    public abstract class CrmSection
    {
        /// <summary>
        /// Shared by all subclasses: every constructed section is added here, and the finalizer
        /// removes it.
        /// </summary>
        private static List<CrmSection> _instances = new List<CrmSection>();

        /// <summary>
        /// Hold a reference to a crm to be able to access credential and federation
        /// </summary>
        internal Crm Config;

        /// <summary>
        /// Selector for the request
        /// </summary>
        public string Selector { get; private set; }

        public Session Session { get { return Config.Session; } }

        /// <summary>
        /// Has the section been loaded
        /// </summary>
        public bool IsLoaded { get; protected set; }

        public Newtonsoft.Json.Linq.JObject JsonConfig { get; protected set; }

        /// <summary>
        /// Starts null, so the first Load requests without an ETag. SetConfig replaces it with the
        /// ETag of each reply.
        /// </summary>
        protected System.Net.Http.Headers.EntityTagHeaderValue Etag { get; private set; }

        protected CrmSection(Crm crm, string selector)
        {
            Config = crm;
            Selector = selector;
            IsLoaded = false;

            _instances.Add(this);
        }

        ~CrmSection()
        {
            _instances.Remove(this);
        }

        /// <summary>
        /// SetConfig writes through this setter, so an override changes how every loaded reply is
        /// parsed. The getter serializes JsonConfig back to compact JSON.
        /// </summary>
        protected virtual string ConfigString
        {
            get
            {
                return Json.ToCompactString(JsonConfig);
            }
            set
            {
                JsonConfig = Json.LoadObject(value);                
            }
        }

        /// <summary>
        /// Load the cms section 
        /// </summary>
        public virtual async Task Load(CancellationToken ct)
        {
            using (var request = CrmApi.GetConfigRequest(this.Session, this.Selector, this.Etag))
            {
                HttpResponseMessage response = await this.Session.Federation.SendRequest(request, ct);
                ct.ThrowIfCancellationRequested();

                var config = await response.Content.ReadAsStringAsync();
                // An empty body counts as a failure and throws before SetConfig, leaving
                // JsonConfig, Etag and IsLoaded unchanged.
                if (string.IsNullOrEmpty(config))
                {
                    throw new OnlineRequestFailedException(string.Format("[{0}] SendRequest failed: [{1}]/{2} with parameters {3}", request?.Session?.Credential, request?.Service, request?.Path, request?.Parameters?.ToString()), (HttpResponseMessage)null, request, (Exception)null);
                }

                SetConfig(config, response.Headers.ETag);
            }
            IsLoaded = true;
        }

        protected void SetConfig(string config, System.Net.Http.Headers.EntityTagHeaderValue etag)
        {
            ConfigString = config;
            Etag = etag;
            IsLoaded = true;
        }

        public static async Task<Newtonsoft.Json.Linq.JToken> GetCrmConfig(Session session, string selector, CancellationToken ct)
        {
            // No ETag is passed, and the body is parsed with Json.Load, so the result may be any
            // JSON token, not only an object.
            using (var request = CrmApi.GetConfigRequest(session, selector))
            {
                HttpResponseMessage response = await session.Federation.SendRequest(request, ct);
                ct.ThrowIfCancellationRequested();

                var config = await response.Content.ReadAsStringAsync();
                if (string.IsNullOrEmpty(config))
                {
                    throw new OnlineRequestFailedException(string.Format("[{0}] SendRequest failed: [{1}]/{2} with parameters {3}", request?.Session?.Credential, request?.Service, request?.Path, request?.Parameters?.ToString()), (HttpResponseMessage)null, request, (Exception)null);
                }

                return Json.Load(config);
            }
        }
    }
}
