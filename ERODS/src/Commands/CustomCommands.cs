/*
 * Declares the application's routed UI commands as shared static instances that XAML and code can
 * reference. Each command's name and display text are the same string, and its owner type is
 * CustomCommands. A RoutedUICommand holds no behaviour of its own. Executing one routes up the
 * element tree to whatever CommandBinding handles it.
 */
namespace ERODS.Commands
{
    using System.Windows.Input;

    public static class CustomCommands
    {
        /// <summary>
        /// Exit is the only command given an input gesture, so Alt+F4 can raise it wherever a
        /// binding for Exit is in scope.
        /// </summary>
        public static readonly RoutedUICommand Exit = new RoutedUICommand
                (
                        "Exit",
                        "Exit",
                        typeof(CustomCommands),
                        new InputGestureCollection()
                        {
                        new KeyGesture(Key.F4, ModifierKeys.Alt)
                        }
                );

        /// <summary>
        /// The field is named SetSelectedEvent, but its name and text are "SetSelectedItem", and
        /// that string is what a bound menu item or button would display.
        /// </summary>
        public static readonly RoutedUICommand SetSelectedEvent = new RoutedUICommand("SetSelectedItem", "SetSelectedItem", typeof(CustomCommands));
        /// <summary>
        /// These commands have no gestures, so they fire only from elements that name them as their
        /// Command or from code that calls Execute.
        /// </summary>
        public static readonly RoutedUICommand Poll = new RoutedUICommand("Poll", "Poll", typeof(CustomCommands));
        public static readonly RoutedUICommand Search = new RoutedUICommand("Search", "Search", typeof(CustomCommands));
        public static readonly RoutedUICommand Login = new RoutedUICommand("Login", "Login", typeof(CustomCommands));
        public static readonly RoutedUICommand Logout = new RoutedUICommand("Logout", "Logout", typeof(CustomCommands));
        public static readonly RoutedUICommand UpdateSOCode = new RoutedUICommand("UpdateSOCode", "UpdateSOCode", typeof(CustomCommands));
        public static readonly RoutedUICommand LoadFromWebservice = new RoutedUICommand("LoadFromWebservice", "LoadFromWebservice", typeof(CustomCommands));
        public static readonly RoutedUICommand Preserve = new RoutedUICommand("Preserve", "Preserve", typeof(CustomCommands));
        public static readonly RoutedUICommand CheckForUpdate = new RoutedUICommand("CheckForUpdate", "CheckForUpdate", typeof(CustomCommands));
        public static readonly RoutedUICommand Update = new RoutedUICommand("Update", "Update", typeof(CustomCommands));
        public static readonly RoutedUICommand Debug = new RoutedUICommand("Debug", "Debug", typeof(CustomCommands));
        public static readonly RoutedUICommand SetupUSB = new RoutedUICommand("SetupUSB", "SetupUSB", typeof(CustomCommands));
        public static readonly RoutedUICommand SavePDF = new RoutedUICommand("SavePDF", "SavePDF", typeof(CustomCommands));
        public static readonly RoutedUICommand About = new RoutedUICommand("About", "About", typeof(CustomCommands));
        public static readonly RoutedUICommand ViewELDList = new RoutedUICommand("ViewELDList", "ViewELDList", typeof(CustomCommands));
    }
}
