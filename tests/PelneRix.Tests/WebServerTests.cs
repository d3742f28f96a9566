/*
 * Runs the embedded HTTP server on a loopback port with one read-only Forms folder and one
 * writable Data folder, and drives it through HttpClient and raw sockets. Routes put a folder name
 * straight before a file name or a command such as DeleteAllInThisFolder or
 * DownLoadAllInThisFolder, and the file list is fetched through PleaseSendJson plus the folder
 * name. Tests cover the generated home page and script, listing, download, zip download, upload
 * with extension filtering, delete, read-only refusals, a dropped connection and a restart. All
 * tests share one server and its folders, so each uses its own file names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using PelneRix.WebServer;
using Xunit;

namespace PelneRix.Tests
{
    /// <summary>
    /// One server on a free loopback port, serving a read-only "Forms" folder and a "Data" folder
    /// that takes .csv and .PdbXml uploads.
    /// </summary>
    public sealed class WebServerFixture : IDisposable
    {
        public readonly string Root;
        public readonly string FormsFolder;
        public readonly string DataFolder;
        public readonly HttpClient Client;
        private readonly CustomHttpListener m_Server;
        private readonly DateTime m_Created;

        public WebServerFixture()
        {
            // A GUID in the name keeps concurrent runs from sharing folders.
            Root = Path.Combine(Path.GetTempPath(), "PelneRixWeb_" + Guid.NewGuid().ToString("N"));
            // The server joins folder and name with a backslash, so on Linux only a trailing
            // separator keeps uploads inside the folder.
            FormsFolder = Path.Combine(Root, "Forms") + Path.DirectorySeparatorChar;
            DataFolder = Path.Combine(Root, "Data") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(FormsFolder);
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(Path.Combine(FormsFolder, "Intake.xaml"), "<Grid/>");
            File.WriteAllText(Path.Combine(FormsFolder, "Report.xaml"), "<Grid><TextBlock/></Grid>");

            // Item arguments as the tests use them: route name, folder, description, read-only
            // flag, and space-separated upload extensions, which the script shows as "*" when
            // empty.
            List<WebserverItem> items = new List<WebserverItem>
            {
                new WebserverItem("Forms", FormsFolder, "Forms to fill in", true, ""),
                new WebserverItem("Data", DataFolder, "Saved results", false, ".csv .PdbXml"),
            };
            // The port is free when probed but is released before the server binds it.
            int port = FreePort();
            m_Created = DateTime.UtcNow;
            // The two callbacks are not needed here and do nothing.
            m_Server = new CustomHttpListener(items, ip => { }, log => { }, port, "localhost");
            // Both values are expected on the home page.
            m_Server.InstermentSN = "SN-4711";
            m_Server.SoftwareVersionNumber = "3.2.1";
            m_Server.StartServer();
            Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/") };
        }

        /// <summary>
        /// Stops and starts the server, as its retry timer does.
        /// </summary>
        public void Restart()
        {
            m_Server.StopServer();
            m_Server.StartServer();
        }

        public void Dispose()
        {
            // The server's retry timer starts the server again if it finds it stopped on its first
            // tick (1 s after construction); after that tick it disposes itself.
            TimeSpan left = TimeSpan.FromMilliseconds(1500) - (DateTime.UtcNow - m_Created);
            if (left > TimeSpan.Zero)
            {
                Thread.Sleep(left);
            }
            m_Server.StopServer();
            Client.Dispose();
            // Removes both folders together with everything the tests wrote into them.
            Directory.Delete(Root, true);
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }

    public class WebServerTests : IClassFixture<WebServerFixture>
    {
        private readonly WebServerFixture m_Fixture;

        public WebServerTests(WebServerFixture fixture)
        {
            m_Fixture = fixture;
        }

        [Fact]
        public async Task HomePage_ShowsSerialVersionAndOneTabPerFolder()
        {
            string page = await m_Fixture.Client.GetStringAsync("/");

            Assert.Contains("SN-4711", page);
            Assert.Contains("3.2.1", page);
            // Each folder gets a tab whose link loads its list through the PleaseSendJson route,
            // and a table body named after the folder.
            Assert.Contains("href=\"#Forms\" onclick=\"runDownLoadFile('PleaseSendJsonForms')\"", page);
            Assert.Contains("href=\"#Data\" onclick=\"runDownLoadFile('PleaseSendJsonData')\"", page);
            Assert.Contains("<tbody id=\"FormsTable\">", page);
            Assert.Contains("<tbody id=\"DataTable\">", page);
            Assert.Contains("<script src=\"pmm2.core.js\">", page);
            Assert.DoesNotContain("MboscERuJ", page);
            // Leftover template markers must all have been replaced.
            Assert.DoesNotContain("Tabs_{", page);
            Assert.DoesNotContain("TabContent_{", page);
        }

        [Fact]
        public async Task Script_CarriesFolderFilterAndReadOnlyArrays()
        {
            string script = await m_Fixture.Client.GetStringAsync("/pmm2.core.js");

            // The script carries one entry per folder in item order; an empty filter becomes "*"
            // and the spaces between extensions become ", ".
            Assert.Contains("const FolderArray = new Array( \"Forms\", \"Data\");", script);
            Assert.Contains("const FilterArray = new Array( \"*\", \".csv, .PdbXml\");", script);
            Assert.Contains("const ReadOnlyArray = new Array( true, false);", script);
            Assert.Contains("function runDownLoadFile(route)", script);
        }

        [Fact]
        public async Task FileList_NamesTheFolderFiles()
        {
            // The reply is a JSON array of objects with a FileName property; sorting makes the
            // check independent of listing order.
            string json = await m_Fixture.Client.GetStringAsync("/PleaseSendJsonForms");

            using (JsonDocument list = JsonDocument.Parse(json))
            {
                string[] names = list.RootElement.EnumerateArray()
                    .Select(file => file.GetProperty("FileName").GetString())
                    .OrderBy(name => name)
                    .ToArray();
                Assert.Equal(new[] { "Intake.xaml", "Report.xaml" }, names);
            }
        }

        [Fact]
        public async Task File_Downloads()
        {
            // The file name follows the folder name with no separator.
            string body = await m_Fixture.Client.GetStringAsync("/FormsReport.xaml");

            Assert.Equal("<Grid><TextBlock/></Grid>", body);
        }

        [Theory]
        [InlineData("Upload1.csv", HttpStatusCode.OK)]
        [InlineData("Upload3.txt", HttpStatusCode.BadRequest)]
        public async Task Upload_SavesAllowedExtensionsAndRefusesOthers(string name, HttpStatusCode expected)
        {
            byte[] content = { 1, 2, 3, 4 };

            // Upload is a POST to folder name plus file name with the raw bytes as body; .txt is
            // not in the Data filter and gets 400.
            HttpResponseMessage response = await m_Fixture.Client.PostAsync("/Data" + name, new ByteArrayContent(content));

            Assert.Equal(expected, response.StatusCode);
            // The server writes "folder\name": a file named "\name" on Linux, "name" on Windows.
            string saved = Directory.GetFiles(m_Fixture.DataFolder)
                .FirstOrDefault(path => Path.GetFileName(path).TrimStart('\\') == name);
            if (expected == HttpStatusCode.OK)
            {
                // An accepted upload is written byte for byte.
                Assert.NotNull(saved);
                Assert.Equal(content, File.ReadAllBytes(saved));
            }
            else
            {
                Assert.Null(saved);
            }
        }

        [Fact]
        public async Task Upload_ReportsAFileThatCouldNotBeWritten()
        {
            // A folder where the file should go makes the write fail.
            Directory.CreateDirectory(Path.GetFullPath(m_Fixture.DataFolder + @"\" + "Busy.csv"));

            HttpResponseMessage response = await m_Fixture.Client.PostAsync("/DataBusy.csv", new ByteArrayContent(new byte[] { 1 }));

            // A failed write is reported as 400.
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [Fact]
        public async Task ReadOnlyFolder_RefusesDeleteAndUpload()
        {
            // A read-only folder refuses single delete, delete all and upload with 400, and its
            // files stay as they were.
            HttpResponseMessage delete = await m_Fixture.Client.DeleteAsync("/FormsIntake.xaml");
            HttpResponseMessage deleteAll = await m_Fixture.Client.DeleteAsync("/FormsDeleteAllInThisFolder");
            HttpResponseMessage upload = await m_Fixture.Client.PostAsync("/FormsNew.xaml", new ByteArrayContent(new byte[] { 1 }));

            Assert.All(new[] { delete, deleteAll, upload }, response => Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode));
            Assert.Equal(new[] { "Intake.xaml", "Report.xaml" },
                Directory.GetFiles(m_Fixture.FormsFolder).Select(Path.GetFileName).OrderBy(name => name));
        }

        [Fact]
        public async Task Server_KeepsServingAfterAClientDropsADownload()
        {
            // 16 MiB is large enough that the server is still sending when the client resets the
            // connection.
            File.WriteAllBytes(Path.Combine(m_Fixture.DataFolder, "Big.csv"), new byte[16 * 1024 * 1024]);
            using (TcpClient client = new TcpClient())
            {
                await client.ConnectAsync(IPAddress.Loopback, m_Fixture.Client.BaseAddress.Port);
                // Closing with a zero linger resets the connection while the server still writes.
                client.LingerState = new LingerOption(true, 0);
                byte[] request = System.Text.Encoding.ASCII.GetBytes("GET /DataBig.csv HTTP/1.1\r\nHost: localhost\r\n\r\n");
                await client.GetStream().WriteAsync(request, 0, request.Length);
                // Reading one byte waits until the response has started before the connection is
                // closed.
                await client.GetStream().ReadExactlyAsync(new byte[1], 0, 1);
            }

            // A server stuck after the reset fails the test after 10 s instead of hanging it.
            using (CancellationTokenSource wait = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
            {
                HttpResponseMessage response = await m_Fixture.Client.GetAsync("/", wait.Token);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            }
        }

        [Fact]
        public async Task Restart_LeavesTheNewListenerServing()
        {
            // The requests below go to the listener started by this restart.
            m_Fixture.Restart();
            // Gives the stopped listener's last callback time to run.
            await Task.Delay(500);

            // The second request is the one an orphaned listener would not serve.
            HttpResponseMessage first = await m_Fixture.Client.GetAsync("/");
            HttpResponseMessage second = await m_Fixture.Client.GetAsync("/");

            Assert.Equal(HttpStatusCode.OK, first.StatusCode);
            Assert.Equal(HttpStatusCode.OK, second.StatusCode);
        }

        [Fact]
        public async Task Delete_RemovesTheFile()
        {
            string path = Path.Combine(m_Fixture.DataFolder, "Old.csv");
            File.WriteAllText(path, "a,b");

            // Data is writable, so delete succeeds there.
            HttpResponseMessage response = await m_Fixture.Client.DeleteAsync("/DataOld.csv");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public async Task DownloadAll_ReturnsZipOfTheFolder()
        {
            // The zip holds the folder's files under their bare names, with their contents.
            byte[] zip = await m_Fixture.Client.GetByteArrayAsync("/FormsDownLoadAllInThisFolder");

            using (ZipArchive archive = new ZipArchive(new MemoryStream(zip)))
            {
                string[] entries = archive.Entries.Select(entry => entry.FullName).OrderBy(name => name).ToArray();
                Assert.Equal(new[] { "Intake.xaml", "Report.xaml" }, entries);
                using (StreamReader reader = new StreamReader(archive.GetEntry("Intake.xaml").Open()))
                {
                    Assert.Equal("<Grid/>", reader.ReadToEnd());
                }
            }
        }
    }
}
