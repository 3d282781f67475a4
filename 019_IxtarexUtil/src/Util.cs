using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using System.Text;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Ixtarex.Logs;
using Ixtarex.Aspects;
using Ixtarex.Collections;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Net.Http.Headers;
namespace Ixtarex.Util
{
		public static class VolatileReference
    {
        public static VolatileReference<T> Create<T>(T reference) where T : class
        {
            return new VolatileReference<T>(reference);
        }

        /// <summary>
        /// This only asks the old object to announce its replacement. Wrappers subscribed to it
        /// then update themselves through ReferenceChanged.
        /// </summary>
        public static void ChangeReference<T>(T oldReference, T newReference) where T : class
        {
            if (oldReference != null && oldReference is IVolatileObject)
                ((IVolatileObject)oldReference).OnReferenceChanged(newReference);
        }
    }

    public class VolatileReference<T> where T : class
    {
        T reference;

        public VolatileReference(T reference)
        {
            this.reference = reference;
            // Subscribes so that the held reference follows whatever the object announces as its
            // replacement.
            if (reference != null && reference is IVolatileObject)
                ((IVolatileObject)reference).ReferenceChanged += reference_ReferenceChanged;
        }

        /// <summary>
        /// Unsubscribes from the old object before switching and subscribes to the new one, so only
        /// the current target can redirect this wrapper. A null new value stops all further
        /// tracking.
        /// </summary>
        void reference_ReferenceChanged(object sender, ValueChangedEventArgs<object> e)
        {
            if (reference != null && reference is IVolatileObject)
                ((IVolatileObject)reference).ReferenceChanged -= reference_ReferenceChanged;
            // The cast throws InvalidCastException when the announced replacement is not a T.
            reference = (T)e.NewValue;
            if (reference != null && reference is IVolatileObject)
                ((IVolatileObject)reference).ReferenceChanged += reference_ReferenceChanged;
        }

        public T Reference { get { return reference; } }
    }
    //logs to ES
    public class ElasticsearchLogger : IDisposable
    {
        HttpClient client = null;
        public string IndexFormat { get; private set; } = "index";

        public JObject DefaultFields { get; private set; } = new JObject();
        
        public ElasticsearchLogger(Uri address, string indexFormat, JObject defaultFields = null)
        {
            IndexFormat = indexFormat;
            if (defaultFields != null)
                DefaultFields.Merge(defaultFields);
            
            client = new HttpClient();
            // A 5-second limit. A timed-out send surfaces as TaskCanceledException, which
            // TryPostAsync catches as OperationCanceledException.
            client.Timeout = TimeSpan.FromSeconds(5);
            client.BaseAddress = address;
            
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        public async Task<HttpResponseMessage> PostAsync(string message, JObject fields)
        {
            var logResult = new JObject()
            {
                { "@timestamp", DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz") },
                { "level", "Information" },
                { "message", message },
            };
            // Merge applies later sources over earlier ones, so DefaultFields override the
            // built-in fields and per-call fields override both. A null fields argument makes
            // Merge throw ArgumentNullException.
            logResult.Merge(DefaultFields);
            logResult.Merge(fields);
            
            // IndexFormat is a composite format string given the current local time. For example
            // "logs-{0:yyyy.MM.dd}" gives one index per day. Braces that are not placeholders make
            // string.Format throw.
            var indexAddress = string.Format(IndexFormat, DateTime.Now);
            
            var request = new HttpRequestMessage(HttpMethod.Post, indexAddress+"/_doc");
            request.Content = new StringContent(logResult.ToCompactString(), Encoding.UTF8, "application/json");
            
            Log.Debug($"ES Request: {request}");
            var response = await client.SendAsync(request);
            Log.Debug($"ES Response: {response}");
            return response;
        }

        public async Task<bool> TryPostAsync(string message, JObject fields)
        {
            try
            {
                // Non-success status codes return false without logging. Only transport failures
                // and timeouts are logged.
                var result = await PostAsync(message, fields);
                return result.IsSuccessStatusCode;
            }
            catch (HttpRequestException e)
            {
                Log.Error("ElasticsearchLogger: Exception occured in PostAsync", exception: e);
                return false;
            }
            catch (OperationCanceledException e)
            {
                Log.Error("ElasticsearchLogger: PostAsync was cancelled", exception: e);
                return false;
            }
        }
        
        public void Dispose()
        {
            // After Dispose, client is null and PostAsync throws NullReferenceException, which
            // TryPostAsync does not catch.
            client?.Dispose();
            client = null;
        }
    }
    

public class MoreWebClient
{
    public class RequestCancelledException : Exception
    {
        public RequestCancelledException() : base() { }

        public RequestCancelledException(string message) : base(message) { }

        public RequestCancelledException(string message, Exception inner) : base(message, inner) { }
    }



    public class Parameters : Dictionary<string, string>
    {
        public Parameters()
        {
        }

        public Parameters(Dictionary<string, string> dict) : base()
        {
            // Copies the entries; duplicate keys cannot occur because the source is itself a
            // dictionary.
            dict.ForEach(x => Add(x.Key, x.Value));
        }

        /// <summary>
        /// EscapeUriString leaves '&amp;' and '=' unescaped, so a key or value that contains them
        /// changes how the pairs split.
        /// </summary>
        public string EncodedString { get { return Uri.EscapeUriString(string.Join("&", this.Select(param => param.Key + "=" + param.Value))); } }
    }





    const int BUFFER_SIZE = 1024;

    private ManualResetEvent allDone = new ManualResetEvent(false);


    public MoreWebClient()
    {

    }



    /// <summary>
    /// async void: the caller cannot await this. Completion is signalled only through allDone, and
    /// errors only through handler.Exception.
    /// </summary>
    private async void RespCallback(IAsyncResult asynchronousResult)
    {
        RequestHandler handler = (RequestHandler)asynchronousResult.AsyncState;

        Stream responseStream = null;

        try
        {
            HttpWebResponse response = (HttpWebResponse)handler.Request.EndGetResponse(asynchronousResult);

            responseStream = response.GetResponseStream();

            handler.RequestStarted(response);



            // Read the response into a Stream object.

            byte[] bufferRead = new byte[BUFFER_SIZE];

            for (; ; )
            {

                // Cancellation can show up here as an OperationCanceledException from ReadAsync,
                // which the catch below stores on the handler, or as the flag check on the next
                // line.
                int iBytesRead = await responseStream.ReadAsync(bufferRead, 0, BUFFER_SIZE, handler.CancellationToken.Token);
                
                // A cancel seen after a successful read drops that chunk and ends the request as
                // if it had finished normally, with no exception recorded.
                if (iBytesRead <= 0 || handler.CancellationToken.IsCancellationRequested)
                    break;

                handler.DataReceived(iBytesRead, bufferRead);
            }

            responseStream.Close();

            // This wakes the thread blocked in GetRequest or RequestCallback. Every path through
            // this method must call Set, or that thread waits forever.
            allDone.Set();
        }
        catch (Exception e)
        {
            handler.Exception = e;

            if (responseStream != null)
                responseStream.Close();

            allDone.Set();
        }
    }

    public void DownloadFile(FileRequestHandler downloadedFile)
    {
        GetRequest(downloadedFile.RemotePath, downloadedFile);
    }



    public async Task<string> GetRequestAsync(string url, RequestHandler requestHandler = null)
    {
        string response = null;

        // The blocking GetRequest runs on a pool thread. Any failure, including cancellation, is
        // swallowed and gives a null result.
        await Task.Run(() =>
        {
            try
            {
                response = GetRequest(url, requestHandler);
            }
            catch (Exception e)
            {
            }
        });

        return response;
    }

    public string GetRequest(string url, RequestHandler requestHandler = null)
    {
        if (requestHandler == null)
            requestHandler = new RequestHandler();

        var httpWReq = (HttpWebRequest)WebRequest.Create(url);

        requestHandler.Request = httpWReq;

        // allDone is shared by every request on this instance. Two overlapping requests on one
        // MoreWebClient would reset and signal each other's wait, so one instance runs one request
        // at a time.
        allDone.Reset();

        httpWReq.BeginGetResponse(new AsyncCallback(RespCallback), requestHandler);

        // This blocks the calling thread until RespCallback signals, and it has no timeout.
        allDone.WaitOne();

        // Setting Exception already ran ExceptionReceived on the handler, which closed the
        // response and, for downloads, the file. Rethrowing here skips RequestEnded.
        if (requestHandler.Exception != null)
            throw requestHandler.Exception;

        requestHandler.RequestEnded();

        return requestHandler.Response;
    }



    public async Task<string> PostRequestAsync(string url, POSTRequestHandler requestHandler = null)
    {
        string response = null;
        await Task.Run(() =>
        {
            try
            {
                response = PostRequest(url, requestHandler);
            }
            catch (Exception e) { }
        });
        return response;
    }

    public string PostRequest(string url, POSTRequestHandler requestHandler = null)
    {
        if (requestHandler == null)
            requestHandler = new POSTRequestHandler();

        var httpWReq = (HttpWebRequest)WebRequest.Create(url);

        requestHandler.Request = httpWReq;

        httpWReq.Method = "POST";

        var data = requestHandler.RequestData;

        httpWReq.ContentType = "application/x-www-form-urlencoded";

        // ContentLength must equal the exact UTF-8 byte count written in RequestCallback.
        // RequestData is built again on each read, so Parameters must not change in between.
        httpWReq.ContentLength = data.Length;

        allDone.Reset();

        httpWReq.BeginGetRequestStream(new AsyncCallback(RequestCallback), requestHandler);

        allDone.WaitOne();

        if (requestHandler.Exception != null)
            throw requestHandler.Exception;

        requestHandler.RequestEnded();

        return requestHandler.Response;
    }



    private async void RequestCallback(IAsyncResult asynchronousResult)
    {
        POSTRequestHandler handler = (POSTRequestHandler)asynchronousResult.AsyncState;

        try
        {
            HttpWebRequest httpRequest = handler.Request;

            using (Stream requestStream = httpRequest.EndGetRequestStream(asynchronousResult))
            {
                byte[] byteArray = handler.RequestData;

                await requestStream.WriteAsync(byteArray, 0, byteArray.Length, handler.CancellationToken.Token);


                if (!handler.CancellationToken.IsCancellationRequested)
                {
                    // The response callback is chained from here. allDone.WaitOne below keeps this
                    // callback alive until RespCallback signals, and PostRequest is woken by that
                    // same signal.
                    httpRequest.BeginGetResponse(new AsyncCallback(RespCallback), handler);

                    allDone.WaitOne();
                }
            }

            // On cancellation no response is requested; Set releases PostRequest, which then
            // returns an empty Response.
            allDone.Set();
        }
        catch (Exception exception)
        {
            handler.Exception = exception;
            allDone.Set();
        }
    }

}



public class FileRequestHandler : RequestHandler
{
   
    private DateTime lastTimeUpdatedDlSpeed;

    private long downloadedSizeSinceLastTimeUpdate = 0;

    private const int UpdateDlSpeedTickMs = 500;

    
    private FileStream outputFileStream;
    
    public event EventHandler DownloadStarted;
    public event EventHandler DownloadEnded;
    
    public string RemotePath { get; private set; }
    public string LocalPath { get; private set; }
    public string RelPath { get; private set; }

    public float DownloadSpeed { get; private set; } // bytes per second
    public long TotalSize { get; private set; }
    public long DownloadedSize { get; private set; }



    public FileRequestHandler() : base(null) { }

    public void Init(string remotePath, string localPath, string relPath)
    {
        RemotePath = remotePath;
        LocalPath = localPath;
        RelPath = relPath;
        TotalSize = 0;
        downloadedSizeSinceLastTimeUpdate = 0;
        // Each Init makes a new token source, so Cancel from an earlier run does not carry over to
        // the next download.
        CancellationToken = new CancellationTokenSource();
    }

    public void OnDownloadStart()
    {
        lastTimeUpdatedDlSpeed = DateTime.UtcNow ;

        if (DownloadStarted != null)
            DownloadStarted(this, EventArgs.Empty);
    }

    public void OnDownloadEnd()
    {
        if (DownloadEnded != null)
            DownloadEnded(this, EventArgs.Empty);
    }

    public override void RequestStarted(HttpWebResponse response)
    {
        base.RequestStarted(response);
        // File.Create truncates any existing file at LocalPath. It is opened only after the
        // response headers arrive, so a failed connect leaves no file behind.
        outputFileStream = File.Create(LocalPath);
        // ContentLength is -1 when the server sends no length header, so TotalSize can be
        // negative.
        TotalSize = response.ContentLength;

        OnDownloadStart();
    }

    public override void DataReceived(int bytesRead, byte[] data)
    {
        DownloadedSize += bytesRead;
        
        var timeSpan = DateTime.UtcNow.Subtract(lastTimeUpdatedDlSpeed);
        var timeElapsedMs = timeSpan.TotalMilliseconds;
        downloadedSizeSinceLastTimeUpdate += bytesRead;

        // Speed is averaged over windows longer than 500 ms. Example: 300000 bytes over 600 ms
        // gives 300000*1000/600 = 500000 bytes per second.
        if (timeElapsedMs > UpdateDlSpeedTickMs)
        {
            DownloadSpeed = (float)(downloadedSizeSinceLastTimeUpdate * 1000d / timeElapsedMs);

            lastTimeUpdatedDlSpeed = DateTime.UtcNow;
            downloadedSizeSinceLastTimeUpdate = 0;
        }
        
        outputFileStream.Write(data, 0, bytesRead);
    }

    public override void RequestEnded()
    {
        base.RequestEnded();
        outputFileStream.Close();

        OnDownloadEnd();
    }

    protected override void ExceptionReceived()
    {
        base.ExceptionReceived();
        // outputFileStream is null when the failure came before RequestStarted, such as a connect
        // or DNS error, so this line throws in that case.
        outputFileStream.Close();

        OnDownloadEnd();

        // The counters are reset only on failure. Init does not reset DownloadedSize, so a reused
        // handler keeps adding to the previous count.
        DownloadedSize = 0;
        TotalSize = 0;
    }
}



public class RequestHandler
{
    private Exception exception;
    private HttpWebResponse response;
    private StringBuilder responseBuilder;



    public CancellationTokenSource CancellationToken { get; protected set; }
    public HttpWebRequest Request { get; set; }
    
    public string Response { get { return responseBuilder.ToString(); } }
    /// <summary>
    /// The setter has a side effect: assigning Exception runs ExceptionReceived, which closes the
    /// response and lets subclasses clean up.
    /// </summary>
    public Exception Exception { get { return exception; } set { exception = value; ExceptionReceived(); } }



    public RequestHandler(CancellationTokenSource cancellationToken = null)
    {
        CancellationToken = cancellationToken != null ? cancellationToken : new CancellationTokenSource();
        responseBuilder = new StringBuilder("");
    }

    public void Cancel()
    {
        if(CancellationToken != null)
            CancellationToken.Cancel();
    }

    public virtual void RequestStarted(HttpWebResponse response)
    {
        this.response = response;
    }

    public virtual void DataReceived(int bytesRead, byte[] data)
    {
        // Each 1024-byte chunk is decoded on its own, so a multi-byte UTF-8 character split across
        // two chunks turns into replacement characters.
        responseBuilder.Append(Encoding.UTF8.GetString(data, 0, bytesRead));
    }

    protected virtual void ExceptionReceived()
    {
        CloseStream();
    }

    public virtual void RequestEnded()
    {
        CloseStream();
    }

    protected void CloseStream()
    {
        if (response != null)
            response.Close();
    }
}



public class POSTRequestHandler : RequestHandler
{


    public POSTRequestHandler(CancellationTokenSource cancellationToken = null) : base(cancellationToken)
    {

    }

    public POSTRequestHandler( MoreWebClient.Parameters parameters, CancellationTokenSource cancellationToken = null) : base(cancellationToken)
    {
        this.Parameters = parameters;
    }

    public MoreWebClient.Parameters Parameters { get; set; }

    public byte[] RequestData { get { return Encoding.UTF8.GetBytes(Parameters.EncodedString); } }
    
}



public static class MorePath
{
		public static string GetRelative(string filePath, string folderPath)
    {
        Uri pathUri = new Uri(filePath);

        // Folder must end in a slash to indicate that it's a path.
        if (!folderPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            folderPath += Path.DirectorySeparatorChar;

        Uri folderUri = new Uri(folderPath);

        // Both paths must be absolute, or the Uri constructors throw. The result uses '/'
        // separators and undoes percent-escaping, such as %20.
        return Uri.UnescapeDataString(folderUri.MakeRelativeUri(pathUri).ToString());
    }

    /// <summary>
    ///     Attempts to find the App Root Path West from the current directory to:
    ///     1. Find a path with a folder called Data, which has at least one .game file in it
    /// </summary>
    /// <returns>The content root path.</returns>
    private static string searchedGameRootPathString = null;
    public static string SearchedGameRootPathString
    {
        get
        {
            // The result is cached only when a root was found; a null result means the search runs
            // again on the next access.
            if (searchedGameRootPathString == null)
                searchedGameRootPathString = SearchGameRootPath();
            return searchedGameRootPathString;
        }
    }

    /// <summary>
    ///     Attempts to find the App Root Path West from the current directory to:
    ///     1. Find a path with a folder called Data, which has at least one .game file in it
    /// </summary>
    /// <returns>The content root path.</returns>
    private static string SearchGameRootPath()
    {
        try
        {
            char[] pathSeparators = {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar};
            string currentPath = Path.GetFullPath(Directory.GetCurrentDirectory());

            // Remove trailing path separators
            currentPath = currentPath.TrimEnd(pathSeparators);

            // Stops at an empty path or at a bare drive such as "C:". On Unix, trimming "/" yields
            // "", which ends the loop, so the root folder itself is never checked.
            while (currentPath != "" && !currentPath.EndsWith(new string(Path.VolumeSeparatorChar, 1)))
            {
                string combinedPath = Path.Combine(currentPath, "Data");
                if (Directory.Exists(combinedPath) && Directory.EnumerateFiles(combinedPath, "*.game", SearchOption.TopDirectoryOnly).Any())
                {
                    return currentPath;
                }

                currentPath = Path.GetDirectoryName(currentPath);

                // Remove trailing path separators
                currentPath = currentPath.TrimEnd(pathSeparators);
            }
        }
        catch (UnauthorizedAccessException)
        {
            // Ignore access denied errors, as this is best effort
        }

        return null;
    }


    public static char DirectorySeparatorCharProperty()
    {
        return Path.DirectorySeparatorChar;
    }

    public static char AltDirectorySeparatorCharProperty()
    {
        return Path.AltDirectorySeparatorChar;
    }

    public static string GetDirectoryNameLinux(string filePath)
    {
        var lastSlash = filePath.LastIndexOf('/');
        if (lastSlash >= 0)
            return filePath.Remove(lastSlash);
        else
            return "";
    }


    //Looks if there has been already multiple update calls with the same write time as the last write or not, to be used as a work around around the OS file system watcher not working as intended.

    public static bool TestUniqueWriteEvent(string fullPath)
    {
        var result = true;
        // Duplicate watcher events for one save share the same write time, so only the first one
        // returns true. Example: two events at 10:00:01.5 give true, then false. The dictionary is
        // not synchronized and is never cleared.
        DateTime time = File.GetLastWriteTime(fullPath);
        DateTime lastKnownTIme;
        if (workaroundForDuplicateEvents.TryGetValue(fullPath, out lastKnownTIme))
        {
            result = lastKnownTIme != time;
        }
        workaroundForDuplicateEvents[fullPath] = time;
        return result;
    }

    private static Dictionary<string, DateTime> workaroundForDuplicateEvents = new Dictionary<string, DateTime>();

    /// <summary>
    /// Work out source character casing for each source file reference in the exception stacktrace
    /// </summary>
    /// <param name="path">A path from a stack line such as
    /// /Volumes/FOSB/UserContent/core/Machine/Machine.cs
    /// </param>
    /// <param name="appRoot">Full path where package root such as core should be found</param>
    /// <param name="sourceRoots">Source code root folders e.g core, data</param>
    /// <returns>Re-cased stack line if path was found otherwise unchanged</returns>
    private static string RecaseStackLine(string path, string appRoot, params string[] sourceRoots)
    {
        var cased = 
            string.Join(
                Path.DirectorySeparatorChar.ToString(), 

                // skip path elements before the sourceRoot such as core,data folder, keeping the rest as separate array elements 
                path.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                    .SkipWhile(s => sourceRoots.All(r => string.Compare(r, s, StringComparison.OrdinalIgnoreCase) != 0)));
        if (appRoot == null)
            return path;
        var full = Path.Combine(appRoot, cased);
        if (File.Exists(full))
        {
            full = GetProperFilePathCapitalization(full);
            return full;
        }

        return path;
    }

    /// <summary>
    /// Work out source character casing for given directory
    /// </summary>
    /// <param name="dirInfo">The filesystem folder to inspect</param>
    /// <returns>Same folder case as stored on the filesystem</returns>
    private static string GetProperDirectoryCapitalization(DirectoryInfo dirInfo)
    {
        var parent = dirInfo.Parent;
        if (parent == null)
            return dirInfo.Name;

        // GetDirectories with the name as a pattern does a case-insensitive match on Windows and
        // returns the name as stored on disk. The recursion rebuilds the path from the root down.
        return Path.Combine(GetProperDirectoryCapitalization(parent),
                            parent.GetDirectories(dirInfo.Name)[0].Name);
    }

    /// <summary>
    /// Work out source character casing for given file
    /// </summary>
    /// <remarks>
    /// https://stackoverflow.com/questions/325931/getting-actual-file-name-with-proper-casing-on-windows
    /// </remarks>
    /// <param name="filename">The filepath to inspect</param>
    /// <returns>Same filename and same file case as stored on the filesystem</returns>
    private static string GetProperFilePathCapitalization(string filename)
    { 
        var fi = new FileInfo(filename);
        var dirInfo = fi.Directory;

        return Path.Combine(GetProperDirectoryCapitalization(dirInfo),
                            dirInfo.GetFiles(fi.Name)[0].Name);
    }

    /// <summary>
    /// Captures the file path between "at … in " and ":line" on each stack-trace line. Multiline
    /// makes ^ and $ match at every line.
    /// </summary>
    private static Regex fileCapture = new Regex(@"(?<=^\s*at\s+.+\s+in\s+).+(?=:line.*$)",
                                                 RegexOptions.Multiline);

    /// <summary>
    /// Make sure all source character casing matches the repository file location in exception strings
    /// </summary>
    /// <remarks>
    /// Mainly a workaroud for source mapping never validating in stack traces JavaScript.
    /// Source file paths taken from the exception string should not contain any reference to
    /// Content/ or  Data/../Build/../../../ that may appear in absolute path names that may confuse 
    /// source mappers.
    /// The content root should be the root of the apps package system e.g. [source_repo_root]/Data/UserContent/core/machine/machine.cs
    /// </remarks>
    /// <param name="exceptionString">Exception string to process</param>
    /// <param name="appRoot">Full path where package root such as core should be found</param>
    /// <param name="sourceRoots">Source code folders e.g core, data</param>
    public static string RecaseStackFileNames(string exceptionString, string appRoot, params string[] sourceRoots)
    {
        return fileCapture.Replace(exceptionString, 
                                    m => RecaseStackLine(
                                            m.Value,               // proposed file name
                                            appRoot,               // repository root
                                            sourceRoots));         // source roots e.g core,data
    } 


     public static string Shorten(string path, int maxLength)
    {
        if (path.Length <= maxLength)
        {
            return path;
        }
 
        var directory = Path.GetDirectoryName(path);
        var fileName = Path.GetFileName(path);
        var isRooted = Path.IsPathRooted(directory);
        // Shortened paths always start with root plus "...". For a relative directory the root is
        // empty, so they start with just "...".
        var directoryRoot = Path.GetPathRoot(directory) + "...";
 
        var directoryLength = directory.Length - directoryRoot.Length;
        // The 1 accounts for the separator before the file name. Example: maxLength 30, file name
        // 10, root "C:\..." of 6 leaves 13 characters for directories.
        var usableCharacters = maxLength - fileName.Length - 1 - directoryRoot.Length;
 
        var split = directory.Split(
            new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar },
            StringSplitOptions.RemoveEmptyEntries);
 
        // For a rooted path the first split segment is dropped up front, which assumes it is the
        // root label, such as "C:" on Windows.
        var start = isRooted ? 1 : 0;
        
        // Drops leading directories one at a time, each with its separator, until the rest fits.
        // If the file name alone is too long, every directory is dropped and the result is still
        // longer than maxLength.
        while (directoryLength > usableCharacters && start < split.Length)
        {
            directoryLength -= split[start].Length + 1;
            start++;
        }
 
        for (var i = start; i < split.Length; i++)
        {
            directoryRoot += Path.DirectorySeparatorChar + split[i];
        }
 
        return directoryRoot + (directoryRoot.Length > 0 && directoryRoot[directoryRoot.Length - 1] != Path.DirectorySeparatorChar ? Path.DirectorySeparatorChar.ToString() : "") + fileName;
    }

}

}
namespace Ixtarex.Util.MetaFileLite {
	public struct CharRange : IComparable<char>, IComparable<CharRange> {
		public char c1 { get; set; }
		public char c2 { get; set; }


		public CharRange(char c) {
			this.c1 = c;
			this.c2 = c;
		}

		public CharRange(char c1, char c2) {
			this.c1 = c1;
			this.c2 = c2;
		}

		public bool InRange(char c) {

			if ( c >= c1 && c <= c2) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Compares the probe char against this range rather than this range against the char: -1
		/// means the char is below c1, 0 means it lies in [c1, c2], 1 means it is above c2.
		/// </summary>
		public int CompareTo(char c) {
			if(c < c1) {
				return -1;
			} else if(c >= c1 && c <= c2	) {
				return 0;
			} else {
				return 1;
			}
		}

		/// <summary>
		/// Ranges that overlap at all compare equal, and a range lying wholly after this one
		/// returns -1, so the order is reversed from this instance's view; BinarySearch over a list
		/// sorted by c1 relies on this sign to find a char.
		/// </summary>
		public int CompareTo(CharRange other) {
			
			if(other.c1 <= c2 && other.c2 >= c1) {
				return 0;
			}

			if(other.c1 > c2) {
				return -1;
			} else {
				return 1;
			}
		}

		/// <summary>
		/// Lets a char stand in as a single-char range, so List&lt;CharRange&gt;.BinarySearch(char)
		/// can be used for lookups.
		/// </summary>
		public static implicit operator CharRange(char c) {
			return new CharRange(c, c);
		}

	}

    public struct MetaFileHeader {
		public float Version;
		public UInt16 Format;

		public static MetaFileHeader MakeCurrent(MetaFileFormats format) {
			return new MetaFileHeader() {
				Version = 1.0f,
				Format = (UInt16)format
			};
		}
	}

	public class TTFMetaFileData : IFontMetaFile {

		private MetaFileHeader _Header;

		public MetaFileHeader Header {
			get {
				return this._Header;
			}

			set {
				this._Header = value;
			}
		}

		public Dictionary<UInt16, List<CharRange>> LookupTables { get; private set; }

        public TTFMetaFileData(MetaFileHeader header, Dictionary<UInt16, List<CharRange>> lookupTables) {
			this._Header = header;
			this.LookupTables = lookupTables;
		}

		public TTFMetaFileData(Dictionary<UInt16, List<CharRange>> lookupTables) {
			this._Header = MetaFileHeader.MakeCurrent(MetaFileFormats.TTF);
			this.LookupTables = lookupTables;
		}

		public bool IsCharInFont(char code, TTFPlatformID platform) {
			// Throws KeyNotFoundException when the file has no table for this platform ID.
			// BinarySearch only gives a correct answer when the ranges in the list are sorted
			// ascending and do not overlap.
			return this.LookupTables[(UInt16)platform].BinarySearch(code) >= 0;
		}

		public bool IsCharInFont(char code) {
			foreach(var pair in this.LookupTables) {
				// The char converts to a single-char CharRange, so this is the CharRange overload
				// of CompareTo; any overlap with a stored range counts as a hit.
				if (pair.Value.BinarySearch(code) >= 0){
					return true;
				} 
			}
			return false;
		}


	}



	public class OTFMetaFileData : IFontMetaFile {

		public MetaFileHeader Header { get; private set; }

		public Dictionary<ushort, List<CharRange>> LookupTables { get; private set; }

		public OTFMetaFileData(Dictionary<ushort, List<CharRange>> result) {

			this.Header = MetaFileHeader.MakeCurrent(MetaFileFormats.OTF);
			this.LookupTables = result;
		}

		public OTFMetaFileData(MetaFileHeader header, Dictionary<ushort, List<CharRange>> ranges) {
			this.Header = header;
			this.LookupTables = ranges;
		}

		public bool IsCharInFont(char code, OTFPlatformID platform) {
			// Throws KeyNotFoundException when the platform is absent. The list must be sorted and
			// free of overlaps for BinarySearch to be valid.
			return this.LookupTables[(UInt16)platform].BinarySearch(code) >= 0;
		}

		public bool IsCharInFont(char code) {
			foreach(var pair in this.LookupTables) {
				if (pair.Value.BinarySearch(code) >= 0){
					return true;
				} 
			}
			return false;
		}

	}


    public class FontMetaFileReader {


		public IFontMetaFile ReadFile(string metaFilePath, Endianess outEndian = Endianess.Little) {
			if (metaFilePath == null) {
				throw new ArgumentNullException();
			}

			using (var stream = File.Open(metaFilePath, FileMode.Open) ) {
				// The outEndian argument is not passed through; Little is always used. Disposing
				// the stream here also disposes the BinaryReader created further down.
				return ReadFile(stream, Endianess.Little);
			}

		}

		public IFontMetaFile ReadFile(Stream s, Endianess outEndian = Endianess.Little) {

			// Disposing the BinaryReader also closes the caller's stream.
			using (BinaryReader br = new BinaryReader(s)) {
				return ReadFile(br, Endianess.Little);
			}
		}

		public IFontMetaFile ReadFile(BinaryReader br, Endianess outEndian = Endianess.Little) {

			IFontMetaFile result = null;
			MetaFileHeader header = new MetaFileHeader();

			header.Version = this.ReadSingle(br, outEndian);
			header.Format = this.ReadUShort(br, outEndian);

			MetaFileFormats format = (MetaFileFormats)header.Format;

			// Ranges are always read little-endian here, whatever outEndian says, while the header
			// fields above use outEndian.
			Dictionary<UInt16, List<CharRange>> lookupTables = GenerateCharRangeDict(br, Endianess.Little);


			// Unspecified and unknown format values fall through the switch, and the method
			// returns null after the whole stream has been consumed.
			switch (format)	{
				case MetaFileFormats.TTF:
					result = new TTFMetaFileData(header, lookupTables);	
					break;
				case MetaFileFormats.OTF:
					result = new OTFMetaFileData(header, lookupTables);
					break;

			}

			return result;

			
		}

		private Dictionary<UInt16, List<CharRange>> GenerateCharRangeDict(BinaryReader br, Endianess outEndian = Endianess.Little) {
			var lookupTables = new Dictionary<UInt16, List<CharRange>>();

			// Layout: a uint32 lookup count, then for each lookup a uint16 platform ID, a uint32
			// range count, and that many pairs of uint16 first and last chars.
			uint numLookups = this.ReadUInt(br, outEndian);

			for(uint i = 0; i < numLookups; ++i) {
				UInt16 platformID = this.ReadUShort(br, outEndian);

				// Dictionary.Add throws ArgumentException when the same platform ID appears twice
				// in a file.
				lookupTables.Add(platformID, new List<CharRange>());
				uint numRanges = this.ReadUInt(br, outEndian);

				for(uint j = 0; j < numRanges; ++j) {

					var range1 = (char)this.ReadUShort(br, outEndian);
					var range2 = (char)this.ReadUShort(br, outEndian);

					lookupTables[platformID].Add(new CharRange(range1, range2));
				}
			}

			return lookupTables;
		}

		private byte[] ReadBytes(BinaryReader br, int n, Endianess endian = Endianess.Little) {
			byte[] bytes = br.ReadBytes(n);

			// BitConverter reads bytes in the machine's native order, so Big reverses the bytes.
			// The result is only correct on little-endian hosts.
			if(endian == Endianess.Big) {
				Array.Reverse(bytes);
			}

			return bytes;
		}

		private float ReadSingle(BinaryReader br, Endianess endian = Endianess.Little ) {
			return BitConverter.ToSingle(this.ReadBytes(br, 4, endian), 0);
		}

		private UInt16 ReadUShort(BinaryReader br, Endianess endian = Endianess.Little) {
			return BitConverter.ToUInt16(this.ReadBytes(br, 2, endian), 0);
		}

		private UInt32 ReadUInt(BinaryReader br, Endianess endian = Endianess.Little) {
			return BitConverter.ToUInt32(this.ReadBytes(br, 4, endian), 0);
		}
	}
}


namespace Ixtarex.Util
{
		/// <summary>
		/// No value is zero, so None is a real bit (2) rather than the empty set. "flags == 0"
		/// never matches a named value.
		/// </summary>
		[Flags]
    public enum ComponentSearchFlags
    {
        /// <summary>
        /// No flags set; Search will find nothing (used primarily for OR operations)
        /// </summary>
        None = 1 << 1,

        /// <summary>
        /// Component exists in Level state (editor and runtime)
        /// </summary>
        Level = 1 << 2,

        /// <summary>
        /// Search will recurse into editor-only (transient) objects
        /// </summary>
        EditorOnly = 1 << 3,

        /// <summary>
        /// Recursion into Global scriptables will be permitted
        /// </summary>
        Global = 1 << 4,

        /// <summary>
        /// Search will stop at any unopened scriptables
        /// </summary>
        Scriptable = 1 << 5,

        /// <summary>
        /// All non-scriptable; search all objects except scriptables (editor and runtime)
        /// </summary>
        All = Level | EditorOnly | Global,

        /// <summary>
        /// All Scriptable; search all objects and scriptables (editor and runtime)
        /// </summary>
        AllScriptable = Scriptable | All
    }

	    public interface ILockable
    {
        /// <summary>
        /// Value indicating whether this component has been locked (it is immutable)
        /// </summary>
        bool Locked { get; }

        /// <summary>
        /// Event raised when this component becomes locked.
        /// </summary>
        event EventHandler LockedChanged;
    }

	 public interface IPropertyOverrideProvider
    {
        /// <summary>
        /// Return boolean value indicating whether this property has a custom override or not.
        /// </summary>
        /// <returns>Boolean indicating whether the editor should be rendered in custom/overrides mode</returns>
        bool GetOverride(object instance, string name);
        
    }

	    public interface IPropertyProvider
    {
        /// <summary>
        /// Get all valid property names which this object defines
        /// </summary>
        /// <returns>Collection of strings</returns>
        IEnumerable<string> GetPropertyNames();

        /// <summary>
        ///     Gets the value indicating whether all properties present on this instance, especially those unknown, are actually manageable
        ///     through the property provider.
        /// </summary>
        /// <returns>
        ///     The value indicating whether all properties present on this instance, especially those unknown, are actually manageable
        ///     through the property provider.
        /// </returns>
        /// <remarks>
        ///     This method is only called after <see cref="HasProperty" /> has been called for each property indicating that all known
        ///     properties are present. If returning <c>true</c>, properties such as Optional&lt;string&gt;.Value will completely take
        ///     the place of Optional&lt;string&gt; on code generation and serialization. Called when using runtime
        /// serialization, better used to serialize unknown properties.
        /// </remarks>
        bool ProvidesAllUnknownProperties();

        /// <summary>
        /// Determine whether a property is defined on this object
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <returns>True if the property is defined on this instance</returns>
        bool HasProperty(string name);

        /// <summary>
        /// Determine the type of a given property
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <returns>Null if property doesn't exist</returns>
        Type GetPropertyType(string name);

        /// <summary>
        /// Determine the value of a property
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <returns>The current value of the property or null if the property doesn't exist/is null.</returns>
        object GetPropertyValue(string name);

        /// <summary>
        /// Get the attributes of a given property
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <returns>Return the list of attributes defined by the property</returns>
        IEnumerable<Attribute> GetPropertyAttributes(string name);

        /// <summary>
        /// Set the value of a particular property
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="value">Value to set or null to clear</param>
        void SetPropertyValue(string name, object value);

        /// <summary>
        /// Event raised when any of the properties have changed on this instance.
        /// </summary>
        event EventHandler PropertyProviderChanged;
    }

	    public interface IRoutedEventNode
    {
        /// <summary>
        ///     The parent node of the class.
        /// </summary>
        IRoutedEventNode Parent { get; }

        /// <summary>
        ///     Returns the handler list on this instance for the given event. This method does not walk hierarchy.
        /// </summary>
        /// <remarks>
        ///     The maintenance of the RoutedEventHandlers is a combination of the 
        ///     RoutedEventHandlersStore and EventRoutes.
        /// </remarks>
        IRoutedEventNodeHandlers GetRoutedEventNodeHandlers(bool createIfMissing);
    }

    public partial interface IRoutedEventNodeHandlers
    {
        /// <summary>
        ///     Return a collection of delegates.
        /// </summary>
        /// <param name="routedEvent"></param>
        IEnumerable<Delegate> GetHandlers(object routedEvent);

        /// <summary>
        ///     Add a new handler.
        /// </summary>
        /// <param name="routedEvent"></param>
        /// <param name="handler"></param>
        void AddHandler(object routedEvent, Delegate handler);

        /// <summary>
        ///     Remove a handler.
        /// </summary>
        /// <param name="routedEvent"></param>
        /// <param name="handler"></param>
        void RemoveHandler(object routedEvent, Delegate handler);
    }

	    public interface IStringConvertible<T>
    {
        /// <summary>
        /// Parse an object from a string
        /// </summary>
        /// <param name="str">String to parse</param>
        /// <returns>True if the object was parsed successfully</returns>
        bool FromString(string str);

        /// <summary>
        /// Produce a string-encoded representation of the object.
        /// </summary>
        /// <returns>String encoded object</returns>
        string ToString();
    }

    public interface IVolatileObject
    {
        event ValueChangedEventHandler<object> ReferenceChanged;

        void OnReferenceChanged(object newReference);
    }

	  public delegate void ItemEventHandler<T>(object sender, ItemEventArgs<T> e);

	  public struct ProcessProgressInfo
    {
        public string Text;
        public bool IsError;
    }

	   /// <summary>
    /// RoutedEventHandler flavor which statically enforces the type of the event args passed.
    /// </summary>
    /// <typeparam name="T">Type of event args</typeparam>
    /// <param name="sender">Object raising the event</param>
    /// <param name="e">Strongly typed event args</param>
    public delegate void RoutedEventHandler<in T>(IRoutedEventNode sender, T e) where T : RoutedEventArgs;

	    public enum RoutingStrategy
    {
        /// <summary>
        /// Bubbling routing strategy; event is raised at source and then walks hierarchically in the direction of the root source.
        /// </summary>
        Bubble,

        /// <summary>
        /// Tunneling routing strategy; event is nverbly notified to each source. Sender objecdt of the event argument changes throughout
        /// the notification, indicating which source of the event the handler is processing.
        /// </summary>
        Tunnel,

        /// <summary>
        /// Direct routing strategy; only the method of the source is onvked.
        /// </summary>
        Direct
    }

	  public delegate void ValueChangedEventHandler<T>(object sender, ValueChangedEventArgs<T> e);
		
		
		public delegate void ValueChangingEventHandler<T>(object sender, ValueChangingEventArgs<T> e);

}
namespace Ixtarex.Util.MetaFileLite {
	
    public enum Endianess
    {
        /// <summary>
        /// Least significant byte is the left-most byte.
        /// </summary>
        /// <remarks>Sometimes referred to as Intel format.</remarks>
        Little,
        /// <summary>
        /// Most significant byte is the left-most byte.
        /// </summary>
        /// <remarks>Sometimes referred to as Motorola format.</remarks>
        Big
    }


    public enum TTFPlatformID {
		Unicode = 0,
		Macintosh = 1,
		Reserved2 = 2,
		Microsoft = 3
	}

	public enum OTFPlatformID {
		Unicode = 0,
		Macintosh = 1,
		Reserved2 = 2,
		Microsoft = 3,
		Custom = 4
	}



	public enum MetaFileFormats {
		Unspecified = 0,
		TTF = 1,
		OTF = 2
	}



	public interface IFontMetaFile {
		
		MetaFileHeader Header { get; }

		Dictionary<UInt16, List<CharRange>> LookupTables { get; }

		bool IsCharInFont(char code);

	}
}
