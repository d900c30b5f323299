using System.Collections.Generic;

/// <summary>
/// 正向树结构，父节点含多个子节点
/// </summary>
public class TreeNode<T>
{
    /// <summary>
    /// 节点值
    /// </summary>
    private T _value;
    /// <summary>
    /// 父节点
    /// </summary>
    private readonly TreeNode<T> _parent;
    /// <summary>
    /// 该节点所在层次，根节点为0
    /// </summary>
    private readonly int _depth;
    /// <summary>
    /// 子节点列表
    /// </summary>
    private readonly List<TreeNode<T>> _children;
    /// <summary>
    /// 根节点创建
    /// </summary>
    /// <param name="value"></param>
    public TreeNode(T value)
    {
        // A node built this way is a root with depth 0.
        _value = value;
        _children = new List<TreeNode<T>>();
        _depth = 0;
    }

    /// <summary>
    /// 普通节点构造函数
    /// </summary>
    /// <param name="value">节点值</param>
    /// <param name="parent">父节点</param>
    public TreeNode(T value, TreeNode<T> parent)
        : this(value)
    {
        _parent = parent;
        // Depth is fixed at construction: a root child gets 1, its child 2.
        _depth = _parent!=null ? _parent.Depth+1 : 0;
    }

    /// <summary>
    /// 树的层次,根节点为0
    /// </summary>
    public int Depth
    {
        get { return _depth; }
    }

    /// <summary>
    /// 子节点数
    /// </summary>
    public int ChildCount
    {
        get { return _children.Count; }
    }

    /// <summary>
    /// 是否为根节点
    /// </summary>
    public bool IsRoot
    {
        get { return _parent == null; }
    }

    /// <summary>
    /// 是否为叶子节点
    /// </summary>
    public bool IsLeaf
    {
        get
        {
            return _children.Count == 0;
        }
    }

    /// <summary>
    /// 节点值
    /// </summary>
    public T Value
    {
        get { return _value; }
        set { _value = value; }
    }

    /// <summary>
    /// 父节点
    /// </summary>
    public TreeNode<T> Parent
    {
        get { return _parent; }
    }

    /// <summary>
    /// 直接访问某子节点,应先使用ChildCount访问子节点
    /// </summary>
    /// <param name="index"></param>
    public TreeNode<T> this[int index]
    {
        get
        {
            // An index outside 0 to ChildCount - 1 throws.
            return _children[index];
        }
    }

    /// <summary>
    /// 删除现有子节点数据
    /// </summary>
    public void ClearChildren()
    {
        // Cleared nodes still report this node as Parent and keep their depth.
        _children.Clear();
    }

    /// <summary>
    /// 为当前节点增加一个子节点
    /// </summary>
    /// <param name="value"></param>
    public TreeNode<T> AddChild(T value)
    {
        // The new child gets this node as parent and this depth plus one.
        var t = new TreeNode<T>(value, this);
        _children.Add(t);
        return t;
    }

    /// <summary>
    /// 检查对应节点值的子节点是否存在
    /// </summary>
    /// <param name="value"></param>
    public bool Contains(T value)
    {
        return Find(value) != null;
    }

    /// <summary>
    /// 查找对应值的子节点
    /// </summary>
    /// <param name="value"></param>
    public TreeNode<T> Find(T value)
    {
        for (int i = 0, count = ChildCount; i < count; i++)
        {
            var node = _children[i];
            // Only direct children are searched, and the first match is returned; a null child
            // value makes Equals throw.
            if (node.Value.Equals(value))
            {
                return node;
            }
        }
        return null;
    }


    /// <summary>
    /// 移除某个子节点
    /// </summary>
    /// <param name="childNode"></param>
    public bool RemoveChild(TreeNode<T> childNode)
    {
        // The removed node still reports this node as Parent and keeps its depth.
        return _children.Remove(childNode);
    }

    /// <summary>
    /// 遍历该节点及其子节点，回调返回false时不再访问其子节点
    /// </summary>
    /// <param name="callback">检查目标节点的方法</param>
    public void Traverse(ValuePredicate callback)
    {
        // Depth-first, this node before its children; returning false skips this subtree but
        // siblings are still visited.
        if (callback(_value))
        {
            // Count is read after this node's callback, so children it adds are visited, but ones
            // added later by descendants' callbacks are not.
            for (int i = 0, count = ChildCount; i < count; i++)
            {
                _children[i].Traverse(callback);
            }
        }
    }

    public void Traverse(NodePredicate callback)
    {
        // Same pruning as above; the callback gets the node, so it can check Depth or Parent.
        if (callback(this))
        {
            for (int i = 0, count = ChildCount; i < count; i++)
            {
                _children[i].Traverse(callback);
            }
        }
    }

    public delegate bool ValuePredicate(T value);

    public delegate bool NodePredicate(TreeNode<T> childNode);
}
