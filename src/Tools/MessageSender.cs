/*
 * Sends chat text and images from the current doctor to one guest through AsyncWebRequest. Each
 * outcome goes to the callback given at construction, with this MessageSender as sender. Text is
 * posted as a form that carries the message plus an extended node describing the doctor, the guest
 * name and bid. An image takes two steps: StartSentImageFromFile uploads the file as multipart
 * data, then OnImageUpLoadComplated reads the status and stored name from the reply and sends an
 * [img] text message that points at it.
 */
using System;
using System.Text;
using DorraBex.DataModel;
using System.IO;
using System.Security;
using System.Web;

namespace DorraBex.Tools
{
    public class MessageSender
    {        
        private dataEventHandler callback;
        private string docid = "";
        private string guestid = "";
        private string bid = "";

        public MessageSender(string docid,string guestid,string bid, dataEventHandler callback)
        {
            this.docid = docid;
            this.guestid = guestid;
            this.bid = bid;
            this.callback = callback;
        }
        /// <summary>
        /// The mark argument is not stored, so this constructor acts like the four-argument one.
        /// </summary>
        public MessageSender(string docid, string guestid, string bid, dataEventHandler callback,Object mark)
        {
            this.docid = docid;
            this.guestid = guestid;
            this.bid = bid;
            this.callback = callback;

        }
        /// <summary>
        /// Angle brackets become square brackets, so "&lt;b&gt;hi&lt;/b&gt;" is sent as
        /// "[b]hi[/b]"; null passes through unchanged.
        /// </summary>
        private string fixMsg(string msg)
        {
            string rv = msg;           
            if (rv == null) return rv;
            rv = rv.Replace('<', '[');
            rv = rv.Replace('>', ']');
            return rv;
          }
        public void StartSentText(string text,bool is_auto =false)
        {
            string sendmsg = fixMsg(text);
            // Null, empty or the literal text null is not sent: the callback is invoked at once,
            // on the calling thread, with null event args.
            if (sendmsg == null || sendmsg.Equals("") || sendmsg.Equals("null"))
            {
                OnMsgSend(this, null);
                return;
            }

            // The guest name has each & replaced with another character before it is escaped for
            // XML, so no ampersand entity appears in it.
            string info = "<command>chat</command>" +
                            "<docid>" + PersonalCfg.getPersonalCfg().docid + "</docid>" +
                            "<name>" + SecurityElement.Escape(GuestsList.getGuestList().getGuestById(guestid).getName().Replace('&', '？')) + "</name>" +
                            "<bid>" + bid + "</bid>" +
                            "<isdoc>true</isdoc>" + (is_auto ? "<autoreply>true</autoreply>" : "");
                          
            //字段值按表单编码，文字中的&、+、%不会截断或改变字段
            string body = "fromjid=" + PersonalCfg.getPersonalCfg().hospitaljid +
                            "@im.reception.example&tojid=" + guestid + "@im.reception.example&message=" +
                            HttpUtility.UrlEncode(sendmsg, Encoding.Default) + "&extendednode=" + HttpUtility.UrlEncode(info, Encoding.Default);

            // The body bytes use the same Encoding.Default as the percent-encoding of the field
            // values.
            Stream stream = new MemoryStream(Encoding.Default.GetBytes(body));
            AsyncWebRequest request = new AsyncWebRequest();
            // With needcheck true, the reply must carry the transfer markers to come back as ok;
            // OnMsgSend then relays it.
            request.RequestHttpPost("http://www.reception.example/img/MessageSendAction", stream, "application/x-www-form-urlencoded", 
               new dataEventHandler(this.OnMsgSend),true);
        }
        /// <summary>
        /// Relays the reply with this MessageSender as sender, in place of the null sender used by
        /// AsyncWebRequest.
        /// </summary>
        public void OnMsgSend(object sender,dataEventArgs e)
        {
            if (callback != null)
            {
                callback(this, e);
            }
        }

        //上传文件步骤  1.上传图片  2.上传聊天内容
        public void StartSentImageFromFile(string path)
        {
            //读取文件内容
           FileStream fs=File.OpenRead(path);

           //构造multipart头
           string boundary = "----DorraBex_" + DateTime.Now.Ticks.ToString("x");
           // The part header is the boundary line, a file field with a fixed file name and a JPEG
           // type, then a blank line before the bytes. The boundary comes from the current tick
           // count in hex, so separate uploads get different boundaries.
           StringBuilder stb = new StringBuilder();
           stb.AppendLine("--" + boundary);
           stb.AppendLine("Content-Disposition: form-data; name=\"file\"; filename=\"slofimage.jpg\"");
           stb.AppendLine("Content-Type: image/jpeg");
           stb.AppendLine("");
           // The trailer starts with an empty line, so a line break separates the file bytes from
           // the closing boundary.
           StringBuilder stb2 = new StringBuilder();
           stb2.AppendLine("");
           stb2.AppendLine("--" + boundary + "--");

           //构建post数据
           string pre = stb.ToString();
           string suf = stb2.ToString();
           byte[] pret = Encoding.UTF8.GetBytes(pre);
           byte[] suft = Encoding.UTF8.GetBytes(suf);
           Stream stream = new MemoryStream(0);
           stream.Seek(0, SeekOrigin.Begin);
           stream.Write(pret, 0, pret.Length);
           // The buffer is the full file length, so the loop normally copies the file in one read
           // and repeats only when a read returns fewer bytes.
           byte[] cot = new byte[fs.Length];
           //将图像内容读取到httpstream  
           int red = 0;
           while ((red = fs.Read(cot, 0, cot.Length)) != 0)
           {
               stream.Write(cot, 0, red);
           }
           fs.Close();
           stream.Write(suft, 0, suft.Length);
           // Writing left the position at the end, so the stream is rewound before it is handed
           // over; doRequest also seeks to 0 before reading.
           stream.Seek(0, SeekOrigin.Begin);
           AsyncWebRequest request = new AsyncWebRequest();
           // needcheck is false, so the upload reply is not cut down to marker content;
           // OnImageUpLoadComplated parses it as received.
           request.RequestHttpPost("http://webim.reception.example/im_upload_pic?id=" + PersonalCfg.getPersonalCfg().hospitaljid,
               stream, "multipart/form-data; boundary=" + boundary,
              new dataEventHandler(OnImageUpLoadComplated), false);
        }
        public void OnImageUpLoadComplated(object sender, dataEventArgs e)
        {
            
            // Any state other than ok, including local error, is passed on to the callback
            // unchanged.
            string msg=(string)e.state;
            if (msg.Equals("ok"))
            {
                Console.WriteLine((string)e.value);
                string rstr = (string)e.value;
                // The offsets skip 11-character keys. For {"status":"200","message":"a.jpg"}, idx
                // is 0 and sidx is 14, giving 200; idx1 is 16 and sidx1 is 32, giving a.jpg. sidx
                // is the first quote-comma anywhere in the reply, so status has to be the first
                // field.
                int idx = rstr.IndexOf("{\"status\":\"");
                int sidx = rstr.IndexOf("\",");
                int idx1 = rstr.IndexOf("\"message\":\"");
                int sidx1 = rstr.IndexOf("\"}");
                //缺少标记的回复当作上传失败
                string status = idx < 0 || sidx < idx + 11 ? "" : rstr.Substring(idx+11, sidx-idx-11);
                string message = idx1 < 0 || sidx1 < idx1 + 11 ? "" : rstr.Substring(idx1 + 11, sidx1 - idx1 - 11);
                // Any status other than 200 reports server_error with an empty value and stops
                // before the text step.
                if(!status.Equals("200"))
                {
                    dataEventArgs args=new dataEventArgs();
                    args.state="server_error";
                    args.value="";
                    callback(this, args);
                    return;
                }

                // On success the stored name is sent as an ordinary text message, and its outcome
                // reaches the callback through OnMsgSend.
                this.StartSentText("[img]http://images.reception.example/im_upload_pic/" + message + "[/img]");             
            }
            else
            {
                callback(this, e);
            }
        }

        private Stream getfilestream(string url)
        { 
            return null;
        }
    }
}
