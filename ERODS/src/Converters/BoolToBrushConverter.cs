/*
 * Binds the shared boolean-to-value converter to Brush results and adds no behaviour.
 */
using System.Windows;
using System.Windows.Media;

namespace ERODS.Converters
{
    public class BoolToBrushConverter : BoolToValueConverter<Brush>
    {
        public BoolToBrushConverter()
        {
        }
    }
}
