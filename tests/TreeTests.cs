/*
 * Tests TreeViewOperate, which builds DataTreeNode trees from flat DataNode lists, reads lists
 * back, finds nodes by id and type, changes check state and assigns context menus. MakeList
 * returns two three-level trees in mixed order. Shape turns a tree into a nested id string, so
 * structure and sibling order can be compared as text. In these tests the third DataNode argument
 * orders siblings, and the boolean flag of GetTreeNodes sets ascending or descending order.
 */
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
            // Recurses into the children in their current order, e.g. "1(11(111),12)".
            return n.Data.NodeID + "(" + string.Join(",", n.Nodes.Cast<TreeNode>().Select(Shape)) + ")";
        }

        static DataTreeNode Find(DataTreeNode[] nodes, int id)
        {
            // Searches each root in turn and returns the first match; First throws if no root
            // contains the id.
            return nodes.Select(n => TreeViewOperate.GetDataTreeNode(n, new DataNode(id, 0, 0, "", "t"))).First(n => n != null);
        }

        [Fact]
        public void GetTreeNodesWithCheckedListChecksExactlyThose()
        {
            List<DataNode> list = MakeList();
            // Checked items match by id and type, not text: "other" still checks nodes 2 and 111.
            List<DataNode> checkedList = new List<DataNode> { new DataNode(2, 0, 0, "other", "t"), new DataNode(111, 0, 0, "other", "t") };
            DataTreeNode[] nodes = TreeViewOperate.GetTreeNodes(list, checkedList, true);

            Assert.Equal(TreeViewOperate.GetTreeNodes(list, true).Select(Shape), nodes.Select(Shape));
            // The checked nodes come back in depth-first order, so 111 comes before 2.
            Assert.Equal(new[] { 111, 2 }, TreeViewOperate.GetCheckedList(nodes, true).Select(d => d.NodeID));
            // With false the unchecked nodes are returned: 8 minus 2 gives 6.
            Assert.Equal(6, TreeViewOperate.GetCheckedList(nodes, false).Count);
            Assert.Null(TreeViewOperate.GetTreeNodes(new List<DataNode>(), checkedList, true));
            // A null checked list leaves every node unchecked.
            Assert.Empty(TreeViewOperate.GetCheckedList(TreeViewOperate.GetTreeNodes(list, null, true), true));
        }

        [Fact]
        public void UncheckClearsAncestorsAndDescendantsOnly()
        {
            DataTreeNode[] nodes = TreeViewOperate.GetTreeNodes(MakeList(), true);
            // Checking B checks its whole subtree.
            TreeViewOperate.SetTreeNodeChecked(nodes[1], true);
            // Unchecking 211 clears 211 and its ancestors 21 and B, so 22 is the only checked node
            // left.
            TreeViewOperate.SetTreeNodeChecked(Find(nodes, 211), false);
            Assert.Equal(new[] { 22 }, TreeViewOperate.GetCheckedList(nodes[1], true).Select(d => d.NodeID));

            TreeViewOperate.SetTreeNodeChecked(nodes[1], true);
            // Unchecking 21 clears its child 211 and its parent B, while its sibling 22 stays
            // checked.
            TreeViewOperate.SetTreeNodeChecked(Find(nodes, 21), false);
            Assert.Equal(new[] { 22 }, TreeViewOperate.GetCheckedList(nodes[1], true).Select(d => d.NodeID));
        }

        [Fact]
        public void GetTreeNodesBuildsRootsAndChildren()
        {
            List<DataNode> list = MakeList();
            // The parent of 9 is not in the list, so 9 appears in no tree.
            list.Add(new DataNode(9, 99, 1, "orphan", "t"));
            Assert.Equal(new[] { "1(11(111),12)", "2(21(211),22)" }, TreeViewOperate.GetTreeNodes(list, true).Select(Shape));
            // false reverses the sibling order at every level.
            Assert.Equal(new[] { "2(22,21(211))", "1(12,11(111))" }, TreeViewOperate.GetTreeNodes(list, false).Select(Shape));
            Assert.Equal("B", TreeViewOperate.GetTreeNodes(list, true)[1].Text);
            // A list with only orphans yields null rather than an empty array.
            Assert.Null(TreeViewOperate.GetTreeNodes(new List<DataNode> { new DataNode(9, 99, 1, "orphan", "t") }, true));
        }

        [Fact]
        public void ReadTreeBack()
        {
            List<DataNode> list = MakeList();
            DataTreeNode[] nodes = TreeViewOperate.GetTreeNodes(list, true);
            // GetList walks the tree depth-first, each parent before its children.
            Assert.Equal(new[] { 1, 11, 111, 12 }, TreeViewOperate.GetList(nodes[0]).Select(d => d.NodeID));
            Assert.Equal(new[] { 1, 11, 111, 12, 2, 21, 211, 22 }, TreeViewOperate.GetList(nodes).Select(d => d.NodeID));
            // The same DataNode instances come back; list[4] is A.
            Assert.Same(list[4], TreeViewOperate.GetList(nodes)[0]);

            TreeView view = new TreeView();
            view.Nodes.AddRange(nodes);
            // Checking from a list sets exactly 11 and 22, without checking children such as 111.
            TreeViewOperate.SetTreeNodeChecked(view.Nodes, new List<DataNode> { new DataNode(11, 0, 0, "", "t"), new DataNode(22, 0, 0, "", "t") }, true);
            Assert.Equal(new[] { 11 }, TreeViewOperate.GetCheckedList(nodes[0], true).Select(d => d.NodeID));
            Assert.Equal(new[] { 11, 22 }, TreeViewOperate.GetCheckedList(nodes, true).Select(d => d.NodeID));
            Assert.Equal(new[] { 11, 22 }, TreeViewOperate.GetCheckedList(view.Nodes, true).Select(d => d.NodeID));
            Assert.Equal(6, TreeViewOperate.GetCheckedList(view.Nodes, false).Count);

            Assert.Same(nodes[1].Nodes[0].Nodes[0], TreeViewOperate.GetDataTreeNode(nodes[1], new DataNode(211, 0, 0, "", "t")));
            // A different type does not match, and a search under the wrong root returns null.
            Assert.Null(TreeViewOperate.GetDataTreeNode(nodes[1], new DataNode(211, 0, 0, "", "other")));
            Assert.Null(TreeViewOperate.GetDataTreeNode(nodes[0], new DataNode(211, 0, 0, "", "t")));
            Assert.Same(nodes[1].Nodes[0].Nodes[0], TreeViewOperate.GetDataTreeNode(view.Nodes, new DataNode(211, 0, 0, "", "t")));

            // Parents come nearest first: 211 → 21, then 2.
            Assert.Equal(new[] { 21, 2 }, TreeViewOperate.GetParents(list, list[7]).Select(d => d.NodeID));
            Assert.Empty(TreeViewOperate.GetParents(list, list[4]));
            // Direct children come first, then deeper descendants: 12 and 11 before 111.
            Assert.Equal(new[] { 12, 11, 111 }, TreeViewOperate.GetChildren(list, list[4]).Select(d => d.NodeID));
            Assert.Empty(TreeViewOperate.GetChildren(list, list[7]));
        }

        [Fact]
        public void CheckDownwardsAndContextMenus()
        {
            DataTreeNode[] nodes = TreeViewOperate.GetTreeNodes(MakeList(), true);
            // Checking a1 also checks a1x but not its parent A.
            TreeViewOperate.SetTreeNodeChecked(nodes[0].Nodes[0], true);
            Assert.Equal(new[] { 11, 111 }, TreeViewOperate.GetCheckedList(nodes, true).Select(d => d.NodeID));
            TreeViewOperate.SetAllTreeNodeChecked(nodes[1], true);
            // B's subtree adds 4 checked nodes to 11 and 111.
            Assert.Equal(6, TreeViewOperate.GetCheckedList(nodes, true).Count);
            TreeViewOperate.SetAllTreeNodeChecked(nodes[1], false);
            Assert.Equal(new[] { 11, 111 }, TreeViewOperate.GetCheckedList(nodes, true).Select(d => d.NodeID));

            // 按数据设置只改变找到的那一个节点
            TreeViewOperate.SetTreeNodeChecked(nodes[0], new DataNode(111, 0, 0, "", "t"), false);
            // Setting by data on an empty collection does nothing and raises no error.
            TreeViewOperate.SetTreeNodeChecked(new TreeView().Nodes, new DataNode(1, 0, 0, "", "t"), true);
            TreeView view = new TreeView();
            view.Nodes.AddRange(nodes);
            TreeViewOperate.SetTreeNodeChecked(view.Nodes, new DataNode(2, 0, 0, "", "t"), true);
            // 111 was unchecked just before, and checking 2 by data leaves its children unchecked.
            Assert.Equal(new[] { 11, 2 }, TreeViewOperate.GetCheckedList(nodes, true).Select(d => d.NodeID));

            ContextMenuStrip menu = new ContextMenuStrip(), other = new ContextMenuStrip();
            // The first call gives every node the menu. The second call replaces it for B and all
            // nodes below B, leaving the A subtree unchanged.
            TreeViewOperate.SetTreeNodeContextMenu(nodes, menu);
            TreeViewOperate.SetTreeNodeContextMenu(nodes[1], other);
            Assert.Same(menu, nodes[0].Nodes[0].Nodes[0].ContextMenuStrip);
            Assert.Same(other, nodes[1].Nodes[0].Nodes[0].ContextMenuStrip);
            Assert.Same(other, nodes[1].ContextMenuStrip);
        }
    }
}
