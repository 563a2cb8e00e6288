/*
 * xUnit tests for the program's table extraction and its download-once behaviour. Table tests
 * parse a stored page copied to the output folder, or a small inline table. Download tests start a
 * local HttpListener that answers every request with a fixed status and body, use a fresh temp
 * folder, and close the listener and delete the folder in finally blocks.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace ProofsAndAlgorithms.Tests
{
    /// <summary>
    /// The program's jobs: extracting the countries table and downloading the page once.
    /// </summary>
    public class ProgramTests
    {
        private static string StubPage()
        {
            // Read from the test output directory, so the page must be copied there at build.
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "coronavirus", "index.html"));
        }

        [Fact]
        public void ExtractTableKeysRowsByFirstCellAndCleansText()
        {
            // The third argument is 0 in every call here.
            var table = AngleSharpCssSpeedFault.ExtractTable(StubPage(), "#main_table_countries_today", 0);

            Assert.Equal(4, table.Count);
            // Header keys keep their line breaks as \n; "Portugal" and "PORTUGAL", and
            // "Total\nCases" and "new\ncases", all match, so lookups ignore case.
            Assert.Equal("5,612,034", table["Portugal"]["Total\nCases"]);
            Assert.Equal("+1,208", table["PORTUGAL"]["new\ncases"]);
            // An empty cell gives an empty string; the row's first cell is its key and is not
            // stored as a value.
            Assert.Equal("", table["Costa Rica"]["New\nCases"]);
            Assert.Equal("1,406,585", table["Trinidad & Tobago"]["Population"]);
            Assert.False(table["Iceland"].ContainsKey("Country,\nOther"));
        }

        [Fact]
        public void ExtractTableLeavesOutCellsPastTheLastHeader()
        {
            // The data row has three cells but only two headers.
            string html = "<table id=\"t\"><tr><th>Country</th><th>Cases</th></tr><tr><td>Chile</td><td>7</td><td>extra</td></tr></table>";

            var table = AngleSharpCssSpeedFault.ExtractTable(html, "#t", 0);

            Assert.Equal("7", table["Chile"]["Cases"]);
            // The key cell is not stored and the cell with no header is dropped, leaving only
            // Cases.
            Assert.Single(table["Chile"]);
        }

        [Fact]
        public void ExtractTableThrowsWhenNoTableMatches()
        {
            Assert.Throws<InvalidOperationException>(() => AngleSharpCssSpeedFault.ExtractTable(StubPage(), "#no_such_table", 0));
        }

        /// <summary>
        /// Serves each request with the given status and body on 127.0.0.1 at a free port, counting
        /// the requests, until the returned listener is closed.
        /// </summary>
        private static HttpListener Serve(int status, string body, out string url, Action onRequest)
        {
            // Binding port 0 lets the OS pick a free port; the probe stops so HttpListener can
            // take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end with a slash.
            url = $"http://127.0.0.1:{port}/coronavirus/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // GetContext blocks until a request; once the listener is closed it
                        // throws, and the loop returns, ending the task.
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // The counter rises before the response closes, so it is already updated when
                    // Download returns.
                    onRequest();
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
            return listener;
        }

        [Fact]
        public void DownloadSavesTheBodyAndReusesTheSavedCopy()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string file = Path.Combine(folder, "coronavirus.html");
            int requests = 0;
            var listener = Serve(200, "<p>served</p>", out string url, () => requests++);
            try
            {
                // The first call fetches the body and saves it to the file.
                Assert.Equal("<p>served</p>", AngleSharpCssSpeedFault.Download(url, file));
                Assert.Equal("<p>served</p>", File.ReadAllText(file));
                // Changing the saved copy shows the second call reads the file: it returns the new
                // text and the server still counts one request.
                File.WriteAllText(file, "<p>saved</p>");
                Assert.Equal("<p>saved</p>", AngleSharpCssSpeedFault.Download(url, file));
                Assert.Equal(1, requests);
            }
            finally
            {
                listener.Close();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void DownloadThrowsWithStatusAndBodyOnError()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            var listener = Serve(404, "no such page", out string url, () => { });
            try
            {
                // xUnit's Throws needs exactly Exception; the message carries the status and body,
                // and no file is written.
                var e = Assert.Throws<Exception>(() => AngleSharpCssSpeedFault.Download(url, Path.Combine(folder, "coronavirus.html")));
                Assert.Contains("HTTP 404", e.Message);
                Assert.Contains("no such page", e.Message);
                Assert.False(File.Exists(Path.Combine(folder, "coronavirus.html")));
            }
            finally
            {
                listener.Close();
                Directory.Delete(folder, true);
            }
        }
    }
}
