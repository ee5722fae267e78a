using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using DorraBex.control;
using DorraBex.DataModel;
using DorraBex.Forms;
using DorraBex.Tools;

namespace DorraBex.Example
{
    /// <summary>
    /// 示例：代替客户端主程序的部分，打开一个窗口，让医生对一位患者使用本库的对话框和调用。
    /// </summary>
    public class MainForm : Form
    {
        private string docid;
        private string hospitaljid;
        private ConversationTreeViewEx tree = new ConversationTreeViewEx();
        private WebBrowser browser = new WebBrowser();
        private TextBox input = new TextBox();
        private TextBox search = new TextBox();
        private TreeView results = new TreeView();

        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("用法: DorraBex.Example.exe DOCID HOSPITALJID PATIENTID PATIENTNAME");
                return;
            }
            Application.EnableVisualStyles();
            Application.Run(new MainForm(args[0], args[1], args[2], args[3]));
        }

        public MainForm(string docid, string hospitaljid, string patientid, string patientname)
        {
            this.docid = docid;
            this.hospitaljid = hospitaljid;
            PersonalCfg.getPersonalCfg().docid = docid;
            PersonalCfg.getPersonalCfg().hospitaljid = hospitaljid;
            GuestsList.getGuestList().addGuest(patientname, patientid, "online", docid, "bid_" + patientid);

            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
            top.Controls.Add(button("编辑快速回复", btn_dic_Click));
            top.Controls.Add(button("修改备注", btn_rehint_Click));
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32 };
            input.Width = 360;
            bottom.Controls.Add(input);
            bottom.Controls.Add(button("发送", btn_send_Click));
            bottom.Controls.Add(button("发送图片", btn_image_Click));
            Panel right = new Panel { Dock = DockStyle.Right, Width = 220 };
            search.Dock = DockStyle.Top;
            search.TextChanged += (s, e) => showSearch();
            results.Dock = DockStyle.Fill;
            results.ShowNodeToolTips = true;
            right.Controls.Add(results);
            right.Controls.Add(search);
            tree.Dock = DockStyle.Left;
            tree.Width = 200;
            browser.Dock = DockStyle.Fill;
            Controls.Add(browser);
            Controls.Add(tree);
            Controls.Add(right);
            Controls.Add(bottom);
            Controls.Add(top);
            ClientSize = new Size(900, 560);
            Text = "医患对话";

            DoctorList.getDoctorList().registerTreeView(tree);
            DoctorList.getDoctorList().addDoctor(docid, "医生" + docid, docid, "online");
            DoctorList.getDoctorList().addOfflineList();
            tree.SelectedNode = tree.Nodes[docid].Nodes["chatting"].Nodes.Add(patientid, patientname);
            tree.ExpandAll();
            loadDic();
        }

        private Button button(string text, EventHandler click)
        {
            Button btn = new Button { Text = text, AutoSize = true };
            btn.Click += click;
            return btn;
        }

        /// <summary>
        /// 选中的患者，未选中时提示
        /// </summary>
        private Guest selectedGuest()
        {
            Guest g = tree.SelectedNode == null ? null : GuestsList.getGuestList().getGuestById(tree.SelectedNode.Name);
            if (g == null)
                MessageBox.Show("请先选择一位患者！", "提示");
            return g;
        }

        /// <summary>
        /// 与DicForm.RefreshDic相同的请求，载入快速回复供搜索
        /// </summary>
        private void loadDic()
        {
            Stream stream = new MemoryStream(Encoding.Default.GetBytes("docid=" + docid));
            new AsyncWebRequest().RequestHttpPost("http://www.service.example/ims/weapons.html", stream, "application/x-www-form-urlencoded",
                (s, e) => BeginInvoke((MethodInvoker)delegate
                {
                    DicList.getDicList().Clear();
                    DicList.getDicList().loadDic((string)e.value);
                    showSearch();
                }), true);
        }

        private void showSearch()
        {
            DicList.getDicList().displaySearchResult(search.Text, results);
            results.ExpandAll();
        }

        private void btn_dic_Click(object sender, EventArgs e)
        {
            new DicForm().ShowDialog(this);
            loadDic();
        }

        private void btn_rehint_Click(object sender, EventArgs e)
        {
            Guest g = selectedGuest();
            if (g != null)
                new RehintDialog(hospitaljid, g.getId()).ShowDialog(this);
        }

        private void btn_send_Click(object sender, EventArgs e)
        {
            Guest g = selectedGuest();
            if (g == null) return;
            string text = input.Text;
            new MessageSender(docid, g.getId(), g.getBid(), (s, args) => BeginInvoke((MethodInvoker)delegate
            {
                if (args == null) return;
                if (!"ok".Equals(args.state))
                {
                    MessageBox.Show("发送失败：" + args.state, "发送");
                    return;
                }
                long ts = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
                MessageList.getMsgList().addMsg(hospitaljid, g.getId(), docid, g.getId(), text, ts, false, true);
                browser.DocumentText = MessageList.getMsgList().getMsgViewHtml(g.getId());
                input.Clear();
            })).StartSentText(text);
        }

        private void btn_image_Click(object sender, EventArgs e)
        {
            Guest g = selectedGuest();
            if (g == null) return;
            OpenFileDialog dlg = new OpenFileDialog { Filter = "图片|*.jpg;*.jpeg;*.png;*.gif;*.bmp|所有文件|*.*" };
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            new MessageSender(docid, g.getId(), g.getBid(), (s, args) => BeginInvoke((MethodInvoker)delegate
            {
                MessageBox.Show("ok".Equals(args.state) ? "图片已发送。" : "图片发送失败：" + args.state, "发送图片");
            })).StartSentImageFromFile(dlg.FileName);
        }
    }
}
