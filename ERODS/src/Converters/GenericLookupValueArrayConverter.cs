/*
 * Shows an array of lookup values as a comma-separated list of their short descriptions.
 */
using LANMEMEX.ELD.Models.Lookups;
using System;
using System.Linq;
using System.Windows.Data;

namespace ERODS.Converters
{
    public class GenericLookupValueArrayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var logValues = value as GenericLookupValue[];

            // Null, or any value that is not a GenericLookupValue array, shows as an empty string.
            if (logValues == null)
                return "";

            string retVal = string.Join(", ", logValues.Select(x => x.ShortDescription));
            // An empty array, or a single element with a blank description, gives "None"; two
            // values give e.g. "A, B".
            return string.IsNullOrWhiteSpace(retVal) ? "None" : retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
