using System;
using System.IO;
using System.Linq;
using LandeTec.Utilities;
using Xunit;

namespace LandeTec.Tests
{
    /// <summary>The stand-in camera's picture is shown, listed and sent (base64) to the data server.</summary>
    public class PhotosTests : IClassFixture<ServerFixture>
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        private readonly ServerFixture _server;

        public PhotosTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void TakenPhotoIsListedShownAndSent_AndANamelessPhotoIsRefused()
        {
            using (var host = _server.StartHost("activation_code=JOBC1"))
            {
                host.WaitFor("(Page Login)");
                host.Send("type txtUser clerk");
                host.Send("type txtPass clerk1");
                host.Do("tap Login", "(Page Main)");
                host.Do("tap btnPhotos", "(Page Photos)");

                // photo:update,imgPhoto,takephoto: the picture is shown; its file, named by the time, is in Sample itself.
                host.Do("tap btnTake", "image imgPhoto (stream)");
                Assert.Single(Directory.GetFiles(Path.Combine(host.Documents, "Sample"), "*.jpg"));
                // savetolist with config nametag,txtCaption: no caption, no entry.
                host.Do("tap btnKeep", "alert \"Error:\" \"Please provide a Name for this correspondent\"");
                host.Do("answer Ok", "list VC_ListView (0 rows)");

                host.Send("type txtCaption Garden");
                string kept = host.Do("tap btnKeep", "alert \"Photo\" \"Photo added\"");
                Assert.Contains("row 0: \"Garden ", kept);
                Assert.Contains("image imgPhoto (none)", kept);   // config clear,imgPhoto
                host.Do("answer Ok", "(Page Photos)");

                // sendex with &photo sends the last picture; sendPhoto sends every listed one.
                host.Do("tap btnSendLast", "(Page Photos)");
                byte[] last = Convert.FromBase64String(SoapCalls.WaitFor(_server, "savePhoto", p => p["psName"] == "Garden")["psPhoto"]);
                Assert.Equal(PngSignature, last.Take(8));
                host.Do("tap btnUpload", "(Page Photos)");
                var sent = SoapCalls.WaitFor(_server, "savePhoto", p => p["psName"] == "Garden", count: 2);
                Assert.Equal(last, Convert.FromBase64String(sent["psPhoto"]));

                // A second photo; delete drops the selected row from the list's collection (attid visit), clearphoto the rest.
                host.Send("type txtCaption Hall");
                host.Do("tap btnTake", "image imgPhoto (stream)");
                host.Do("tap btnKeep", "row 1: \"Hall ");
                host.Do("answer Ok", "(Page Photos)");
                host.Do("select VC_ListView 0", "(Page Photos)");
                string left = host.Do("tap btnDelete", "list VC_ListView (1 rows)");
                Assert.Contains("row 0: \"Hall ", left);
                host.Do("tap btnClear", "list VC_ListView (0 rows)");
            }
        }

        [Theory]
        // Rows keep the collection's order; removing one renumbers the rest (their localId is what delete reads back).
        [InlineData(new[] { "a", "b", "c" }, 1, "0:a,1:c")]
        [InlineData(new[] { "a", "b" }, 0, "0:b")]
        // An id not in the collection removes nothing.
        [InlineData(new[] { "a" }, 5, "0:a")]
        public void PhotoRows_AreNumberedInOrder_AndRenumberedAfterADelete(string[] names, int delete, string expected)
        {
            var manager = new PhotoManager();
            var list = new PhotoList();
            foreach (string name in names)
                list.AddPhoto = new PhotoEntry { Name = name, String64 = "AA==" };
            manager.Photos.Add(PhotoManager.DEFAULT, list);

            manager.RemovePhoto(delete);

            var rows = manager.PhotoListToNode(new[] { "attid", PhotoManager.DEFAULT });
            Assert.Equal(expected, string.Join(",", rows.Values.Select(r => r["localId"] + ":" + r["name"])));
            Assert.All(rows.Values, r => Assert.Equal("AA==", r["photo"]));
        }
    }
}
