/*
 * Two scene contracts. One is for depth-sorted objects with a node, a transform and an alpha flag
 * set through Set. The other is for entities with a node, an alive flag, a transform, a details
 * string and a unique id.
 */
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public interface IDepthSortable
    {
        Node CurrentNode { get; }
        bool alphad { get; set; }
        Transform transform { get; }
        void Set(bool alphad);
    }

    public interface IEntity : Tools.GUI.ILockableUpdateable
    {
        Node CurrentNode { get; }
        void SetNode(Node node);
        bool Alive { get; }
        Transform transform { get; }
        string Details();
        string UniqueId { get; }
    }
}
