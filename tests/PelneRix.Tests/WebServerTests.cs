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
            Root = Path.Combine(Path.GetTempPath(), "PelneRixWeb_" + Guid.NewGuid().ToString("N"));
            FormsFolder = Path.Combine(Root, "Forms");
            // The server joins folder and name with a backslash, so on Linux only a trailing
            // separator keeps uploads inside the folder.
            DataFolder = Path.Combine(Root, "Data") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(FormsFolder);
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(Path.Combine(FormsFolder, "Intake.xaml"), "<Grid/>");
            File.WriteAllText(Path.Combine(FormsFolder, "Report.xaml"), "<Grid><TextBlock/></Grid>");

            List<WebserverItem> items = new List<WebserverItem>
            {
                new WebserverItem("Forms", FormsFolder, "Forms to fill in", true, ""),
                new WebserverItem("Data", DataFolder, "Saved results", false, ".csv .PdbXml"),
            };
            int port = FreePort();
            m_Created = DateTime.UtcNow;
            m_Server = new CustomHttpListener(items, ip => { }, log => { }, port, "localhost");
            m_Server.InstermentSN = "SN-4711";
            m_Server.SoftwareVersionNumber = "3.2.1";
            m_Server.StartServer();
            Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/") };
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
            Assert.Contains("href=\"#Forms\" onclick=\"runDownLoadFile('PleaseSendJsonForms')\"", page);
            Assert.Contains("href=\"#Data\" onclick=\"runDownLoadFile('PleaseSendJsonData')\"", page);
            Assert.Contains("<tbody id=\"FormsTable\">", page);
            Assert.Contains("<tbody id=\"DataTable\">", page);
            Assert.Contains("<script src=\"pmm2.core.js\">", page);
            Assert.DoesNotContain("MboscERuJ", page);
            Assert.DoesNotContain("Tabs_{", page);
            Assert.DoesNotContain("TabContent_{", page);
        }

        [Fact]
        public async Task Script_CarriesFolderFilterAndReadOnlyArrays()
        {
            string script = await m_Fixture.Client.GetStringAsync("/pmm2.core.js");

            Assert.Contains("const FolderArray = new Array( \"Forms\", \"Data\");", script);
            Assert.Contains("const FilterArray = new Array( \"*\", \".csv, .PdbXml\");", script);
            Assert.Contains("const ReadOnlyArray = new Array( true, false);", script);
            Assert.Contains("function runDownLoadFile(route)", script);
        }

        [Fact]
        public async Task FileList_NamesTheFolderFiles()
        {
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
            string body = await m_Fixture.Client.GetStringAsync("/FormsReport.xaml");

            Assert.Equal("<Grid><TextBlock/></Grid>", body);
        }

        [Theory]
        [InlineData("Upload1.csv", HttpStatusCode.OK)]
        [InlineData("Upload3.txt", HttpStatusCode.BadRequest)]
        public async Task Upload_SavesAllowedExtensionsAndRefusesOthers(string name, HttpStatusCode expected)
        {
            byte[] content = { 1, 2, 3, 4 };

            HttpResponseMessage response = await m_Fixture.Client.PostAsync("/Data" + name, new ByteArrayContent(content));

            Assert.Equal(expected, response.StatusCode);
            // The server writes "folder\name": a file named "\name" on Linux, "name" on Windows.
            string saved = Directory.GetFiles(m_Fixture.DataFolder)
                .FirstOrDefault(path => Path.GetFileName(path).TrimStart('\\') == name);
            if (expected == HttpStatusCode.OK)
            {
                Assert.NotNull(saved);
                Assert.Equal(content, File.ReadAllBytes(saved));
            }
            else
            {
                Assert.Null(saved);
            }
        }

        [Fact]
        public async Task Delete_RemovesTheFile()
        {
            string path = Path.Combine(m_Fixture.DataFolder, "Old.csv");
            File.WriteAllText(path, "a,b");

            HttpResponseMessage response = await m_Fixture.Client.DeleteAsync("/DataOld.csv");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public async Task DownloadAll_ReturnsZipOfTheFolder()
        {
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
