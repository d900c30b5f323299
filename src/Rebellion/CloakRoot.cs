/*
 * Anchors an ordered list of cloak nodes and updates them once per frame. Init links node 0 to
 * this root and each later node to the one before it. Each LateUpdate first restores every node's
 * last pose, then steps the nodes in list order, so a node always follows a parent that has
 * already moved this frame.
 */
namespace Rebellion
{
    using UnityEngine;
    using System.Collections.Generic;

    public class CloakRoot : ACloakNode
    {
        public delegate void CloakNodeVisitor(CloakNode node);

        [SerializeField]
        private List<CloakNode> _nodes;

        public override Vector3 Position()
        {
            return transform.position;
        }

        public override void RotateStep(float deltaTime)
        {
            foreach (var n in _nodes)
            {
                n.RotateStep(deltaTime);
            }
        }
        
        /// <summary>
        /// Running in LateUpdate means the root's own position reflects this frame's movement
        /// before the chain follows it.
        /// </summary>
        void LateUpdate()
        {
            WillRotate();
            float deltaTime = Time.deltaTime;
            RotateStep(deltaTime); 
        }

        /// <summary>
        /// Must run before the first LateUpdate; until then nodes have no parent and their
        /// RotateStep returns at once. An unassigned or empty list is left untouched.
        /// </summary>
        public void Init()
        {
            if (_nodes == null || _nodes.Count == 0)
                return;
            _nodes[0].Parent = this;
            _nodes[0].Init();

            // Parent links follow list order, so the inspector order of _nodes defines the chain
            // from root to tip.
            for (int i = 1; i < _nodes.Count; i++)
            {
                _nodes[i].Parent = _nodes[i - 1];
                _nodes[i].Init();
            }
        }

        private TrashManRecycleBin _recycleBin;
        public void SetGround(float ground)
        {
            foreach (var n in _nodes)
            {
                n.Ground = ground;
            }
        }

        public void TraverseNode(CloakNodeVisitor visitor)
        {
            foreach (var n in _nodes)
            {
                visitor(n);
            }
        }

        public override void WillRotate()
        {
            foreach (var n in _nodes)
            {
                n.WillRotate();
            }
        }
    }
}
