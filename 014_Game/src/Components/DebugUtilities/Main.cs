/*
 * Sends log entries to a remote log store, on servers only. ElkLoggerSystem registers itself with
 * the logging settings when the server flag is set and a URL exists. It turns each LogEntry into
 * one line of compact JSON with session, platform and application fields plus the entry's context.
 * It then queues that line on an ElkLogSender. The sender's background loop empties the queue
 * about once a second and posts each batch as one bulk request to an index named per day.
 * Destroying the system unregisters it and disposes the sender, which cancels the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace Game.Components.DebugUtilities
{

    public sealed class ElkLoggerSystem : Ixtarex.Logs.ILogger, ISystem
    {
        private const string elkUrl = null;
        private const string indexPrefix = "grease-logs";

        /// <summary>
        /// A new GUID for each instance, added to every entry so that entries from one run can be
        /// grouped.
        /// </summary>
        private readonly string sessionId = Guid.NewGuid().ToString();

        private ElkLogSender elkLogSender;

        void ISystem.OnCreate()
        {
            // Without both conditions no sender is created and the logger is not registered, so
            // EntryAdded returns at once.
            bool isElkEnabled = GameApplication.Instance.Args.Server && elkUrl != null;
            if (isElkEnabled)
            {
                elkLogSender = new ElkLogSender(elkUrl, indexPrefix);
                Log.Settings.AddLogger(this);
            }
        }

        void ISystem.OnDestroy()
        {
            // Unregistering before disposing stops new entries from reaching a sender that has
            // been disposed.
            if (elkLogSender != null)
            {
                Log.Settings.RemoveLogger(this);
                elkLogSender.Dispose();
            }
        }

        void ISystem.OnUpdate(double dt)
        {

        }

        void ILogger.EntryAdded(LogEntry logEntry)
        {
            if (elkLogSender == null)
            {
                return;
            }

            var entry = new JObject();
            entry["level"] = logEntry.Level.ToString();
            entry["message"] = logEntry.Message;
            entry["category"] = logEntry.Category;
            entry["exception"] = logEntry.Exception?.ToString();
            entry["stacktrace"] = logEntry.StackTrace;
            entry["time"] = logEntry.Time;
            entry["file"] = logEntry.File;
            entry["member"] = logEntry.Member;
            entry["line"] = logEntry.Line;

            // The automatic fields are written before the context loop, so a context key such as
            // "sessionId" overwrites the automatic value.
            AddAutomaticFields(entry);

            if (logEntry.LogContext != null)
            {
                foreach (KeyValuePair<string, object> pair in logEntry.LogContext)
                {
                    // Null context values are written as explicit JSON nulls; other values are
                    // converted with JToken.FromObject.
                    entry[pair.Key] = pair.Value == null ? JValue.CreateNull() : JToken.FromObject(pair.Value);
                }
            }

            // Formatting.None keeps each entry on one line, as the bulk body needs one document
            // per line.
            elkLogSender.AddLog(entry.ToString(Newtonsoft.Json.Formatting.None));
        }

        private void AddAutomaticFields(JObject entry)
        {
            entry["sessionId"] = sessionId;
            entry["platform"] = PlatformInfo.CurrentPlatform.ToString();
            entry["deviceModel"] = PlatformInfo.DeviceModel;
            entry["deviceName"] = PlatformInfo.DeviceName;
            entry["processId"] = Process.GetCurrentProcess().Id;
            entry["slot"] = GameApplication.Instance.Args.Slot;
            entry["revision"] = GameApplication.Instance.Args.Revision;
            entry["server_type"] = GameApplication.Instance.Args.ServerType;
            // Version and client id are added only when a GameDefinitionSystem exists.
            if (GameApplication.Instance.GetSystem<GameDefinitionSystem>() != null)
            {
                entry["version"] = GameApplication.Instance.Version;
                entry["clientid"] = GameApplication.Instance.ClientId;
            }
        }
    }

    public sealed class ElkLogSender : IDisposable
    {
        private readonly string url;
        private readonly string index;

        private readonly HttpClient httpClient = new HttpClient();
        private readonly ConcurrentQueue<string> logQueue = new ConcurrentQueue<string>();
        private readonly CancellationTokenSource cts = new CancellationTokenSource();

        public ElkLogSender(string url, string index)
        {
            this.url = url;
            this.index = index;

            // Starts the send loop at construction and does not await it; the loop runs until
            // Dispose cancels the token.
            MoreAsync.FireAndForgetTask(UpdateAsync(cts.Token));
        }

        public void AddLog(string log)
        {
            logQueue.Enqueue(log);
        }

        private string GetFullIndexName()
        {
            var now = DateTime.UtcNow;
            // The month and day are not zero-padded, so the third month's fifth day ends in
            // ".3.5".
            return $"{index}-{now.Year}.{now.Month}.{now.Day}";
        }

        private async Task UpdateAsync(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                var batch = new List<string>();

                // Takes everything queued at this moment into one batch; entries that arrive later
                // wait for the next pass.
                while (logQueue.TryDequeue(out string message))
                {
                    batch.Add(message);
                }

                if (batch.Count > 0)
                {
                    try
                    {
                        await SendBatch(batch, ct);
                    }
                    catch (Exception e) when (!ct.IsCancellationRequested)
                    {
                        Console.WriteLine("Failed to send logs to elk: " + e.Message);
                    }
                }

                // After cancellation, Delay throws, which ends the loop; entries still in the
                // queue are never sent.
                await Task.Delay(1000, ct);
            }
        }

        private async Task SendBatch(IEnumerable<string> batch, CancellationToken ct)
        {
            string bulkUrl = $"{url}/{GetFullIndexName()}/_bulk";
            var requestBody = new StringBuilder();
            foreach (string log in batch)
            {
                // Bulk format: an empty "index" action line comes before each document line, so n
                // entries give 2n lines.
                requestBody
                    .AppendLine("{\"index\":{} }")
                    .AppendLine(log);
            }

            string requestString = requestBody.ToString();

            using (var content = new StringContent(requestString, Encoding.UTF8, "application/json"))
            {
                var response = await httpClient.PostAsync(bulkUrl, content, ct);

                // A failed status is only printed; the batch is not queued again.
                if (!response.IsSuccessStatusCode)
                {
                    Console.WriteLine("Failed to send logs to elk");
                }

            }
        }

        public void Dispose()
        {
            // Cancelling first stops the background loop before the client it uses is disposed.
            cts.Cancel();
            cts.Dispose();
            httpClient.Dispose();
        }
    }
}
