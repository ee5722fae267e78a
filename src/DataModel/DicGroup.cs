/*
 * Holds a two-level dictionary of titled text entries sorted into named groups, kept in one shared
 * DicList obtained through getDicList. loadDic hands reply XML to DicPaser, which appends one
 * DicGroup per group node to this list, and records the outcome in has_error. Lookups scan groups,
 * then items, in list order and return the first id match or null. displaySearchResult filters
 * items by their text and rebuilds a TreeView with one node for each group that has a hit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using DorraBex.DataParse;
namespace DorraBex.DataModel
{
    public class DicItem
    {
        public string title
        {
            get;
            set;
        }
        public string id
        {
            get;
            set;
        }
        public string text
        {
            get;
            set;
        }
    }
    /// <summary>
    /// A group is itself the list of its items, so callers add, count and iterate items directly on
    /// it; name and id only describe the group.
    /// </summary>
    public class DicGroup : List<DicItem>
    {
        public string name
        {
            get;
            set;
        }
        public string id
        {
            get;
            set;
        }
        public DicGroup(string name,string id)
        {
            this.id = id;
            this.name = name;
        }
        /// <summary>
        /// Linear scan in insertion order: with duplicate ids the first item added wins, and no
        /// match gives null.
        /// </summary>
        public DicItem getDicItemById(string id)
        {
            foreach (DicItem item in this)
            {
                if (item.id.Equals(id))
                {
                    return item;
                }
            }
            return null;
        }
    }
    public class DicList : List<DicGroup>
    {
        /// <summary>
        /// Shared instance, created on the first getDicList call; every caller after that works on
        /// the same groups.
        /// </summary>
        private static DicList dict = null;
        public bool has_error
        {
            get;
            set;
        }
        public static DicList getDicList()
        {
            if (dict == null)
            {
                dict = new DicList();
            }
            return dict;
        }
        public DicGroup getGroupById(string id)
        {
            foreach (DicGroup dg in this)
            {
                if (dg.id.Equals(id))
                {
                    return dg;
                }
            }
            return null;
        }
        /// <summary>
        /// Groups are appended to any already held, so a second successful load adds its groups
        /// after the first set. has_error is true when the XML could not be parsed or reading the
        /// dictionary node threw, and the return value is always its negation.
        /// </summary>
        public bool loadDic(string xml)
        { 
            DicPaser paser=new DicPaser(xml);
            if (paser.haserror)
            {
                has_error = true;
                return false;
            }
            else
            {
                has_error = false;
                has_error = !paser.getdicitems("/response/response_content/diclist", this);
                return !has_error;
            }
        }
        /// <summary>
        /// Only the first group with a matching id is searched; if that group lacks the item the
        /// result is null, even when a later group with the same id has it.
        /// </summary>
        public DicItem getDicItem(string groupid,string itemid)
        {
            foreach (DicGroup dg in this)
            {
                if (dg.id.Equals(groupid))
                {
                    return dg.getDicItemById(itemid);
                }
            }
            return null;
        }
        /// <summary>
        /// Matching uses String.Contains, so it is case-sensitive, and an empty key matches every
        /// item and shows the whole dictionary.
        /// </summary>
        public void displaySearchResult(string key, TreeView view)
        {
            List<DicGroup> result_item = new List<DicGroup>();
            DicGroup _tmp;
            foreach (DicGroup item in this)
            {
                // The copies hold the same DicItem objects; only the group wrappers are new, so
                // the stored dictionary is not changed by a search.
                _tmp = new DicGroup(item.name, item.id);
                foreach (DicItem inner in item)
                {
                    if (inner.text.Contains(key))
                    {
                        _tmp.Add(inner);
                    }
                }
                result_item.Add(_tmp);
            }
            // The tree is cleared before it is filled, so a search with no hits leaves it empty.
            view.Nodes.Clear();
            TreeNode _ti,_item;
            foreach (DicGroup item in result_item)
            {
                if (item.Count > 0)
                {
                    // Group nodes are keyed by group id and item nodes by item id, and the full
                    // item text becomes the tooltip.
                    _ti = view.Nodes.Add(item.id, item.name);
                    _ti.BackColor = Color.FromArgb(242, 222, 172);
                    foreach (DicItem inner in item)
                    {
                        _item = _ti.Nodes.Add(inner.id, inner.title);
                        _item.BackColor = Color.White;
                        _item.ToolTipText = inner.text;
                    }
                }
            }
        }
    }
}
