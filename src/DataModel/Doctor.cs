/*
 * Models a doctor whose setters each pass the property name and new value to InvokeEvent. presence
 * starts as offline and reports only real changes. ToString gives the real name, and loaddata
 * ignores its XML and always succeeds with an empty hint.
 */
namespace DorraBex.DataModel
{
    public class Doctor:InvokedableData
    {
        private string _username="";
        private string _realname = "";
        private string _docid = "";
        private string _presence = "offline";

        public Doctor()
        {
            
        }
        public override string ToString()
        {
            return _realname;
        }
        public override bool loaddata(string xml, out string hint)
        {
            hint = "";
            return true;
        }
        public string username
        {
            get 
            { 
                return _username; 
            }
            set 
            { 
                _username = value;
                this.InvokeEvent("username",_username);
            }
        }
        public string realname
        {
            get
            {
                return _realname;
            }
            set
            {
                _realname = value;
                this.InvokeEvent("realname", _realname);
            }
        }
        public string docid
        {
            get
            {
                return _docid;
            }
            set
            {
                _docid = value;
                this.InvokeEvent("docid", _docid);
            }
        }
        public string presence
        {
            get
            {
                return _presence;
            }
            set
            {
                // Assigning the current presence again calls nothing, so listeners hear only
                // actual transitions, such as offline to another value.
                if (_presence != value)
                {
                    _presence = value;
                    this.InvokeEvent("presence", _presence);
                }
            }
        }
    }
}
