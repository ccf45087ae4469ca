using System;
using System.Windows;
using System.Windows.Media;

namespace Ixviro.Helpers
{
    public static class UIChildFinder
    {
        public static DependencyObject FindChild(DependencyObject p_Parent, string p_ChildName, Type p_ChildType)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(p_Parent); i++)
            {
                DependencyObject l_Child = VisualTreeHelper.GetChild(p_Parent, i);
                if (p_ChildType.IsInstanceOfType(l_Child) && (l_Child as FrameworkElement)?.Name == p_ChildName)
                    return l_Child;
                DependencyObject l_Found = FindChild(l_Child, p_ChildName, p_ChildType);
                if (l_Found != null)
                    return l_Found;
            }
            return null;
        }
    }
}
