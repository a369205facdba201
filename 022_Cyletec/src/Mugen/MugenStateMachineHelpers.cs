using System;
using System.Windows;
using System.Windows.Controls;

namespace Cyletec.Mugen
{
    public static class MugenStateMachineHelpers
    {
        /// <summary>
        /// Shorthand method to find out if a node or its ancestors are of a certain type.
        /// </summary>
        /// <param name="TheNode"></param>
        /// <param name="NodeType"></param>
        /// <returns></returns>
        public static bool IsNodeTypeInAncestry(IMugenStateMachineNode TheNode, Type NodeType)
        {
            if (FindFirstAncestorOfType(TheNode, NodeType) == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the ancestor node of the provided starting node, recursively, or null if
        /// the ancestor node couldn't be found.
        /// </summary>
        public static IMugenStateMachineNode FindFirstAncestorOfType(IMugenStateMachineNode StartingNode, Type NodeType)
        {
            IMugenStateMachineNode current = StartingNode;
            // The search includes the starting node itself and ends at a null parent; a null start
            // returns null.
            while (current != null)
            {
                // An exact type match only: a node of a derived type does not match its base type.
                if (current.GetType() == NodeType)
                {
                    return current;
                }
                current = current.ParentNode;
            }
            return null;
        }

        /// <summary>
        /// Returns true if the node and supplied nodetype are the same type or false otherwise.
        /// </summary>
        public static bool IsNodeTypeEqual(IMugenStateMachineNode TheNode, Type NodeType)
        {
            if (TheNode == null) return false;
            return TheNode.GetType() == NodeType;
        }

        public static bool IsNodeTypeEqual(IMugenStateMachineNode Node1, IMugenStateMachineNode Node2)
        {
            if (Node1 == null || Node2 == null) return false;
            return Node1.GetType() == Node2.GetType();
        }
    }
}
