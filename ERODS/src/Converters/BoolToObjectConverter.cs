/*
 * Binds the shared boolean-to-value converter to plain object results and adds nothing else.
 */
namespace ERODS.Converters
{
    public class BoolToObjectConverter : BoolToValueConverter<object>
    {
        public BoolToObjectConverter() { }
    }
}
