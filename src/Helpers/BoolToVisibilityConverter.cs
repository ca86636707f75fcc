/*
 * Maps true to Visible and anything else, including null or non-bool values, to Collapsed;
 * converting back gives true only for Visible.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MpcHcVideoEditor.Helpers;

public class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is true ? Visibility.Visible : Visibility.Collapsed;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is Visibility.Visible;
}
