/*
 * Holds one guest's state in private fields behind getter and setter pairs: name, id, presence,
 * assigned doctor id, bid, unread message count, whether a doctor has replied, and the previous
 * doctor id. Setters store values as given, without checks.
 */
using System;

namespace DorraBex.DataModel
{
    public class Guest
    {
        public string getPrevDocid()
        {
            return _predocid;
        }

        public void setPrevDocid(string id)
        {
            _predocid = id;
        }

        public bool getHasDocReply()
        {
            return _hasDocReply;
        }

        public void setHasDocReply(bool has)
        {
            this._hasDocReply = has;
        }

        public string getBid()
        {
            return _bid;
        }

        public void setBid(string bid)
        {
            this._bid = bid;
        }

        public string getDocid()
        {
            return _docid;
        }

        public void setDocid(string docid)
        {
            this._docid = docid;
        }

        public string getName()
        {
            return _name;
        }


        public string getId()
        {
            return _id;
        }

        public string getPresence()
        {
            return _presence;
        }

        public long getCount()
        {
            return _new_msg_count;
        }

        public void setName(string name)
        {
            this._name = name;
        }

        public void setId(string id)
        {
            this._id = id;
        }

        public void setPresence(string presence)
        {
            this._presence = presence;
        }

        public void setCount(long count)
        {
            this._new_msg_count = count;
        }

        /// <summary>
        /// String fields default to empty, so getters return "" rather than null until a value is
        /// set.
        /// </summary>
        private String _name = "";
        private String _id = "";
        /// <summary>
        /// A new guest counts as online until setPresence says otherwise.
        /// </summary>
        private String _presence = "online";
        private String _docid = "";
        private String _bid = "";
        /// <summary>
        /// Starts at zero; GuestsList also resets it to zero whenever a guest is added or
        /// refreshed.
        /// </summary>
        private long _new_msg_count;
        private bool _hasDocReply = false;
        private string _predocid = "";
    }

}
