/*
 * Tests the network and storage helpers: AsyncWebRequest posting to a local TestListener, the
 * account store in the SQLite file houseware.bin, and MessageSender sending text and pictures
 * through the listener set as proxy. Network results reach a dataEventHandler as a state such as
 * ok, server error or local error, together with a value. TestListener.wait blocks the test until
 * that callback runs or 30 seconds pass.
 */
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using DorraBex.DataModel;
using DorraBex.Tools;
using Xunit;

namespace DorraBex.Tests
{
    public class ToolsTests
    {
        /// <summary>
        /// Posts a fixed form body containing Chinese text and waits for the callback. needcheck
        /// decides whether the reply must carry the TRANS_BEGIN/TRANS_END frame.
        /// </summary>
        private static dataEventArgs post(string url, bool needcheck)
        {
            return TestListener.wait(cb => new AsyncWebRequest().RequestHttpPost(url,
                new MemoryStream(Encoding.UTF8.GetBytes("docid=d1&name=中文")), "application/x-www-form-urlencoded", cb, needcheck));
        }

        [Fact]
        public void WebRequestPostsTheBodyAndReadsPlainAndGzipReplies()
        {
            using (TestListener server = new TestListener((ctx, body) =>
            {
                // The answer depends on the path: /gzip sends a compressed frame, /bad sends text
                // without a frame, and any other path echoes the body inside a frame with text
                // around it.
                if (ctx.Request.Url.AbsolutePath == "/gzip")
                {
                    ctx.Response.AddHeader("Content-Encoding", "gzip");
                    // leaveOpen true keeps the response stream open after the GZipStream is
                    // disposed, so the listener can still close the response.
                    using (GZipStream zip = new GZipStream(ctx.Response.OutputStream, CompressionMode.Compress, true))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes("x[TRANS_BEGIN]<压缩/>[TRANS_END]y");
                        zip.Write(bytes, 0, bytes.Length);
                    }
                }
                else if (ctx.Request.Url.AbsolutePath == "/bad")
                    TestListener.write(ctx, "<no frame/>");
                else
                    TestListener.write(ctx, "head[TRANS_BEGIN]<plain>" + body + "</plain>[TRANS_END]tail");
            }))
            {
                dataEventArgs plain = post(server.url + "plain?a=1", true);
                Assert.Equal("ok", plain.state);
                // Only the text between the markers comes back, and the body arrives intact as
                // UTF-8.
                Assert.Equal("<plain>docid=d1&name=中文</plain>", plain.value);
                // A tss query parameter is appended, joined with & here because the URL already
                // has a query, and with ? on /gzip below.
                Assert.StartsWith("/plain?a=1&tss=", server.paths[0]);
                // The given content type gets a gb2312 charset appended.
                Assert.Equal("application/x-www-form-urlencoded; charset=gb2312", server.types[0]);

                dataEventArgs gzip = post(server.url + "gzip", true);
                Assert.Equal("ok", gzip.state);
                // The reply is decompressed before the frame is cut out.
                Assert.Equal("<压缩/>", gzip.value);
                Assert.StartsWith("/gzip?tss=", server.paths[1]);

                dataEventArgs bad = post(server.url + "bad", true);
                // With needcheck true, an unframed reply becomes server error with a fixed
                // message; with false, the raw text is returned.
                Assert.Equal("server error", bad.state);
                Assert.Equal("远程数据损坏!", bad.value);
                Assert.Equal("<no frame/>", post(server.url + "bad", false).value);
            }
        }

        [Fact]
        public void WebRequestRetriesAnUnexpectedStatusThenGivesUp()
        {
            // Every request gets status 202 with no body.
            using (TestListener server = new TestListener((ctx, body) => ctx.Response.StatusCode = 202))
            {
                dataEventArgs e = post(server.url + "busy", true);
                Assert.Equal("server error", e.state);
                Assert.Equal("", e.value);
                // Four requests reach the listener before the post gives up with server error and
                // an empty value.
                Assert.Equal(4, server.paths.Count);
            }
            string closed;
            // The listener is disposed before the post, so nothing answers on its port and the
            // failure is reported as local error.
            using (TestListener gone = new TestListener((ctx, body) => { }))
                closed = gone.url;
            Assert.Equal("local error", post(closed, true).state);
        }

        [Fact]
        public void WebRequestSendsAnAcceptedPostOnceWhenItsReplyOrCallbackFails()
        {
            using (TestListener server = new TestListener((ctx, body) =>
            {
                // /gzip claims gzip encoding but sends plain text, so its reply cannot be read.
                if (ctx.Request.Url.AbsolutePath == "/gzip")
                    ctx.Response.AddHeader("Content-Encoding", "gzip");
                TestListener.write(ctx, TestListener.framed(""));
            }))
            {
                dataEventArgs unreadable = post(server.url + "gzip", true);
                Assert.Equal("server error", unreadable.state);
                // The unreadable reply is not retried; only one request was sent.
                Assert.Single(server.paths);

                int calls = 0;
                new AsyncWebRequest().RequestHttpPost(server.url + "plain", new MemoryStream(Encoding.UTF8.GetBytes("a=1")),
                    "application/x-www-form-urlencoded", (s, e) => { calls++; throw new IOException("caller failed"); }, true);
                for (int i = 0; i < 300 && calls == 0; i++) Thread.Sleep(100);
                Thread.Sleep(1000);
                Assert.Equal(1, calls);
                Assert.Equal(2, server.paths.Count);
            }
        }

        [Fact]
        public void AccountsAreStoredInHousewareAndReadBack()
        {
            // Empties the account table directly, then nulls the static _ao so that the getAO
            // calls that follow start from the file.
            SqlLiteOperator clear = new SqlLiteOperator("houseware.bin", "delete from account");
            clear.init();
            Assert.True(clear.ExecuteWithoutResult());
            clear.close();
            FieldInfo shared = typeof(AccountOperator).GetField("_ao", BindingFlags.NonPublic | BindingFlags.Static);
            shared.SetValue(null, null);

            Assert.True(AccountOperator.getAO().addAccount("zhang", "secret", false, false));
            Assert.True(AccountOperator.getAO().addAccount("wang", "pw'1", true, true));
            Assert.True(AccountOperator.getAO().addAccount("zhou", "pw2", false, true));
            // zhou, the later of the two accounts added with the last argument true, is expected
            // as the default.
            Assert.Equal("zhou", AccountOperator.getAO().getDefaultAccount().username);
            SqlLiteOperator stored = new SqlLiteOperator("houseware.bin", "select password from account");
            stored.init();
            var rows = stored.ExecuteWithResult();
            while (rows.Read())
                Assert.DoesNotContain(rows.GetString(0), new[] { "secret", "pw'1", "pw2" });
            rows.Close();
            stored.close();
            // A row inserted by hand with a plain password; parameters carry the values, so no
            // quoting is involved.
            SqlLiteOperator older = new SqlLiteOperator("houseware.bin", "insert into account values(@username,@password,0,0)");
            older.init();
            older.addParameter("@username", "zhao");
            older.addParameter("@password", "plain");
            Assert.True(older.ExecuteWithoutResult());
            older.close();
            shared.SetValue(null, null);

            // After _ao is nulled again, the new operator lists all four rows, gives back wang's
            // password with its quote, and reads zhao's plain password as it is.
            AccountOperator fresh = AccountOperator.getAO();
            Assert.Equal(4, fresh.getLst().Count);
            Assert.Equal("zhou", fresh.getDefaultAccount().username);
            Assert.Equal("pw'1", fresh.getAccByUserName("wang").password);
            Assert.Equal("plain", fresh.getAccByUserName("zhao").password);
            Assert.True(fresh.getAccByUserName("wang").isrem);
            Assert.False(fresh.getAccByUserName("zhang").isrem);
            Assert.Null(fresh.getAccByUserName("li"));
        }

        [Fact]
        public void SenderAnswersAnEmptyTextAtOnceAndSendsOthersToThePatient()
        {
            PersonalCfg.getPersonalCfg().docid = "d1";
            PersonalCfg.getPersonalCfg().hospitaljid = "h1";
            GuestsList.getGuestList().addGuest("张&三", "g5", "online", "d1", "b5");
            using (TestListener server = new TestListener((ctx, body) => TestListener.write(ctx, TestListener.framed(""))).asProxy())
            {
                bool answered = false;
                // An empty text calls the handler at once with null event args and makes no
                // request.
                new MessageSender("d1", "g5", "b5", (s, e) => answered = e == null).StartSentText("");
                Assert.True(answered);
                Assert.Empty(server.paths);

                dataEventArgs sent = TestListener.wait(cb => new MessageSender("d1", "g5", "b5", cb).StartSentText("<b>你好</b> 1+1&x=2 100%"));
                Assert.Equal("ok", sent.state);
                Assert.StartsWith("/img/MessageSendAction?tss=", server.paths[0]);
                var f = TestListener.fields(server.bodies[0]);
                // The form carries exactly these four fields, in this order.
                Assert.Equal(new[] { "fromjid", "tojid", "message", "extendednode" }, f.AllKeys);
                // Angle-bracket tags in the text become square-bracket tags, while &, = and %
                // survive the form encoding. The extended node holds the command chat, the doctor,
                // the patient name with & replaced by ？, the bid, and isdoc true.
                Assert.Equal(new[] { "h1@im.reception.example", "g5@im.reception.example", "[b]你好[/b] 1+1&x=2 100%",
                    "<command>chat</command><docid>d1</docid><name>张？三</name><bid>b5</bid><isdoc>true</isdoc>" },
                    new[] { f["fromjid"], f["tojid"], f["message"], f["extendednode"] });
            }
        }

        [Fact]
        public void SenderUploadsAPictureThenSendsItsAddress()
        {
            PersonalCfg.getPersonalCfg().hospitaljid = "h1";
            GuestsList.getGuestList().addGuest("李四", "g6", "online", "d1", "b6");
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 0xFF, 0xD8, 0x01, 0x02 });
            // The listener's lambda reads status on each request, so changing it later changes the
            // upload reply.
            string status = "200";
            using (TestListener server = new TestListener((ctx, body) => TestListener.write(ctx,
                ctx.Request.Url.AbsolutePath == "/im_upload_pic" ? "{\"status\":\"" + status + "\",\"message\":\"p1.jpg\"}" : TestListener.framed(""))).asProxy())
            {
                dataEventArgs sent = TestListener.wait(cb => new MessageSender("d1", "g6", "b6", cb).StartSentImageFromFile(file));
                Assert.Equal("ok", sent.state);
                // The picture is first posted as multipart form data to /im_upload_pic, with the
                // hospital id and tss in the query and a fixed file name.
                Assert.StartsWith("/im_upload_pic?id=h1&tss=", server.paths[0]);
                Assert.StartsWith("multipart/form-data; boundary=", server.types[0]);
                Assert.Contains("filename=\"slofimage.jpg\"", server.bodies[0]);
                // The second request sends the name returned by the upload inside [img] tags,
                // after a fixed image URL prefix.
                Assert.Equal("[img]http://images.reception.example/im_upload_pic/p1.jpg[/img]", TestListener.fields(server.bodies[1])["message"]);

                status = "500";
                dataEventArgs refused = TestListener.wait(cb => new MessageSender("d1", "g6", "b6", cb).StartSentImageFromFile(file));
                // A non-200 upload status ends with state server_error and no message send, which
                // brings the listener to three requests in all.
                Assert.Equal("server_error", refused.state);
                Assert.Equal(3, server.paths.Count);
            }
            File.Delete(file);
        }
    }
}
