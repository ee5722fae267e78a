/*
 * Lets the user add a new quick-reply item or edit an existing one, and passes the server's result
 * back through public properties. The caller sets title, content, caption, pid, is_add and, for an
 * edit, id before showing the form, and the Load handler copies title, content and caption into
 * the controls. The add button checks the input, locks the controls and posts a form-encoded
 * request without waiting for it. The reply goes to OnAddDicFinish or OnEditDicFinish, chosen by
 * is_add. Each handler moves to the UI thread and parses the XML reply, then either re-enables the
 * controls after an error or stores the server's values, sets isok and closes.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Web;
using DorraBex.DataModel;
using DorraBex.Tools;
using DorraBex.DataParse;
using DorraBex.Forms;

namespace DorraBex.Forms
{
    /// <summary>
    /// 字典窗体
    /// </summary>
    public partial class DicItemDlgForm : Form
    {
        /// <summary>
        /// 快捷回复的标题
        /// </summary>
        public string title { set; get; }
        /// <summary>
        /// 快捷回复的内容
        /// </summary>
        public string content { set; get; }

        /// <summary>
        /// 快捷回复的标识
        /// </summary>
        public string id { set; get; }
        /// <summary>
        /// 快捷回复的组标识
        /// </summary>
        public string pid { set; get; }
        /// <summary>
        /// 快捷回复窗体的说明
        /// </summary>
        public string caption { set; get; }
        public string groupname { set; get; }

        /// <summary>
        /// 要添加的快捷回复项吗，还是修改啊？
        /// </summary>
        public bool is_add { set; get; }
        /// <summary>
        /// 标识该快捷回复是否添加成功
        /// </summary>
        public bool isok { set; get; }
        public DicItemDlgForm()
        {
            InitializeComponent();
            // isok starts false, so a dialog closed by cancel or after a failed request tells the
            // caller nothing was saved.
            this.isok = false;
        }

        /// <summary>
        /// 快捷回复项窗体，的加载数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DicItemDlgForm_Load(object sender, EventArgs e)
        {
            // The values are copied at Load and not in the constructor because the caller sets the
            // properties after construction; a null property shows as an empty box.
            this.txt_title.Text = title;
            this.txt_content.Text = content;
            this.Text = caption;
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_cancel_Click(object sender, EventArgs e)
        {
            // Cancel leaves isok false and the properties as the caller set them.
            this.Close();
        }

        /// <summary>
        /// Checks the title and content, locks the form and posts an add or set request; it returns
        /// before the server answers, and the outcome is handled in a callback.
        /// </summary>
        private void btn_add_Click(object sender, EventArgs e)
        {
            //先过滤一下特殊字符啊
            if (this.txt_title.Text.Trim().Replace('<', '〈').Replace('>', '〉').Replace('%', '％').Replace('&', '＆').Replace('"', '“').Equals("") ||
                this.txt_content.Text.Trim().Replace('<', '〈').Replace('>', '〉').Replace('%', '％').Replace('&', '＆').Replace('"', '“').Equals(""))
            {
                // Text that is empty or only spaces stops here, with the controls still enabled
                // and no request sent; the character swaps never remove characters, so only the
                // trim decides emptiness.
                MessageBox.Show("请输入合法快捷回复信息！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            //否则的话，就设置一下条目的有效性，等添加完之后，设置有效性
            setEffective(false);

            string request_data = "";
            if (is_add)
            {
                // The title is trimmed and has < > % & " swapped for full-width look-alikes, then
                // URL-encoded in the system default code page. The content is not trimmed and only
                // & is swapped. For example, the title " a<b " is sent as the encoded form of
                // "a〈b". An add carries action=add and no id.
                request_data = "jid=" + PersonalCfg.getPersonalCfg().hospitaljid + "&docid=" + PersonalCfg.getPersonalCfg().docid + "&action=add&sortid=" + pid + "&name=" + HttpUtility.UrlEncode(txt_title.Text.Trim().Replace('<', '〈').Replace('>', '〉').Replace('%', '％').Replace('&', '＆').Replace('"', '“'), Encoding.Default) + "&content=" + HttpUtility.UrlEncode(txt_content.Text.Replace('&', '＆'), Encoding.Default);
            }
            else
            {
                // An edit differs only by action=set and the trailing id, so the caller must have
                // set id.
                request_data = "jid=" + PersonalCfg.getPersonalCfg().hospitaljid + "&docid=" + PersonalCfg.getPersonalCfg().docid + "&action=set&sortid=" + pid + "&name=" + HttpUtility.UrlEncode(txt_title.Text.Trim().Replace('<', '〈').Replace('>', '〉').Replace('%', '％').Replace('&', '＆').Replace('"', '“'), Encoding.Default) + "&content=" + HttpUtility.UrlEncode(txt_content.Text.Replace('&', '＆'), Encoding.Default) + "&id=" + id;
            }
            //读取数据填表

            Stream requeststream = new MemoryStream(Encoding.Default.GetBytes(request_data));

            // Both branches post to the same address with the same body; is_add only picks which
            // handler parses the reply.
            AsyncWebRequest webrquest = new AsyncWebRequest();
            if (is_add)
                webrquest.RequestHttpPost("http://www.clinic-portal.example/ims/weapons.html", requeststream,
                "application/x-www-form-urlencoded",
                new dataEventHandler(OnAddDicFinish), true);
            else
                webrquest.RequestHttpPost("http://www.clinic-portal.example/ims/weapons.html", requeststream,
                "application/x-www-form-urlencoded",
                new dataEventHandler(OnEditDicFinish), true);
        }

        /// <summary>
        /// 添加条目请求返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnAddDicFinish(object sender, dataEventArgs e)
        {

            //所有的response参数必须在调用者线程中被处理
            //在这里string是必须的,因为web服务器器端是utf8编码
            if (this.InvokeRequired)
            {
                // The handler may be called on a worker thread; BeginInvoke queues this same call
                // on the UI thread and returns, so the code below touches controls only from the
                // UI thread.
                dataEventHandler de = OnAddDicFinish;
                object[] args = { sender, e };
                this.BeginInvoke(de, args);
                return;//在该函数中保持和下面调用的连续性
            }


            //在此处将解析返回的数据

            BasedPaser paser = new BasedPaser((string)e.value);
            // After a parse error the controls are enabled again so the user can retry or cancel,
            // and isok stays false.
            if (paser.haserror)
            {//解析失败，重新换回友好界面，并且回复点击能力
                MessageBox.Show("添加快捷回复失败，请稍后重试...", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                setEffective(true);
                return;
            }
            //解析有关键字条目
            string id = paser.getElementData("/response/response_content/id", "");
            string pid = paser.getElementData("/response/response_content/sortid", "");
            string tit = paser.getElementData("/response/response_content/name", "");
            string conten = paser.getElementData("/response/response_content/content", "");

            //是否有必须字段？
            if (!validate(id, pid, tit, conten))
            {
                MessageBox.Show("添加快捷回复失败，请稍后重试...", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                setEffective(true);
                return;
            }

            //成功的话？
            this.id = id;
            this.pid = pid;
            this.title = tit;
            this.content = conten;
            // isok is set before Close, so a caller reading the properties after the dialog
            // returns sees the values the server stored, not what was typed.
            this.isok = true;
            this.Close();

        }
        /// <summary>
        /// 检查数值的有效性
        /// </summary>
        /// <param name="id"></param>
        /// <param name="pid"></param>
        /// <param name="tit"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        private bool validate(string id, string pid, string tit, string content)
        {
            // Any null or empty argument gives false; for example id "12" with pid "" fails, and
            // the handler re-enables the form.
            if (id == null || id.Equals("") ||
                pid == null || pid.Equals("") ||
                tit == null || tit.Equals("") ||
                content == null || content.Equals("")) return false;
            return true;
        }

        /// <summary>
        /// 修改条目请求返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnEditDicFinish(object sender, dataEventArgs e)
        {

            //所有的response参数必须在调用者线程中被处理
            //在这里string是必须的,因为web服务器器端是utf8编码
            if (this.InvokeRequired)
            {
                // Same UI-thread hand-off as in OnAddDicFinish.
                dataEventHandler de = OnEditDicFinish;
                object[] args = { sender, e };
                this.BeginInvoke(de, args);
                return;//在该函数中保持和下面调用的连续性
            }
            //在此处将解析返回的数据
            BasedPaser paser = new BasedPaser((string)e.value);
            if (paser.haserror)
            {//解析失败，重新换回友好界面，并且回复点击能力
                MessageBox.Show("修改快捷回复失败，请稍后重试...", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                setEffective(true);
                return;
            }
            //解析所有条目
            string id = paser.getElementData("/response/response_content/id", "");
            string pid = paser.getElementData("/response/response_content/sortid", "");
            string tit = paser.getElementData("/response/response_content/name", "");
            string conten = paser.getElementData("/response/response_content/content", "");

            //是否有必须字段？
            if (!validate(id, pid, tit, conten))
            {
                // A reply missing any of the four elements counts as a failed edit, and the form
                // is unlocked for another try.
                MessageBox.Show(" 修改快捷回复失败，请稍后重试...", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                setEffective(true);
                return;
            }

            // On success the edited item's server values replace the caller's, exactly as after an
            // add.
            this.id = id;
            this.pid = pid;
            this.title = tit;
            this.content = conten;
            this.isok = true;
            this.Close();
        }


        /// <summary>
        /// 设置大部分组件的有效性
        /// </summary>
        /// <param name="effective"></param>
        private void setEffective(bool effective)
        {
            // Cancel is disabled along with the inputs, and the form has no ControlBox, so it
            // cannot be closed while a request is pending. txt_group is left untouched.
            this.txt_content.Enabled = effective;
            this.txt_title.Enabled = effective;
            this.btn_add.Enabled = effective;
            this.btn_cancel.Enabled = effective;
        }
    }

}
