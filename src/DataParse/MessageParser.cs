/*
 * Turns each child of /response/response_content into a dictionary of its attributes, body,
 * extendednode children and timestamp, then sorts the list by numeric timestamp, oldest first. It
 * relies on the base constructor having loaded the response. It returns null when that load failed
 * or when any step throws.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DorraBex.DataParse
{
    public class MessageParser : DataPaser
    {
        /// <summary>
        /// No extra checks are made here, so the header alone decides haserror.
        /// </summary>
        protected override void validate2()
        {

        }

        public List<Dictionary<String, String>> getMsgsData()
        {
            if (haserror)
            {
                return null;
            }
            try
            {

                String xPath = "/response/response_content";
                XmlElement root = null;
                root = xmlDoc.DocumentElement;
                XmlNode node = root.SelectSingleNode(xPath);
                List<Dictionary<String, String>> dataList = new List<Dictionary<String, String>>();
                if (node.HasChildNodes)
                {
                    for (XmlNode child = node.FirstChild; !Object.ReferenceEquals(child, null); child = child.NextSibling)
                    {
                        Dictionary<String, String> data = new Dictionary<String, String>();
                        foreach (XmlAttribute attr in child.Attributes)
                        {
                            data.Add(attr.Name, attr.Value);
                        }

                        foreach (XmlNode item in child.ChildNodes)
                        {
                            if (item.Name.Equals("body"))
                            {
                                // A second body element, or a body attribute on the message, makes
                                // Add throw, so the whole call returns null.
                                data.Add("body", item.InnerXml);
                            }
                            else if (item.Name.Equals("extendednode"))
                            {
                                foreach (XmlNode exNode in item)
                                {
                                    // Children of extendednode are flattened into the same
                                    // dictionary by element name, and a name already present
                                    // throws.
                                    data.Add(exNode.Name, exNode.InnerXml);
                                }
                            }
                            else if (item.Name.Equals("timestamp"))
                            {
                                // The element overrides any timestamp attribute, and a later
                                // timestamp element overrides an earlier one.
                                if (!data.ContainsKey("timestamp"))
                                {
                                    data.Add("timestamp", item.InnerXml);
                                }
                                else
                                {
                                    data["timestamp"] = item.InnerXml;
                                }
                            }
                        }
                        dataList.Add(data);

                    }
                }

                // Compares parsed Int64 values, so a timestamp of 9 sorts before 10, unlike a
                // string sort.
                dataList.Sort(delegate(Dictionary<String, String> left, Dictionary<String, String> right)
                {
                    try
                    {
                        // A missing or non-numeric timestamp makes Parse throw, and the catch then
                        // reports the pair as equal, so such entries have no defined position.
                        // List.Sort is also unstable, so equal timestamps may not keep document
                        // order.
                        Int64 left_times = Int64.Parse(left["timestamp"]);
                        Int64 right_times = Int64.Parse(right["timestamp"]);
                        if (left_times > right_times)
                        {
                            return 1;
                        }
                        else if (left_times == right_times)
                        {
                            return 0;
                        }
                        else
                        {
                            return -1;
                        }

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        return 0;
                    }
                });
                return dataList;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// All parsing happens in the base constructor, so getMsgsData can be called right after
        /// construction.
        /// </summary>
        public MessageParser(String xml)
            : base(xml)
        {

        }
    }
}
