/*
 * Binds the shared boolean-to-value converter to Visibility results and adds no behaviour.
 */
using System.Windows;

namespace ERODS.Converters
{
    public class BoolToVisibilityConverter : BoolToValueConverter<Visibility>
    {
        public BoolToVisibilityConverter()
        {
        }
    }
}
