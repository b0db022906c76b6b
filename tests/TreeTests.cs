using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Common;
using Xunit;

namespace Tests
{
    public class TreeTests
    {
        // A(1) > a1(11) > a1x(111), A > a2(12); B(2) > b1(21) > b1x(211), B > b2(22)
        static List<DataNode> MakeList()
        {
            return new List<DataNode>
            {
                new DataNode(12, 1, 2, "a2", "t"),
                new DataNode(2, 0, 2, "B", "t"),
                new DataNode(111, 11, 1, "a1x", "t"),
                new DataNode(22, 2, 2, "b2", "t"),
                new DataNode(1, 0, 1, "A", "t"),
                new DataNode(21, 2, 1, "b1", "t"),
                new DataNode(11, 1, 1, "a1", "t"),
                new DataNode(211, 21, 1, "b1x", "t"),
            };
        }

        /// <summary>
        /// 树的形状，如 "1(11(111),12)"
        /// </summary>
        static string Shape(TreeNode node)
        {
            DataTreeNode n = (DataTreeNode)node;
            if (n.Nodes.Count == 0) return n.Data.NodeID.ToString();
            return n.Data.NodeID + "(" + string.Join(",", n.Nodes.Cast<TreeNode>().Select(Shape)) + ")";
        }

        static DataTreeNode Find(DataTreeNode[] nodes, int id)
        {
            return nodes.Select(n => TreeViewOperate.GetDataTreeNode(n, new DataNode(id, 0, 0, "", "t"))).First(n => n != null);
        }

        [Fact]
        public void GetTreeNodesWithCheckedListChecksExactlyThose()
        {
            List<DataNode> list = MakeList();
            List<DataNode> checkedList = new List<DataNode> { new DataNode(2, 0, 0, "other", "t"), new DataNode(111, 0, 0, "other", "t") };
            DataTreeNode[] nodes = TreeViewOperate.GetTreeNodes(list, checkedList, true);

            Assert.Equal(TreeViewOperate.GetTreeNodes(list, true).Select(Shape), nodes.Select(Shape));
            Assert.Equal(new[] { 111, 2 }, TreeViewOperate.GetCheckedList(nodes, true).Select(d => d.NodeID));
            Assert.Equal(6, TreeViewOperate.GetCheckedList(nodes, false).Count);
            Assert.Null(TreeViewOperate.GetTreeNodes(new List<DataNode>(), checkedList, true));
            Assert.Empty(TreeViewOperate.GetCheckedList(TreeViewOperate.GetTreeNodes(list, null, true), true));
        }

        [Fact]
        public void UncheckClearsAncestorsAndDescendantsOnly()
        {
            DataTreeNode[] nodes = TreeViewOperate.GetTreeNodes(MakeList(), true);
            TreeViewOperate.SetTreeNodeChecked(nodes[1], true);
            TreeViewOperate.SetTreeNodeChecked(Find(nodes, 211), false);
            Assert.Equal(new[] { 22 }, TreeViewOperate.GetCheckedList(nodes[1], true).Select(d => d.NodeID));

            TreeViewOperate.SetTreeNodeChecked(nodes[1], true);
            TreeViewOperate.SetTreeNodeChecked(Find(nodes, 21), false);
            Assert.Equal(new[] { 22 }, TreeViewOperate.GetCheckedList(nodes[1], true).Select(d => d.NodeID));
        }
    }
}
