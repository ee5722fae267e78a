/*
 * Loads an XML response string, reads the error type and notice from /response/response_header,
 * then runs a subclass check, and offers XPath helpers that read one value or a list of child
 * elements. All loading and checking happens in the constructor. Afterwards haserror and desc
 * report the outcome, and xmlDoc is null after any failure. validate2 runs only when the header
 * type is not ERROR.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;

namespace DorraBex.DataParse
{
    public abstract class DataPaser
    {
        protected string xmlText = "";
        protected XmlDocument xmlDoc;
        private string _desc = "数据返回错误，请稍后重试...";
        public string desc
        {
            set { _desc = value; }
            get { return _desc; }
        }
        /// <summary>
        /// Starts true so the parser counts as failed until the constructor finishes loading.
        /// </summary>
        private bool _haserror = true;
        public bool haserror
        {
            set { _haserror = value; }
            get { return _haserror; }
        }

        /// <summary>
        /// Runs from the base constructor, before the derived constructor body, and anything it
        /// throws marks the parse as failed.
        /// </summary>
        protected abstract void validate2();

        public DataPaser(string xml)
        {
            xmlText = xml;
            xmlDoc = new XmlDocument();
            // A null resolver keeps LoadXml from fetching external DTDs or entities.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(xml);
                haserror = false;
                basic_validate();
                if(!haserror)
                    validate2();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                xmlDoc = null;
                haserror = true;
                desc = "数据返回错误，请稍后重试...";
            }
        }

        private void basic_validate()
        {
            XmlElement root = null;
            root = xmlDoc.DocumentElement;
            XmlNodeList nodeList = root.SelectNodes("/response/response_header");

            // Item(0) is null when the header is missing, so this throws and the constructor's
            // catch marks the parse as failed.
            foreach (XmlNode node in nodeList.Item(0).ChildNodes)
            {
                if (node.Name.Equals("type"))
                {
                    if (node.InnerText.ToUpper().Equals("ERROR"))
                    {
                        haserror = true;
                    }
                    else
                    {
                        haserror = false;
                    }
                }
                else if (node.Name.Equals("notice"))
                {
                    // Only an exisit value of TRUE, in any letter case, keeps the notice text. Any
                    // other value empties desc, and a missing attribute throws.
                    if (node.Attributes["exisit"].Value.ToUpper().Equals("TRUE"))
                    {
                        desc = node.InnerText;
                    }
                    else
                    {
                        desc = "";
                    }
                }
            }
        }

        public string getXmlTxt()
        {
            return xmlText;
        }

        /// <summary>
        /// Unlike getElementsData, this skips the haserror check. A missing node or attribute, a
        /// null Attribute or a failed load all yield null.
        /// </summary>
        public String getElementData(String xPath, String Attribute)
        {

            XmlElement root;
            XmlNode node;
            try
            {
                root = null;
                root = xmlDoc.DocumentElement;
                node = root.SelectSingleNode(xPath);
                if (Attribute.Equals(""))
                {
                    return node.InnerXml;
                }
                else
                {
                    return node.Attributes[Attribute].Value;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Each child of the matched node becomes a dictionary of its attributes plus its inner XML
        /// under VALUE. A node with no children gives an empty list.
        /// </summary>
        public List<Dictionary<string, string>> getElementsData(String xPath)
        {
            if (haserror)
            {
                return null;
            }
            XmlElement root;
            XmlNode node;
            List<Dictionary<String, String>> dataList;
            XmlNode child;
            Dictionary<String, String> data;

            try
            {
                root = null;
                root = xmlDoc.DocumentElement;
                node = root.SelectSingleNode(xPath);
                dataList = new List<Dictionary<String, String>>();
                if (node.HasChildNodes)
                {
                    for (child = node.FirstChild; !Object.ReferenceEquals(child, null); child = child.NextSibling)
                    {
                        data = new Dictionary<String, String>();
                        // Text or comment children have null Attributes, so this throws and the
                        // call returns null. An attribute named VALUE does the same at the next
                        // Add.
                        foreach (XmlAttribute attr in child.Attributes)
                        {
                            data.Add(attr.Name, attr.Value);
                        }
                        data.Add("VALUE", child.InnerXml);
                        dataList.Add(data);
                    }
                }
                return dataList;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

    }
}
