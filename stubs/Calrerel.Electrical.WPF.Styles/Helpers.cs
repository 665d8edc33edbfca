// Stand-in for the maker's Calrerel.Electrical.WPF.Styles assembly (not available); written from its callers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace Calrerel.Electrical.WPF.Styles.Helpers
{
    public static class ExceptionHandler
    {
        /// <summary>Writes the exception to the debug output, and shows it when a debugger is attached.</summary>
        public static void ShowMessageInDebug(Exception exception)
        {
            Debug.WriteLine(exception);
            if (Debugger.IsAttached)
                MessageBox.Show(exception.ToString());
        }
    }

    public static class VisualTreeExtensions
    {
        /// <summary>The first descendant of type T in the visual tree (depth first), or null.</summary>
        public static T GetChildOfType<T>(this DependencyObject parent) where T : DependencyObject
        {
            foreach (T child in parent.GetChildrenOfType<T>())
                return child;
            return null;
        }

        /// <summary>Every descendant of type T in the visual tree, depth first.</summary>
        public static IEnumerable<T> GetChildrenOfType<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match)
                    yield return match;
                foreach (T descendant in child.GetChildrenOfType<T>())
                    yield return descendant;
            }
        }
    }
}
