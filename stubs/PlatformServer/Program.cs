// Stand-in for the clinic's web platform, which can't be reached from here: a small HTTP server
// that answers the paths the client posts to, by path and whatever the host, from what it keeps
// while it runs (quick-reply libraries, patient notes, sent messages, uploaded pictures).
// Start it with its port (PlatformServer.exe 18080) and point the client at it with
// http_proxy=http://127.0.0.1:18080.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;

namespace PlatformServer
{
    class Group
    {
        public string id, name;
        public List<Item> items = new List<Item>();
    }

    class Item
    {
        public string id, title, content;
    }

    class Program
    {
        private static readonly Dictionary<string, List<Group>> libraries = new Dictionary<string, List<Group>>();
        private static readonly Dictionary<string, string[]> notes = new Dictionary<string, string[]>();
        private static readonly List<Dictionary<string, string>> messages = new List<Dictionary<string, string>>();
        private static readonly Dictionary<string, byte[]> pictures = new Dictionary<string, byte[]>();
        private static int lastId;
        private static readonly Encoding bytewise = Encoding.GetEncoding(28591);

        static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "18080";
            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://+:" + port + "/");
            http.Start();
            Console.WriteLine("platform stand-in listening on port " + port);
            while (true)
            {
                HttpListenerContext ctx = http.GetContext();
                try
                {
                    serve(ctx);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                    ctx.Response.StatusCode = 500;
                }
                ctx.Response.Close();
            }
        }

        private static void serve(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            Console.WriteLine(req.HttpMethod + " " + req.Url);
            string path = req.Url.AbsolutePath;
            if (req.HttpMethod == "GET" && path.StartsWith("/im_upload_pic/"))
            {
                byte[] picture;
                if (!pictures.TryGetValue(path.Substring("/im_upload_pic/".Length), out picture))
                {
                    ctx.Response.StatusCode = 404;
                    return;
                }
                ctx.Response.ContentType = "image/jpeg";
                ctx.Response.OutputStream.Write(picture, 0, picture.Length);
                return;
            }
            MemoryStream body = new MemoryStream();
            req.InputStream.CopyTo(body);
            if (path == "/im_upload_pic")
                write(ctx, upload(body.ToArray(), req.ContentType ?? ""));
            else if (path == "/ims/weapons.html")
                write(ctx, library(form(body)));
            else if (path == "/ims/wanderer.html")
                write(ctx, note(form(body)));
            else if (path == "/img/MessageSendAction")
                write(ctx, message(form(body)));
            else
                ctx.Response.StatusCode = 404;
        }

        /// <summary>
        /// Bodies are key=value pairs joined by '&amp;', form-encoded where the client encodes them.
        /// </summary>
        private static Dictionary<string, string> form(MemoryStream body)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string pair in Encoding.UTF8.GetString(body.ToArray()).Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) fields[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return fields;
        }

        private static string get(Dictionary<string, string> fields, string key)
        {
            string value;
            return fields.TryGetValue(key, out value) ? value : "";
        }

        private static void write(HttpListenerContext ctx, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static string ok(string content)
        {
            return "[TRANS_BEGIN]<response><response_header><type>OK</type><notice exisit=\"false\"></notice></response_header>" +
                "<response_content>" + content + "</response_content></response>[TRANS_END]";
        }

        private static string error(string notice)
        {
            Console.WriteLine("refused: " + notice);
            return "[TRANS_BEGIN]<response><response_header><type>ERROR</type><notice exisit=\"true\">" + SecurityElement.Escape(notice) +
                "</notice></response_header><response_content></response_content></response>[TRANS_END]";
        }

        private static string element(string name, string value)
        {
            return "<" + name + ">" + SecurityElement.Escape(value) + "</" + name + ">";
        }

        private static string library(Dictionary<string, string> f)
        {
            string docid = get(f, "docid");
            List<Group> groups;
            if (!libraries.TryGetValue(docid, out groups))
                libraries[docid] = groups = new List<Group>();
            string action = get(f, "action");
            if (action == "")
            {
                StringBuilder list = new StringBuilder("<diclist>");
                foreach (Group g in groups)
                {
                    list.Append("<group name=\"" + SecurityElement.Escape(g.name) + "\" id=\"" + g.id + "\">");
                    foreach (Item i in g.items)
                        list.Append("<item title=\"" + SecurityElement.Escape(i.title) + "\" id=\"" + i.id + "\">" + SecurityElement.Escape(i.content) + "</item>");
                    list.Append("</group>");
                }
                return ok(list.Append("</diclist>").ToString());
            }
            Group group = groups.Find(g => g.id == get(f, "sortid"));
            if (action == "addsort" || action == "setsort")
            {
                if (get(f, "sort").Trim() == "") return error("分组名称不能为空");
                if (action == "addsort")
                    groups.Add(group = new Group { id = (++lastId).ToString() });
                else if (group == null)
                    return error("分组不存在");
                group.name = get(f, "sort");
                return ok(element("sortid", group.id) + element("sort", group.name));
            }
            if (action == "deletesort")
            {
                if (group == null) return error("分组不存在");
                groups.Remove(group);
                return ok(element("sortid", group.id));
            }
            if (action == "delete")
            {
                foreach (Group g in groups)
                {
                    Item found = g.items.Find(i => i.id == get(f, "id"));
                    if (found == null) continue;
                    g.items.Remove(found);
                    return ok(element("id", found.id));
                }
                return error("快捷回复不存在");
            }
            if (action == "add" || action == "set")
            {
                if (group == null) return error("分组不存在");
                if (get(f, "name").Trim() == "" || get(f, "content").Trim() == "") return error("标题和内容不能为空");
                Item item;
                if (action == "add")
                    group.items.Add(item = new Item { id = (++lastId).ToString() });
                else
                {
                    item = null;
                    foreach (Group g in groups)
                        item = item ?? g.items.Find(i => i.id == get(f, "id"));
                    if (item == null) return error("快捷回复不存在");
                    foreach (Group g in groups) g.items.Remove(item);
                    group.items.Add(item);
                }
                item.title = get(f, "name");
                item.content = get(f, "content");
                return ok(element("id", item.id) + element("sortid", group.id) + element("name", item.title) + element("content", item.content));
            }
            return error("未知操作");
        }

        private static string note(Dictionary<string, string> f)
        {
            string key = get(f, "jid") + "/" + get(f, "tid");
            string[] kept;
            if (get(f, "action") == "set")
                notes[key] = kept = new[] { get(f, "nick"), get(f, "comment") };
            else if (get(f, "action") != "get")
                return error("未知操作");
            else if (!notes.TryGetValue(key, out kept))
                kept = new[] { "", "" };
            return ok(element("nickname", kept[0]) + element("hint", kept[1]));
        }

        private static string message(Dictionary<string, string> f)
        {
            messages.Add(f);
            Console.WriteLine("message " + messages.Count + ": fromjid=" + get(f, "fromjid") + " tojid=" + get(f, "tojid") +
                " message=" + get(f, "message") + " extendednode=" + get(f, "extendednode"));
            return ok("");
        }

        /// <summary>
        /// Keeps the first part of a multipart body under a new name; its lines may end in "\n" or "\r\n".
        /// </summary>
        private static string upload(byte[] body, string contentType)
        {
            int b = contentType.IndexOf("boundary=");
            string text = bytewise.GetString(body);
            string boundary = b < 0 ? null : "--" + contentType.Substring(b + 9).Trim('"');
            int start = boundary == null ? -1 : text.IndexOf(boundary);
            int head = start < 0 ? -1 : text.IndexOf("\n\n", start);
            int crlfHead = start < 0 ? -1 : text.IndexOf("\r\n\r\n", start);
            if (crlfHead >= 0 && (head < 0 || crlfHead < head)) head = crlfHead + 2;
            int end = head < 0 ? -1 : text.IndexOf("\n" + boundary, head + 2);
            if (end < 0 || !text.Substring(start, head - start).Contains("filename="))
                return "{\"status\":\"500\",\"message\":\"\"}";
            if (text[end - 1] == '\r') end--;
            string name = "p" + (++lastId) + ".jpg";
            pictures[name] = bytewise.GetBytes(text.Substring(head + 2, end - head - 2));
            Console.WriteLine("picture " + name + ": " + pictures[name].Length + " bytes");
            return "{\"status\":\"200\",\"message\":\"" + name + "\"}";
        }
    }
}
