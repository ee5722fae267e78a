/*
 * Checks the XML reply parsers against replies built by reply, which places a type, a raw notice
 * element and content inside the response envelope. The tests cover message lists, the error flag
 * and its notice text, and element and attribute reads by path. They also cover how malformed or
 * incomplete XML is reported.
 */
using DorraBex.DataParse;
using Xunit;

namespace DorraBex.Tests
{
    public class ParserTests
    {
        private static string reply(string type, string notice, string content)
        {
            return "<response><response_header><type>" + type + "</type>" + notice + "</response_header><response_content>" +
                content + "</response_content></response>";
        }

        [Fact]
        public void MessageParserReadsMessagesOldestFirst()
        {
            MessageParser parser = new MessageParser(reply("OK", "<notice exisit=\"false\"/>",
                "<message from=\"g1@im\" to=\"d1@im\"><body>晚到</body><timestamp>1800</timestamp></message>" +
                "<message from=\"g2@im\"><body>早到&amp;</body><extendednode><command>chat</command><bid>b2</bid></extendednode>" +
                "<timestamp>100</timestamp><timestamp>900</timestamp></message>"));
            var msgs = parser.getMsgsData();
            Assert.Equal(2, msgs.Count);
            // Messages come back ordered by timestamp, so the one at 900 comes before the one at
            // 1800 even though it is second in the XML.
            Assert.Equal("g2@im", msgs[0]["from"]);
            // The body is kept as inner XML, so the &amp; escape stays as written.
            Assert.Equal("早到&amp;", msgs[0]["body"]);
            // Children of extendednode appear as top-level keys. Of the two timestamps the last
            // one, 900, is kept.
            Assert.Equal("chat", msgs[0]["command"]);
            Assert.Equal("b2", msgs[0]["bid"]);
            Assert.Equal("900", msgs[0]["timestamp"]);
            Assert.Equal("d1@im", msgs[1]["to"]);

            // An error reply gives null, while an OK reply without messages gives an empty list.
            Assert.Null(new MessageParser(reply("ERROR", "<notice exisit=\"true\">失败</notice>", "")).getMsgsData());
            Assert.Empty(new MessageParser(reply("OK", "", "")).getMsgsData());
        }

        [Fact]
        public void ParserFlagsErrorRepliesAndKeepsTheNotice()
        {
            // Type and exisit are read without regard to case, so error and TRUE still flag the
            // reply. desc then holds the notice text, and content reads give null.
            WelcomePaser error = new WelcomePaser(reply("error", "<notice exisit=\"TRUE\">会话已过期</notice>", "<id>1</id>"));
            Assert.True(error.haserror);
            Assert.Equal("会话已过期", error.desc);
            Assert.Null(error.getElementsData("/response/response_content"));

            // A notice marked false is not shown, so desc is empty even though the notice has
            // text.
            WelcomePaser silent = new WelcomePaser(reply("OK", "<notice exisit=\"false\">不显示</notice>", ""));
            Assert.False(silent.haserror);
            Assert.Equal("", silent.desc);
        }

        [Fact]
        public void ParserReadsElementsAndAttributes()
        {
            PersonalCfgParser parser = new PersonalCfgParser(reply("OK", "<notice exisit=\"false\"/>",
                "<doc id=\"d1\">王<b>医生</b></doc><doc id=\"d2\" name=\"李\">李医生</doc>"));
            // An empty attribute name returns the first matching element's inner XML, markup
            // included. A missing attribute or a missing element gives null.
            Assert.Equal("王<b>医生</b>", parser.getElementData("/response/response_content/doc", ""));
            Assert.Equal("d1", parser.getElementData("/response/response_content/doc", "id"));
            Assert.Null(parser.getElementData("/response/response_content/doc", "missing"));
            Assert.Null(parser.getElementData("/response/response_content/none", ""));

            var docs = parser.getElementsData("/response/response_content");
            Assert.Equal(2, docs.Count);
            Assert.Equal("李", docs[1]["name"]);
            // Each child maps its attributes plus its text under the key VALUE, and a child with
            // its own VALUE attribute makes the whole call return null.
            Assert.Equal("李医生", docs[1]["VALUE"]);
            Assert.Null(new PersonalCfgParser(reply("OK", "", "<doc VALUE=\"x\">y</doc>")).getElementsData("/response/response_content"));
        }

        [Fact]
        public void ParserTreatsBadXmlAndMissingPartsAsErrors()
        {
            // Three bad inputs: XML that never closes, a reply without response_header, and a
            // notice lacking the exisit attribute. Each sets the same generic error text and
            // yields no data.
            foreach (string xml in new[] { "<response><unclosed>", "<response><type>OK</type></response>",
                reply("OK", "<notice>无属性</notice>", "") })
            {
                PersonalCfgParser parser = new PersonalCfgParser(xml);
                Assert.True(parser.haserror);
                Assert.Equal("数据返回错误，请稍后重试...", parser.desc);
                Assert.Null(parser.getElementData("/response", ""));
            }
        }
    }
}
