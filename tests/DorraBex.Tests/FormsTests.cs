/*
 * Drives the client's forms without showing them: the canned-reply window DicForm, the reply
 * dialog DicItemDlgForm and the patient note dialog RehintDialog. Server replies are fed straight
 * into the forms' completion handlers, and private controls and click handlers are reached by
 * reflection. Modal boxes are closed by a timer so that the blocked call can return. Tests that
 * send requests first set the doctor and hospital ids and route traffic through a TestListener
 * acting as proxy. They then poll until the request arrives before reading its form fields.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CommonTools;
using DorraBex.DataModel;
using DorraBex.Forms;
using Xunit;

namespace DorraBex.Tests
{
    public class FormsTests
    {
        private static T field<T>(object form, string name)
        {
            // If no private instance field has that name, GetField returns null and the GetValue
            // call then throws NullReferenceException.
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Wraps content in an OK reply with state ok, the shape the completion handlers receive
        /// after a successful request.
        /// </summary>
        private static dataEventArgs reply(string content)
        {
            dataEventArgs e = new dataEventArgs();
            e.state = "ok";
            e.value = "<response><response_header><type>OK</type><notice exisit=\"false\"></notice></response_header><response_content>" +
                content + "</response_content></response>";
            return e;
        }

        /// <summary>
        /// Runs the call, closes the message box that it opens, and gives the box's caption.
        /// </summary>
        private static string closedMessageBox(Action call)
        {
            string caption = null;
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                // A Windows Forms timer ticks through the message loop that the modal form runs
                // while call blocks, so the tick can find and close that form. Every 200 ms it
                // closes all modal forms and keeps the last caption it saw.
                timer.Tick += (s, e) =>
                {
                    // ToArray copies the list first, because closing a form changes
                    // Application.OpenForms during the loop.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                    {
                        caption = box.Text;
                        box.Close();
                    }
                };
                timer.Start();
                // If call opens no modal form, caption stays null.
                call();
            }
            return caption;
        }

        private static DicForm loadedDicForm(out TreeListView tree)
        {
            DicForm form = new DicForm();
            tree = field<TreeListView>(form, "treeListView1");
            dataEventArgs e = new dataEventArgs();
            e.state = "ok";
            e.value = DataModelTests.Library;
            // Hands the shared Library reply to OnGetDicsFinished as if the download had just
            // finished, so every DicForm test starts with groups 1 and 2 loaded. The caller
            // disposes the form.
            form.OnGetDicsFinished(null, e);
            return form;
        }

        [Fact]
        public void DicFormShowsTheLibraryAsGroupsAndReplies()
        {
            TreeListView tree;
            using (DicForm form = loadedDicForm(out tree))
            {
                Assert.NotNull(form.Icon);
                Assert.Equal(new[] { "标题", "内容" }, tree.Columns.Select(c => c.caption));
                Node[] groups = tree.Nodes.ToArray();
                Assert.Equal(2, groups.Length);
                Assert.Equal("问候", groups[0][0]);
                // Tags join the kind and the server id: group_ plus the group id, and item_ plus
                // the item id.
                Assert.Equal("group_1", groups[0].Tag);
                Assert.Null(groups[0].Parent);
                Node item = groups[0].Nodes.First();
                Assert.Equal("开场", item[0]);
                Assert.Equal("您好，请问哪里不舒服？", item[1]);
                Assert.Equal("item_7", item.Tag);
                Assert.Same(groups[0], item.Parent);
                Assert.Equal(0, groups[1].Nodes.Count);
                // Loading leaves no node focused.
                Assert.Null(tree.FocusedNode);
            }
        }

        [Fact]
        public void DicFormAddsRenamesAndDeletesGroups()
        {
            TreeListView tree;
            using (DicForm form = loadedDicForm(out tree))
            {
                // A finished add appends a node tagged group_3 after the loaded groups.
                form.OnAddGroupFinish(null, reply("<sortid>3</sortid><sort>新分组</sort>"));
                Node added = tree.Nodes.Last();
                Assert.Equal("group_3", added.Tag);
                Assert.Equal("新分组", added[0]);

                // The new group is focused before the rename reply arrives, and no node is focused
                // after its delete reply.
                tree.FocusedNode = added;
                form.OnEditGroupFinish(null, reply("<sortid>3</sortid><sort>改名</sort>"));
                Assert.Equal("改名", tree.Nodes.Last()[0]);

                form.OnKillGroupFinish(null, reply("<sortid>3</sortid>"));
                Assert.Equal(2, tree.Nodes.Count);
                Assert.Null(tree.FocusedNode);
            }
        }

        [Fact]
        public void ReplyDialogTakesTheSavedReplyAndDicFormDeletesReplies()
        {
            using (DicItemDlgForm dlg = new DicItemDlgForm())
            {
                // A successful add reply sets isok and fills id, pid, title and content from the
                // id, sortid, name and content elements.
                dlg.OnAddDicFinish(null, reply("<id>9</id><sortid>1</sortid><name>复诊</name><content>请按时复诊</content>"));
                Assert.True(dlg.isok);
                Assert.Equal(new[] { "9", "1", "复诊", "请按时复诊" }, new[] { dlg.id, dlg.pid, dlg.title, dlg.content });
            }
            TreeListView tree;
            using (DicForm form = loadedDicForm(out tree))
            {
                // Deleting item 7 removes only that reply from group 1 and leaves item 8.
                form.OnKillDicFinish(null, reply("<id>7</id>"));
                Node item = Assert.Single(tree.Nodes.First().Nodes);
                Assert.Equal("item_8", item.Tag);
            }
        }

        [Fact]
        public void DicFormSaysSoWhenTheLibraryFailsToLoad()
        {
            TreeListView tree;
            using (DicForm form = loadedDicForm(out tree))
            {
                dataEventArgs e = new dataEventArgs();
                e.state = "ok";
                e.value = "<response><response_header><type>ERROR</type><notice exisit=\"true\">无权限</notice></response_header></response>";
                // An ERROR reply carrying a notice makes OnGetDicsFinished open a modal box
                // captioned 词典.
                Assert.Equal("词典", closedMessageBox(() => form.OnGetDicsFinished(null, e)));
            }
        }

        [Fact]
        public void ReplyDialogRefusesABlankTitleOrContentWithoutARequest()
        {
            using (DicItemDlgForm dlg = new DicItemDlgForm())
            {
                // btn_add_Click is private, so it is invoked by reflection with a null sender.
                MethodInfo add = typeof(DicItemDlgForm).GetMethod("btn_add_Click", BindingFlags.NonPublic | BindingFlags.Instance);
                // The two cases blank one field each: a title of a single space, then empty
                // content. Both are refused with a box captioned 错误.
                foreach (string[] fields in new[] { new[] { " ", "请按时复诊" }, new[] { "复诊", "" } })
                {
                    field<TextBox>(dlg, "txt_title").Text = fields[0];
                    field<TextBox>(dlg, "txt_content").Text = fields[1];
                    Assert.Equal("错误", closedMessageBox(() => add.Invoke(dlg, new object[] { null, EventArgs.Empty })));
                    // The add button stays enabled after each refusal.
                    Assert.True(field<Button>(dlg, "btn_add").Enabled);
                }
            }
        }

        [Fact]
        public void ReplyDialogSendsAnEditWithTheTitleFilteredAndTheContentWhole()
        {
            PersonalCfg.getPersonalCfg().docid = "d1";
            PersonalCfg.getPersonalCfg().hospitaljid = "h1";
            // The listener answers every request with an OK frame, and asProxy routes the dialog's
            // request to it.
            using (TestListener server = new TestListener((ctx, body) => TestListener.write(ctx,
                TestListener.framed("<id>7</id><sortid>1</sortid><name>改</name><content>改</content>"))).asProxy())
            using (DicItemDlgForm dlg = new DicItemDlgForm { is_add = false, id = "7", pid = "1" })
            {
                field<TextBox>(dlg, "txt_title").Text = "<b>开场</b> 100%";
                field<TextBox>(dlg, "txt_content").Text = "1+1 <i>50%</i>";
                typeof(DicItemDlgForm).GetMethod("btn_add_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dlg, new object[] { null, EventArgs.Empty });
                // The request completes apart from this call, so the test polls isok every 100 ms,
                // up to 300 times.
                for (int i = 0; i < 300 && !dlg.isok; i++) Thread.Sleep(100);
                var f = TestListener.fields(Assert.Single(server.bodies));
                Assert.Equal(new[] { "set", "7", "1" }, new[] { f["action"], f["id"], f["sortid"] });
                // In the sent title, angle brackets and the percent sign become the full-width 〈,
                // 〉 and ％, while the content goes out unchanged.
                Assert.Equal("〈b〉开场〈/b〉 100％", f["name"]);
                Assert.Equal("1+1 <i>50%</i>", f["content"]);
            }
        }

        [Fact]
        public void RehintDialogShowsTheNoteAndSendsTheNotice()
        {
            PersonalCfg.getPersonalCfg().docid = "d1";
            PersonalCfg.getPersonalCfg().hospitaljid = "h1";
            GuestsList.getGuestList().addGuest("王五", "g4", "online", "d1", "b4");
            using (TestListener server = new TestListener((ctx, body) => TestListener.write(ctx, TestListener.framed(""))).asProxy())
            using (RehintDialog dlg = new RehintDialog("h1", "g4"))
            {
                // The info reply fills the name and note boxes and enables the confirm button.
                dlg.OnInfoGetFinished(null, reply("<nickname>老王</nickname><hint>青霉素过敏</hint>"));
                Assert.Equal("老王", field<TextBox>(dlg, "input_name").Text);
                Assert.Equal("青霉素过敏", field<TextBox>(dlg, "input_text").Text);
                Assert.True(field<Button>(dlg, "btn_confirm").Enabled);

                // Disabling confirm first lets the test see the failure handler enable it again.
                field<Button>(dlg, "btn_confirm").Enabled = false;
                dataEventArgs refused = new dataEventArgs();
                refused.state = "server error";
                refused.value = "";
                // A failed state opens a box captioned 修改备注 and sends nothing to the server.
                Assert.Equal("修改备注", closedMessageBox(() => dlg.OnHintSetFinished(null, refused)));
                Assert.True(field<Button>(dlg, "btn_confirm").Enabled);
                Assert.Empty(server.bodies);

                // On success the dialog sends a rehint notice through the message-send path, and
                // the test waits for it to arrive.
                dlg.OnHintSetFinished(null, reply(""));
                for (int i = 0; i < 300 && server.bodies.Count == 0; i++) Thread.Sleep(100);
                Assert.StartsWith("/img/MessageSendAction?tss=", server.paths[0]);
                var f = TestListener.fields(server.bodies[0]);
                // The notice has an empty message and an extended node naming the command rehint,
                // the doctor d1, the new name 老王, the bid b4 taken from the guest list, and isdoc
                // true.
                Assert.Equal(new[] { "h1@im.clinic-portal.example", "g4@im.clinic-portal.example", "",
                    "<command>rehint</command><docid>d1</docid><name>老王</name><bid>b4</bid><isdoc>true</isdoc>" },
                    new[] { f["fromjid"], f["tojid"], f["message"], f["extendednode"] });
            }
        }
    }
}
