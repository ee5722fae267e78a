/*
 * Loads a patient's nickname and note from the server, lets the user edit them, saves them, and
 * then sends a chat notice about the change. On Load every control is disabled and a get request
 * is posted; OnInfoGetFinished fills the two boxes and enables them, or closes the dialog on any
 * error. Confirm posts a set request. OnHintSetFinished either unlocks the form after an error or
 * posts an XML command as a message to the patient, and OnNotifyRehintComplated closes the dialog
 * when that post returns. Each handler first re-queues itself onto the UI thread, and jid and tid
 * stay fixed from the constructor onward.
 */
#region

using System;
using System.Text;
using System.IO;
using System.Security;
using System.Web;
using System.Windows.Forms;
using DorraBex.DataModel;
using DorraBex.DataParse;
using DorraBex.Tools;

#endregion

namespace DorraBex.Forms
{
    public class RehintDialog : Form
    {
        /// <summary>
        /// 需要被修改的病人的jid和tid
        /// </summary>
        private string jid;
        /// <summary>
        /// tid also forms the user part of the notice's recipient address and is the key passed to
        /// GuestsList.getGuestById.
        /// </summary>
        private string tid;
        private System.ComponentModel.IContainer components;
        private Label label1;
        private TextBox input_name;
        private Label label2;
        private TextBox input_text;
        private Button btn_confirm;
        private Button btn_cancel;


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places the two labelled inputs and two buttons, and wires their click
        /// handlers and the Load handler; the constructor calls it before any control is used.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.input_name = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.input_text = new System.Windows.Forms.TextBox();
            this.btn_confirm = new System.Windows.Forms.Button();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(22, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(65, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "患者名称：";
            // 
            // input_name
            // 
            this.input_name.Location = new System.Drawing.Point(88, 21);
            this.input_name.Name = "input_name";
            this.input_name.Size = new System.Drawing.Size(269, 21);
            this.input_name.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(22, 64);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(65, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "其它资料：";
            // 
            // input_text
            // 
            this.input_text.Location = new System.Drawing.Point(88, 61);
            this.input_text.Multiline = true;
            this.input_text.Name = "input_text";
            this.input_text.Size = new System.Drawing.Size(269, 115);
            this.input_text.TabIndex = 3;
            // 
            // btn_confirm
            // 
            this.btn_confirm.Location = new System.Drawing.Point(88, 194);
            this.btn_confirm.Name = "btn_confirm";
            this.btn_confirm.Size = new System.Drawing.Size(101, 23);
            this.btn_confirm.TabIndex = 4;
            this.btn_confirm.Text = "确定";
            this.btn_confirm.UseVisualStyleBackColor = true;
            this.btn_confirm.Click += new System.EventHandler(this.btn_confirm_Click);
            // 
            // btn_cancel
            // 
            this.btn_cancel.Location = new System.Drawing.Point(256, 194);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(101, 23);
            this.btn_cancel.TabIndex = 4;
            this.btn_cancel.Text = "取消";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
            // 
            // RehintDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(387, 239);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.btn_confirm);
            this.Controls.Add(this.input_text);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.input_name);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "RehintDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "修改患者备注";
            this.Load += new System.EventHandler(this.RehintDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// 设置jid和tid
        /// </summary>
        /// <param name="jid"></param>
        /// <param name="tid"></param>
        public RehintDialog(string jid, string tid)
        {
            // InitializeComponent must run before ControlBox is set and before Load. With
            // ControlBox off there is no title-bar close, so the two buttons are the only way out,
            // and they are disabled whenever a request is pending.
            this.InitializeComponent();
            this.jid = jid;
            this.tid = tid;
            this.ControlBox = false;
        }

        /// <summary>
        /// 确认，请求设置备注
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_confirm_Click(object sender, EventArgs e)
        {
            // Inputs and buttons stay disabled across both requests, the save and the chat
            // notification. Only OnNotifyRehintComplated, or a failed save, enables them again.
            btn_confirm.Enabled = false;
            btn_cancel.Enabled = false;
            input_name.Enabled = false;
            input_text.Enabled = false;

            //action=set&jid=%s&tid=%d&nick=%s&comment=%s
            string sData = "action=set&jid=" + jid + "&tid=" + tid + "&nick=" + HttpUtility.UrlEncode(input_name.Text.Replace('&', '？'), Encoding.Default) + "&comment=" + HttpUtility.UrlEncode(input_text.Text.Replace('&', '？'), Encoding.Default);
            // '&' in the typed text is swapped for a full-width '？' above, and the values are
            // form-encoded, so a nickname or note cannot split the form body into extra fields.
            Stream requeststream = new MemoryStream(Encoding.Default.GetBytes(sData));

            // The save reply is handled in OnHintSetFinished, which decides whether the notice is
            // sent.
            AsyncWebRequest webrquest = new AsyncWebRequest();
            webrquest.RequestHttpPost("http://www.clinic-portal.example/ims/wanderer.html", requeststream,
                "application/x-www-form-urlencoded",
                new dataEventHandler(OnHintSetFinished), true);
        }

        /// <summary>
        /// 成功的情况下，发送通知数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnHintSetFinished(object sender, dataEventArgs e)
        {
            //所有的response参数必须在调用者线程中被处理
            //在这里string是必须的,因为web服务器端是utf8编码
            if (this.InvokeRequired)
            {
                // Queues this same call on the UI thread and returns, so the code below touches
                // controls only from the UI thread.
                dataEventHandler de = OnHintSetFinished;
                object[] args = { sender, e };
                this.BeginInvoke(de, args);
                return;//在该函数中保持和下面调用的连续性
            }
            // A failed save sends no notice: the dialog stays open with the typed values.
            HintPaser hintpaser = new HintPaser((string)e.value);
            if (hintpaser.haserror)
            {
                // The typed values stay in the boxes, so the user can retry or cancel.
                MessageBox.Show("保存备注失败，请稍后重试...", "修改备注", MessageBoxButtons.OK, MessageBoxIcon.Error);
                btn_confirm.Enabled = true;
                btn_cancel.Enabled = true;
                input_name.Enabled = true;
                input_text.Enabled = true;
                return;
            }
            // The notice is an XML fragment. The name is passed through SecurityElement.Escape
            // after & has already been swapped out, so "Li<3" becomes "Li&lt;3". The whole
            // fragment is then URL-encoded in the form body.
            string extendnoStr = "<command>rehint</command>";
            extendnoStr += "<docid>" + DataModel.PersonalCfg.getPersonalCfg().docid + "</docid>";
            extendnoStr += "<name>" + SecurityElement.Escape(input_name.Text.Replace('&', '？')) + "</name>";
            // The bid comes from the in-memory guest list entry for tid, not from the server
            // reply.
            extendnoStr += "<bid>" + DataModel.GuestsList.getGuestList().getGuestById(this.tid).getBid() + "</bid>";
            extendnoStr += "<isdoc>true</isdoc>";

            // The sender is the configured hospital jid and the recipient is tid, both given the
            // same host suffix; message is empty and the command travels in extendednode.
            string sData = "fromjid=" + DataModel.PersonalCfg.getPersonalCfg().hospitaljid + "@im.clinic-portal.example" + "&tojid=" + tid + "@im.clinic-portal.example" +
            "&message=&extendednode=" + HttpUtility.UrlEncode(extendnoStr, Encoding.Default);
            Stream requeststream = new MemoryStream(Encoding.Default.GetBytes(sData));
            AsyncWebRequest webrquest = new AsyncWebRequest();

            webrquest.RequestHttpPost("http://www.clinic-portal.example/img/MessageSendAction", requeststream,
                "application/x-www-form-urlencoded",
                new dataEventHandler(OnNotifyRehintComplated), true);
        }

        /// <summary>
        /// Closes the dialog once the notice post returns, without reading its reply, so a failed
        /// notice still ends the dialog after a successful save.
        /// </summary>
        public void OnNotifyRehintComplated(object sender, dataEventArgs e)
        {
            //所有的response参数必须在调用者线程中被处理
            //在这里string是必须的,因为web服务器端是utf8编码
            if (this.InvokeRequired)
            {
                dataEventHandler de = OnNotifyRehintComplated;
                object[] args = { sender, e };
                this.BeginInvoke(de, args);
                return;//在该函数中保持和下面调用的连续性
            }
            // The controls are enabled again just before Close, undoing the lock set in
            // btn_confirm_Click.
            btn_confirm.Enabled = true;
            btn_cancel.Enabled = true;
            input_name.Enabled = true;
            input_text.Enabled = true;
            Close();
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_cancel_Click(object sender, EventArgs e)
        {
            // Cancel only closes; nothing is saved. The button is enabled only after loading
            // succeeds or a save fails.
            this.Close();
        }

        /// <summary>
        /// load函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RehintDialog_Load(object sender, EventArgs e)
        {
            // Every control is disabled until the current values arrive, so the user cannot save
            // blank fields over the stored ones.
            input_name.Enabled = false;
            input_text.Enabled = false;
            btn_cancel.Enabled = false;
            btn_confirm.Enabled = false;

            // The window title shows a loading text until OnInfoGetFinished restores it.
            this.Text = "正在拉取数据...";

            // Only action=get, the configured hospital jid and tid are sent; the reply goes to
            // OnInfoGetFinished.
            string sData = "action=get&jid=" + DataModel.PersonalCfg.getPersonalCfg().hospitaljid +"&tid=" + tid;
            Stream requeststream = new MemoryStream(Encoding.Default.GetBytes(sData));

            AsyncWebRequest webrquest = new AsyncWebRequest();
            webrquest.RequestHttpPost("http://www.clinic-portal.example/ims/wanderer.html", requeststream,
                "application/x-www-form-urlencoded",
                new dataEventHandler(OnInfoGetFinished), true);
        }

        public void OnInfoGetFinished(object sender, dataEventArgs e)
        {

            //所有的response参数必须在调用者线程中被处理
            //在这里string是必须的,因为web服务器端是utf8编码
            if (this.InvokeRequired)
            {
                dataEventHandler de = OnInfoGetFinished;
                object[] args = { sender, e };
                this.BeginInvoke(de, args);
                return;//在该函数中保持和下面调用的连续性
            }
            //do the processing in gui thread
            string state = (string)e.state;
            // state separates server failures from local connection failures; both close the
            // dialog, and any other state goes on to parsing.
            if (state.Equals("server error"))
            {
                MessageBox.Show("服务器返回数据错误，请稍后在试，或联系客服！", "修改备注", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
                return;
            }
            else if (state.Equals("local error"))
            {
                MessageBox.Show("服务器链接错误，请稍后在试，或请求客服寻求帮助！", "修改备注", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
                return;
            }
            HintPaser hintpaser = new HintPaser((string)e.value);
            // A reply that fails to parse also closes the dialog, since there are no current
            // values to edit.
            if (hintpaser.haserror)
            {
                MessageBox.Show("服务器数据校验错误，请稍后在试，或请求客服寻求帮助！", "修改备注", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
                return;
            }
            //获得信息
            string nickname = hintpaser.getElementData("/response/response_content/nickname", "");
            // A missing nickname or hint element gives an empty box rather than an error.
            string commentname = hintpaser.getElementData("/response/response_content/hint", "");
            input_name.Text = nickname;
            input_text.Text = commentname;

            btn_confirm.Enabled = true;
            btn_cancel.Enabled = true;
            input_name.Enabled = true;
            input_text.Enabled = true;
            // Restoring the normal title, after the controls are enabled, marks the end of
            // loading.
            this.Text = "修改患者备注";

        }
    }
}
