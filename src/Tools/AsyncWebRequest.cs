/*
 * Posts a request body on a new thread for each call and reports the reply to a dataEventHandler,
 * called on that thread with a null sender. RequestHttpPost fills a WebRequestThreadParam, adding
 * a random tss query value and, for non-multipart content, a gb2312 charset. doRequest then sends
 * it, retries non-OK statuses and unpacks gzip replies. When needcheck is set, it keeps only the
 * text between the [TRANS_BEGIN] and [TRANS_END] markers. The event state is ok, server error or
 * local error, and the value is the reply text or an empty or fixed error text.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Threading;
using System.IO;
using DorraBex.DataModel;
using System.IO.Compression;
namespace DorraBex.Tools
{
    /// <summary>
    /// Everything doRequest needs, passed as the single thread argument; times counts the retries
    /// already made.
    /// </summary>
    class WebRequestThreadParam
    {
        public string url
        {
            get;
            set;
        }
        public Stream data
        {
            get;
            set;
        }
        public string content_type
        {
            get;
            set;
        }
        public int times
        {
            get;
            set;
        }
        public dataEventHandler callback
        {
            get;
            set;
        }
        public bool needcheck
        {
            get;
            set;
        }
    }
    public class AsyncWebRequest
    {
        //Post数据
        public void RequestHttpPost(string url, Stream data, string content_type,
            dataEventHandler callback, bool needcheck = true)
        {

            // Returns at once, and the callback runs later on the worker thread, not the caller's.
            // A thread created this way is a foreground thread, so the process stays alive while a
            // request is still running.
            Thread workerThread = new Thread(new ParameterizedThreadStart(doRequest));
            //线程调用开始之前，传递参数

            WebRequestThreadParam param = new WebRequestThreadParam();
            param.data = data;
            Random rd = new Random();
            int rdtmpseed = rd.Next(Int32.MaxValue);
            // A random value from 0 to Int32.MaxValue - 1 is appended with ? or &: a/b becomes
            // a/b?tss=123, and a/b?x=1 becomes a/b?x=1&tss=123.
            if (!url.Contains("?"))
            {
                param.url = url + "?tss=" + rdtmpseed;
            }
            else
            {
                param.url = url + "&tss=" + rdtmpseed;
            }
            param.callback = callback;
            param.times = 0;
            param.needcheck = needcheck;
            // Multipart types keep their boundary parameter untouched. Other types get a charset
            // suffix, so application/x-www-form-urlencoded becomes
            // application/x-www-form-urlencoded; charset=gb2312.
            if (!content_type.Contains("multipart/form-data"))
            {
                param.content_type = content_type + "; charset=gb2312";
            }
            else
            {
                param.content_type = content_type;
            }
            workerThread.Start(param);
        }
        /// <summary>
        /// Runs on the worker thread and calls itself again for each retry with the same param.
        /// </summary>
        private void doRequest(object arg)
        {
            WebRequestThreadParam param = (WebRequestThreadParam)arg;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(param.url);
            // Without the 100-continue handshake, the body is sent straight after the headers.
            req.ServicePoint.Expect100Continue = false;
            req.Headers.Add("Accept-Encoding", "gzip");
            req.UserAgent = "Mozilla/5.0 (Windows NT 6.3; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/33.0.1750.146 Safari/537.36";
            req.Method = "POST";
            req.ContentType = param.content_type;
            // The whole body is read from position 0 on every attempt, so a retry resends the same
            // bytes even though the previous read left the stream at its end.
            byte[] tmpbytes = new byte[param.data.Length];
            param.data.Seek(0, SeekOrigin.Begin);
            param.data.Read(tmpbytes, 0, tmpbytes.Length);
            try
            {
                using (Stream reqStream = req.GetRequestStream())
                {
                    reqStream.Write(tmpbytes, 0, tmpbytes.Length);
                }
                // Statuses for which GetResponse throws a WebException never reach the status
                // check below; they land in the outer catch as local error.
                using (HttpWebResponse wr = (HttpWebResponse)req.GetResponse())
                {
                    dataEventArgs arg1 = new dataEventArgs();
                    if (wr.StatusCode != HttpStatusCode.OK)
                    {
                        // At most three retries follow the first attempt: times goes 0, 1, 2, 3,
                        // and at 3 the caller receives server error with an empty value.
                        if (param.times >= 3)
                        {
                            arg1.value = "";
                            arg1.state = "server error";
                            param.callback(null, arg1);
                        }
                        else
                        {
                            param.times += 1;
                            // The response is closed first so that its connection is free for the retry.
                            wr.Close();
                            doRequest(param);
                        }
                        return;
                    }
                    try
                    {
                        // A missing Content-Encoding header reads as an empty string, which takes
                        // the plain-text branch.
                        if (wr.GetResponseHeader("Content-Encoding").ToUpper().Equals("GZIP"))
                        {
                            GZipStream gzipStream = new GZipStream(wr.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress);
                            StreamReader gzg = new StreamReader(gzipStream);
                            string str = gzg.ReadToEnd();
                            gzg.Close();
                            arg1.state = "ok";
                            // [TRANS_BEGIN] is 13 characters long, hence the +13. For
                            // xx[TRANS_BEGIN]abc[TRANS_END] the start index is 2 and the end index
                            // is 18, so Substring(15, 3) yields abc. The first begin marker and
                            // the last end marker are used.
                            int halfshead = str.IndexOf("[TRANS_BEGIN]");
                            int halfstail = str.LastIndexOf("[TRANS_END]");
                            if (param.needcheck)
                            {
                                // If either marker is missing, the state becomes server error and
                                // the value becomes a fixed error text instead of the reply.
                                if (halfshead < 0 || halfstail < 0)
                                {
                                    arg1.state = "server error";
                                    str = "远程数据损坏!";
                                }
                                else
                                {
                                    str = str.Substring(halfshead + 13, halfstail - halfshead - 13);
                                }
                            }
                            else
                            {
                                Console.WriteLine("NotNeed Check return data!!!");
                            }
                            arg1.value = str;
                            param.callback(null, arg1);
                        }
                        else
                        {
                            // Same marker handling as the gzip branch, applied to the body as
                            // received.
                            Console.WriteLine("Gzip is valid,Using Normal mode....");
                            StreamReader sr = new StreamReader(wr.GetResponseStream());
                            string respHTML = sr.ReadToEnd();
                            sr.Close();
                            arg1.state = "ok";
                            int halfshead = respHTML.IndexOf("[TRANS_BEGIN]");
                            int halfstail = respHTML.LastIndexOf("[TRANS_END]");
                            if (param.needcheck)
                            {
                                if (halfshead < 0 || halfstail < 0)
                                {
                                    arg1.state = "server error";
                                    respHTML = "远程数据损坏!";
                                }
                                else
                                {
                                    respHTML = respHTML.Substring(halfshead + 13, halfstail - halfshead - 13);
                                }
                            }
                            else
                            {
                                Console.WriteLine("NotNeed Check return data!!!");
                            }
                            arg1.value = respHTML;
                            param.callback(null, arg1);
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        // The server has taken the post by now, so it is not sent again. A state that is
                        // already set means the reply was read and the callback itself threw: it is not
                        // called a second time.
                        Console.WriteLine(ex.Message);
                        if (arg1.state != null) return;
                        arg1.state = "server error";
                        arg1.value = "";
                        param.data.Close();
                        param.callback(null, arg1);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures while creating the request stream, sending, or getting the
                // response; the caller receives local error with an empty value.
                dataEventArgs arg1 = new dataEventArgs();

                arg1.value = "";
                arg1.state = "local error";
                
                param.callback(null, arg1);
                
                Console.WriteLine(ex.Message);
            }
        }
    }
}
