/*
 * Keeps the chat history as one shared, timestamp-ordered list of MessageRec entries and renders
 * one guest's messages as an HTML page. addMsg builds a record, adds it and re-sorts the whole
 * list through MessageRec.CompareTo; for new messages it then raises OnHasNewMsgChanged with the
 * record as value. A separate high-water mark of timestamps is kept through setLstTimestamp and
 * getLastTimestamp. getMsgViewHtml wraps the rendered messages between a header and a trailer read
 * once from files, and it looks up names in DoctorList and GuestsList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using DorraBex.Tools;

namespace DorraBex.DataModel
{
    /// <summary>
    /// A message entry. Every setter passes the property name and new value to InvokeEvent, and
    /// IComparable lets List.Sort order entries by ascending timestamp.
    /// </summary>
    public class MessageRec:InvokedableData,IComparable
    {
        private string _from = "";
        private string _to = "";
        private string _belong = "";
        private string _guestid = "";
        private string _messagehtml = "";
        private string _cmdescription = "";
        private long _timestamp = 0;
        private bool _isdoctor = false;
        private bool _iscommand = false;

        /// <summary>
        /// Orders by timestamp only: earlier sorts first and equal timestamps compare as 0. Any
        /// exception, including one from an argument that is not a MessageRec, is rethrown as a
        /// plain Exception that carries only the message.
        /// </summary>
        public int CompareTo(Object obj)
        {
            try
            {
                MessageRec other = obj as MessageRec;
                if (this.timestamp > other.timestamp)
                {
                    return 1;
                }
                else if (this.timestamp == other.timestamp)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception exp)
            {
                throw new Exception(exp.Message);
            }
        }
        public override bool loaddata(string xml, out string hint)
        {
            hint = "";
            return true;
        }
        public string cmdescription
        {
            get
            {
                return _cmdescription; 
            }
            set
            {
                _cmdescription = value;
                this.InvokeEvent("cmdescription", _cmdescription);
            }
        }
        public bool iscommand
        {
            get
            {
                return _iscommand; 
            }
            set
            {
                _iscommand = value;
                this.InvokeEvent("iscommand", _iscommand);
            }
        }
        public long timestamp
        {
            get
            {
                return _timestamp; 
            }
            set
            {
                _timestamp = value;
                this.InvokeEvent("timestamp", _timestamp);
            }
        }
        public bool isdoctor
        {
            get
            {
                return _isdoctor;
            }
            set
            {
                _isdoctor = value;
                this.InvokeEvent("isdoctor", _isdoctor);
            }
        }
        public string messagehtml
        {
            get
            {
                return _messagehtml;
            }
            set
            {
                _messagehtml = value;
                this.InvokeEvent("messagehtml", _messagehtml);
            }
        }
        public string guestid
        {
            get
            {
                return _guestid;
            }
            set
            {
                _guestid = value;
                this.InvokeEvent("guestid", _guestid);
            }
        }
        public string belong
        {
            get
            {
                return _belong;
            }
            set
            {
                _belong = value;
                this.InvokeEvent("belong", _belong);
            }
        }
        public string from
        {
            get
            {
                return _from;
            }
            set
            {
                // Keeps only the part before the first '@': "doc12@host" becomes "doc12", and a
                // value without '@' is kept whole.
                _from = value.Split('@')[0];
                this.InvokeEvent("from", _from);
            }
        }
        public string to
        {
            get
            {
                return _to;
            }
            set
            {                
                // Same rule as from: only the text before the first '@' is stored.
                _to = value.Split('@')[0];
                this.InvokeEvent("to", _to);
            }
        }
    }
    public class MessageList : List<MessageRec>
    {
        /// <summary>
        /// Raised by addMsg for messages flagged as new; the sender is this list and the event
        /// value is the added MessageRec.
        /// </summary>
        public dataEventHandler OnHasNewMsgChanged;

        private static MessageList msglist = null;
        /// <summary>
        /// Page header and trailer text, cached for all later calls once both are non-empty.
        /// </summary>
        private static string shead = "";
        private static string stail = "";
        /// <summary>
        /// Largest timestamp accepted by setLstTimestamp; starts at 0.
        /// </summary>
        private long lastTimestamp = 0;

        public static MessageList getMsgList()
        {
            if (msglist == null)
            {
                msglist = new MessageList();
            }           
            return msglist;
        }
        /// <summary>
        /// Private, so the shared instance from getMsgList is the only one.
        /// </summary>
        private MessageList()
        { 
        
        }
        /// <summary>
        /// Replaces any handler set earlier instead of adding to it.
        /// </summary>
        public void init(dataEventHandler hasnewmsgchanged)
        {
            OnHasNewMsgChanged = hasnewmsgchanged;
        }
        /// <summary>
        /// getMsgViewHtml reads ts as milliseconds since 1970-01-01. The setters call InvokeEvent
        /// before the record is in the list. The list is fully re-sorted after every add, so
        /// rendering sees time order even when messages arrive out of order.
        /// </summary>
        public void addMsg(string from, string to,string belong, string guestid,
             string messagehtml, long ts, bool is_new, bool is_doc,bool iscommand=false,string cmdescription="")
        {
            MessageRec mr = new MessageRec();
            mr.from = from;
            mr.to = to;
            mr.belong = belong;
            mr.guestid = guestid;
            mr.isdoctor = is_doc;
            mr.messagehtml = messagehtml;
            mr.timestamp = ts;
            mr.cmdescription = cmdescription;
            mr.iscommand = iscommand;
            this.Add(mr);
            this.Sort();
            if (is_new && OnHasNewMsgChanged != null)
            {
                dataEventArgs e = new dataEventArgs();
                e.value = mr;
                OnHasNewMsgChanged(this, e);
            }
        }
        /// <summary>
        /// Moves the mark forward only: with the mark at 100, ts 100 returns false and changes
        /// nothing, while ts 150 returns true and stores 150.
        /// </summary>
        public bool setLstTimestamp(long ts)
        {
            if (ts > lastTimestamp)
            {
                lastTimestamp = ts;
                return true;
            }
            return false;
        }
        public long getLastTimestamp()
        {
            return lastTimestamp;
        }
        public string getMsgViewHtml(string guestID)
        {
            //载入通用消息头
            if (shead.Equals("") || stail.Equals(""))
            {
                // The files are read only while a cached part is empty, so an empty head.bin or
                // tail.bin is read again on every call.
                using (FileStream fshead = new FileStream(Directory.GetCurrentDirectory() + "\\head.bin", FileMode.Open))
                using (FileStream fstail = new FileStream(Directory.GetCurrentDirectory() + "\\tail.bin", FileMode.Open))
                {
                    StreamReader srhead = new StreamReader(fshead);
                    StreamReader srtail = new StreamReader(fstail);
                    shead = srhead.ReadToEnd();
                    stail = srtail.ReadToEnd();
                    fshead.Close(); 
                    fstail.Close();
                }
            }
            string msgcon = "";
            foreach (MessageRec mr in this)
            {
                if (mr.guestid.Equals(guestID))
                {
                    // The Unix epoch is converted to local time first, so message times show in
                    // the machine's time zone.
                    DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                    DateTime time = dtStart.AddMilliseconds(mr.timestamp);
                    // Fields are not zero-padded: a time of 9:05:03 prints as 9:5:3, and month 3
                    // prints as 3.
                    string timestr = "  " + time.Year + "-" + time.Month + "-" + time.Day + "  " + time.Hour + ":" + time.Minute + ":" + time.Second;
                    //载入特殊指令消息
                    if (mr.iscommand)
                    {
                        // Command messages show only their HTML-encoded description, with no
                        // sender name or time.
                        msgcon += "<div style=\"margin-bottom: 10px;\"><p style=\"color:#f08a25;font-size:14px;line-height:18px;"+
                        "word-wrap:break-word;word-break:break-all;table-layout:fixed:"+
                        "margin-top:5px;margin-right:15px;margin-bottom:0px;margin-left:15px;margin-top: 3px;\">"
                        + WebUtility.HtmlEncode(mr.cmdescription) + "</p><br/></div>";
                    }
                    else if (mr.isdoctor)
                    {
                        // Doctor messages are attributed through belong as a doctor id; when no
                        // doctor matches, the message is left out of the page.
                        Doctor doc = DoctorList.getDoctorList().getDocByDocId(mr.belong);
                        if (doc != null)
                        {
                            // The doctor name is HTML-encoded, while the message body is passed
                            // through OriginalTools.translateImage.
                            msgcon += "<div style=\"margin-bottom: 0px;\"><h4 style=\"color:#00926e;font-weight:normal;margin-top: 0.0;margin-bottom: 1.1;\">"
                            + WebUtility.HtmlEncode(doc.realname) + "<span style=\"margin-left:15px;\">" + timestr + "</span></h4><p style=\"font-size:14px;line-height:18px;" +
                            "word-wrap:break-word;word-break:break-all;table-layout:fixed:" +
                            "margin-top:5px;margin-right:15px;margin-bottom:0px;margin-left:15px;margin-top: 3px;\">"
                            + OriginalTools.translateImage(mr.messagehtml) + "</p><br/></div>";
                        }
                    }
                    else 
                    {
                        // Guest messages take the name of the guest being viewed; if that guest is
                        // not in GuestsList, these messages are left out.
                        Guest g = GuestsList.getGuestList().getGuestById(guestID);
                        if (g != null)
                        {
                            msgcon += "<div style=\"margin-bottom: 0px;\"><h4 style=\"color:#2a98d3;font-weight:normal;margin-top: 0.0;margin-bottom: 1.1;\">"
                            + WebUtility.HtmlEncode(g.getName()) + "<span style=\"margin-left:15px;\">" + timestr + "</span></h4><p style=\"font-size:14px;line-height:18px;" +
                            "word-wrap:break-word;word-break:break-all;table-layout:fixed:"+
                            "margin-top:5px;margin-right:15px;margin-bottom:0px;margin-left:15px;margin-top: 3px;\">"+ 
                            OriginalTools.translateImage(mr.messagehtml)+"</p><br/></div>";
                        }
                    }
                }
            }
            // With no messages for this guest, the result is just header plus trailer.
            return shead + msgcon + stail;
        }
    }
}
