/*
 * Picks a resource for an event by its EventType, looking it up by key in the application's
 * resources. Each of the five handled types has its own key. Any other type, a null value or a
 * value that is not an Event gives null. FindResource throws when a key is missing, so every key
 * must be defined in the application resources.
 */
using LANMEMEX.ELD.Models;
using System;
using System.Windows;
using System.Windows.Data;

namespace ERODS.Converters
{
    public class EventToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Event)
            {
                switch ((value as Event).EventType)
                {
                    case EventType.EnginePower:
                        return Application.Current.FindResource("engine");
                    case EventType.IntermediateLog:
                        return Application.Current.FindResource("intermediateLog");
                    case EventType.EventEffectingRecordOfDutyStatus:
                        return Application.Current.FindResource("pcYM");
                    case EventType.DutyStatusChange:
                        return Application.Current.FindResource("dutyStatusChange");
                    case EventType.LoginLogout:
                        return Application.Current.FindResource("loginLogout");
                    default:
                        return null;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// This is a one-way converter, and converting back is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
