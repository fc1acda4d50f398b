/*
 * Closes the generic BoolToValueConverter over Brush and adds no members of its own.
 */
using System.Windows;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using ContactShare.Localization;


namespace ContactShare
{
    public class BoolToBrushConverter : BoolToValueConverter<System.Windows.Media.Brush>
    {
    }
}
