/*
 * Shows the quick-reply dictionary as a two-level tree of groups and their title/text items, and
 * lets the user add, rename and delete groups and add and edit items. The reload and every group
 * or delete change go out as an asynchronous form POST. Each completion handler first hops onto
 * the UI thread, then parses the reply and patches the tree in place, or falls back to a full
 * RefreshDic when the reply carries no id. Node tags hold the kind and server id as "group_<id>"
 * or "item_<id>", and the lookups and request bodies all read ids back out of these tags.
 * setEffective(false) locks the controls before each request, and each callback path unlocks them
 * again.
 */
using CommonTools;
using DorraBex.DataModel;
using DorraBex.DataParse;
using DorraBex.Tools;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Web;
using System.Windows.Forms;

namespace DorraBex.Forms
{

	/// <summary>
	/// 该类是“编辑快速回复”按钮触发的窗口类，用于增删改词典。
	/// </summary>
	public class DicForm : Form
	{
		/// <summary>
		/// InitializeComponent leaves this null, so the null check in Dispose is what keeps
		/// disposal from failing.
		/// </summary>
		private IContainer components;

		/// <summary>
		/// 用于存放词库list的控件。
		/// </summary>
		private TreeListView treeListView1;

		/// <summary>
		/// Docked at the bottom, 37 px high, and holds all the buttons; the tree fills the rest of
		/// the client area.
		/// </summary>
		private Panel panel1;

		/// <summary>
		/// Hidden, with no Click handler, and setEffective never toggles it.
		/// </summary>
		private Button button8;

		/// <summary>
		/// setEffective also disables this button, so while a request is waiting the user cannot
		/// close the form through it.
		/// </summary>
		private Button btn_exit;

		private Button btn_ref;

		private Button btn_kill;

		/// <summary>
		/// Handles both kinds of node: a group is renamed through the server, and an item is
		/// changed through DicItemDlgForm and then updated locally.
		/// </summary>
		private Button btn_edit;

		private Button btn_nreply;

		private Button btn_ndir;

		/// <summary>
		/// Hidden, with no Click handler, and left alone by setEffective like button8.
		/// </summary>
		private Button btn_exp;

		/// <summary>
		/// 该方法是在界面关闭时，由系统自动调用，用来关闭界面时释放容器中的组件。
		/// </summary>
		/// <param name="disposing">bool值，指示是否处于关闭界面的状态。</param>
		protected override void Dispose(bool disposing)
		{
			// Managed components are released only on an explicit dispose, not from a finalizer.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			// Always reached, so the Form's own controls are released in both cases.
			base.Dispose(disposing);
		}

		/// <summary>
		/// 该方法是在窗口初始化时由VS自动调用，创建窗口中的控件，
		/// 并对其控件设定合适的初始化值，设定控件的各事件响应方法。
		/// </summary>
		private void InitializeComponent()
		{
			TreeListColumn col1 = new TreeListColumn("field_title", "标题");
			TreeListColumn col2 = new TreeListColumn("field_text", "内容");
			ComponentResourceManager resources = new ComponentResourceManager(typeof(DicForm));
			this.treeListView1 = new TreeListView();
			this.panel1 = new Panel();
			this.btn_exp = new Button();
			this.button8 = new Button();
			this.btn_exit = new Button();
			this.btn_ref = new Button();
			this.btn_kill = new Button();
			this.btn_edit = new Button();
			this.btn_nreply = new Button();
			this.btn_ndir = new Button();
			((ISupportInitialize)this.treeListView1).BeginInit();
			this.panel1.SuspendLayout();
			base.SuspendLayout();
			col1.AutoSizeMinSize = 0;
			col1.Width = 200;
			col2.AutoSize = true;
			col2.AutoSizeMinSize = 0;
			col2.Width = 50;
			this.treeListView1.Columns.AddRange(new TreeListColumn[]
			{
				col1,
				col2
			});
			this.treeListView1.ColumnsOptions.HeaderHeight = 25;
			this.treeListView1.Cursor = Cursors.Arrow;
			this.treeListView1.Dock = DockStyle.Fill;
			this.treeListView1.Images = null;
			this.treeListView1.Location = new System.Drawing.Point(0, 0);
			this.treeListView1.MultiSelect = false;
			this.treeListView1.Name = "treeListView1";
			this.treeListView1.RowOptions.ItemHeight = 20;
			this.treeListView1.Size = new System.Drawing.Size(751, 434);
			this.treeListView1.TabIndex = 0;
			this.treeListView1.Text = "list";
			this.treeListView1.ViewOptions.BorderStyle = BorderStyle.Fixed3D;
			this.treeListView1.ViewOptions.ShowLine = false;
			this.treeListView1.Click += new EventHandler(this.treeListView1_Click);
			this.panel1.Controls.Add(this.btn_exp);
			this.panel1.Controls.Add(this.button8);
			this.panel1.Controls.Add(this.btn_exit);
			this.panel1.Controls.Add(this.btn_ref);
			this.panel1.Controls.Add(this.btn_kill);
			this.panel1.Controls.Add(this.btn_edit);
			this.panel1.Controls.Add(this.btn_nreply);
			this.panel1.Controls.Add(this.btn_ndir);
			this.panel1.Dock = DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 397);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(751, 37);
			this.panel1.TabIndex = 1;
			this.btn_exp.Location = new System.Drawing.Point(459, 7);
			this.btn_exp.Name = "btn_exp";
			this.btn_exp.Size = new System.Drawing.Size(10, 23);
			this.btn_exp.TabIndex = 7;
			this.btn_exp.Text = "导出";
			this.btn_exp.UseVisualStyleBackColor = true;
			this.btn_exp.Visible = false;
			this.button8.Location = new System.Drawing.Point(554, 7);
			this.button8.Name = "button8";
			this.button8.Size = new System.Drawing.Size(11, 23);
			this.button8.TabIndex = 6;
			this.button8.Text = "导出";
			this.button8.UseVisualStyleBackColor = true;
			this.button8.Visible = false;
			this.btn_exit.Location = new System.Drawing.Point(665, 7);
			this.btn_exit.Name = "btn_exit";
			this.btn_exit.RightToLeft = RightToLeft.Yes;
			this.btn_exit.Size = new System.Drawing.Size(75, 23);
			this.btn_exit.TabIndex = 5;
			this.btn_exit.Text = "退出";
			this.btn_exit.UseVisualStyleBackColor = true;
			this.btn_exit.Click += new EventHandler(this.btn_exit_Click);
			this.btn_ref.Location = new System.Drawing.Point(333, 7);
			this.btn_ref.Name = "btn_ref";
			this.btn_ref.Size = new System.Drawing.Size(64, 23);
			this.btn_ref.TabIndex = 3;
			this.btn_ref.Text = "刷新";
			this.btn_ref.UseVisualStyleBackColor = true;
			this.btn_ref.Click += new EventHandler(this.btn_ref_Click);
			this.btn_kill.Location = new System.Drawing.Point(259, 7);
			this.btn_kill.Name = "btn_kill";
			this.btn_kill.Size = new System.Drawing.Size(56, 23);
			this.btn_kill.TabIndex = 2;
			this.btn_kill.Text = "删除";
			this.btn_kill.UseVisualStyleBackColor = true;
			this.btn_kill.Click += new EventHandler(this.btn_kill_Click);
			this.btn_edit.Location = new System.Drawing.Point(183, 7);
			this.btn_edit.Name = "btn_edit";
			this.btn_edit.Size = new System.Drawing.Size(56, 23);
			this.btn_edit.TabIndex = 1;
			this.btn_edit.Text = "修改";
			this.btn_edit.UseVisualStyleBackColor = true;
			this.btn_edit.Click += new EventHandler(this.btn_edit_Click);
			this.btn_nreply.Location = new System.Drawing.Point(100, 7);
			this.btn_nreply.Name = "btn_nreply";
			this.btn_nreply.Size = new System.Drawing.Size(63, 23);
			this.btn_nreply.TabIndex = 0;
			this.btn_nreply.Text = "新建回复";
			this.btn_nreply.UseVisualStyleBackColor = true;
			this.btn_nreply.Click += new EventHandler(this.btn_nreply_Click);
			this.btn_ndir.Location = new System.Drawing.Point(16, 7);
			this.btn_ndir.Name = "btn_ndir";
			this.btn_ndir.Size = new System.Drawing.Size(67, 23);
			this.btn_ndir.TabIndex = 0;
			this.btn_ndir.Text = "新建目录";
			this.btn_ndir.UseVisualStyleBackColor = true;
			this.btn_ndir.Click += new EventHandler(this.btn_ndir_Click);
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(751, 434);
			base.Controls.Add(this.panel1);
			base.Controls.Add(this.treeListView1);
			base.Icon = (Icon)resources.GetObject("$this.Icon");
			base.Name = "DicForm";
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "编辑快捷回复";
			base.Load += new EventHandler(this.DicForm_Load);
			((ISupportInitialize)this.treeListView1).EndInit();
			this.panel1.ResumeLayout(false);
			base.ResumeLayout(false);
		}

		/// <summary>
		/// 构造函数，初始化界面。
		/// </summary>
		public DicForm()
		{
			// This also wires Load to DicForm_Load, which starts the first RefreshDic, so the tree
			// fills asynchronously after the window appears.
			this.InitializeComponent();
		}

		/// <summary>
		/// 控件的处理方法，该方法没有用。
		/// 控件处理方法为VS自动生成。
		/// </summary>
		private void treeListView1_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// 界面加载时的响应函数。
		/// </summary>
		/// <param name="sender">object类型，事件响应的触发控件。</param>
		/// <param name="e">eventArgs类型，事件响应类。</param>
		private void DicForm_Load(object sender, EventArgs e)
		{
            // 刷新界面上的词库数据
			this.RefreshDic();
		}

		/// <summary>
		/// 在与服务器交互过程是，将所有界面控件设置为不可编辑状态。
		/// </summary>
		/// <param name="effective">bool类型，true：控件为可编辑状态，false：控件为不可编辑状态</param>
		private void setEffective(bool effective)
		{
			// Every visible button and the tree are switched together; the two hidden export
			// buttons are not touched.
			this.btn_edit.Enabled = effective;
			this.btn_exit.Enabled = effective;
			this.btn_kill.Enabled = effective;
			this.btn_ndir.Enabled = effective;
			this.btn_nreply.Enabled = effective;
			this.btn_ref.Enabled = effective;
			// Disabling the tree blocks selection changes while a request built from the focused
			// node is pending.
			this.treeListView1.Enabled = effective;
		}

		/// <summary>
		/// 刷新界面词库。需要访问服务器获取词库数据。
		/// </summary>
		public void RefreshDic()
		{
            // 将控件置为不可编辑状态
			this.setEffective(false);
            // 清空已经加载的词库数据
			this.treeListView1.Nodes.Clear();
            // 设置request中需要包含的参数
			string data = "docid=" + PersonalCfg.getPersonalCfg().docid;
            // 将参数包装为流
			Stream stream = new MemoryStream(Encoding.Default.GetBytes(data));
            // 创建异步请求对象
			AsyncWebRequest asyncWebRequest = new AsyncWebRequest();
            // 调用异步request方法，请求获取词库数据，请求完成后执行OnGetDicsFinished方法
			asyncWebRequest.RequestHttpPost("http://www.service.example/ims/weapons.html", stream, "application/x-www-form-urlencoded", new dataEventHandler(this.OnGetDicsFinished), true);
		}

        /// <summary>
        /// RefreshDic（获取词库数据）请求完成的后执行的方法。
        /// </summary>
        /// <param name="sender">object类型，请求返回完成后执行的方法的触发控件，由线程自动指定，无需关心。</param>
        /// <param name="e">dataEventArgs类型，数据响应类，线程自动指派无需关心。</param>
		public void OnGetDicsFinished(object sender, dataEventArgs e)
		{
			// The request may complete on a worker thread. In that case the handler re-posts
			// itself with the same sender and args through BeginInvoke and returns, and the second
			// call, now on the UI thread, skips this block.
			if (this.InvokeRequired)
			{
				dataEventHandler dataEventHandler = new dataEventHandler(this.OnGetDicsFinished);
				object[] args = new object[]
				{
					sender,
					e
				};
				this.BeginInvoke(dataEventHandler, args);
				return;
			}
            // 创建词库对象
			DicList dics = new DicList();
            // 加载词库信息
			dics.loadDic((string)e.value);
			// On a parse error the tree stays empty, because RefreshDic cleared it before the
			// request, and only the controls are re-enabled.
			if (dics.has_error)
			{
				MessageBox.Show("快速回复词典加载失败，请稍后从新加载!或联系客服人员！", "词典", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				this.setEffective(true);
				return;
			}
            Node node;
            Node groupNode;
			// Each group becomes a top-level node and each of its items a child whose two column
			// values are title and text. For example, group id 7 holding item 31 gives the tags
			// "group_7" and "item_31".
			foreach (DicGroup group in dics)
			{
				node = new Node(new object[]
				{
					group.name
				});
				node.Tag = "group_" + group.id;
				// Items are added under the node that Nodes.Add returns.
				groupNode = this.treeListView1.Nodes.Add(node);
				foreach (DicItem item in group)
				{
					Node itemNode = new Node(new object[]
					{
						item.title,
						item.text
					});
					itemNode.Tag = "item_" + item.id;
					groupNode.Nodes.Add(itemNode);
				}
				// Each group is opened so that all replies are visible after a load.
				groupNode.ExpandAll();
			}
			this.setEffective(true);
			// Focus is cleared so that add, edit and delete need a fresh selection. btn_nreply
			// shows a message when nothing is focused; edit and delete simply return.
			this.treeListView1.FocusedNode = null;
		}

        /// <summary>
        /// “刷新”按钮的响应函数
        /// </summary>
        /// <param name="sender">object类型，事件响应的触发控件。</param>
        /// <param name="e">eventArgs类型，事件响应类。</param>
		private void btn_ref_Click(object sender, EventArgs e)
		{
            // 刷新界面上的词库数据
			this.RefreshDic();
		}

        /// <summary>
        /// “新建目录”按钮的响应函数
        /// </summary>
        /// <param name="sender">object类型，事件响应的触发控件。</param>
        /// <param name="e">eventArgs类型，事件响应类。</param>
		private void btn_ndir_Click(object sender, EventArgs e)
		{
            // 创建新建目录的命名对话框，输入新建目录名称
			InputDialog inputDialog = new InputDialog();
			inputDialog.hint = "请输入新建分类的名称:";
            // 显示对话框
			inputDialog.ShowDialog(this);
            // 如果输入完毕后点击确认，返回真，否则直接关闭对话框，返回假
			if (!inputDialog.isok)
			{
				return;
			}
			// Controls are locked only after the dialog was confirmed, so cancelling leaves the
			// form usable.
			this.setEffective(false);
            // 获取输入的新建目录信息
			string value = inputDialog.value;
            // 设置 request 包含内容
			string data = "jid=" + PersonalCfg.getPersonalCfg().hospitaljid + "&docid=" + PersonalCfg.getPersonalCfg().docid + "&action=addsort&sort=" + HttpUtility.UrlEncode(value.Trim().Replace('<', '〈').Replace('>', '〉').Replace('%', '％').Replace('&', '＆').Replace('"', '“'), Encoding.Default);
			// The form body is built by concatenation, with the name form-encoded, so no character
			// of it can split a field or start an escape. The name also has '&', '%' and markup
			// swapped for full-width forms: for example, "A&B" is kept as "A＆B".
			Stream stream = new MemoryStream(Encoding.Default.GetBytes(data));
			AsyncWebRequest asyncWebRequest = new AsyncWebRequest();
            // 向服务器端post请求，请求完成后执行OnAddGroupFinish方法
			asyncWebRequest.RequestHttpPost("http://www.service.example/ims/weapons.html", stream, "application/x-www-form-urlencoded", new dataEventHandler(this.OnAddGroupFinish), true);
		}

        /// <summary>
        /// 新建目录请求完成的后执行的方法。
        /// </summary>
        /// <param name="sender">object类型，请求返回完成后执行的方法的触发控件，由线程自动指定，无需关心。</param>
        /// <param name="e">dataEventArgs类型，数据响应类，线程自动指派无需关心。</param>
		public void OnAddGroupFinish(object sender, dataEventArgs e)
		{
			// Same UI-thread hop as in OnGetDicsFinished.
			if (this.InvokeRequired)
			{
				dataEventHandler dataEventHandler = new dataEventHandler(this.OnAddGroupFinish);
				object[] args = new object[]
				{
					sender,
					e
				};
				this.BeginInvoke(dataEventHandler, args);
				return;
			}
			BasedPaser basedPaser = new BasedPaser((string)e.value);
			// On failure the tree is left unchanged and only the controls are unlocked.
			if (basedPaser.haserror)
			{
				MessageBox.Show("添加分组失败，请稍后重试...", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				this.setEffective(true);
				return;
			}
			// Both values default to "" when the reply lacks the element.
			string sortid = basedPaser.getElementData("/response/response_content/sortid", "");
			string sort = basedPaser.getElementData("/response/response_content/sort", "");
            // 如果返回的目录信息为空，重新加载词库
			if (sortid == null || sortid.Equals("") || sort == null || sort.Equals(""))
			{
				// A successful reply without the new id or name cannot be patched in, so the whole
				// tree is reloaded instead.
				MessageBox.Show("添加分组完成。", "服务", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				this.setEffective(true);
				this.RefreshDic();
				return;
			}
			Node groupNode = new Node(new object[]
			{
				sort
			});
			// The tag uses the same form as loaded groups, so getNodeById and the later Split('_')
			// calls can find this group's id.
			groupNode.Tag = "group_" + sortid;
			this.treeListView1.Nodes.Add(groupNode);
			this.setEffective(true);
			// A count of 1 means the tree was empty before this add, and then a full reload
			// follows.
			if (this.treeListView1.Nodes.Count == 1)
			{
				this.RefreshDic();
			}
		}

        /// <summary>
        /// “新建回复”按钮的响应函数，打开新建快捷回复窗口，供用户录入快捷回复信息。
        /// 用户保存时，本地和服务器的词库信息都需要更新。
        /// </summary>
        /// <param name="sender">object类型，事件响应的触发控件。</param>
        /// <param name="e">eventArgs类型，事件响应类。</param>
		private void btn_nreply_Click(object sender, EventArgs e)
		{
            // 如果用户未选中节点，提示用户选择分类
			if (this.treeListView1.FocusedNode == null)
			{
				MessageBox.Show("请选择要添加快捷回复的所属分类！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			Node node = null;
            // 判断用户选中的节点，是分组节点还是回复节点，无论哪种节点我们需要将其转向分组节点
			if (this.treeListView1.FocusedNode.Tag.ToString().Contains("group_"))
			{
				// A focused group is used directly. A focused item is replaced by its parent
				// group, so a new reply always lands in a group. The tag "item_31" does not
				// contain "group_".
				node = this.treeListView1.FocusedNode;
			}
			else
			{
				node = this.treeListView1.FocusedNode.Parent;
			}
            // 创建 添加/修改 快捷词库窗口
			DicItemDlgForm dicItemDlgForm = new DicItemDlgForm();
            // 标记当前为新建快捷回复模式
			dicItemDlgForm.is_add = true;
            // 设定界面标题
			dicItemDlgForm.caption = "添加快捷回复";
            // 加载目录的id（因为添加快捷回复的时候，要将该快捷回复添加到某个目录下）
			dicItemDlgForm.pid = node.Tag.ToString().Split('_')[1];
            // 加载目录名称
			dicItemDlgForm.txt_group.Text = (string)node[0];
			// The local reference is dropped; the target group is looked up again by the pid the
			// dialog returns.
			node = null;
            // 显示对话框
			dicItemDlgForm.ShowDialog(this);
            // 判断用户是点击“确认”还是右上角的关闭按钮关闭的对话框，默认返回值为假
			if (!dicItemDlgForm.isok)
			{
				// When the dialog is closed without confirming, the tree is not changed.
				return;
			}
            // 获取回复的id(来自于服务器的）
			string id = dicItemDlgForm.id;
            // 获取回复所属目录的id
			string pid = dicItemDlgForm.pid;
            // 获取快捷回复标题
			string title = dicItemDlgForm.title;
            // 获取快捷回复内容
			string content = dicItemDlgForm.content;
            // 获取当前快捷回复需要存储的节点位置
			Node groupNode = this.getNodeById(pid, true);
			// If no group carries the returned pid, no node is added.
			if (groupNode == null)
			{
				return;
			}
            // 将快捷回复添加到存储节点下
			Node itemNode = new Node(new object[]
			{
				title,
				content
			});
			// This form sends no request for a new reply. It only mirrors the dialog's result,
			// including the id read from the dialog, into the tree.
			itemNode.Tag = "item_" + id;
			groupNode.Nodes.Add(itemNode);
		}

        /// <summary>
        /// 根据key查找树中的节点，并返回该节点。
        /// </summary>
        /// <param name="key">string类型，需要获取的节点的key值。</param>
        /// <param name="isgroup">bool类型，是否是分组节点，true为分组节点，false为回复节点。</param>
        /// <returns>node类型，需要获取的节点，如果查找完成后没有找到相应节点返回null。</returns>
		private Node getNodeById(string key, bool isgroup)
		{
			// Only top-level nodes are scanned. For a group the whole tag must equal "group_"+key,
			// so key "12" matches "group_12" but not "group_123". For an item, each group's direct
			// children are checked in tree order, and the first match is returned.
			foreach (Node node in this.treeListView1.Nodes)
			{
				if (isgroup)
				{
					if (node.Tag.ToString().Equals("group_" + key))
					{
						return node;
					}
				}
				else
				{
					Node itemByNode = this.getItemByNode(key, node);
					if (itemByNode != null)
					{
						return itemByNode;
					}
				}
			}
			// Null when no node matches, including when the tree is empty.
			return null;
		}

        /// <summary>
        /// 已知key和节点，从指定的节点处获取其子节点内key
        /// </summary>
        /// <param name="key">string类型，需要获取的节点的key值。</param>
        /// <param name="lst">node类型，已知的节点</param>
        /// <returns>node类型，需要获取的节点，如果查找完成后没有找到相应节点返回null。</returns>
		private Node getItemByNode(string key, Node lst)
		{
            // 如果已知节点的子节点数为0，则直接返回空，停止查找。
			if (lst.Nodes.Count <= 0)
			{
				return null;
			}
            // 遍历已知节点的孩子节点
			foreach (Node node in lst.Nodes)
			{
                // 查看孩子节点中是否有当前需要获取的节点
				if (node.Tag.ToString().Equals("item_" + key))
				{
                    // 如果存在，返回该节点
					return node;
				}
			}
            // 如果没有找到，返回空，停止查找。
			return null;
		}

        /// <summary>
        /// “修改”按钮的响应事件。
        /// </summary>
        /// <param name="sender">object类型，事件响应的触发控件。</param>
        /// <param name="e">eventArgs类型，事件响应类。</param>
		private void btn_edit_Click(object sender, EventArgs e)
		{
			// With nothing selected the button does nothing and shows no message.
			if (this.treeListView1.FocusedNode == null)
			{
				return;
			}
			Node focusedNode = this.treeListView1.FocusedNode;
            // 判断用户选中的节点是分组节点还是回复节点
			if (focusedNode.Tag.ToString().Contains("group"))
			{
                // 如果是分组节点，打开InputDialog命名对话框，让用户输入分组的新名
				InputDialog inputDialog = new InputDialog();
                // 设置提示信息
				inputDialog.hint = "请输入分组名称：";
                // 默认填写当前分组的名称
				inputDialog.textBox1.Text = (string)focusedNode[0];
                // 显示对话框
				inputDialog.ShowDialog(this);
                // 判断用户点击的对话框上的按钮，如果点击了确认按钮，返回值为真，否则正常关闭对话框，返回值为假
				if (!inputDialog.isok)
				{
					return;
				}
				// Locked only after the rename was confirmed.
				this.setEffective(false);
                // 获取用户输入的内容
				string value = inputDialog.value;
                // 构造request中包含的内容
				string data = "jid=" + PersonalCfg.getPersonalCfg().hospitaljid + "&docid=" + PersonalCfg.getPersonalCfg().docid + "&action=setsort&sort=" + HttpUtility.UrlEncode(value.Replace('&', '＆'), Encoding.Default) + "&sortid=" + focusedNode.Tag.ToString().Split('_')[1];
				// Before form-encoding, the new name only has '&' swapped for '＆'. The sortid is
				// the text after the first underscore of the tag, so "group_12" gives "12".
				Stream stream = new MemoryStream(Encoding.Default.GetBytes(data));
				AsyncWebRequest asyncWebRequest = new AsyncWebRequest();
                // 异步向服务器发送请求
                // 请求将本地修改并且保存后的数据上传到服务器，与服务器上的管理数据库中的数据进行同步。
				asyncWebRequest.RequestHttpPost("http://www.service.example/ims/weapons.html", stream, "application/x-www-form-urlencoded", new dataEventHandler(this.OnEditGroupFinish), true);
			}
			else
			{
                // 如果选中的节点是回复节点
				DicItemDlgForm dicItemDlgForm = new DicItemDlgForm();
                // 设置当前操作为修改状态
				dicItemDlgForm.is_add = false;
                // 设置快捷回复的id
				dicItemDlgForm.id = focusedNode.Tag.ToString().Split('_')[1];
                // 设置目录的id
				dicItemDlgForm.pid = focusedNode.Parent.Tag.ToString().Split('_')[1];
                // 设置快捷回复的标题
				dicItemDlgForm.title = (string)focusedNode[0];
                // 设置快捷回复的内容
				dicItemDlgForm.content = (string)focusedNode[1];
                // 设置快捷回复的目录名称
				dicItemDlgForm.txt_group.Text = (string)focusedNode.Parent[0];
                // 设置界面标题
				dicItemDlgForm.caption = "修改快速回复";
                // 显示对话框
				dicItemDlgForm.ShowDialog();
				// The dialog is shown modally without an owner. After it closes, the node
				// reference is dropped and the item is found again by id.
				focusedNode = null;
                // 如果用户点击的是确认按钮，返回真，否则直接关闭对话框，返回假
				if (!dicItemDlgForm.isok)
				{
					return;
				}
                // 获取快捷回复的id
				string id = dicItemDlgForm.id;
                // 获取快捷回复的目录id
				string pid = dicItemDlgForm.pid;
                // 获取快捷回复的标题
				string title = dicItemDlgForm.title;
                // 获取快捷回复的内容
				string content = dicItemDlgForm.content;
                // 获取当前快捷回复放在哪个目录下的信息
				Node groupNode = this.getNodeById(pid, true);
				// The parent group must still be in the tree, otherwise nothing is updated.
				if (groupNode == null)
				{
					return;
				}
				// The group lookup serves only as an existence check.
				groupNode = null;
                // 根据前面获取的id，在树上找到与其匹配的节点
				Node itemNode = this.getNodeById(id, false);
				// The item is searched among the children of every group, not just its own.
				if (itemNode == null)
				{
					return;
				}
                // 将快捷回复的标题和内容写到节点对象中。
				itemNode.Tag = "item_" + id;
				// SetData replaces both column values. This form sends no request for an item
				// edit; it only shows what the dialog returned.
				itemNode.SetData(new object[]
				{
					title,
					content
				});
			}
		}

        /// <summary>
        /// 修改目录请求完成后执行的方法。
        /// </summary>
        /// <param name="sender">object类型，请求返回完成后执行的方法的触发控件，由线程自动指定，无需关心。</param>
        /// <param name="e">dataEventArgs类型，数据响应类，线程自动指派无需关心。</param>
		public void OnEditGroupFinish(object sender, dataEventArgs e)
		{
			// Same UI-thread hop as in OnGetDicsFinished.
			if (this.InvokeRequired)
			{
				dataEventHandler dataEventHandler = new dataEventHandler(this.OnEditGroupFinish);
				object[] args = new object[]
				{
					sender,
					e
				};
				this.BeginInvoke(dataEventHandler, args);
				return;
			}
			BasedPaser basedPaser = new BasedPaser((string)e.value);
			if (basedPaser.haserror)
			{
				MessageBox.Show("修改分组失败，请稍后重试...", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				this.setEffective(true);
				return;
			}
			string sortid = basedPaser.getElementData("/response/response_content/sortid", "");
			string sort = basedPaser.getElementData("/response/response_content/sort", "");
			// A successful reply without id or name forces a full reload, as with adding a group.
			if (sortid == null || sortid.Equals("") || sort == null || sort.Equals(""))
			{
				MessageBox.Show("修改分组完成。", "服务", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				this.setEffective(true);
				this.RefreshDic();
				return;
			}
            // 根据id在树上找到对应的分组节点，更改分组名称
			Node nodeById = this.getNodeById(sortid, true);
			// The node is found by the sortid in the reply, not by the selection the request was
			// built from. If no group has it, the controls are only unlocked.
			if (nodeById == null)
			{
				this.setEffective(true);
				return;
			}
			// One value rewrites only the title column of the group row.
			nodeById.SetData(new object[]
			{
				sort
			});
			nodeById.Tag = "group_" + sortid;
			this.setEffective(true);
		}

        /// <summary>
        /// “删除”按钮的响应事件。
        /// </summary>
        /// <param name="sender">object类型，事件响应的触发控件。</param>
        /// <param name="e">eventArgs类型，事件响应类。</param>
		private void btn_kill_Click(object sender, EventArgs e)
		{
			// With nothing selected, delete does nothing.
			if (this.treeListView1.FocusedNode == null)
			{
				return;
			}
			Node focusedNode = this.treeListView1.FocusedNode;
            // 如果选中的节点是分组节点
			if (focusedNode.Tag.ToString().Contains("group"))
			{
                // 则删除分组，首先需要弹出确认框。
				DialogResult dialogResult = MessageBox.Show("是否确认要删除分组  [" + (string)focusedNode[0] + "] ?", "删除分组", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				// Any answer other than Yes cancels before anything is locked or sent.
				if (dialogResult != DialogResult.Yes)
				{
					return;
				}
				this.setEffective(false);
                // 设置request拥有的内容
				string data = "jid=" + PersonalCfg.getPersonalCfg().hospitaljid + "&docid=" + PersonalCfg.getPersonalCfg().docid + "&action=deletesort&sortid=" + focusedNode.Tag.ToString().Split('_')[1];
				// The sortid sent is the tag text after its first underscore; the node stays in
				// the tree until the server confirms.
				Stream stream = new MemoryStream(Encoding.Default.GetBytes(data));
				AsyncWebRequest asyncWebRequest = new AsyncWebRequest();
                // 向服务器请求删除相应的分组，请求完成后执行OnKillGroupFinish方法
				asyncWebRequest.RequestHttpPost("http://www.service.example/ims/weapons.html", stream, "application/x-www-form-urlencoded", new dataEventHandler(this.OnKillGroupFinish), true);
			}
			else
			{
                // 如果选中的节点是回复节点
                // 确认弹出框
				DialogResult dialogResult = MessageBox.Show("是否确认要删除快捷回复  [" + (string)focusedNode[0] + "] ?", "删除", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				// Any answer other than Yes cancels the item deletion.
				if (dialogResult != DialogResult.Yes)
				{
					return;
				}
				this.setEffective(false);
                // 设置request拥有的内容
				string data = "jid=" + PersonalCfg.getPersonalCfg().hospitaljid + "&docid=" + PersonalCfg.getPersonalCfg().docid + "&action=delete&id=" + focusedNode.Tag.ToString().Split('_')[1];
				// The item id is taken from the tag the same way, e.g. "item_31" gives "31".
				Stream stream = new MemoryStream(Encoding.Default.GetBytes(data));
				AsyncWebRequest asyncWebRequest = new AsyncWebRequest();
                // 向服务器请求删除相应的回复，请求完成后执行OnKillDicFinish方法
				asyncWebRequest.RequestHttpPost("http://www.service.example/ims/weapons.html", stream, "application/x-www-form-urlencoded", new dataEventHandler(this.OnKillDicFinish), true);
			}
		}

        /// <summary>
        /// 删除目录请求完成后执行的方法。
        /// </summary>
        /// <param name="sender">object类型，请求返回完成后执行的方法的触发控件，由线程自动指定，无需关心。</param>
        /// <param name="e">dataEventArgs类型，数据响应类，线程自动指派无需关心。</param>
		public void OnKillGroupFinish(object sender, dataEventArgs e)
		{
			// Same UI-thread hop as in OnGetDicsFinished.
			if (this.InvokeRequired)
			{
				dataEventHandler dataEventHandler = new dataEventHandler(this.OnKillGroupFinish);
				object[] args = new object[]
				{
					sender,
					e
				};
				this.BeginInvoke(dataEventHandler, args);
				return;
			}
			BasedPaser basedPaser = new BasedPaser((string)e.value);
			if (basedPaser.haserror)
			{
				MessageBox.Show("删除分组失败，请稍后重试...", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				this.setEffective(true);
				return;
			}
			string sortid = basedPaser.getElementData("/response/response_content/sortid", "");
			// Only the id of the deleted group is read; without it the tree is reloaded.
			if (sortid == null || sortid.Equals(""))
			{
				MessageBox.Show("删除分组完成。", "服务", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				this.setEffective(true);
				this.RefreshDic();
				return;
			}
			Node nodeById = this.getNodeById(sortid, true);
			// Unlike rename, a group that is not found also triggers a reload so that the tree
			// matches the server.
			if (nodeById == null)
			{
				this.setEffective(true);
				this.RefreshDic();
				return;
			}
			// Removing the top-level node also removes its items. Focus is cleared because the
			// removed node may have held it.
			this.treeListView1.Nodes.Remove(nodeById);
			this.treeListView1.FocusedNode = null;
			this.setEffective(true);
			// When no groups remain, the tree is reloaded from the server.
			if (this.treeListView1.Nodes.Count <= 0)
			{
				this.RefreshDic();
			}
		}

        /// <summary>
        /// 删除回复请求完成后执行的方法。
        /// </summary>
        /// <param name="sender">object类型，请求返回完成后执行的方法的触发控件，由线程自动指定，无需关心。</param>
        /// <param name="e">dataEventArgs类型，数据响应类，线程自动指派无需关心。</param>
		public void OnKillDicFinish(object sender, dataEventArgs e)
		{
			// Same UI-thread hop as in OnGetDicsFinished.
			if (this.InvokeRequired)
			{
				dataEventHandler dataEventHandler = new dataEventHandler(this.OnKillDicFinish);
				object[] args = new object[]
				{
					sender,
					e
				};
				this.BeginInvoke(dataEventHandler, args);
				return;
			}
			BasedPaser basedPaser = new BasedPaser((string)e.value);
			if (basedPaser.haserror)
			{
				MessageBox.Show("删除快捷回复失败，请稍后重试...", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				this.setEffective(true);
				return;
			}
			string id = basedPaser.getElementData("/response/response_content/id", "");
			if (id == null || id.Equals(""))
			{
				MessageBox.Show("删除快捷回复完成。", "服务", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				this.setEffective(true);
				this.RefreshDic();
				return;
			}
			// The deleted item is searched among all groups' direct children.
			Node nodeById = this.getNodeById(id, false);
			if (nodeById == null)
			{
				this.setEffective(true);
				return;
			}
			// Only the item row is removed; its group stays, even if it is now empty.
			nodeById.Parent.Nodes.Remove(nodeById);
			this.treeListView1.FocusedNode = null;
			this.setEffective(true);
		}

        /// <summary>
        /// “退出”按钮的响应函数，用于关闭当前操作窗口。
        /// </summary>
        /// <param name="sender">object类型，事件响应的触发控件。</param>
        /// <param name="e">eventArgs类型，事件响应类。</param>
		private void btn_exit_Click(object sender, EventArgs e)
		{
			// The button is enabled only when no request from this form is pending, since every
			// request locks it until its callback runs.
			base.Close();
		}
	}
}
