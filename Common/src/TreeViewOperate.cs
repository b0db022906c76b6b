/*
 * Turns a flat list of DataNode records into WinForms tree nodes and reads them back, linking
 * children to parents through ParentNodeID and treating ParentNodeID 0 as a root. GetTreeNodes
 * picks the roots, and GetTreeNode recursively gathers each node's children from the same list,
 * optionally ordered by ShowOrder. GetList and GetCheckedList walk a built tree depth-first,
 * parent before children, and the SetTreeNodeChecked family finds nodes through GetDataTreeNode,
 * which matches with DataNode.Equals. Every tree walk casts child nodes to DataTreeNode, so trees
 * must hold only nodes built here; otherwise the cast fails and most methods return null or do
 * nothing, because each swallows exceptions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Common
{
    /// <summary>
    /// Tree node that carries its DataNode; the label is taken from Name once, at construction, and
    /// later changes to Data or Name do not update Text.
    /// </summary>
    public class DataTreeNode : TreeNode
    {
        private DataNode _data;

        /// <summary>
        /// A null data throws NullReferenceException on reading Name, which GetTreeNode relies on
        /// to return null.
        /// </summary>
        public DataTreeNode(DataNode data)
        {
            _data = data;
            base.Text = _data.Name;
        }
        public DataNode Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }
    public static class TreeViewOperate
    {
        /// <summary>
        /// 获取指定节点下的所有子节点，作为一个树结点
        /// </summary>
        /// <param name="list"></param>
        /// <param name="node"></param>
        /// <param name="sorted"></param>
        /// <returns></returns>
        public static DataTreeNode GetTreeNode(List<DataNode> list, DataNode node, bool sorted)
        {
            DataTreeNode nd;
            try
            {
                nd = new DataTreeNode(node);
                // When sorted, the children are collected first so List.Sort can order them by
                // ShowOrder ascending; unsorted, they are added in list order.
                if (sorted)
                {
                    List<DataNode> nls = new List<DataNode>();
                    foreach (DataNode nod in list)
                    {
                        if (nod.ParentNodeID == node.NodeID)
                        {
                            nls.Add(nod);
                        }
                    }
                    nls.Sort();
                    foreach (DataNode n in nls)
                    {
                        nd.Nodes.Add(GetTreeNode(list, n, sorted));
                    }
                }
                else
                {
                    foreach (DataNode nod in list)
                    {
                        if (nod.ParentNodeID == node.NodeID)
                        {
                            nd.Nodes.Add(GetTreeNode(list, nod, sorted));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from this node or a deeper call turns the result into null, and
                // that null is then added as a child by the caller.
                nd = null;
            }
            return nd;
        }
        /// <summary>
        /// 根据所有列表中的信息形成树
        /// </summary>
        /// <param name="list"></param>
        /// <param name="sorted"></param>
        /// <returns></returns>
        public static DataTreeNode[] GetTreeNodes(List<DataNode> list, bool sorted)
        {
            DataTreeNode[] nodes;
            try
            {
                int count = 0;
                List<DataNode> nls = new List<DataNode>();
                foreach (DataNode n in list)
                {
                    if (n.ParentNodeID == 0)
                    {
                        nls.Add(n);
                        count++;
                    }
                }
                // count always equals nls.Count here, so the array holds exactly the roots found.
                if (count > 0)
                {
                    if (sorted)
                    {
                        nls.Sort();
                    }
                    nodes = new DataTreeNode[count];
                    for (int i = 0; i < count; i++)
                    {
                        nodes[i] = GetTreeNode(list, nls[i], sorted);
                    }
                }
                else
                {
                    nodes = null;
                }
            }
            catch (Exception)
            {
                nodes = null;
            }
            return nodes;
        }
        /// <summary>
        /// 获取指定已经选中的树结点
        /// </summary>
        /// <param name="list"></param>
        /// <param name="checkedList"></param>
        /// <param name="sorted"></param>
        /// <returns></returns>
        public static DataTreeNode[] GetTreeNodes(List<DataNode> list, List<DataNode> checkedList, bool sorted)
        {
            DataTreeNode[] nodes = null;
            try
            {
                nodes = GetTreeNodes(list, sorted);
                if (nodes != null && checkedList != null)
                {
                    //在每棵树中查找并选中指定的数据节点
                    foreach (DataTreeNode node in nodes)
                    {
                        foreach (DataNode data in checkedList)
                        {
                            SetTreeNodeChecked(node, data, true);
                        }
                    }
                }
            }
            catch (Exception)
            {
                nodes = null;
            }
            return nodes;
        }
        /// <summary>
        /// 将树结点中的所有数据
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static List<DataNode> GetList(DataTreeNode node)
        {
            try
            {
                List<DataNode> list = new List<DataNode>();
                if (node != null)
                {
                    list.Add(node.Data);
                    for (int i = 0; i < node.Nodes.Count; i++)
                    {
                        list.AddRange(GetList((DataTreeNode)node.Nodes[i]));
                    }
                }
                else
                {
                    list = null;
                }
                return list;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 获取树中所有的节点数据
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        public static List<DataNode> GetList(DataTreeNode[] nodes)
        {
            try
            {
                List<DataNode> list = new List<DataNode>();
                foreach (DataTreeNode node in nodes)
                {
                    list.AddRange(GetList(node));
                }
                return list;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 获取节点数据
        /// </summary>
        /// <param name="node"></param>
        /// <param name="isChecked"></param>
        /// <returns></returns>
        public static List<DataNode> GetCheckedList(DataTreeNode node, bool isChecked)
        {
            try
            {
                List<DataNode> list = new List<DataNode>();
                if (node != null)
                {
                    if (node.Checked == isChecked)
                    {
                        list.Add(node.Data);
                    }
                    for (int i = 0; i < node.Nodes.Count; i++)
                    {
                        list.AddRange(GetCheckedList((DataTreeNode)node.Nodes[i], isChecked));
                    }
                }
                else
                {
                    list = null;
                }
                return list;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 获取一个结点组数据
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="isChecked"></param>
        /// <returns></returns>
        public static List<DataNode> GetCheckedList(DataTreeNode[] nodes, bool isChecked)
        {
            try
            {
                List<DataNode> list = new List<DataNode>();
                if (nodes != null)
                {
                    foreach (DataTreeNode node in nodes)
                    {
                        list.AddRange(GetCheckedList(node, isChecked));
                    }
                }
                else
                {
                    list = null;
                }
                return list;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 获取节点数据
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="isChecked"></param>
        /// <returns></returns>
        public static List<DataNode> GetCheckedList(TreeNodeCollection nodes, bool isChecked)
        {
            List<DataNode> lst = null;
            try
            {
                lst = new List<DataNode>();
                if (nodes != null)
                {
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        DataTreeNode node = (DataTreeNode)nodes[i];
                        lst.AddRange(GetCheckedList(node, isChecked));
                    }
                }
            }
            catch (Exception)
            {
                lst = null;
            }
            return lst;
        }
        /// <summary>
        /// 设置指定节点的所有子节点的选中状态（操作取决于父节点的状态）
        /// </summary>
        /// <param name="node"></param>
        /// <param name="isChecked"></param>
        public static void SetTreeNodeChecked(TreeNode node, bool isChecked)
        {
            try
            {
                if (node != null)
                {
                    if (isChecked)
                    {
                        node.Checked = true;
                        for (int i = 0; i < node.Nodes.Count; i++)
                        {
                            SetTreeNodeChecked(node.Nodes[i], true);
                        }
                    }
                    else
                    {
                        // An uncheck clears every ancestor up to the root, walking up only, and
                        // every descendant, through SetAllTreeNodeChecked, which walks down only.
                        node.Checked = false;
                        TreeNode par = node.Parent;
                        while (par != null)
                        {
                            par.Checked = false;
                            par = par.Parent;
                        }
                        for (int i = 0; i < node.Nodes.Count; i++)
                        {
                            SetAllTreeNodeChecked(node.Nodes[i], false);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 设置指定对象的选中状态
        /// </summary>
        /// <param name="node"></param>
        /// <param name="data"></param>
        /// <param name="isChecked"></param>
        public static void SetTreeNodeChecked(DataTreeNode node, DataNode data, bool isChecked)
        {
            try
            {
                DataTreeNode n = GetDataTreeNode(node, data);
                if (n != null)
                {
                    n.Checked = isChecked;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 设置指定对象的选中状态
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="data"></param>
        /// <param name="isChecked"></param>
        public static void SetTreeNodeChecked(TreeNodeCollection nodes, DataNode data, bool isChecked)
        {
            try
            {
                DataTreeNode n = GetDataTreeNode(nodes, data);
                if (n != null)
                {
                    n.Checked = isChecked;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 设置指定数据对象的选中状态
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="dataList"></param>
        /// <param name="isChecked"></param>
        public static void SetTreeNodeChecked(TreeNodeCollection nodes, List<DataNode> dataList, bool isChecked)
        {
            try
            {
                if (dataList != null)
                {
                    for (int i = 0; i < dataList.Count; i++)
                    {
                        SetTreeNodeChecked(nodes, dataList[i], isChecked);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 将整个树杈中的下支设置为选中或者未选中
        /// </summary>
        /// <param name="node"></param>
        /// <param name="isChecked"></param>
        public static void SetAllTreeNodeChecked(TreeNode node, bool isChecked)
        {
            try
            {
                if (node != null)
                {
                    if (isChecked)
                    {
                        SetTreeNodeChecked(node, true);
                    }
                    else
                    {
                        node.Checked = false;
                        for (int i = 0; i < node.Nodes.Count; i++)
                        {
                            SetAllTreeNodeChecked(node.Nodes[i], false);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 根据指定的数据类型，从指树结点根据规查找指定的树结点
        /// </summary>
        /// <param name="node"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static DataTreeNode GetDataTreeNode(DataTreeNode node, DataNode data)
        {
            DataTreeNode lNode = null;
            try
            {
                if (node != null && data != null)
                {
                    // Equality here is DataNode.Equals, so two items with the same NodeID but
                    // different Type are told apart.
                    if (node.Data.Equals(data))//这里是关键
                    {
                        lNode = node;
                    }
                    else
                    {
                        //如果查找不到,那么查找所有子树
                        for (int i = 0; i < node.Nodes.Count; i++)
                        {
                            DataTreeNode n = (DataTreeNode)node.Nodes[i];
                            lNode = GetDataTreeNode(n, data);
                            if (lNode != null)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    lNode = null;
                }
            }
            catch (Exception)
            {
                lNode = null;
            }
            return lNode;
        }
        /// <summary>
        /// 根据指定的数据类型，从指树结果根据规则查找指定的树结点
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static DataTreeNode GetDataTreeNode(TreeNodeCollection nodes, DataNode data)
        {
            DataTreeNode foundNode = null;
            try
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    DataTreeNode tNode = (DataTreeNode)nodes[i];
                    foundNode = GetDataTreeNode(tNode, data);
                    if (foundNode != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                foundNode = null;
            }
            return foundNode;
        }
        /// <summary>
        /// 根据列表中的所有节点,获取指定节点的所有父节点的数据
        /// </summary>
        /// <param name="fullList"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static List<DataNode> GetParents(List<DataNode> fullList, DataNode data)
        {
            List<DataNode> list = null;
            try
            {
                if (fullList != null && data != null)
                {
                    list = new List<DataNode>();
                    //首先获取父节点
                    DataNode pNode = null;
                    for (int i = 0; i < fullList.Count; i++)
                    {
                        if (fullList[i].NodeID == data.ParentNodeID)
                        {
                            pNode = fullList[i];
                            list.Add(fullList[i]);
                            break;
                        }
                    }
                    //如果父节点不为空,再继续取出父节点的父节点
                    if (pNode != null)
                    {
                        list.AddRange(GetParents(fullList, pNode));
                    }
                }
            }
            catch (Exception)
            {
                list = null;
            }
            return list;
        }
        /// <summary>
        /// 根据列表中的所有节点,获取指定节点的所有子节点
        /// </summary>
        /// <param name="fullList"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static List<DataNode> GetChildren(List<DataNode> fullList, DataNode data)
        {
            List<DataNode> list = null;
            try
            {
                if (fullList != null && data != null)
                {
                    list = new List<DataNode>();
                    //首先获取子节点
                    for (int i = 0; i < fullList.Count; i++)
                    {
                        if (fullList[i].ParentNodeID == data.NodeID)
                        {
                            list.Add(fullList[i]);
                            //再继续取出子节点的子节点
                            list.AddRange(GetChildren(fullList, fullList[i]));
                        }
                    }
                }
            }
            catch (Exception)
            {
                list = null;
            }
            return list;
        }
        /// <summary>
        /// 设置结点的快捷菜单
        /// </summary>
        /// <param name="node"></param>
        /// <param name="menu"></param>
        public static void SetTreeNodeContextMenu(TreeNode node, ContextMenuStrip menu)
        {
            try
            {
                if (node != null)
                {
                    node.ContextMenuStrip = menu;
                    for (int i = 0; i < node.Nodes.Count; i++)
                    {
                        SetTreeNodeContextMenu(node.Nodes[i], menu);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 设置结点的快捷菜单
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="menu"></param>
        public static void SetTreeNodeContextMenu(TreeNode[] nodes, ContextMenuStrip menu)
        {
            try
            {
                if (nodes != null)
                {
                    for (int i = 0; i < nodes.Length; i++)
                    {
                        SetTreeNodeContextMenu(nodes[i], menu);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
