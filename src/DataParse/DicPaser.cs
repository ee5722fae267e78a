/*
 * Reads dictionary groups and their items from reply XML into a DicList, building on the parsed
 * xmlDoc and haserror flag from DataPaser. validate2 adds no checks here.
 */
using System;
using System.Xml;
using DorraBex.DataModel;

namespace DorraBex.DataParse
{
    public class DicPaser:DataPaser
    {
        protected override void validate2()
        {
 
        }
        public DicPaser(string xml):base(xml)
        { 
            
        }
        /// <summary>
        /// Each child of the xPath node becomes a DicGroup built from its name and id attributes.
        /// Each grandchild becomes a DicItem built from title, id and its inner XML, which is kept
        /// as markup text. A missing node or attribute throws, which is caught and returns false,
        /// and any groups added before that point stay in lst. An xPath node with no children
        /// returns true and adds nothing.
        /// </summary>
        public bool getdicitems(string xPath, DicList lst)
        {
            if (haserror)
            {
                return false;
            }
            try
            {                
                XmlElement root = null;  //记录根节点 
                root = xmlDoc.DocumentElement;   //初始化根节点 
                //搜索指定的XmlNode 
                XmlNode nodeData = root.SelectSingleNode(xPath);
                if (!nodeData.HasChildNodes)
                {
                    return true;
                }
                foreach (XmlNode item in nodeData)
                {
                    string name = item.Attributes["name"].Value;
                    string id = item.Attributes["id"].Value;

                    DicGroup dg = new DicGroup(name,id);
                    if (!item.HasChildNodes)
                    {
                        lst.Add(dg);
                        continue;
                    }
                    foreach (XmlNode _node in item.ChildNodes)
                    {
                        string title = _node.Attributes["title"].Value;
                        string id_ = _node.Attributes["id"].Value;
                        string text = _node.InnerXml;
                        DicItem _tI = new DicItem();
                        _tI.id = id_;
                        _tI.title = title;
                        _tI.text = text;

                        dg.Add(_tI);
                    }
                    lst.Add(dg);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            return true;
        }
    }
}
