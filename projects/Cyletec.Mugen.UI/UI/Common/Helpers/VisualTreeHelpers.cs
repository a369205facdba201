using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Cyletec.Mugen.UI.Common.Helpers {

    /// <summary>
    /// Helpers for traversing the visual tree
    /// </summary>
    public static class VisualTreeHelpers {
        /// <summary>
        /// Find the first ancestor of a dependency object of the provided type.
        /// </summary>
        /// <typeparam name="T">DepdencyObject type to search for</typeparam>
        /// <param name="Child">Dependency object to start from.</param>
        public static T FindAncestor<T>(DependencyObject Child)
            where T : DependencyObject {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(Child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            if (parentObject is T)
                return (parentObject as T);
            else
                return FindAncestor<T>(parentObject);
        }

        /// <summary>
        /// Returns the first descendent that matches the provided type by exploring the tree depth-first into the leftmost branch, backtracking only when the end of a branch is reached.
        /// </summary>
        /// <typeparam name="T">Type to search for.</typeparam>
        /// <param name="Root">Root object to start from.</param>
        public static T DepthFirstFindDescendantOfType<T>(DependencyObject Root)
            where T : DependencyObject {

            // A null root yields null rather than throwing, so callers can chain this on an
            // optional element.
            if (Root == null)
                return null;

            int ChildrenCount = VisualTreeHelper.GetChildrenCount(Root);
            for (int Index = 0; Index < ChildrenCount; Index++) {
                DependencyObject Descendant = VisualTreeHelper.GetChild(Root, Index);
                // A match returns at once without searching its own subtree, so the shallowest
                // match in the leftmost branch wins over any deeper match inside it.
                if (Descendant is T)
                    return (Descendant as T);

                // Only recurse when the child is not a match; a non-null result ends the whole
                // search, so later siblings are never visited.
                var Result = DepthFirstFindDescendantOfType<T>(Descendant);
                if (Result != null)
                    return Result;
            }

            return null;
        }

        /// <summary>
        /// Returns a list of descendants with matching type.
        /// </summary>
        /// <typeparam name="T">Type to search for.</typeparam>
        /// <param name="Root">Root object to start from.</param>
        public static IList<T> FindAllDesecendantsOfType<T>(DependencyObject Root)
            where T : DependencyObject {
            // Empty when the root is null or has no matching descendants; the root itself is never
            // included.
            var list = new List<T>();

            FindDesecendantsOfTypeHelper<T>(Root, list);

            return list;
        }

        /// <summary>
        /// Appends into the shared list so the whole traversal builds one result without allocating
        /// per level.
        /// </summary>
        private static void FindDesecendantsOfTypeHelper<T>(DependencyObject Root, List<T> DescendantList) where T : DependencyObject {
            if (Root == null)
                return;

            int ChildrenCount = VisualTreeHelper.GetChildrenCount(Root);
            for (int Index = 0; Index < ChildrenCount; Index++) {
                DependencyObject Descendant = VisualTreeHelper.GetChild(Root, Index);
                // Unlike the single-result search, a match is still descended into, so nested
                // matches are listed too, each parent before its descendants in tree order.
                if (Descendant is T)
                    DescendantList.Add(Descendant as T);
                FindDesecendantsOfTypeHelper<T>(Descendant, DescendantList);
            }
        }
    }
}
