/*
 * Maps a bound value to Visibility: a true value gives Visible and a false one gives Collapsed.
 * Only the forward direction is supported.
 */
using System;
using System.Windows;
using System.Globalization;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace pu_PrijsUpdater
{
    public class BooleanToVisibilityConverter : BaseValueConverter<BooleanToVisibilityConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ToBoolean follows Visual Basic conversion rules, so numbers and strings such as
            // "True" are accepted as well. IIf returns the chosen Visibility boxed as object.
            return Interaction.IIf(Conversions.ToBoolean(value), Visibility.Visible, Visibility.Collapsed);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
