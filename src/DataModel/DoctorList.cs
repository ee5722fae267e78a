/*
 * Keeps one shared list of doctors and mirrors each doctor into a conversation tree view.
 * addDoctor builds a Doctor and raises the private onListEvent delegate, which runs OnDoctorAdd.
 * That handler moves to the tree view's UI thread if needed, stores the doctor, and adds a root
 * node with chatting, switching and offline child groups. registerTreeView must be called before
 * adding doctors or the offline group, because both read the stored tree view. Lookups scan the
 * list in order by docid.
 */
using System.Collections.Generic;
using System.Timers;
using System;
using DorraBex.control;
using System.Windows.Forms;

namespace DorraBex.DataModel
{
    /*
     * 医生列表
     */
    public class DoctorList
    {
        /// <summary>
        /// Bound once in the constructor to OnDoctorAdd; addDoctor calls it directly, so the
        /// handler starts on the caller's thread before any UI marshaling.
        /// </summary>
        private dataEventHandler onListEvent;


        public List<Doctor> doc_list
        {
            get
            {
                return _doclist;
            }
            set
            {
                _doclist = value;
            }
        }

        /// <summary>
        /// Creates the instance lazily on the first call; the private constructor makes this the
        /// only way to get one.
        /// </summary>
        public static DoctorList getDoctorList()
        {
            if (_doctorlist == null)
                _doctorlist = new DoctorList();
            return _doctorlist;
        }

        private DoctorList()
        {
            _doclist = new List<Doctor>();
            onListEvent = new dataEventHandler(OnDoctorAdd);
        }

        public void registerTreeView(ConversationTreeViewEx view)
        {
            treeview = view;
        }

        /// <summary>
        /// A presence of online, away or busy gets a matching label; any other value is shown as
        /// offline.
        /// </summary>
        public void addDoctor(string username, string realname, string docid, string presence)
        {
            Doctor doc = new Doctor();
            doc.realname = realname;
            doc.docid = docid;
            doc.username = username;
            doc.presence = presence;

            dataEventArgs e = new dataEventArgs();
            e.value = doc;
            onListEvent(this, e);
        }

        public void addOfflineList()
        {
            // Checking the key first means repeated calls create the offline group only once.
            if (!treeview.Nodes.ContainsKey("offline"))
            {
                TreeNode node = treeview.Nodes.Add("offline", "离线患者");
                node.BackColor = System.Drawing.Color.FromArgb(242, 222, 172);
            }
        }

        //当有新医生登录时，触发此事件
        private void OnDoctorAdd(object sender, EventArgs e)
        {
            // Tree nodes must be changed on the thread that owns the control, so a call from
            // another thread re-enters this handler through Invoke with the same arguments.
            if (treeview.InvokeRequired)
            {
                dataEventHandler e1 = new dataEventHandler(OnDoctorAdd);
                treeview.Invoke(e1, new object[] { sender, e });
            }
            else
            {
                // The waiting group is created before the doctor node, which also ensures at least
                // one root node exists for the Insert at index 1 below.
                if (!treeview.Nodes.ContainsKey("waiting"))
                {
                    TreeNode node = treeview.Nodes.Add("waiting", "等待应答");
                    node.BackColor = System.Drawing.Color.FromArgb(242, 222, 172);
                    node.Expand();
                }

                Doctor doc = (Doctor)((dataEventArgs)e).value;
                doc_list.Add(doc);

                // For example, a presence of "busy" gives the busy label, so the node text is
                // realname followed by that label in parentheses; an unknown value such as "idle"
                // falls through to the offline label.
                string presence = "离线";
                if (doc.presence.Equals("online"))
                    presence = "在线";
                else if (doc.presence.Equals("away"))
                    presence = "离开";
                else if (doc.presence.Equals("busy"))
                    presence = "忙碌";
                else
                    presence = "离线";

                TreeNode node2 = null;
                // The signed-in doctor, matched against PersonalCfg's docid, is inserted at index
                // 1 right after the first root node so it stays near the top; other doctors are
                // appended at the end. The docid is the node key.
                if (doc.docid.Equals(PersonalCfg.getPersonalCfg().docid))
                    node2 = treeview.Nodes.Insert(1, doc.docid, doc.realname + "(" + presence + ")");
                else
                    node2 = treeview.Nodes.Add(doc.docid, doc.realname + "(" + presence + ")");

                // The signed-in doctor's node gets a different background colour from every other
                // doctor's node.
                if (!doc.docid.Equals(PersonalCfg.getPersonalCfg().docid))
                    node2.BackColor = System.Drawing.Color.FromArgb(242, 222, 172);
                else
                    node2.BackColor = System.Drawing.Color.FromArgb(187, 187, 187);

                // Attaches the tree view's handler to this doctor's presence changes, so the node
                // can be updated later.
                doc.addEvent(new dataEventHandler(treeview.OnDoctorPresenceChanged), "presence");

                // Each doctor node gets three child groups keyed chatting, switching and
                // privateoffline, which other code can find by key.
                node2.Nodes.Add("chatting", "对话中").BackColor = System.Drawing.Color.FromArgb(238, 233, 218);
                node2.Nodes.Add("switching", "转接中").BackColor = System.Drawing.Color.FromArgb(238, 233, 218);
                node2.Nodes.Add("privateoffline", "离线").BackColor = System.Drawing.Color.FromArgb(238, 233, 218);
                // Only the signed-in doctor's node starts expanded.
                if (doc.docid.Equals(PersonalCfg.getPersonalCfg().docid))
                    node2.Expand();
            }
        }

        /// <summary>
        /// Returns the first doctor whose docid matches, or null when none does; every stored
        /// doctor needs a non-null docid for the comparison.
        /// </summary>
        public Doctor getDocByDocId(string docid)
        {
            foreach (Doctor doc in doc_list)
            {
                if (doc.docid.Equals(docid))
                {
                    return doc;
                }
            }
            return null;
        }

        /// <summary>
        /// Falls back to "offline" when the docid is unknown, so callers always get a string.
        /// </summary>
        public string getPresenceByDocId(string docid)
        {
            foreach (Doctor doc in doc_list)
            {
                if (doc.docid.Equals(docid))
                {
                    return doc.presence;
                }
            }
            return "offline";
        }

        private List<Doctor> _doclist;
        private static DoctorList _doctorlist;
        private ConversationTreeViewEx treeview;
    }

}
