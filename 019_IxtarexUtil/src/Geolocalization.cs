/*
 * Decides whether an IP address falls inside a list of CIDR ranges, and looks up a country code
 * for an address through an HTTP JSON service. The range list is loaded once, from a local file or
 * from a URL depending on fromLocalFile. ParseList turns it into IpRange objects, which are cached
 * in a static field shared by every instance. Three local ranges are always prepended, so a
 * missing or empty file, or an HTTP error on download, still leaves loopback and 10.x addresses in
 * the list. Callers may pass extra space-separated ranges per query; these are merged into that
 * result but never cached.
 */
using System;
using System.Collections.Generic;

using Ixtarex;
using Ixtarex.Collections;
using Ixtarex.Logs;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Linq;

using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Newtonsoft.Json.Serialization;

namespace Ixtarex.Util {

    public class Geolocalization
    {
        public string GeolocalizationFile { get { return "Config/EdgeList.txt"; } }
        public string GeolocalizationUrl { get { return "http://geolocation.example/location/?ip="; } }
        public string EdgeListUrl { get { return "https://edgelist.example/dump/dump.edgelist"; } }
        public int EdgeListRequestTimeoutMS { get { return 2000; } }

        /// <summary>
        /// Chooses the source on first load: GetEdgelist reads the file when true and the URL when
        /// false.
        /// </summary>
        bool fromLocalFile = true;

        /// <summary>
        /// Replaceable delegates through which GetEdgeListFromFile checks for and opens the file,
        /// so file access can be redirected without touching the loading code.
        /// </summary>
        public static Func<string, Stream> FileOpenRead = File.OpenRead;
        public static Func<string, bool> FileExists = File.Exists;

        /// <summary>
        /// Filled by the first GetEdgelist call and not reloaded afterwards, so changing the file
        /// or fromLocalFile once it is set has no effect.
        /// </summary>
        private static List<IpRange> edgeList = null;

        class IpRange
        {
            /// <summary>
            /// Returns null instead of throwing for text that is not address/bits or whose parts do
            /// not parse, so list parsing can filter out bad or empty tokens.
            /// </summary>
            public static IpRange TryGetRange(string ip)
            {
                try
                {
                    return new IpRange(ip);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            byte[] networkMask;
            int numberOfBits;

            public bool IsInRange(string ip)
            {
                return IsInRange(IPAddress.Parse(ip));
            }

            public bool IsInRange(IPAddress ip)
            {
                byte[] addressBytes = ip.GetAddressBytes();

                // An IPv4 address (4 bytes) never matches an IPv6 range (16 bytes), and the
                // reverse.
                if (addressBytes.Length != networkMask.Length)
                    return false;

                int bits = numberOfBits;
                int i = 0;
                while (bits != 0)
                {
                    if (bits >= 8)
                    {
                        if (networkMask[i] != addressBytes[i])
                            return false;

                        bits -= 8;
                    }
                    else
                    {
                        // Keeps only the top 'bits' bits of the byte: for 4 leftover bits, 255 >>
                        // 4 is 15 and its inverse as a byte is 240, so only the high nibble is
                        // compared.
                        int mask = (byte)~(255 >> bits);
                        if ((addressBytes[i] & mask) != (networkMask[i] & mask))
                            return false;

                        bits = 0;
                    }
                    i++;
                }

                return true;
            }

            private IpRange(string ip)
            {
                var parts = ip?.Split('/');

                if (parts == null || parts.Length != 2)
                    throw new ArgumentException("Invalid notation", nameof(ip));

                networkMask = IPAddress.Parse(parts[0]).GetAddressBytes();
                // InvariantCulture keeps the prefix-length parse independent of the current
                // culture.
                numberOfBits = Convert.ToInt32(parts[1], System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Fetches the geolocation JSON for the address and returns its country_info.iso2 value as
        /// text. The token is checked only after the download finishes, so cancellation does not
        /// abort the request itself; a missing field makes the lookup chain throw.
        /// </summary>
        public async System.Threading.Tasks.Task<string> GetRegion(IPAddress ip, CancellationToken ct)
        {

            using (var httpClient = new System.Net.Http.HttpClient())
            {
                var response = await httpClient.GetStringAsync(GeolocalizationUrl + ip);
                ct.ThrowIfCancellationRequested();

                return Json.LoadObject(response)["country_info"]["iso2"].ToString();
            }
        }

        public System.Threading.Tasks.Task<bool> IsInIxtarexEdgeList(IPAddress ip, CancellationToken ct)
        {
            // The empty string makes GetEdgelist skip the extra-range merge.
            return IsInIxtarexEdgeList(ip, "", ct);
        }


        public async System.Threading.Tasks.Task<bool> IsInIxtarexEdgeList(IPAddress ip, string additionalRange, CancellationToken ct)
        {
            var edgeList = await GetEdgelist(additionalRange, ct);
            
            if (edgeList == null)
                return false;

            // True as soon as any range contains the address; because of the built-in ranges,
            // loopback and 10.x addresses always match.
            return edgeList.Any((x) => x.IsInRange(ip));
        }

        async System.Threading.Tasks.Task<List<IpRange>> GetEdgelist(string additionalRange, CancellationToken ct)
        {
            if(edgeList == null)
            {
                if(fromLocalFile)
                    edgeList = await GetEdgeListFromFile(ct);
                else
                    edgeList = await GetEdgeListFromURL(ct);
            }

            if (!string.IsNullOrWhiteSpace(additionalRange))
            {
                // Extra ranges are split on single spaces; repeated spaces yield empty tokens,
                // which TryGetRange turns into null and the filter drops.
                var additionalEdgeList = additionalRange?.Trim()?.Split(' ')?.Select((x) => IpRange.TryGetRange(x))?.Where((x) => x != null)?.ToList();

                // Union compares IpRange objects by reference, so a range present both in the
                // cache and here appears twice; the match result is unaffected.
                return edgeList.Union(additionalEdgeList).ToList();
            }

            return edgeList;
        }

        async System.Threading.Tasks.Task<List<IpRange>> GetEdgeListFromURL(CancellationToken ct)
        {
            using (var httpClient = new System.Net.Http.HttpClient())
            {
                Log.Info("Loading ixtarex Edgelist " + EdgeListUrl);

                string edgeListTxt = "";

                try
                {
                    // The timeout has to be set before the first request on this client; it bounds
                    // the download to EdgeListRequestTimeoutMS.
                    httpClient.Timeout = TimeSpan.FromMilliseconds(EdgeListRequestTimeoutMS);

                    edgeListTxt = await httpClient.GetStringAsync(EdgeListUrl);
                    Log.Info("Ixtarex Edgelist loaded");
                }
                catch (System.Net.Http.HttpRequestException e)
                {
                    // On an HTTP error edgeListTxt stays empty, so ParseList yields only the
                    // built-in local ranges.
                    Log.Error("Failed to load edgelist from url " + EdgeListUrl + ". " + e.Message);
                }

                ct.ThrowIfCancellationRequested();

                return ParseList(edgeListTxt);
            }
        }

        async System.Threading.Tasks.Task<List<IpRange>> GetEdgeListFromFile(CancellationToken ct)
        {
            try
            {
                Log.Info("Loading ixtarex Edgelist " + GeolocalizationFile);

                // A missing file, an unreadable or zero-length stream, or any exception other than
                // cancellation falls through to the warning and the built-in ranges; cancellation
                // still propagates.
                if (FileExists(GeolocalizationFile))
                {
                    using (var stream = FileOpenRead(GeolocalizationFile))
                    {
                        if (stream.CanRead && stream.Length > 0)
                        {
                            using (var sr = new StreamReader(stream))
                            {
                                var edgeListString = await sr.ReadToEndAsync();

                                ct.ThrowIfCancellationRequested();

                                return ParseList(edgeListString);
                            }
                        }
                    }
                }
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                // Ignore file reading exceptions
            }

            Log.Warning("Failed to load ixtarex Edgelist from file " + GeolocalizationFile + ". Use default list");

            return ParseList("");

        }

        private List<IpRange> ParseList(string list)
        {
            Log.Info("Ixtarex Edgelist loaded");
            // Add local network IP ranges
            // 127.0.0.0/8 - loopback
            // 192.0.0.0/24 - IANA IPv4 Special Purpose Address Registry
            // 10.0.0.0/8 - private network
            list = "127.0.0.0/8 192.0.0.0/24 10.0.0.0/8 " + list;

            Log.Info("Caching ixtarex Edgelist");

            return list?.Trim()?.Split(' ')?.Select((x) => IpRange.TryGetRange(x))?.Where((x) => x != null)?.ToList();
        }
    }

}
