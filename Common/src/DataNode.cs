/*
 * Defines the data record that becomes one tree node: an ID, the ID of its parent, a display
 * order, a name and a type. A node with ParentNodeID 0 is treated as a root by TreeViewOperate,
 * ShowOrder decides the order of siblings when a tree is built sorted, and NodeID together with
 * Type is what tree searches match on. Fields are plain, so one instance can be shared by a list
 * and a tree node, and a change through either is seen by both.
 */
using System;
using System.Windows.Forms;

namespace Common
{
    /// <summary>
    /// Two nodes count as the same when NodeID and Type match, even if Name, ParentNodeID or
    /// ShowOrder differ, and they order by ShowOrder alone.
    /// </summary>
    public class DataNode : IComparable<DataNode>, IEquatable<DataNode>
    {
        /// <summary>
        /// 形成节点的数据固有属性
        /// 节点ID
        /// </summary>
        private int _nodeID;
        /// <summary>
        /// 父节点ID
        /// </summary>
        private int _parentNodeID;
        /// <summary>
        /// 显示序号
        /// </summary>
        private int _showOrder;
        /// <summary>
        /// 名称
        /// </summary>
        private string _name = "";
        /// <summary>
        /// 类型
        /// </summary>
        private string _type = "";
        public DataNode()
        {
        }

        /// <summary>
        /// Stores the arguments as given, with no checks, so name or type may end up null here even
        /// though the field defaults are empty strings.
        /// </summary>
        public DataNode(int nodeID, int parentNodeID, int showOrder, string name, string type)
        {
            this._nodeID = nodeID;
            this._parentNodeID = parentNodeID;
            this._showOrder = showOrder;
            this._name = name;
            this._type = type;
        }

        /// <summary>
        /// Copies the five values into a new instance; passing null leaves the defaults of 0, 0, 0,
        /// "" and "".
        /// </summary>
        public DataNode(DataNode node)
        {
            if (node != null)
            {
                this._nodeID = node.NodeID;
                this._parentNodeID = node.ParentNodeID;
                this._showOrder = node.ShowOrder;
                this._name = node.Name;
                this._type = node.Type;
            }
        }
        public int NodeID
        {
            get { return _nodeID; }
            set { _nodeID = value; }
        }
        public int ParentNodeID
        {
            get { return _parentNodeID; }
            set { _parentNodeID = value; }
        }
        public int ShowOrder
        {
            get { return _showOrder; }
            set { _showOrder = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Returns ShowOrder of this minus ShowOrder of other, so 3 against 5 gives -2 and this
        /// sorts first; a null other yields 1, which places nulls ahead of real nodes in List.Sort.
        /// </summary>
        public int CompareTo(DataNode other)
        {
            int flag = 0;
            try
            {
                if (other != null)
                {
                    flag = this.ShowOrder - other.ShowOrder;
                }
                else
                {
                    flag = 1;
                }
            }
            catch (Exception)
            {
            }
            return flag;
        }

        /// <summary>
        /// Matches on NodeID and Type only; strings compare by value, and null other gives false.
        /// EqualityComparer&lt;DataNode&gt;.Default, and with it List.Contains and IndexOf, uses
        /// this method.
        /// </summary>
        public bool Equals(DataNode other)
        {
            bool flag = false;
            try
            {
                if (other != null)
                {
                    if (other.NodeID == this.NodeID && other.Type == this.Type)//这里是关键
                    {
                        flag = true;
                    }
                    else
                    {
                        flag = false;
                    }
                }
            }
            catch (Exception)
            {
                flag = false;
            }
            return flag;
        }
    }
}
