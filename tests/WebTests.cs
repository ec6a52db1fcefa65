/*
 * Checks the HTTP helpers in PostOrGet against TestServer. It covers GET and stream download,
 * form, JSON and SOAP posts with their content types and bodies, error status handling, multipart
 * upload, image download and checks, and what happens when a server drops the connection. Each
 * test starts its own server with a fixed reply built by Answer, then inspects what that server
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Xunit;
using PostOrGet = ClientSetup.api_web.PostOrGet;

namespace ClientSetup.Tests
{
    public class WebTests
    {
        /// <summary>
        /// A 2×2 PNG made in memory, so image tests have bytes whose size they can check.
        /// </summary>
        static byte[] Png()
        {
            var ms = new MemoryStream();
            using (var bmp = new Bitmap(2, 2)) bmp.Save(ms, ImageFormat.Png);
            return ms.ToArray();
        }

        /// <summary>
        /// The returned action writes the same status, content type and bytes for every request.
        /// TestServer closes the response afterwards.
        /// </summary>
        static Action<System.Net.HttpListenerResponse> Answer(string contentType, byte[] body, int status = 200)
        {
            return res =>
            {
                res.StatusCode = status;
                res.ContentType = contentType;
                res.OutputStream.Write(body, 0, body.Length);
            };
        }

        static Action<System.Net.HttpListenerResponse> Answer(string text)
        {
            // Plain-text reply encoded as UTF-8 with status 200.
            return Answer("text/plain", Encoding.UTF8.GetBytes(text));
        }

        [Fact]
        public void HttpGet_and_GetStream_return_the_body()
        {
            using (var server = new TestServer(Answer("你好")))
            {
                // The UTF-8 text must come back as the same string.
                Assert.Equal("你好", PostOrGet.HttpGet(server.Url));
                Assert.Equal("GET", server.Method);
                // GetStream returns the raw reply bytes in a MemoryStream.
                Assert.Equal("你好", Encoding.UTF8.GetString(PostOrGet.GetStream(server.Url).ToArray()));
            }
        }

        [Fact]
        public void HttpPost_sends_the_form()
        {
            using (var server = new TestServer(Answer("ok")))
            {
                Assert.Equal("ok", PostOrGet.HttpPost(server.Url, "a=1&b=2"));
                Assert.Equal("application/x-www-form-urlencoded", server.ContentType);
                // A string body is sent exactly as given, with the form content type.
                Assert.Equal("a=1&b=2", server.Text);

                Assert.Equal("ok", PostOrGet.HttpPost(server.Url, new Dictionary<string, string> { { "名", "a b" } }));
                // A dictionary is URL-encoded with lowercase hex and + for a space: 名 is the UTF-8
                // bytes E5 90 8D, giving %e5%90%8d, and "a b" gives a+b.
                Assert.Equal("%e5%90%8d=a+b", server.Text);

                // 值里的 = 不截断，没有 = 的项不出错，已编码的值不再编码一次
                Assert.Equal("ok", PostOrGet.HttpPost(server.Url, "a=1%2B1&b=YWJj==&c"));
                // Traced: 1%2B1 is decoded and encoded again, ending as lowercase 1%2b1. YWJj==
                // splits only at the first =, so the value keeps == and becomes %3d%3d. c has no =
                // and becomes c= with an empty value.
                Assert.Equal("a=1%2b1&b=YWJj%3d%3d&c=", server.Text);
            }
        }

        [Fact]
        public void HttpPost2020_returns_status_at_once_on_error()
        {
            using (var server = new TestServer(Answer("text/plain", Encoding.UTF8.GetBytes("错误"), 500)))
            {
                // With ErrorReturnImmediately the 500 comes back as a status instead of an
                // exception, and ResponseText is empty although the server sent a body.
                var res = PostOrGet.HttpPost2020(server.Url, new Dictionary<string, string>(), ErrorReturnImmediately: true);
                Assert.Equal(500, res.StatusCode);
                Assert.Equal("", res.ResponseText);
            }
        }

        [Fact]
        public void A_dropped_connection_gives_a_WebException_or_null()
        {
            // This server hangs up without replying, so each call below sees a cut connection.
            var url = TestServer.Dropping();
            Assert.Throws<System.Net.WebException>(() => PostOrGet.HttpPost(url, "a=1"));
            Assert.Throws<System.Net.WebException>(() => PostOrGet.HttpSoap(url, "<a/>"));
            Assert.Throws<System.Net.WebException>(() => PostOrGet.PostJson(url, new { a = 1 }));
            var file = Path.Combine(TestDirs.NewFolder(), "up.bin");
            File.WriteAllBytes(file, new byte[] { 1 });
            Assert.Throws<System.Net.WebException>(() => PostOrGet.HttpUploadFile2020(url, file));
            // Unlike the other calls, GetStream gives null here instead of throwing.
            Assert.Null(PostOrGet.GetStream(url));
        }

        [Fact]
        public void PostJson_and_HttpSoap_send_their_content()
        {
            using (var server = new TestServer(Answer("ok")))
            {
                Assert.Equal("ok", PostOrGet.PostJson(server.Url, new { Day = new DateTime(2020, 5, 6, 7, 8, 9) }));
                Assert.Equal("application/json; charset=utf-8", server.ContentType);
                // The DateTime goes out as year-month-day only; the time of day is dropped.
                Assert.Equal("{\"Day\":\"2020-05-06\"}", server.Text);

                Assert.Equal("ok", PostOrGet.HttpSoap(server.Url, "<a/>"));
                Assert.Equal("text/xml; charset=utf-8", server.ContentType);
                Assert.Equal("<a/>", server.Text);
            }
        }

        [Fact]
        public void HttpUploadFile2020_sends_fields_and_file()
        {
            var file = Path.Combine(TestDirs.NewFolder(), "up.bin");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3, 250 });
            using (var server = new TestServer(Answer("ok")))
            {
                // Extra fields go in nameValueCollection, and the file goes in a part named file1.
                var res = PostOrGet.HttpUploadFile2020(server.Url, file, nameValueCollection: new NameValueCollection { { "k", "v" } });
                Assert.Equal("ok", res.ResponseText);
                Assert.StartsWith("multipart/form-data; boundary=", server.ContentType);
                var body = Encoding.GetEncoding("iso-8859-1").GetString(server.Body);
                Assert.Contains("name=\"k\"\r\n\r\nv", body);
                // The file part uses the full local path as its filename and image/jpeg as its
                // type even for a .bin file, and is followed by CRLF and the next boundary's
                // dashes.
                Assert.Contains("name=\"file1\"; filename=\"" + file + "\"\r\nContent-Type: image/jpeg\r\n\r\n\u0001\u0002\u0003\u00fa\r\n--", body);
            }
        }

        [Fact]
        public void Images_are_downloaded_checked_and_read()
        {
            var png = Png();
            using (var server = new TestServer(Answer("image/png", png)))
            {
                // Image.Save 走 libgdiplus，不认 MONO_IOMAP，所以这里用 / 路径
                var path = TestDirs.NewFolder() + "/img.{0}";
                // The file is expected at the path with {0} filled by png, matching the image/png
                // reply.
                PostOrGet.HttpDownLoad(server.Url, "a=1", path);
                using (var img = Image.FromFile(string.Format(path, "png")))
                {
                    Assert.Equal(2, img.Width);
                }
                // An image reply counts as existing; an HTML reply and a port with no listener
                // both count as missing.
                Assert.True(PostOrGet.CheckRemoteFileExists(server.Url));
            }
            using (var server = new TestServer(Answer("<html/>")))
            {
                Assert.False(PostOrGet.CheckRemoteFileExists(server.Url));
            }
            Assert.False(PostOrGet.CheckRemoteFileExists("http://127.0.0.1:" + TestServer.FreePort() + "/"));
            // ReturnPhoto builds an image from raw bytes, and the 2×2 PNG gives height 2.
            Assert.Equal(2, PostOrGet.ReturnPhoto(png).Height);
        }
    }
}
