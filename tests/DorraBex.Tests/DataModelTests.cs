/*
 * Exercises the client's in-memory data model: per-patient message history rendered as HTML, the
 * doctor roster drawn into a conversation tree, the patient list, the canned-reply library, and
 * named events whose names fold case. Most tests reach shared objects through getMsgList,
 * getGuestList, getDoctorList and getPersonalCfg. Each test therefore seeds its own ids, such as
 * g7, g9 and d1, so it stays apart from data that other tests leave behind. Library is reused by
 * the form tests.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using DorraBex.control;
using DorraBex.DataModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorraBex.Tests
{
    public class DataModelTests
    {
        /// <summary>
        /// A server reply with type OK and the notice marked absent, followed by a dictionary list
        /// in which group 1 holds items 7 and 8 and group 2 holds none.
        /// </summary>
        internal const string Library = "<response><response_header><type>OK</type><notice exisit=\"false\"></notice></response_header>" +
            "<response_content><diclist><group name=\"问候\" id=\"1\"><item title=\"开场\" id=\"7\">您好，请问哪里不舒服？</item>" +
            "<item title=\"结束\" id=\"8\">祝您早日康复</item></group><group name=\"空组\" id=\"2\"></group></diclist></response_content></response>";

        [Fact]
        public void MessageListRendersGuestMessagesWithPicturesAndTracksTimestamps()
        {
            // The guest is registered first so that the page rendered for g7 can show the name 张三,
            // which the test expects HTML-encoded.
            GuestsList.getGuestList().addGuest("张三", "g7", "online", "d1", "b7");
            MessageList list = MessageList.getMsgList();
            // Messages go in out of time order, 2000 before 1000, and one of them belongs to g8.
            // This lets the asserts check that rendering for g7 sorts by timestamp and leaves out
            // other guests.
            list.addMsg("g7@im", "d1@im", "d1", "g7", "看这张[img]http://pic.example/a.jpg[/img]", 2000, false, false);
            list.addMsg("g7@im", "d1@im", "d1", "g7", "先到", 1000, false, false);
            list.addMsg("g8@im", "d1@im", "d1", "g8", "别人的", 1500, false, false);

            string html = list.getMsgViewHtml("g7");
            Assert.StartsWith("<!DOCTYPE html>", html);
            Assert.Contains("charset=utf-8", html);
            Assert.EndsWith("</html>\n", html);
            Assert.Contains(WebUtility.HtmlEncode("张三"), html);
            // The [img]…[/img] markup in a message body becomes an img tag in the page.
            Assert.Contains("看这张<img src=\"http://pic.example/a.jpg\"/>", html);
            Assert.DoesNotContain("别人的", html);
            Assert.True(html.IndexOf("先到") < html.IndexOf("看这张"));

            // setLstTimestamp only moves forward: 2000 is accepted, 1000 is then refused, and the
            // stored value stays 2000.
            Assert.True(list.setLstTimestamp(2000));
            Assert.False(list.setLstTimestamp(1000));
            Assert.Equal(2000, list.getLastTimestamp());
        }

        [Fact]
        public void MessageListTellsItsHandlerOfNewMessagesOnly()
        {
            List<MessageRec> told = new List<MessageRec>();
            MessageList list = MessageList.getMsgList();
            // The handler checks that the list itself is the sender and collects the MessageRec
            // carried in e.value.
            list.init((sender, e) => { Assert.Same(list, sender); told.Add((MessageRec)e.value); });
            try
            {
                list.addMsg("g9@im", "d1@im", "d1", "g9", "旧消息", 10, false, false);
                // Only the message added with the first flag true reaches the handler; the earlier
                // one, added with false, is stored without notice.
                list.addMsg("g9@im", "d1@im", "d1", "g9", "新消息", 20, true, false);
            }
            finally
            {
                // Clearing the handler in finally keeps this lambda from being called when later
                // tests add to the shared list.
                list.init(null);
            }
            Assert.Single(told);
            Assert.Equal("新消息", told[0].messagehtml);
            Assert.Equal("g9", told[0].from);
        }

        [Fact]
        public void DoctorListBuildsTheRosterAndRelabelsOnPresence()
        {
            // The doctor's own id is set to d1, and the asserted order puts d1 right after
            // waiting, ahead of d2 even though d2 was added first.
            PersonalCfg.getPersonalCfg().docid = "d1";
            ConversationTreeViewEx tree = new ConversationTreeViewEx();
            DoctorList doctors = DoctorList.getDoctorList();
            doctors.registerTreeView(tree);
            doctors.addDoctor("li", "李医生", "d2", "busy");
            doctors.addDoctor("wang", "王医生", "d1", "online");
            doctors.addDoctor("zhao", "赵医生", "d3", "unknown");
            doctors.addOfflineList();
            // addOfflineList runs twice, yet exactly one offline node is expected, so a repeat
            // call adds nothing.
            doctors.addOfflineList();

            Assert.Equal(new[] { "waiting", "d1", "d2", "d3", "offline" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Name));
            Assert.Equal("王医生(在线)", tree.Nodes["d1"].Text);
            Assert.Equal("李医生(忙碌)", tree.Nodes["d2"].Text);
            Assert.Equal("赵医生(离线)", tree.Nodes["d3"].Text);
            Assert.Equal(new[] { "chatting", "switching", "privateoffline" }, tree.Nodes["d2"].Nodes.Cast<TreeNode>().Select(n => n.Name));
            // Selecting a child and then a top-level node leaves the old selection with one
            // background colour and the new one with another; the test fixes both RGB values.
            tree.SelectedNode = tree.Nodes["d2"].Nodes["chatting"];
            tree.SelectedNode = tree.Nodes["d3"];
            Assert.Equal(Color.FromArgb(238, 233, 218), tree.Nodes["d2"].Nodes["chatting"].BackColor);
            Assert.Equal(Color.FromArgb(51, 153, 255), tree.Nodes["d3"].BackColor);

            // Changing presence on the Doctor object relabels its tree node at once, with no
            // further call to the list.
            doctors.getDocByDocId("d2").presence = "away";
            Assert.Equal("李医生(离开)", tree.Nodes["d2"].Text);
            Assert.Equal("away", doctors.getPresenceByDocId("d2"));
            // An unknown id reports offline from getPresenceByDocId but null from getDocByDocId.
            Assert.Equal("offline", doctors.getPresenceByDocId("nobody"));
            Assert.Null(doctors.getDocByDocId("nobody"));
        }

        [Fact]
        public void GuestsListAddsRefreshesAndRemoves()
        {
            GuestsList guests = GuestsList.getGuestList();
            // The sixth argument is stored as the previous doctor id and read back through
            // getPrevDocid.
            Guest added = guests.addGuest("张三", "g1", "online", "d1", "b1", "d9");
            added.setCount(5);
            added.setHasDocReply(true);
            Assert.Equal("d9", guests.getGuestById("g1").getPrevDocid());

            // Adding g1 again returns the same Guest object. Name, presence, doctor and bid are
            // updated and the count is reset from 5 to 0. The earlier previous doctor d9 is kept
            // rather than the new d5, and the doctor-reply flag is kept too.
            Guest refreshed = guests.addGuest("张三丰", "g1", "offline", "d2", "b2", "d5");
            Assert.Same(added, refreshed);
            Assert.Equal("张三丰", refreshed.getName());
            Assert.Equal("offline", refreshed.getPresence());
            Assert.Equal("d2", refreshed.getDocid());
            Assert.Equal("b2", refreshed.getBid());
            Assert.Equal(0, refreshed.getCount());
            Assert.Equal("d9", refreshed.getPrevDocid());
            Assert.True(refreshed.getHasDocReply());
            Assert.Single(guests.getList(), g => g.getId() == "g1");

            guests.RemoveGuest("g1");
            Assert.Null(guests.getGuestById("g1"));
        }

        [Fact]
        public void DicListLoadsSearchesAndFindsItems()
        {
            DicList dics = new DicList();
            Assert.True(dics.loadDic(Library));
            Assert.Equal("祝您早日康复", dics.getDicItem("1", "8").text);
            // Item lookup is scoped by group: item 8 lives in group 1, so asking group 2 for it
            // gives null.
            Assert.Null(dics.getDicItem("2", "8"));
            Assert.Equal("空组", dics.getGroupById("2").name);

            TreeView view = new TreeView();
            // The search matches item content and puts only the matching group and item in the
            // view. The group node's text is the group name, while the item node takes its id as
            // name, its title as text and its content as tooltip.
            dics.displaySearchResult("不舒服", view);
            TreeNode group = Assert.Single(view.Nodes.Cast<TreeNode>());
            Assert.Equal("问候", group.Text);
            TreeNode item = Assert.Single(group.Nodes.Cast<TreeNode>());
            Assert.Equal("7", item.Name);
            Assert.Equal("开场", item.Text);
            Assert.Equal("您好，请问哪里不舒服？", item.ToolTipText);

            DicList failed = new DicList();
            // An ERROR reply makes loadDic return false and sets has_error.
            Assert.False(failed.loadDic("<response><response_header><type>ERROR</type></response_header></response>"));
            Assert.True(failed.has_error);
        }

        [Fact]
        public void NamedEventsFoldCaseAndCanBeKilled()
        {
            Doctor doc = new Doctor();
            List<string> calls = new List<string>();
            dataEventHandler first = (s, e) => calls.Add("first:" + e.value);
            dataEventHandler second = (s, e) => { Assert.Same(doc, s); calls.Add("second:" + e.value); };
            // Event names fold case: handlers added under presence and PRESENCE both fire, and
            // killEvent with Presence removes the one added as presence.
            doc.addEvent(first, "presence");
            doc.addEvent(second, "PRESENCE");
            doc.presence = "online";
            // Setting the same value again raises nothing, as the expected list holds only one
            // online pair.
            doc.presence = "online";
            doc.killEvent(first, "Presence");
            doc.presence = "busy";
            doc.killEvent(second, "presence");
            doc.presence = "away";
            Assert.Equal(new[] { "first:online", "second:online", "second:busy" }, calls);
        }
    }
}
