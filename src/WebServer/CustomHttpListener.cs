/*
 * Serves a configured set of disk folders over HTTP. A timer brings up an HttpListener on the
 * host's IPv4 addresses plus loopback, and each accepted request is dispatched by method to
 * upload, download, list or delete files in the folder whose name appears in the URL. Routes that
 * match no folder fall back to embedded resources, and the home page and script are rewritten to
 * describe the folders. Status text goes out through IpUpdate and log text through LogsOut. The
 * Canceled flag and the listener field are shared by the timer thread and the listener callbacks,
 * and a null listener is what lets StartServer build a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Text;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;

namespace PelneRix.WebServer
{
    public class CustomHttpListener
    {
        /// <summary>
        /// Set when setup or accepting fails, or when StopServer runs; it is checked before each
        /// BeginGetContext so a failed listener stops re-arming, and it is cleared only when
        /// StartServer creates a new listener.
        /// </summary>
        private bool Canceled = false;
        /// <summary>
        /// Keeps timer ticks from overlapping: a tick that arrives while an earlier one is still
        /// running does nothing.
        /// </summary>
        private bool TimerDone = true;
        private HttpListener listener;
        private readonly int Port;
        private readonly string RequestedIpAddress;
        private Timer RetryTimer;
        private string ServerStopedMessage = "Server Stopped";
        /// <summary>
        /// Counts restart attempts made while a listener exists; past 30, or when forced to 31 by
        /// an exception, the next such tick disposes the timer.
        /// </summary>
        private int TimerRetries;
        /// <summary>
        /// Order matters: GetFolderItem takes the last entry whose name occurs in the route,
        /// SaveUploadedFile takes the first, and the home page makes entry 0 the active tab.
        /// </summary>
        private readonly List<WebserverItem> _WebserverItemsList;

        private Action<string> IpUpdate;
        private Action<string> LogsOut;

        public string SoftwareVersionNumber;
        public string InstermentSN;
        /// <summary>
        /// Any GET route that contains this text gets a JSON file listing; the home page tabs
        /// request it as this text followed directly by the folder name.
        /// </summary>
        private readonly string IdForJsonRequest = "PleaseSendJson";
        /// <summary>
        /// DELETE routes ending in this text clear the whole folder; every occurrence is stripped
        /// from the route to leave the folder part.
        /// </summary>
        private readonly string IdForDeleteAllRequest = "DeleteAllInThisFolder";
        /// <summary>
        /// GET routes ending in this text return the whole folder as a zip; stripping it leaves the
        /// folder part, as with the delete marker.
        /// </summary>
        private readonly string IdForDownLoadAllRequest = "DownLoadAllInThisFolder";

        public CustomHttpListener(List<WebserverItem> webserverItems, Action<string> updateIpAddress, Action<string> logsOut, int port = 8080, string ipAddress = null)
        {
            this.IpUpdate = updateIpAddress;
            this.LogsOut = logsOut;
            this._WebserverItemsList = webserverItems;
            this.Port = port;
            this.RequestedIpAddress = ipAddress;
            // The constructor does not start the server itself: the first tick after 1 second
            // does, and later ticks run every 7 seconds.
            RetryTimer = new Timer(TimerElapsed, null, 1000, 7000);
        }
        private void TimerElapsed(object state)
        {
            if (TimerDone)
            {
                TimerDone = false;
                try
                {
                    // The first tick creates the listener. Later ticks restart it while it holds
                    // fewer than two prefixes, up to 30 times. One prefix means only loopback was
                    // bound, because GetPrefixes always appends loopback last. If no listener
                    // could be created the field stays null, so the next tick simply tries again.
                    if (listener == null)
                    {
                        StartServer();
                    }
                    else if (TimerRetries++ < 30 && listener.Prefixes.Count < 2)
                    {
                        StopServer();
                        IpAddressUpdate(ServerStopedMessage);
                        StartServer();
                    }
                    else
                    {
                        // Once the listener holds two or more prefixes, or the retries are used
                        // up, the timer is disposed and nothing in this class creates it again.
                        RetryTimer.Dispose();
                    }
                }
                catch (Exception e)
                {
                    // Pushes the counter past its limit, so the next tick that finds a listener
                    // disposes the timer instead of restarting again.
                    TimerRetries = 31;
                    LocalLog("Issue trying to restart server", e);
                }
                // Reset after the catch so a thrown exception cannot leave every later tick
                // skipped.
                TimerDone = true;
            }
        }
        public void StartServer()
        {
            // Does nothing while a listener exists; StopServer must null the field before a new
            // one can be built.
            if (listener == null)
            {
                Canceled = false;
                if (!HttpListener.IsSupported)
                {
                    LocalLog("Closed #7 HttpListener is not supported on this device");
                    Canceled = true;
                    IpAddressUpdate(ServerStopedMessage + " - 7");
                }
                // GetPrefixes sets Canceled and returns null when the host lookup fails, which is
                // why it runs before the Canceled check below.
                string[] prefixes = GetPrefixes(Port, RequestedIpAddress);
                if (!Canceled)
                {
                    listener = new HttpListener();
                    foreach (string s in prefixes)
                    {
                        try
                        {
                            // A prefix that cannot be added marks the run as canceled, but the
                            // loop continues and Start is still attempted; StartListeningAsync
                            // then declines to arm.
                            listener.Prefixes.Add(s);
                        }
                        catch (Exception e)
                        {
                            Canceled = true;
                            LocalLog("Closed #15:", e);
                            IpAddressUpdate(ServerStopedMessage + " - 15");
                        }
                    }
                    try
                    {
                        listener.Start();
                        LocalLog("Web Listener started " + string.Join(" ", prefixes));
                        IpAddressUpdate(prefixes[0].TrimStart(new char[] { 'h', 't', 't', 'p', ':' }).Trim('/','\\') ?? "");
                    }
                    catch (Exception e)
                    {
                        Canceled = true;
                        LocalLog("Closed #18: " + e.Message);
                        IpAddressUpdate(ServerStopedMessage + " - 18");
                    }
                    // Called even after a failure above, because the method checks Canceled
                    // itself.
                    StartListeningAsync();
                }
            }
        }
        /// <summary>
        /// Arms a single asynchronous accept. Only ListenerCallback calls this again, after it
        /// finishes a request, so one accept is outstanding at a time and requests are handled one
        /// after another.
        /// </summary>
        private void StartListeningAsync()
        {
            try
            {
                if (!Canceled)
                {
                    // The listener instance is passed as state so the callback can tell whether it
                    // belongs to the current field or to one a restart has already replaced.
                    listener.BeginGetContext(new AsyncCallback(ListenerCallback), listener);
                }
            }
            catch (Exception e)
            {
                LocalLog(string.Format("Starting ListeningAsync Issue 52 {0}", e));
                IpAddressUpdate(ServerStopedMessage + " - 52");
            }
        }
        private void ListenerCallback(IAsyncResult result)
        {
            HttpListener callbackListener = (HttpListener)result.AsyncState;
            try
            {
                // After Close, this call throws ObjectDisposedException, which the outer catch
                // treats as an ordinary shutdown.
                HttpListenerContext context = callbackListener.EndGetContext(result);
                if (context != null)
                {
                    try
                    {
                        ProcessRequest(context);
                    }
                    catch (Exception e)
                    {
                        // A failed request, a client gone mid-write say, ends only that request.
                        LocalLog("Issue 833 " + e.Message);
                        context.Response.Abort();
                    }
                }
            }
            catch (Exception e)
            {
                if (callbackListener != listener)
                {
                    // The last callback of a stopped listener leaves the running one alone.
                    return;
                }
                Canceled = true;
                // A disposed listener is the normal result of StopServer closing it, so it is
                // logged quietly without a stopped status.
                if (e is ObjectDisposedException)
                {
                    LocalLog("Shut down HTTP Listener ok.");
                }
                else
                {
                    LocalLog("Issue 832 " + e.Message);
                    IpAddressUpdate(ServerStopedMessage + " - 832");
                }
            }
            // A handled request, even one that failed and was aborted, re-arms the accept; a
            // listener failure instead runs StopServer, which nulls the field so the timer or a
            // caller can start afresh.
            if (!Canceled)
            {
                StartListeningAsync();
            }
            else
            {
                StopServer();
            }
        }
        /// <summary>
        /// Routes by HTTP method and URL text, and writes a single response body; POST, GET and
        /// DELETE each yield either bytes or null, and null becomes a 404.
        /// </summary>
        private void ProcessRequest(HttpListenerContext context)
        {
            // Only "%20" is decoded; other percent escapes stay in the route, so a name holding
            // them is compared in its encoded form.
            string route = context.Request.RawUrl.Replace("%20", " ");
            byte[] responceBytes = null;
            if (!string.IsNullOrEmpty(route))
            {
                if (context.Request.HttpMethod.Equals("POST"))
                {
                    // Slashes are trimmed before the folder lookup; for example, "/Results/a.csv"
                    // with folder "Results" becomes "Results/a.csv", and the name after the folder
                    // is "/a.csv".
                    route = route.Trim('/', '\\');
                    byte[] fileBytes = null;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The whole body is buffered in memory; an empty body gives zero bytes,
                        // which is saved as an empty file.
                        context.Request.InputStream.CopyTo(ms);
                        fileBytes = ms.ToArray();
                    }
                    if (fileBytes != null && !string.IsNullOrEmpty(route))
                    {
                        string savedResults = SaveUploadedFile(fileBytes, route);
                        if (string.IsNullOrEmpty(savedResults))
                        {
                            // On success the trimmed route is echoed back with the default 200
                            // status.
                            responceBytes = Encoding.UTF8.GetBytes(route);
                        }
                        else
                        {
                            responceBytes = Encoding.UTF8.GetBytes(savedResults);
                            context.Response.StatusCode = 400;
                        }
                    }
                    else
                    {
                        string message = string.Empty;
                        if (fileBytes == null)
                        {
                            message = "The file body was null. Nothing to save.";
                        }
                        else
                        {
                            message = "The File must have a name.";
                        }
                        responceBytes = Encoding.UTF8.GetBytes(message);
                        context.Response.StatusCode = 400;
                    }
                }
                else if (context.Request.HttpMethod.Equals("GET"))
                {
                    // The route is untrimmed here, so only an exact "/" serves the home page, with
                    // its placeholders filled.
                    if (route.Equals("/"))
                    {
                        responceBytes = GetCustomHomePage("index.html");
                        if (responceBytes == null)
                        {
                            responceBytes = Encoding.UTF8.GetBytes("<HTML><BODY> Issue with server file system</BODY></HTML>");
                        }
                    }
                    else if (route.EndsWith("pmm2.core.js"))
                    {
                        // The script file is served with folder arrays generated from the list;
                        // this test comes before the JSON marker test, so branch order decides
                        // which one wins.
                        responceBytes = GetCustomJS(route);
                    }
                    else if (route.Contains(IdForJsonRequest))
                    {
                        responceBytes = GetJsonOfFiles(route);
                        if (responceBytes == null)
                        {
                            // The fallback is a single row that uses the same keys as FileListObj,
                            // so the client always receives a list-shaped body.
                            string noFiles = "[{\"FileName\":\"There are no files to be found.\",\"LastWritenTo\":\"\"}]";
                            responceBytes = Encoding.UTF8.GetBytes(noFiles);
                        }
                    }
                    else if (route.EndsWith(IdForDownLoadAllRequest))
                    {
                        // For example, "/Results/DownLoadAllInThisFolder" becomes "/Results/",
                        // which GetFileBytes trims to "Results".
                        string folder = route.Replace(IdForDownLoadAllRequest, string.Empty);
                        responceBytes = GetFileBytes(folder, true);
                    }
                    else
                    {
                        // The route is first matched against configured folders, and failing that
                        // against embedded resources.
                        responceBytes = GetFileBytes(route);
                    }
                }
                else if (context.Request.HttpMethod.Equals("DELETE"))
                {
                    string responceString = null;
                    if (route.EndsWith(IdForDeleteAllRequest))
                    {
                        string folder = route.Replace(IdForDeleteAllRequest, string.Empty);
                        responceString = DeleteFile(folder, everythingInFolder: true);
                    }
                    else
                    {
                        responceString = DeleteFile(route);
                    }
                    // DeleteFile returns null on success and an error message otherwise; a message
                    // is sent back with status 400.
                    if (string.IsNullOrEmpty(responceString))
                    {
                        responceBytes = Encoding.UTF8.GetBytes("File Deleted");
                    }
                    else
                    {
                        responceBytes = Encoding.UTF8.GetBytes(responceString);
                        context.Response.StatusCode = 400;
                    }
                }
                // Covers other methods such as PUT, missing files and missing resources, all
                // answered with 404.
                if (responceBytes == null)
                {
                    responceBytes = Encoding.UTF8.GetBytes("Not able to complete this request.");
                    context.Response.StatusCode = 404;
                }
                // The length is set before writing; closing the output stream completes and sends
                // the response.
                context.Response.ContentLength64 = responceBytes.Length;
                context.Response.OutputStream.Write(responceBytes, 0, responceBytes.Length);
                context.Response.OutputStream.Close();
            }
        }
        /// <summary>
        /// Sets Canceled first so a callback triggered by Close does not re-arm. It clears the
        /// field even when nothing was listening, so StartServer can run again, and it always
        /// reports the stopped status.
        /// </summary>
        public void StopServer()
        {
            Canceled = true;
            if (listener != null && listener.IsListening)
            {
                listener.Close();
            }
            listener = null;
            IpAddressUpdate(ServerStopedMessage ?? "");
        }
        public string[] GetPrefixes(int port, string requestedIPaddress = null)
        {
            List<string> listOfPrefixes = new List<string>();
            try
            {
                if (string.IsNullOrEmpty(requestedIPaddress))
                {
                    foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                    {
                        if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            listOfPrefixes.Add(string.Format("http://{0}:{1}/", ip, port));
                        }
                    }
                }
                else
                {
                    listOfPrefixes.Add(string.Format("http://{0}:{1}/", requestedIPaddress, port));
                }
                listOfPrefixes.Add(string.Format("http://{0}:{1}/", IPAddress.Loopback, port));
                LocalLog("Preparing to Listen: " + listOfPrefixes[0]);
            }
            catch (Exception e)
            {
                LocalLog(string.Format("Error getting prefixes: {0}", e));
                listOfPrefixes = null;
                Canceled = true;
            }
            return listOfPrefixes?.ToArray();
        }
        /// <summary>
        /// Returns null on success or a message on failure. For a single file, the not-found
        /// message stays unless a file name matches exactly and case-sensitively; the first match
        /// is deleted and the loop stops. Clearing a folder deletes its top-level files only. If a
        /// delete throws partway, the files already removed stay deleted. A missing directory gives
        /// an empty list, so clearing succeeds and a single file is reported as not found.
        /// </summary>
        private string DeleteFile(string route, bool everythingInFolder = false)
        {
            string responce = null;
            route = route.Trim('/', '\\');
            WebserverItem webserverItem = GetFolderItem(route);
            if (webserverItem == null)
            {
                responce = "Could not find this folder";
            }
            else if (webserverItem.ReadOnly)
            {
                responce = "This Folder is read only";
            }
            else
            {
                string name = route.Remove(0, webserverItem.FolderName.Length);
                responce = everythingInFolder ? null : "Could not find the file " + name;
                try
                {
                    // GetFileList returns null when listing throws; the foreach then throws, and
                    // the catch below turns that into the could-not-delete message.
                    foreach (FileInfo file in GetFileList(webserverItem))
                    {
                        if (everythingInFolder)
                        {
                            File.Delete(file.FullName);
                        }
                        else if (name.Equals(file.Name))
                        {
                            File.Delete(file.FullName);
                            responce = null;
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    responce = "Issue with File " + route + " could not Deleted";
                    LocalLog(string.Format("Issue accessing and Deleting file {0}. In folder {1}: {2}", name, webserverItem.FolderName, e));
                }
            }
            return responce;
        }
        /// <summary>
        /// Picks the first folder whose name appears anywhere in the route. The remaining name must
        /// end with one of the space-separated filters, compared case-insensitively; for example,
        /// ".csv .txt" accepts "run1.CSV". An empty filter string accepts any name. Returns null on
        /// success.
        /// </summary>
        private string SaveUploadedFile(byte[] file, string route)
        {
            string responce = null;
            bool filtersPastValidation = false;
            for (int i = 0; i < _WebserverItemsList.Count; i++)
            {
                if (route.Contains(_WebserverItemsList[i].FolderName))
                {
                    string name = route.Remove(0, _WebserverItemsList[i].FolderName.Length);
                    string fileFilters = _WebserverItemsList[i].FileFilters_SpaceSeparated;
                    string[] requestedFilters = fileFilters.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    if (requestedFilters == null || requestedFilters.Length < 1)
                    {
                        filtersPastValidation = true;
                    }
                    else
                    {
                        foreach (string filter in requestedFilters)
                        {
                            if (name.EndsWith(filter, StringComparison.OrdinalIgnoreCase))
                            {
                                filtersPastValidation = true;
                            }
                        }
                    }
                    if (_WebserverItemsList[i].ReadOnly)
                    {
                        responce = "This Folder is read only";
                    }
                    else if (filtersPastValidation)
                    {
                        responce = SaveTheFile(name, _WebserverItemsList[i].FolderFullName, file);
                    }
                    else
                    {
                        responce = "This Folder Only supports " + fileFilters + " file types";
                    }
                    // Only the first matching folder is tried, even when later entries also match
                    // the route.
                    break;
                }
            }
            // If no folder matched, both the message and the filter flag are still unset, which
            // produces the missing-folder message; a successful save also leaves the message null
            // but with the flag set, so it stays null.
            if (string.IsNullOrEmpty(responce))
            {
                responce = filtersPastValidation ? null : "This Folder is Missing or does not support Uploading.";
            }
            return responce;
        }
        /// <summary>
        /// Resolves the target path and refuses names that land outside the folder; for example,
        /// "..\x.txt" resolves above the base and is rejected. The base path gets exactly one
        /// trailing separator, so "C:\Data" does not accept "C:\DataOther\x". The folder is created
        /// if it is missing, and errors come back as text instead of exceptions.
        /// </summary>
        private string SaveTheFile(string name, string path, byte[] file)
        {
            string responce = null;
            try
            {
                string fullPath = Path.GetFullPath(path + @"\" + name);
                string basePath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                {
                    responce = "Error saving file " + name + " to Folder " + path + ": the file name is not valid.";
                }
                else
                {
                    Directory.CreateDirectory(path);
                    LocalFileWriteAllBytes(fullPath, file);
                }
            }
            catch (Exception e)
            {
                responce = "Error saving file " + name + " to Folder " + path + ": " + e.Message;
            }
            return responce;
        }
        /// <summary>
        /// Loads the script through GetFileBytes and replaces its marker comment with three
        /// JavaScript array declarations, one entry per folder in list order. For example, Results
        /// (".csv .txt", writable) and Logs (no filters, read only) give FolderArray( "Results",
        /// "Logs"), FilterArray( ".csv, .txt", "*") and ReadOnlyArray( false, true). If the marker
        /// is absent, the text is unchanged.
        /// </summary>
        private byte[] GetCustomJS(string route)
        {
            byte[] fileBytes = GetFileBytes(route);
            if (fileBytes != null)
            {
                string[] values = new string[] { "const FolderArray = new Array(", "const FilterArray = new Array(", "const ReadOnlyArray = new Array(" };
                foreach (WebserverItem webserverItem in _WebserverItemsList)
                {
                    string allowedFilters = string.Empty;
                    if (string.IsNullOrWhiteSpace(webserverItem.FileFilters_SpaceSeparated))
                    {
                        allowedFilters = "*";
                    }                    
                    else if (webserverItem.FileFilters_SpaceSeparated.Contains(" "))
                    {
                        // Split keeps empty entries, so a double space in ".csv  .txt" produces
                        // ".csv, , .txt".
                        string[] split = webserverItem.FileFilters_SpaceSeparated.Split(' ');
                        for (int i = 0; i < split.Length; i++)
                        {
                            if (i + 1 < split.Length)
                            {
                                allowedFilters += split[i] + ", ";
                            }
                            else
                            {
                                allowedFilters += split[i];
                            }
                        }
                    }
                    else
                    {
                        allowedFilters = webserverItem.FileFilters_SpaceSeparated;
                    }
                    string readOnly = webserverItem.ReadOnly ? "true" : "false";
                    values[0] += " \"" + webserverItem.FolderName + "\",";
                    values[1] += " \"" + allowedFilters + "\",";
                    values[2] += " " + readOnly + ",";
                }
                for (int i = 0; i < values.Length; i++)
                {
                    // Drops the trailing comma. The list must hold at least one folder: with none
                    // there is no comma, LastIndexOf gives -1 and Remove throws.
                    values[i] = values[i].Remove(values[i].LastIndexOf(','), 1);
                    values[i] += ");";
                }
                string insert = string.Join(Environment.NewLine, values);
                string targetString = Encoding.UTF8.GetString(fileBytes);
                targetString = targetString.Replace("// generated JS goes here {35C4FD41-B129-41C8-A821-A03123D17230}", insert);
                fileBytes = Encoding.UTF8.GetBytes(targetString);
            }
            return fileBytes;
        }
        /// <summary>
        /// Fills the home page's placeholders with the serial number ("Unit Not Connected" when it
        /// is empty), the software version, one tab per folder and one pane per folder; the first
        /// folder is marked active. Each tab's click requests the JSON marker followed by the
        /// folder name, which reaches GetJsonOfFiles. Each pane holds an empty table body whose id
        /// is the folder name plus "Table".
        /// </summary>
        private byte[] GetCustomHomePage(string route)
        {
            byte[] fileBytes = GetFileBytes(route);
            if (fileBytes != null)
            {
                string targetString = Encoding.UTF8.GetString(fileBytes);

                string insert = string.IsNullOrEmpty(InstermentSN) ? "Unit Not Connected" : InstermentSN;
                targetString = targetString.Replace("#SN-[MboscERuJ#zHk$7r9.qfZn{UGi#", insert);

                // A null version makes Replace remove the marker, leaving nothing in its place.
                targetString = targetString.Replace("#SofV-[MboscERuJ#zHk$7r9.qfZn{UGi#", SoftwareVersionNumber);

                insert = string.Empty;
                for (int i = 0; i < _WebserverItemsList.Count; i++)
                {
                    string folderName = _WebserverItemsList[i].FolderName;
                    if (i == 0)
                    {
                        insert += "<li class=\"active\">";
                    }
                    else
                    {
                        insert += "                <li>";
                    }
                    insert += "<a data-toggle=\"tab\" href=\"#" + folderName + "\" onclick=\"runDownLoadFile('" + IdForJsonRequest + folderName + "')\">" + folderName + "</a></li>" + Environment.NewLine;
                }
                targetString = targetString.Replace("Tabs_{025EF36F-48DE-4E91-9A3B-158863FFB1E9}", insert);

                insert = string.Empty;
                for (int i = 0; i < _WebserverItemsList.Count; i++)
                {
                    string folderName = _WebserverItemsList[i].FolderName;
                    string folderDescription = _WebserverItemsList[i].FolderDiscription;
                    if (i == 0)
                    {
                        insert += "<div id=\"" + folderName + "\" class=\"tab-pane fade in active\">" + "\r\n";
                    }
                    else
                    {
                        insert += "                <div id=\"" + folderName + "\" class=\"tab-pane fade\">" + "\r\n";
                    }
                    insert += "                    <h3>" + folderName + "</h3>" + "\r\n" +
                               "                    <p>" + folderDescription + "</p>" + "\r\n" +
                               "                    <table class=\"table\">" + "\r\n" +
                               "                        <thead>" + "\r\n" +
                               "                            <tr>" + "\r\n" +
                               "                                <th>Result Name</th>" + "\r\n" +
                               "                                <th>Last Modified</th>" + "\r\n" +
                               "                                <th></th>" + "\r\n" +
                               "                            </tr>" + "\r\n" +
                               "                        </thead>" + "\r\n" +
                               "                        <tbody id=\"" + folderName + "Table\">" + "\r\n" +
                               "                        </tbody>" + "\r\n" +
                               "                    </table>" + "\r\n" +
                               "                </div>" + "\r\n";
                }
                targetString = targetString.Replace("TabContent_{3CCFEAA0-4285-4C42-B65F-CC115540AEAD}", insert);

                fileBytes = Encoding.UTF8.GetBytes(targetString);
            }
            return fileBytes;
        }
        /// <summary>
        /// Reads from one of two sources. For a matching folder, it reads either one file with an
        /// exact name or the whole folder zipped into a fixed temp file. Otherwise it reads an
        /// embedded resource. Returns null when nothing is found or reading fails.
        /// </summary>
        private byte[] GetFileBytes(string route, bool everythingInFolder = false)
        {
            byte[] fileBytes = null;
            route = route.Trim('/', '\\');
            WebserverItem webserverItem = GetFolderItem(route);
            if (webserverItem != null)
            {
                string name = route.Remove(0, webserverItem.FolderName.Length);
                try
                {
                    if (everythingInFolder)
                    {
                        string tempFile = Path.Combine(Path.GetTempPath(), "TempDownload_B6DB3065-9A10-40E0-8966-07249D1A49C6.zip");
                        // CreateFromDirectory throws when the destination already exists, so the
                        // previous zip is removed first.
                        if (File.Exists(tempFile))
                        {
                            File.Delete(tempFile);
                        }
                        ZipFile.CreateFromDirectory(webserverItem.FolderFullName, tempFile);
                        fileBytes = File.ReadAllBytes(tempFile);
                    }
                    else
                    {
                        // A null list from GetFileList makes this loop throw; the catch logs it
                        // and null is returned, which the caller answers with 404.
                        foreach (FileInfo file in GetFileList(webserverItem))
                        {
                            if (name.Equals(file.Name))
                            {
                                fileBytes = File.ReadAllBytes(file.FullName);
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LocalLog(string.Format("Issue accessing {0} Folder: {1}", webserverItem.FolderName, e));
                }
            }
            else
            {
                try
                {
                    var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                    var resourceNames = assembly.GetManifestResourceNames();
                    // Slashes become dots under a "WebServer." prefix, so "css/site.css" looks for
                    // "WebServer.css.site.css"; the match is a substring test, and the first
                    // resource that matches wins.
                    string routeToResource = "WebServer." + route.TrimStart('/').Replace('/', '.');
                    foreach (string resourceName in resourceNames)
                    {
                        if (resourceName.Contains(routeToResource))
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                assembly.GetManifestResourceStream(resourceName).CopyTo(ms);
                                fileBytes = ms.ToArray();
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LocalLog(string.Format("Issue accessing embeded resources in Website: {0}", e));
                }
            }
            return fileBytes;
        }
        /// <summary>
        /// The route is not trimmed, but the folder lookup is a substring test, so the marker plus
        /// the folder name still matches. Returns null when no folder matches or the folder has no
        /// files, so the caller sends its fallback row. Json.NET writes each row as FileName and
        /// LastWritenTo, with the date in its default ISO 8601 form.
        /// </summary>
        private byte[] GetJsonOfFiles(string route)
        {
            List<FileListObj> dataObjs = new List<FileListObj>();
            byte[] output = null;
            WebserverItem webserverItem = GetFolderItem(route);
            if (webserverItem != null)
            {
                try
                {
                    List<FileInfo> fileList = GetFileList(webserverItem);
                    if (fileList != null)
                    {
                        foreach (FileInfo file in fileList)
                        {
                            dataObjs.Add(new FileListObj(file.Name, file.LastWriteTime));
                        }
                    }
                }
                catch (Exception e)
                {
                    LocalLog(string.Format("Issue accessing {0} Folder: {1}", webserverItem.FolderName, e));
                }
            }
            if (dataObjs.Count > 0)
            {
                output = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dataObjs));
            }
            return output;
        }
        /// <summary>
        /// A substring match in which the last matching entry wins; for example, with "Log" listed
        /// before "LogArchive", the route "LogArchive/x" resolves to "LogArchive", but in the
        /// reverse order it resolves to "Log". Returns null when nothing matches.
        /// </summary>
        private WebserverItem GetFolderItem(string route)
        {
            WebserverItem webserverItem = null;
            foreach (WebserverItem _webserverItem in _WebserverItemsList)
            {
                if (route.Contains(_webserverItem.FolderName))
                {
                    webserverItem = _webserverItem;
                }
            }
            return webserverItem;
        }
        /// <summary>
        /// Returns null when listing throws, whereas a missing directory gives an empty list;
        /// callers see the two cases differently.
        /// </summary>
        private List<FileInfo> GetFileList(WebserverItem FolderItem)
        {
            try
            {
                return LocalGetFileList(FolderItem);
            }
            catch (Exception e)
            {
                LocalLog("Issue accessing " + FolderItem.FolderFullName + " Folder: " + e.Message);
            }
            return null;
        }

        private void LocalLog(string message)
        {
            LogsOut?.Invoke(message);
        }
        /// <summary>
        /// Appends the exception's full text, stack trace included, on a new line.
        /// </summary>
        private void LocalLog(string message, Exception e)
        {
            LocalLog(string.Format("{0}{1}{2}", message, Environment.NewLine, e));
        }
        private void IpAddressUpdate(string message)
        {
            IpUpdate?.Invoke(message);
        }
        /// <summary>
        /// Lists top-level files only, skipping subdirectories; a missing folder gives an empty
        /// list.
        /// </summary>
        private List<FileInfo> LocalGetFileList(WebserverItem webserverItem)
        {
            List<FileInfo> fileList = new List<FileInfo>();
            if (Directory.Exists(webserverItem.FolderFullName))
            {
                string[] sFiles = Directory.GetFiles(webserverItem.FolderFullName);
                if (sFiles != null && sFiles.Length > 0)
                {
                    foreach (string file in sFiles)
                    {
                        fileList.Add(new FileInfo(file));
                    }
                }
            }
            return fileList;
        }
        /// <summary>
        /// FileMode.Create overwrites any existing file, and Flush(true) pushes the data to disk
        /// before returning. Failures are logged and rethrown, and SaveTheFile turns them into a
        /// message.
        /// </summary>
        public void LocalFileWriteAllBytes(string path, Byte[] data)
        {
            try
            {
                using (var f = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                {
                    f.Write(data, 0, data.Length);
                    f.Flush(true);
                }
            }
            catch (Exception e)
            {
                LocalLog("Writting file issue - 9423", e);
                throw;
            }
        }
    }
    /// <summary>
    /// One row of the folder listing; its property names become the JSON keys, matching the
    /// hand-written fallback row in ProcessRequest.
    /// </summary>
    class FileListObj
    {
        public FileListObj(string name, DateTime lastWritenToTime)
        {
            FileName = name;
            LastWritenTo = lastWritenToTime;
        }
        public string FileName { get; set; }
        public DateTime LastWritenTo { get; set; }
    }

    /// <summary>
    /// One served folder. FolderName is the text matched in URLs and shown on tabs, FolderFullName
    /// is the disk path, and the filters are space-separated name suffixes. ReadOnly blocks upload
    /// and delete, but not download or listing.
    /// </summary>
    public class WebserverItem
    {
        public readonly string FolderName;
        public readonly string FolderDiscription;
        public readonly bool ReadOnly;
        public readonly string FolderFullName;
        public readonly string FileFilters_SpaceSeparated;

        public WebserverItem(string folderName, string folderFullName, string folderDiscription, bool readOnly, string fileFilters_SpaceSeparated)
        {
            FolderName = folderName;
            FolderFullName = folderFullName;
            FolderDiscription = folderDiscription;
            ReadOnly = readOnly;
            FileFilters_SpaceSeparated = fileFilters_SpaceSeparated;
        }
    }
}
