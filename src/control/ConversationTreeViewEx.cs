/*
 * A TreeView for the doctor–patient contact list. It marks the selected node with a fixed blue
 * background and puts back the previous node's own colour when the selection moves. Its handler
 * for doctor presence changes rewrites that doctor's node text with a Chinese status label.
 */
using System;
using DorraBex.DataModel;
using System.Drawing;
using System.Windows.Forms;

namespace DorraBex.control
{
    //树形控件,专门画医患通讯录的
    public class ConversationTreeViewEx : TreeView
    {
        public ConversationTreeViewEx()
        {

        }
        //上次选中的节点和它原来的背景色
        private TreeNode lastSelected;
        private Color lastBackColor;
        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            // The old node gets back the colour it had before it was highlighted; that colour may
            // be Color.Empty, which means the default.
            if (lastSelected != null) lastSelected.BackColor = lastBackColor;
            lastSelected = e.Node;
            lastBackColor = e.Node.BackColor;
            e.Node.BackColor = Color.FromArgb(51, 153, 255);
        }
        //用来响应doctor改变presence用的
        public void OnDoctorPresenceChanged(Object sender, EventArgs e)
        {
            //操作的doctor实例
            Doctor v = (Doctor)sender;
            String s = "离线";
            // "online", "away" and "busy" get their own labels; any other value shows as offline.
            if (v.presence.Equals("online"))
            {
                s = "在线";
            }
            else if (v.presence.Equals("away"))
            {
                s = "离开";
            }
            else if (v.presence.Equals("busy"))
            {
                s = "忙碌";
            }
            else
            {
                s = "离线";
            }
            TreeNode tn = this.Nodes[v.docid];
            if (tn == null) return;
            // For example, presence "away" sets the text to the real name followed by (离开).
            tn.Text = v.realname + "(" + s + ")";
        }
    }
}
