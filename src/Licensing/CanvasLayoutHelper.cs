using System.Windows;
using System.Windows.Controls;

// A helper class that contains some performance methods for element placement on Panels
internal class CanvasLayoutHelper
{
    // A fast way to find Canvas.Left and Canvas.Top attached properties.
    // This method retunrs true if Canvas.Left or Canvas.Top are set.
    // Otherwise false is returned and Canvas.Left and Canvas.Top are returned as 0
    public static bool TryGetCanvasPosition(FrameworkElement element, out double left, out double top)
    {
        if (element == null)
        {
            left = top = 0;
            return false;
        }


        left = Canvas.GetLeft(element);
        top  = Canvas.GetTop(element); 

        if (double.IsNaN(left))
            left = 0;

        if (double.IsNaN(top))
            top = 0;


        return left != 0 || top != 0;
    }

    // A fast way to find Canvas.Left and Canvas.Top attached properties.
    // Returns true if any of positions is not 0
    public static bool HasCanvasPosition(FrameworkElement element)
    {
        if (element == null)
            return false;


        var left = Canvas.GetLeft(element);
        var top = Canvas.GetTop(element);

        if (double.IsNaN(left))
            left = 0;

        if (double.IsNaN(top))
            top = 0;


        return left != 0 || top != 0;
    }


    // A fast way to find Canvas.Left and Canvas.Top attached properties.
    // The sourceElement Canvas.Left and Canvas.Top positions are copied to theCanvasElement
    public static void CopyCanvasPosition(FrameworkElement sourceElement, FrameworkElement theCanvasElement)
    {
        double left, top;

        if(TryGetCanvasPosition(sourceElement, out left, out top))
        {
            Canvas.SetLeft(theCanvasElement, left);
            Canvas.SetTop(theCanvasElement, top);
        }
    }

    // Recursive method that returns the count of the panel's children plus the count of all children of nested panels
    public static int CountDescendants(Panel panel)
    {
        int childrenCount = panel.Children.Count;

        foreach (var child in panel.Children)
        {
            var childAsPanel = child as Panel;
            if (childAsPanel != null)
                childrenCount += CountDescendants(childAsPanel);
        }

        return childrenCount;
    }
}
