// Stand-in for System.Windows.Interactivity (DependencyObjectHelper): walks up the element tree.
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace System.Windows.Interactivity
{
    public static class DependencyObjectHelper
    {
        /// <summary>
        /// The object itself, then its parents up to the root: the visual parent where there is
        /// one, else the logical parent.
        /// </summary>
        public static IEnumerable<DependencyObject> GetSelfAndAncestors(this DependencyObject dependencyObject)
        {
            while (dependencyObject != null)
            {
                yield return dependencyObject;
                DependencyObject parent = null;
                if (dependencyObject is Visual || dependencyObject is Visual3D)
                    parent = VisualTreeHelper.GetParent(dependencyObject);
                if (parent == null)
                    parent = LogicalTreeHelper.GetParent(dependencyObject);
                dependencyObject = parent;
            }
        }
    }
}
