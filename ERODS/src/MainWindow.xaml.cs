/*
 * Main window of a desktop viewer for hours-of-service driver logs. The constructor builds the
 * local repositories, the theme and the reusable modal dialogs. Routed command handlers open,
 * save, print, export, preserve and search logs, and check for and download program updates. The
 * view model held in DataContext is the shared state: the loaded EROD, the login status and the
 * web service client, which every handler reads or replaces. Work that can block runs in Task.Run
 * and hands results back through Dispatcher.Invoke, and Utility.RunAndCatch's boolean result picks
 * the alert shown.
 */
using LANMEMEX.ELD.Data.Local;
using LANMEMEX.ELD.Infrastructure;
using LANMEMEX.ELD.Infrastructure.ServiceAccess;
using LANMEMEX.ELD.Models;
using LANMEMEX.ELD.Models.eRODS;
using LANMEMEX.ELD.Models.Interfaces;
using LANMEMEX.ELD.Models.Lookups;
using LANMEMEX.ELD.Models.Registration;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Taskbar;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.FormatProviders.Html;
using Telerik.Windows.Documents.FormatProviders.Pdf;
using Telerik.Windows.Documents.Layout;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.UI;
using ERODS.Controls;
using ERODS.Modals;
using ERODS.Util;
using ERODS.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Data.SqlClient;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;

namespace ERODS
{
    public partial class MainWindow : RadWindow
    {
        /// <summary>
        /// Local repositories created once in the constructor. OpenFromFilesystem passes them to
        /// file parsing and analysis, _val also supplies the search dialog's states, and _vend
        /// supplies the device list.
        /// </summary>
        private ILocationService _loc;
        private IVendorRepository _vend;
        private IValidationRepository _val;
        private IHOSRulesRepository _hos;
        /// <summary>
        /// Modal dialogs are built once in the constructor and reused for every ShowDialog. Their
        /// view models keep state between openings unless a handler resets it, as Poll does with
        /// Results.
        /// </summary>
        private Login login;
        private Poll poll;
        private Search search;
        private UpdateCode updateCode; 
        private About about;
        private ELDList eldList;
        /// <summary>
        /// Loaded from eRODS.crt in the working directory at startup. It is used only when Preserve
        /// saves a log locally for later transmission.
        /// </summary>
        private System.Security.Cryptography.X509Certificates.X509Certificate2 eRODSCert;

        /// <summary>
        /// Typed access to DataContext. The dialogs built in the constructor receive this same
        /// instance as Parent, so they and this window share one view model.
        /// </summary>
        private MainWindowViewModel VM
        {
            get { return (MainWindowViewModel)DataContext; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Order matters here. The theme is set before InitializeComponent so XAML-built controls
        /// pick it up. The dialogs come after it because their view models take VM, which reads the
        /// DataContext set up by then. The certificate constructor throws if eRODS.crt cannot be
        /// read, and that stops the window from being created.
        /// </summary>
        public MainWindow()
        {
            _val = new LocalValidationRepository();
            _vend = new LocalVendorRepository();
            _loc = new LocalLocationService();
            _hos = new LocalHOSRulesRepository();
            eRODSCert = new System.Security.Cryptography.X509Certificates.X509Certificate2("eRODS.crt");
            // Sets the AppDomain's DataDirectory to the roaming application data folder, so
            // connection strings using the |DataDirectory| placeholder resolve there.
            AppDomain.CurrentDomain.SetData("DataDirectory", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));

            // Background probe of the configured database that the constructor does not wait for.
            // Each failed Open is handed to RunAndCatch with the label shown, and the outcome is
            // kept only in the local success flag.
            Task.Run(() =>
            {
                int i = 0;
                bool success = false;
                // Up to five attempts, ending at the first Open that succeeds. For example, if two
                // opens throw and the third succeeds, i is 3 when success stops the loop. After
                // five failures the loop ends with success still false.
                while (!success && i < 5)
                {
                    i++;
                    Utility.RunAndCatch(() =>
                    {
                        using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["ELD_ConnectionString"].ConnectionString))
                        {
                            conn.Open();
                            conn.Close();
                            success = true;
                        }
                    }, "Testing DB connection");
                }
            });
            

            // Named fonts and colors come from application resources, and FindResource throws if a
            // key is missing.
            StyleManager.ApplicationTheme = new MaterialTheme();
            MaterialPalette.Palette.FontFamily = (System.Windows.Media.FontFamily)Application.Current.FindResource("SourceSansPro");

            MaterialPalette.Palette.AccentNormalColor = (Color)Application.Current.FindResource("ixvaroYellow");
            MaterialPalette.Palette.AccentHoverColor = (Color)Application.Current.FindResource("ixvaroYellow");
            MaterialPalette.Palette.AccentPressedColor = (Color)Application.Current.FindResource("ixvaroYellow");

            // The remaining palette slots use fixed ARGB hex values rather than resources.
            MaterialPalette.Palette.DividerColor = (Color)ColorConverter.ConvertFromString("#1F000000");
            MaterialPalette.Palette.IconColor = (Color)ColorConverter.ConvertFromString("#FF000000");
            MaterialPalette.Palette.MainColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
            MaterialPalette.Palette.MarkerColor = (Color)ColorConverter.ConvertFromString("#FF000000");
            MaterialPalette.Palette.ValidationColor = (Color)ColorConverter.ConvertFromString("#FFD50000");
            MaterialPalette.Palette.ComplementaryColor = (Color)ColorConverter.ConvertFromString("#FFE0E0E0");
            MaterialPalette.Palette.AlternativeColor = (Color)ColorConverter.ConvertFromString("#FFF5F5F5");

            MaterialPalette.Palette.MarkerInvertedColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
            MaterialPalette.Palette.PrimaryColor = (Color)ColorConverter.ConvertFromString("#FFFAFAFA");

            MaterialPalette.Palette.PrimaryNormalColor = (Color)Application.Current.FindResource("ixvaroBlue");
            MaterialPalette.Palette.PrimaryFocusColor = (Color)Application.Current.FindResource("ixvaroOffsetBlue");
            MaterialPalette.Palette.PrimaryHoverColor = (Color)Application.Current.FindResource("ixvaroOffsetBlue");
            MaterialPalette.Palette.PrimaryPressedColor = (Color)Application.Current.FindResource("ixvaroBlue");

            MaterialPalette.Palette.RippleColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
            MaterialPalette.Palette.ReadOnlyBackgroundColor = (Color)ColorConverter.ConvertFromString("#00FFFFFF");
            MaterialPalette.Palette.ReadOnlyBorderColor = (Color)ColorConverter.ConvertFromString("#FFABABAB");

            // Each dialog is owned by this window, so it stays above it while open.
            InitializeComponent();
            login = new Login()
            {
                Owner = this,
                DataContext = new LoginViewModel() { Parent = VM }
            };
            poll = new Poll()
            {
                Owner = this,
                DataContext = new PollResultsViewModel() { Parent = VM }
            };
            // The states list is copied with ToList once here, so the search dialog keeps that
            // snapshot for the life of the window.
            search = new Search()
            {
                Owner = this,
                DataContext = new SearchResultsViewModel() { Parent = VM, States = _val.GetStates().ToList() }
            };
            updateCode = new UpdateCode()
            {
                Owner = this,
                DataContext = new UpdateCodeViewModel() { Parent = VM }
            };
            about = new About();

            // Starts empty with the default title. ViewELDList replaces both before each showing.
            eldList = new ELDList()
            {
                Owner = this,
                DataContext = new ELDListViewModel()
                {
                    ELDs = new Device[] { },
                    Parent = VM,
                    Title = "Registered Electronic Logging Devices"
                }
            };
            // Forces TLS 1.2 for web requests made through ServicePointManager in this process. It
            // is set before any command handler can call the web service.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }
        /// <summary>
        /// When this RadWindow is hosted inside a WPF Window, that host is shown in the taskbar,
        /// titled with the header and given an explicit taskbar application id. The current size is
        /// then copied into the view model.
        /// </summary>
        private void RadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Parent is Window w)
            {
                w.ShowInTaskbar = true;
                w.Title = this.Header.ToString();
                TaskbarManager.Instance.SetApplicationIdForSpecificWindow(w, "eRODS");
            }
            VM.MaxHeight = ActualHeight;
            VM.MaxWidth = ActualWidth;
        }
        /// <summary>
        /// Keeps the view model's maximum size in step with the window after each resize or move
        /// ends.
        /// </summary>
        private void RadWindow_LayoutChangeEnded(object sender, EventArgs e)
        {
            VM.MaxHeight = ActualHeight;
            VM.MaxWidth = ActualWidth;
        }

        private void Menu_ForceRefresh_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            VM.ForceRefresh();
        }

        #region Commands
        /// <summary>
        /// Used by commands with no precondition.
        /// </summary>
        void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// Enabled when a log has loaded or a load ended in error.
        /// </summary>
        void IsERODOpen(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = VM.ERODLoaded || VM.ERODError;
        }
        /// <summary>
        /// Also requires the log to have come from the web service. Save downloads it again by
        /// VM.EROD.Id, which only such logs use.
        /// </summary>
        void IsWSERODOpen(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (VM.ERODLoaded || VM.ERODError) && VM.EROD.ELDSource == ELDSource.ERODs;
        }
        void IsLoggedIn(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = VM.UserLoggedIn;
        }
        void IsNotLoggedIn(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !VM.UserLoggedIn;
        }
        void Exit(object sender, ExecutedRoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
        void Close(object sender, ExecutedRoutedEventArgs e)
        {
            // Clearing EROD is the whole close action. The CanExecute checks above then read it as
            // no log open.
            VM.EROD = null;
        }
        void About(object sender, ExecutedRoutedEventArgs e)
        {
            // A fresh AboutViewModel is created on each opening, while the dialog itself is
            // reused.
            about.DataContext = new AboutViewModel();
            about.ShowDialog();
        }
        /// <summary>
        /// Suggests a drive for the user's folder pick, then copies ELDUSBTX.txt from the working
        /// directory into the chosen folder. If enumerating drives throws, d stays null and the
        /// dialog falls back to its restored directory.
        /// </summary>
        void SetupUSB(object sender, ExecutedRoutedEventArgs e)
        {
            DriveInfo d = null;
            try
            {
                // Takes the last removable or fixed drive other than C:\ in GetDrives order. For
                // example, with C:\ fixed, D:\ fixed and E:\ removable, E:\ is chosen. ToUpper
                // makes the C:\ comparison case-insensitive.
                d = DriveInfo.GetDrives()
                    .Where(x => x.Name.ToUpper() != "C:\\"
                    && (x.DriveType == DriveType.Removable || x.DriveType == DriveType.Fixed))
                    .LastOrDefault();
            }
            catch { }

            var folderDialog = new CommonOpenFileDialog()
            {
                IsFolderPicker = true,
                Multiselect = false
            };

            if (d == null)
            {
                folderDialog.RestoreDirectory = true;
            }
            else
            {
                folderDialog.DefaultDirectory = d.RootDirectory.FullName;
            }


            if (folderDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                bool r = Utility.RunAndCatch(() =>
                {
                    // Overwrite is true, so running setup again on the same drive succeeds.
                    File.Copy("ELDUSBTX.txt", Path.Combine(folderDialog.FileName, "ELDUSBTX.txt"), true);
                });
                if (r)
                {
                    RadWindow.Alert(Utility.WrapText("Setup complete. You can test this by checking for a file named “ELDUSBTX.txt” in your USB drive. "));
                }
                else
                {
                    RadWindow.Alert("Unable to setup USB drive");
                }

            }

        }
        /// <summary>
        /// Builds the printable document for the loaded log. It fills HTML templates, renders one
        /// chart per day to PNG in memory, and imports the HTML with Telerik's HtmlFormatProvider.
        /// Image URLs in that HTML are resolved to those PNG streams. It needs VM.EROD loaded with
        /// a Driver and, for each day, a FirstCMV, because these are dereferenced without null
        /// checks.
        /// </summary>
        RadDocument GetDocument()
        {
            // header.html and dailyHeader.html are string.Format patterns, so literal braces in
            // them must be doubled. A placeholder index beyond the supplied arguments throws
            // FormatException. style.css is appended as is, so its braces need no escaping.
            string rawHeader = File.ReadAllText("header.html");
            string rawDailyHeader = File.ReadAllText("dailyHeader.html");
            string rawStyle = File.ReadAllText("style.css");
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><style>").Append(rawStyle).Append("</style></head><body>");
            // Text read from the file is HTML-encoded, so it shows as written and adds no markup.
            html.Append(string.Format(rawHeader, WebUtility.HtmlEncode(VM.EROD.CarrierName), VM.EROD.DOTNumber, WebUtility.HtmlEncode(VM.EROD.Driver.FullName),
                WebUtility.HtmlEncode(VM.EROD.OutputFileComment), VM.EROD.DayStartTime.ToShortTimeOfDay(), WebUtility.HtmlEncode(VM.EROD.Driver.LicenseState + VM.EROD.Driver.LicenseNumber), WebUtility.HtmlEncode(VM.EROD.ELDProvider),
                VM.EROD.TimeZoneDescription, VM.EROD.ExemptDriverConfiguration, WebUtility.HtmlEncode(VM.EROD.ELDVendorId), VM.EROD.CurrentDateTime, WebUtility.HtmlEncode(VM.EROD.CurrentLocation?.ToString())));

            // Fixed render size for each day's chart. The same Size is also given to
            // ImageElement.Init when the images are imported.
            const int gridHeight = 320;
            const int gridWidth = 1400;
            var size = new Size(gridWidth, gridHeight);
            // A separate view model copy means stepping SelectedDayIndex through the days does not
            // move the day shown on screen. The display filters and checkboxes are copied so the
            // printout matches the screen.
            var vm = new MainWindowViewModel()
            {
                EROD = VM.EROD,
                PassengerChecked = VM.PassengerChecked,
                PropertyChecked = VM.PropertyChecked,
                DisplayDutyStatusChange = VM.DisplayDutyStatusChange,
                DisplayIntermediateLogs = VM.DisplayIntermediateLogs,
                DisplayLogins = VM.DisplayLogins,
                DisplayPCYM = VM.DisplayPCYM,
                DisplayEnginePower = VM.DisplayEnginePower
            };
            // One chart control is reused for every day. It is never added to the visual tree, so
            // it is measured and arranged by hand below.
            var grid = new Controls.HOS_Print()
            {
                DataContext = vm
            };
            // One PNG stream per day, indexed by day. The streams must stay readable until Import
            // finishes, because LoadImageFromUrl reads them then.
            var grids = new Stream[VM.EROD.Days.Length];
            for (var j = 0; j < VM.EROD.Days.Length; j++)
            {
                // Changing the index re-points SelectedDay and SelectedDate, which the daily
                // header and event rows below read.
                vm.SelectedDayIndex = j;
                //2. Create the RenderTargetBitmap with the size you want
                grid.Measure(size);
                grid.Arrange(new Rect(size));
                // Invoking an empty action at Loaded priority blocks until the dispatcher has run
                // queued work of higher priority, such as data binding and rendering. This way the
                // control shows the new day before it is captured.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() => { }));
                // At 96 DPI one device-independent unit is one pixel, so the bitmap matches the
                // laid-out size.
                var bitmap = new RenderTargetBitmap((int)grid.ActualWidth, (int)grid.ActualHeight, 96, 96, PixelFormats.Pbgra32);

                //3. Render the given grid to the bitmap.
                bitmap.Render(grid);

                //4. Save the bitmap data.
                var bitEncoder = new PngBitmapEncoder();
                bitEncoder.Frames.Add(BitmapFrame.Create(bitmap));
                var ms = new MemoryStream();
                bitEncoder.Save(ms);
                grids[j] = ms;
                // Argument {0} is the day index j. The image handler below converts each image URL
                // to an integer index into grids, so the template's image source must be that
                // index. Empty malfunction or diagnostic lists print "None"; otherwise their short
                // descriptions are comma-joined.
                html.Append(string.Format(rawDailyHeader, j, vm.SelectedDate,
                vm.SelectedDay.UnidentifiedDrivingTime,
                vm.SelectedDay.RecordsCertified.ToYesNo(),
                vm.SelectedDay.MalfunctionIndicators.Count() == 0 ? "None" : string.Join(",", vm.SelectedDay.MalfunctionIndicators.Select(x => x.ShortDescription)), vm.SelectedDay.DataDiagnosticIndicators.Count() == 0 ? "None" : string.Join(",", vm.SelectedDay.DataDiagnosticIndicators.Select(x => x.ShortDescription)),
                WebUtility.HtmlEncode(vm.SelectedDay.FirstCMV.CMV.PowerUnitNumber),
                WebUtility.HtmlEncode(vm.SelectedDay.FirstCMV.CMV.VIN?.ToString()),
                WebUtility.HtmlEncode(vm.SelectedDay.FirstCMV.ShippingDocument),
                vm.SelectedDay.FirstCMV.EngineHourRange,
                vm.SelectedDay.FirstCMV.OdometerRange,
                vm.SelectedDay.FirstCMV.MilesDriven
                ));
                // One table row per event. The date cell spans two rows when the event has
                // non-empty annotations, which leaves the following row for the annotation
                // paragraphs.
                foreach (var evnt in vm.SelectedDay.AllEventsForDay)
                {
                    // The TimeSpan format needs escaped colons. "#,###" groups thousands, so 12345
                    // prints as "12,345", but zero prints as an empty cell because # placeholders
                    // emit no digits for 0. Coordinates appear only for LocatableEvent, and the
                    // event cell uses the event's ToString.
                    html.Append($@"<tr>
                                    <td class='event-td' rowspan='{(evnt.HasNonEmptyAnnotations ? "2" : "1")}'>{evnt.DateTime.Date.ToString("MM/dd/yyyy")}</td>
                                    <td class='event-td'>{evnt.DateTime.TimeOfDay.ToString("hh\\:mm\\:ss")}</td>
                                    <td class='event-td'>{WebUtility.HtmlEncode(evnt.GetLocationDescription())}</td>
                                    <td class='event-td'>{(evnt is LocatableEvent loc ? loc.Location.Coordinates : "")}</td>
                                    <td class='event-td'>{string.Format("{0:#,###}", evnt.TotalVehicleMiles)}</td>                                   
                                    <td class='event-td'>{string.Format("{0:#,###}", evnt.TotalEngineHours)}</td>
                                    <td class='event-td'>{evnt}</td>
                                    <td class='event-td'>{evnt.RecordOrigin.ShortDescription}</td>
                                </tr>");
                    if (evnt.HasNonEmptyAnnotations)
                    {
                        html.Append("<tr><td class='event-td' colspan='6'>");
                        // Only annotations with non-whitespace text are written, each as its own
                        // HTML-encoded paragraph.
                        foreach (EventAnnotation r in evnt.Annotations.Where(x => !string.IsNullOrWhiteSpace(x.CommentOrAnnotation)))
                        {
                            html.Append("<p>").Append(WebUtility.HtmlEncode(r.CommentOrAnnotation)).Append("</p>");
                        }
                        html.Append("</td></tr>");
                    }
                }
                // Closes the table body and table that each day's section opens before its event
                // rows, then adds a rule between days.
                html.Append("</tbody></table><hr/>");
            }
            html.Append("</body></html>");
            var htmlFormatProvider = new HtmlFormatProvider();
            // Handled stops the provider from loading the URL itself. Each image is scaled to
            // width 950 with the same aspect ratio, so its height is 320 × 950 / 1400 ≈ 217.1.
            htmlFormatProvider.ImportSettings.LoadImageFromUrl += (object sender, LoadImageEventArgs e) =>
            {
                e.Handled = true;
                e.ImageElement.Init(grids[Convert.ToInt32(e.Url)], size, "png");
                e.ImageElement.Width = gridWidth - 450;
                e.ImageElement.Height = size.Height * ((gridWidth - 450) / size.Width);
            };
            RadDocument document = htmlFormatProvider.Import(html.ToString());
            // Page layout is applied to the first section only.
            document.Sections.First().PageOrientation = PageOrientation.Landscape;
            document.Sections.First().PageMargin = new Padding(50);
            return document;
        }
        /// <summary>
        /// Prints through the printTextBox control, shrinking pages to fit. This handler does not
        /// wrap GetDocument in RunAndCatch, so errors while reading templates are not turned into
        /// an alert here.
        /// </summary>
        void Print(object sender, ExecutedRoutedEventArgs e)
        {

            RadDocument doc = GetDocument();
            printTextBox.Document = doc;
            PrintSettings printSettings = new PrintSettings();
            printSettings.PrintScaling = PrintScaling.ShrinkToPageSize;
            printSettings.PrintMode = PrintMode.Native;
            printTextBox.Print(printSettings);


        }

        void SaveToPDF(object sender, ExecutedRoutedEventArgs e)
        {

            var sf = new CommonSaveFileDialog();
            sf.RestoreDirectory = true;
            // The default name is the driver's full name with spaces changed to underscores, then
            // an underscore and a 14-digit timestamp running from year to second, then ".pdf". The
            // whole name passes through MakeCleanFilename.
            sf.DefaultFileName = LanguageExtension.MakeCleanFilename(VM.EROD.Driver.FullName.Replace(' ', '_') + "_" + VM.EROD.CurrentDateTime.ToString("yyyyMMddHHmmss") + ".pdf");
            sf.Filters.Clear();
            sf.Filters.Add(new CommonFileDialogFilter("PDF (*.pdf)", "pdf"));  

            if (sf.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // GetDocument runs inside RunAndCatch here, so template or render errors give the
                // alert below. FileMode.Create truncates an existing file.
                bool r = Utility.RunAndCatch(() =>
                {
                    RadDocument doc = GetDocument();
                    PdfFormatProvider pdfProvider = new PdfFormatProvider();
                    using (Stream output = File.Open(sf.FileName, FileMode.Create))
                    {
                        pdfProvider.Export(doc, output);
                    }
                }, "Saving erod file to pdf");
                if (!r)
                {
                    RadWindow.Alert(Utility.WrapText("Error saving PDF, please try again later"));
                }
            }
        }

        /// <summary>
        /// Downloads the current web-service log's output file by Id and writes its body as text
        /// wherever the user picks. The outer RunAndCatch also covers the download and Id.Value,
        /// which throws when Id is null. Both failure paths show the same message.
        /// </summary>
        void Save(object sender, ExecutedRoutedEventArgs e)
        {
            bool success = Utility.RunAndCatch(() =>
            {
                var resp = VM.WSClient.GetELDOutputFile(new GetERODRequest()
                {
                    Id = VM.EROD.Id.Value
                });
                var sf = new CommonSaveFileDialog();
                sf.RestoreDirectory = true;

                sf.DefaultFileName = resp.FileName;

                // With no filters the dialog accepts any file name.
                sf.Filters.Clear();
                if (sf.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    bool r = Utility.RunAndCatch(() =>
                    {
                        File.WriteAllText(sf.FileName, resp.FileBody);
                    }, "Saving output file");
                    if (!r)
                    {
                        RadWindow.Alert(Utility.WrapText("Error saving HOS Log"));
                    }
                }
            }, "");
            if (!success)
            {
                RadWindow.Alert(Utility.WrapText("Error saving HOS Log"));
            }
        }

        /// <summary>
        /// Parses the chosen file on a thread-pool task so the UI stays responsive. The new log is
        /// built in tmp and only published to VM through the dispatcher. Loading is set before the
        /// task and cleared in each of the three outcomes: valid file, invalid file, or exception.
        /// </summary>
        void OpenFromFilesystem(object sender, ExecutedRoutedEventArgs e)
        {
            var fileDialog = new CommonOpenFileDialog()
            {
                RestoreDirectory = true,
                Multiselect = false
            };
            if (fileDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                VM.Loading = true;
                Task.Run(() =>
                {
                    bool success = Utility.RunAndCatch(() =>
                    {
                        // A file whose status is Error is rejected. Otherwise it is analyzed
                        // against validation and HOS rules, given location descriptions and marked
                        // as file-sourced, which IsWSERODOpen and Preserve check.
                        EROD tmp = LANMEMEX.ELD.Models.CSV.File.FromPath(fileDialog.FileName, _val, _vend).ToEROD();
                        if (tmp.ValidationStatus != ValidationStatus.Error)
                        {
                            tmp.AnalyzeELDOutputFile(_val, _hos);
                            tmp.LoadLocationDescriptions(_loc);
                            tmp.ELDSource = ELDSource.ELDFile;
                            Dispatcher.Invoke(() =>
                            {
                                VM.EROD = tmp;
                                VM.Loading = false;
                            });
                        }
                        else
                        {
                            Dispatcher.Invoke(() =>
                            {
                                VM.EROD = null;
                                VM.Loading = false;
                                RadWindow.Alert(Utility.WrapText("Invalid ELD Output File"));
                            });
                        }
                    }, "Opening file from USB");
                    if (!success)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            VM.Loading = false;
                            RadWindow.Alert("Error Opening File");
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Puts the current lookup key in the poll dialog, clears the previous results and
        /// refreshes. Any failure of the refresh is treated as an expired session: the user is
        /// logged out and the dialog is not shown.
        /// </summary>
        void Poll(object sender, ExecutedRoutedEventArgs e)
        {
            poll.VM.SOCode = VM.LookupKey;
            poll.VM.Results = new List<LANMEMEX.ELD.Models.Header>();
            bool success = Utility.RunAndCatch(() =>
            {
                poll.VM.Update();
            }, "");
            if (!success)
            {
                VM.Logout();
                RadWindow.Alert(Utility.WrapText("You have been logged out of the eRODS web service because of inactivity"));
            }
            else poll.ShowDialog();

        }

        /// <summary>
        /// Four cases: logged in with a file log submits the file body, comment and name, while
        /// logged in with a web log saves it by Id. Logged out with a file log stores it locally
        /// with the certificate for upload at the next login. Logged out with a web log only asks
        /// the user to log in.
        /// </summary>
        void Preserve(object sender, ExecutedRoutedEventArgs e)
        {
            bool success = Utility.RunAndCatch(() =>
            {
                if (VM.UserLoggedIn)
                {
                    if (VM.EROD.ELDSource == ELDSource.ELDFile)
                    {
                        VM.WSClient.SubmitEROD(new SubmitERODRequest()
                        {
                            ELDFileBody = VM.EROD.OutputFile.Body,
                            ELDFileComment = VM.EROD.OutputFileComment,
                            ELDFilename = VM.EROD.OutputFile.Filename
                        });
                        // Activity is logged after each successful web-service call.
                        VM.LogWSActivity();
                        RadWindow.Alert(Utility.WrapText("HOS log saved"));
                    }
                    else
                    {
                        VM.WSClient.SaveELDFile(VM.EROD.Id.Value);
                        VM.LogWSActivity();
                        RadWindow.Alert(Utility.WrapText("HOS log saved"));
                    }
                }
                else
                {
                    if (VM.EROD.ELDSource == ELDSource.ELDFile)
                    {
                        LocalDataAccess.SaveForTransmission(VM.EROD.OutputFile.Body, VM.EROD.OutputFile.Filename, eRODSCert);
                        RadWindow.Alert(Utility.WrapText("HOS log marked for upload at next Portal login"));
                    }
                    else
                    {
                        RadWindow.Alert(Utility.WrapText("Please login to save this HOS log"));
                    }
                }
            }, "Saving HOS Log");
            if (!success)
            {
                RadWindow.Alert(Utility.WrapText("Error saving HOS Log"));
            }

        }

        void Search(object sender, ExecutedRoutedEventArgs e)
        {
            search.ShowDialog();



        }

        void UpdateSOCode(object sender, ExecutedRoutedEventArgs e)
        {
            updateCode.ShowDialog();

        }

        void Login(object sender, ExecutedRoutedEventArgs e)
        {
            login.ShowDialog();
        }

        void Logout(object sender, ExecutedRoutedEventArgs e)
        {
            VM.Logout();
        }

        /// <summary>
        /// Startup-style check that stays silent unless a newer version exists. A failed version
        /// check shows nothing. On confirmation it downloads the update in the background with the
        /// same staging steps as CheckForUpdate.
        /// </summary>
        public void CheckForUpdateSilent()
        {
            Version curVersion = null;
            Version latestVersion = null;
            bool success = Utility.RunAndCatch(() =>
            {
                curVersion = AssemblyInfo.GetERODsVersion();
                latestVersion = VM.WSClient.GetLatestVersion(curVersion);
                VM.LogWSActivity();
            });
            if (success)
            {
                if (curVersion < latestVersion)
                {
                    RadWindow.Confirm(Utility.WrapText("A new version of eRODS is available, click OK to begin download"),
                    (s, args) =>
                    {
                        // DialogResult is nullable, and only an explicit OK starts the download.
                        if (args.DialogResult.HasValue && args.DialogResult.Value)
                        {
                            VM.LogWSActivity();
                            // The client is read on the UI thread before Task.Run. VM reads
                            // DataContext, a dependency property that throws when accessed from
                            // another thread.
                            var ws = VM.WSClient;
                            Task.Run(() =>
                            {
                                bool r = Utility.RunAndCatch(() =>
                                {
                                    eRODSUpdateResponse resp = ws.GetUpdate(AssemblyInfo.GetERODsVersion());
                                    // The current working directory is copied to a timestamped
                                    // staging folder beside it, and the downloaded exe and DLLs
                                    // are written over that copy. The folder is then renamed to
                                    // ../Update in one move, so a half-written folder never
                                    // carries that name. Directory.Move throws if ../Update
                                    // already exists.
                                    string updateFolder = $"../PendingUpdate_{DateTime.Now:yyyyMMddHHmmss}";
                                    DirectoryCopy.Copy(".", updateFolder);
                                    File.WriteAllBytes(Path.Combine(updateFolder, "eRODS.exe"), resp.Contents);
                                    foreach (DLL dll in resp.DLLs)
                                    {
                                        // File names from the response are resolved inside the
                                        // staging folder. Nested names such as "lib\a.dll" get
                                        // their subfolder created first.
                                        string dllPath = CombineWithinFolder(updateFolder, dll.FileName);
                                        new FileInfo(dllPath).Directory.Create();
                                        File.WriteAllBytes(dllPath, dll.Contents);
                                    }
                                    Directory.Move(updateFolder, "../Update");
                                    Dispatcher.Invoke(() =>
                                    {
                                        RadWindow.Alert(Utility.WrapText("eRODS Update has been downloaded and will be applied the next time eRODS is started"));
                                    });
                                });
                                if (!r)
                                {
                                    Dispatcher.Invoke(() =>
                                    {
                                        RadWindow.Alert(Utility.WrapText("Unexpected error when downloading eRODS update, please try again later"));
                                    });
                                }

                            });
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Menu version of the update check. It adds an "up to date" alert when the current version
        /// is equal or newer, and an error alert when the check fails.
        /// </summary>
        void CheckForUpdate(object sender, ExecutedRoutedEventArgs e)
        {
            Version curVersion = null;
            Version latestVersion = null;
            bool success = Utility.RunAndCatch(() =>
            {
                curVersion = AssemblyInfo.GetERODsVersion();
                latestVersion = VM.WSClient.GetLatestVersion(curVersion);
                VM.LogWSActivity();
            });
            if (success)
            {

                if (curVersion >= latestVersion)
                {
                    RadWindow.Alert("eRODS is up to date");
                }
                else
                {
                    RadWindow.Confirm(Utility.WrapText("A new version of eRODS is available, click OK to begin download"),
                    (s, args) =>
                    {
                        if (args.DialogResult.HasValue && args.DialogResult.Value)
                        {
                            VM.LogWSActivity();
                            var ws = VM.WSClient;
                            Task.Run(() =>
                            {
                                bool r = Utility.RunAndCatch(() =>
                                {
                                    eRODSUpdateResponse resp = ws.GetUpdate(AssemblyInfo.GetERODsVersion());
                                    string updateFolder = $"../PendingUpdate_{DateTime.Now:yyyyMMddHHmmss}";
                                    DirectoryCopy.Copy(".", updateFolder);
                                    File.WriteAllBytes(Path.Combine(updateFolder, "eRODS.exe"), resp.Contents);
                                    foreach (DLL dll in resp.DLLs)
                                    {
                                        string dllPath = CombineWithinFolder(updateFolder, dll.FileName);
                                        new FileInfo(dllPath).Directory.Create();
                                        File.WriteAllBytes(dllPath, dll.Contents);
                                    }
                                    Directory.Move(updateFolder, "../Update");
                                    Dispatcher.Invoke(() =>
                                    {
                                        RadWindow.Alert(Utility.WrapText("eRODS Update has been downloaded and will be applied the next time eRODS is started"));
                                    });
                                });
                                if (!r)
                                {
                                    Dispatcher.Invoke(() =>
                                    {
                                        RadWindow.Alert(Utility.WrapText("Unexpected error when downloading eRODS update, please try again later"));
                                    });
                                }

                            });
                        }
                    });

                }
            }
            else
            {
                RadWindow.Alert(Utility.WrapText("Unexpected error when checking for eRODS update, please try again later"));
            }
        }

        /// <summary>
        /// last_db_update holds Unix seconds; for example, "86400" is one day after the epoch,
        /// converted to local time for the title. A missing value keeps the plain title. A
        /// non-numeric value makes Convert.ToInt64 throw, because this handler catches nothing.
        /// </summary>
        void ViewELDList(object sender, ExecutedRoutedEventArgs e)
        {
            var lastUpdatedStr = LocalDataAccess.GetConfigValue("last_db_update");
            DateTimeOffset? lastUpdated = null;
            if (!string.IsNullOrWhiteSpace(lastUpdatedStr))
            {
                lastUpdated = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(lastUpdatedStr)).ToLocalTime();
            }
            eldList.VM.ELDs = _vend.GetELDs();
            eldList.VM.Title = string.IsNullOrWhiteSpace(lastUpdatedStr) ? "Registered Electronic Logging Devices" : $"Registered Electronic Logging Devices (Updated: {lastUpdated:MM/dd/yyyy hh:mm tt})";
            eldList.ShowDialog();
        }
        void Debug(object sender, ExecutedRoutedEventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// Runs on every mouse move over the window, so LogActivity is called very often.
        /// </summary>
        private void RadWindow_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            VM.LogActivity();
        }

        /// <summary>
        /// Resolves fileName against folder and throws unless the result stays under it. The root
        /// gets exactly one trailing separator, so a sibling such as "…\PendingUpdate_X2" cannot
        /// pass the prefix test for "…\PendingUpdate_X\". A name like "..\a.dll", or a rooted name,
        /// which Path.Combine returns unchanged, resolves outside and throws. The comparison
        /// ignores case.
        /// </summary>
        private static string CombineWithinFolder(string folder, string fileName)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(Path.Combine(root, fileName));
            if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Update file name resolves outside the update folder: " + fileName);
            }
            return path;
        }
    }
}
