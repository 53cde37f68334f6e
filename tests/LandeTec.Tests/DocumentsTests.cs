using System;
using System.IO;
using System.Linq;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>A document from the data server is written to the app folder and handed to the device's viewer.</summary>
    public class DocumentsTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public DocumentsTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void DocumentIsWrittenAndOpened_AndAnEmptyOneIsNot()
        {
            using (var host = _server.StartHost("activation_code=JOBC1"))
            {
                host.WaitFor("(Page Login)");
                host.Send("type txtUser clerk");
                host.Send("type txtPass clerk1");
                host.Do("tap Login", "(Page Main)");
                host.Do("tap btnDocs", "row 2: \"Missing scan \"");
                string pdf = Path.Combine(host.Documents, "correspondence.pdf");

                // A row without data: DisplayDocument opens nothing.
                host.Do("select VC_ListView 2", "(Page DocView)");
                SoapCalls.WaitFor(_server, "getDocument", p => p["psDocId"] == "3");
                string back = host.Do("tap btnBack", "(Page Docs)");
                Assert.DoesNotContain("document ", back);
                Assert.False(File.Exists(pdf));

                // onUpdate~method:DisplayDocument: the file, then the viewer; closing it goes back.
                host.Do("select VC_ListView 0", $"document correspondence.pdf application/pdf {pdf}");
                Assert.Equal("%PDF-1.4", new string(File.ReadAllBytes(pdf).Take(8).Select(b => (char)b).ToArray()));
                host.Do("close", "(Page Docs)");
                host.Do("select VC_ListView 1", "document correspondence.docx application/msword");
                Assert.StartsWith("Dear family", File.ReadAllText(Path.Combine(host.Documents, "correspondence.docx")));
                host.Do("close", "(Page Docs)");

                // deleteFile removes the downloaded PDF; DisplayResponse on a pfdview writes and opens it again.
                host.Do("tap btnDelete", "(Page Docs)");
                Assert.False(File.Exists(pdf));
                host.Do("tap btnRaw", $"document correspondence.pdf application/pdf {pdf}");
                Assert.True(File.Exists(pdf));
            }
        }
    }
}
