/*
 * Static helpers that search the WPF visual tree through VisualTreeHelper. One walks up the
 * parents to the nearest ancestor of a type, one returns the first matching descendant in
 * depth-first order, and one collects every matching descendant. The collecting search passes a
 * single list through a recursive helper, which fills it in place.
 */
using System.Windows;
using System.Windows.Media;

namespace Cyletec.Mugen.ui.helpers
{
    static class VisualTreeHelpers
    {
        /// <summary>
        /// The search starts at the parent, so Child itself is never returned even if it is a T,
        /// and null comes back once the root is passed.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject Child) where T : DependencyObject {
            DependencyObject Parent = VisualTreeHelper.GetParent(Child);
            if (Parent == null) {
                return null;
            }

            if (Parent is T) {
                return Parent as T;
            } else {
                return FindAncestor<T>(Parent);
            }
        }

        /// <summary>
        /// Root itself is not tested, only its descendants, and a null root gives null.
        /// </summary>
        public static T DepthFirstFindDescendantOfType<T>(DependencyObject Root) where T : DependencyObject {
            if (Root == null) {
                return null;
            }

            var numOfChildren = VisualTreeHelper.GetChildrenCount(Root);
            for (int i = 0; i < numOfChildren; i++) {
                var child = VisualTreeHelper.GetChild(Root, i);
                // A child is checked before its own subtree, so with children A and B the order is
                // A, then A's descendants, then B.
                if (child is T) {
                    return child as T;
                }

                var result = DepthFirstFindDescendantOfType<T>(child);
                if (result != null) {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches come back in pre-order, and a null root or no matches gives an empty list.
        /// </summary>
        public static System.Collections.Generic.IList<T> FindAllDesecendantsOfType<T>(DependencyObject Root) where T : DependencyObject {
            var descendantList = new System.Collections.Generic.List<T>();
            FindDesecendantsOfTypeHelper<T>(Root, descendantList);
            return descendantList;
        }

        static void FindDesecendantsOfTypeHelper<T>(DependencyObject Root, System.Collections.Generic.List<T> DescendantList) where T : DependencyObject {
            if(Root == null) {
                return;
            }

            var numOfChildren = VisualTreeHelper.GetChildrenCount(Root);
            for(int i = 0; i < numOfChildren; i++) {
                var child = VisualTreeHelper.GetChild(Root, i);
                if(child is T) {
                    DescendantList.Add(child as T);
                }

                // The search continues below a match, so T elements nested inside other T elements
                // are collected too.
                FindDesecendantsOfTypeHelper(child, DescendantList);
            }
        }
    }
}
