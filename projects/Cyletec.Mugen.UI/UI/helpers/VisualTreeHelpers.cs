using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Cyletec.Mugen.ui.helpers
{
    /// <summary>
    /// Allows to iterate trough all the UI elements that conforms a ui structure.
    /// </summary>
    internal static class VisualTreeHelpers
    {
        /// <summary>
        /// Finds a parent of a given item on the visual tree.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the queried item.
        /// </typeparam>
        /// <param name="child">
        /// A direct or indirect child of the queried item.
        /// </param>
        /// <returns>
        /// The first parent item that matches the submitted type parameter.
        /// If not matching item can be found, a null reference is being returned.
        /// </returns>
        public static T FindAncestor<T>(DependencyObject Child)
            where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(Child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            // Returns the nearest match; the starting element itself is never tested.
            if (parent != null)
                return parent;
            else
                return FindAncestor<T>(parentObject);
        }

        /// <summary>
        /// Returns a descendant/child of a specific type (first one found).
        /// </summary>
        /// <typeparam name="T">The type of the queried item.</typeparam>
        /// <param name="Root">Element to evaluate.</param>
        /// <returns></returns>
        public static T DepthFirstFindDescendantOfType<T>(DependencyObject Root)
            where T : DependencyObject
        {
            if (Root == null) return null;

            // Only the visual tree is walked, so elements that are not yet loaded or templated are
            // not found.
            int cnt = VisualTreeHelper.GetChildrenCount(Root);
            for (int i = 0; i < cnt; i++)
            {
                DependencyObject currObj = VisualTreeHelper.GetChild(Root, i);
                // A match is returned before its children are searched, so an outer element wins
                // over a nested one.
                if (currObj is T) 
                    return (T)currObj;

                T TypedDescendant = DepthFirstFindDescendantOfType<T>(currObj);
                if (TypedDescendant != null) return TypedDescendant;
            }
            return null;
        }

        /// <summary>
        /// Returns a list with all the descendants that match given generic type.
        /// </summary>
        /// <typeparam name="T">The type to filter by.</typeparam>
        /// <param name="Root">Element to evaluate.</param>
        /// <returns></returns>
        public static IList<T> FindAllDesecendantsOfType<T>(DependencyObject Root)
            where T : DependencyObject
        {
            List<T> DescendantList = new List<T>();
            // A null root gives an empty list.
            FindDesecendantsOfTypeHelper<T>(Root, DescendantList);
            return DescendantList;
        }

        /// <summary>
        /// Recursively searchs for descendants that match given generic type.
        /// </summary>
        /// <typeparam name="T">The type to filter by.</typeparam>
        /// <param name="Root">Element to evaluate.</param>
        /// <param name="DescendantList">List to add the matched descendants to.</param>
        private static void FindDesecendantsOfTypeHelper<T>(DependencyObject Root, List<T> DescendantList)
            where T : DependencyObject
        {
            if (Root == null) return;
            int cnt = VisualTreeHelper.GetChildrenCount(Root);
            for (int i = 0; i < cnt; i++)
            {
                DependencyObject currObj = VisualTreeHelper.GetChild(Root, i);
                // Keeps descending after a match, so nested matches are returned too, parents
                // before their children.
                if (currObj is T) DescendantList.Add((T)currObj);
                FindDesecendantsOfTypeHelper<T>(currObj, DescendantList);
            }
        }
    }
}
