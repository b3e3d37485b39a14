/*
 * Binds the shared boolean-to-value converter to string results and adds no behaviour.
 */
using System.Windows;


namespace ERODS.Converters
{
    public class BoolToStringConverter : BoolToValueConverter<string>
    {
        public BoolToStringConverter() { }
    }
}
