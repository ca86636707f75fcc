/*
 * Marks a button that acts on what is selected in its window (its window enables it only while
 * something is selected), so a style can tell such buttons apart. The mark is an attached
 * property; setting it changes nothing else on the button.
 */
using System.Windows;

namespace MpcHcVideoEditor.Helpers;

public static class SelectionButton
{
    public static readonly DependencyProperty FollowsSelectionProperty =
        DependencyProperty.RegisterAttached("FollowsSelection", typeof(bool), typeof(SelectionButton));

    public static void SetFollowsSelection(DependencyObject element, bool value)
        => element.SetValue(FollowsSelectionProperty, value);
}
