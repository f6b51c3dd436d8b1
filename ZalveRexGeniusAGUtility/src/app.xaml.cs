/*
 * Starts the program. It opens or creates the application's key under the current user's registry
 * hive and parses the command-line options. It then opens or creates a named mutex and, when
 * auto-connect is on, reads the stored serial number and port count. Last, it runs the WPF
 * application with a Main window. The registry key and the static properties are shared with the
 * device windows, which create their own subkeys under that key. Exceptions the dispatcher does
 * not handle are written to the Windows Application event log and marked handled.
 */
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Classes;
using ZalveRex.Genius.AG.Utility.Controls;
using DevExpress.Xpf.Core;
using Microsoft.Win32;
using Mono.Options;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows;
using Point = System.Windows.Point;

namespace ZalveRex.Genius.AG.Utility
{
    /// <summary>
    /// Interact-Logik für "App.xaml"
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Holds either a handle to an existing mutex of this name or a new one that this process
        /// owns from creation.
        /// </summary>
        internal static Mutex InstanceMutex { get; set; }

        internal static Microsoft.Win32.RegistryKey Registry { get; set; }

        internal static string SerialNumber { get; set; }
        internal static int Ports { get; set; }
        internal static bool AutoConnect
        {
            // The value is stored as a string, because SetValue with a bool writes its ToString,
            // for example "True", which bool.Parse reads back. A missing value reads as true.
            get { return bool.Parse(Registry.GetValue("Autoconnect", true).ToString()); }
            set { Registry.SetValue("Autoconnect", value); }
        }

        internal static DebugOutput DebugLog { get; set; }
        [STAThread]
        public static void Main(params string[] args)
        {
            // With the default listener removed, Debug output goes nowhere unless -d adds the
            // console listener during parsing, so the first message below is dropped.
            Debug.Listeners.Clear();

            // load registry
            Debug.WriteLine("Opening registry");
            // CreateSubKey opens the key or creates it, so Registry is set before -s writes
            // AutoConnect during parsing and before AutoConnect is read below.
            Registry = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\BRATALIN Signature\\Antenna Genius");

            // -s needs a value; it stores the serial and writes auto-connect as on into the
            // registry. -d or --debug takes an optional value, which is ignored, and sends Debug
            // output to the console, flushed after every write.
            OptionSet opts = new OptionSet()
            {
                { "s=", "Serial number", s => { SerialNumber = s; AutoConnect = true; } },
                { "d|debug:", "Debug", (d) => {
                    Debug.Listeners.Add(new TextWriterTraceListener(Console.Out)); Debug.AutoFlush = true;
                }}
            };

            // Arguments that match no option are returned by Parse and ignored here.
            opts.Parse(args);

            Debug.WriteLine("Initializing Application");

            // OpenExisting throws when no mutex of this name exists, and the catch then creates
            // one with initial ownership. Startup continues the same way in both branches.
            try
            {
                Debug.WriteLine("Checking already running");
                InstanceMutex = Mutex.OpenExisting("AntennaGeniusDesktop");
            }
            catch
            {
                Debug.WriteLine("This is the first instance");
                InstanceMutex = new Mutex(true, "AntennaGeniusDesktop");
            }

            // A serial given with -s is kept. Otherwise SerialNumber is null when no value is
            // stored, because GetValue has no default here.
            if (AutoConnect)
            {
                SerialNumber = SerialNumber ?? (string)Registry.GetValue("SerialNumber");
                // The cast needs a DWORD value. When none is stored, the default 0 is used.
                Ports = (int)Registry.GetValue("Ports", 0);
            }

            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            

            // Make sure that DevExpress does not load a theme.
            ApplicationThemeHelper.ApplicationThemeName = null;

            // Initialize the Application object
            Debug.WriteLine("Initializing WPF Application");
            App application = new App();
            // The application ends when the window held in MainWindow at that moment closes, not
            // when the last window closes.
            application.ShutdownMode = ShutdownMode.OnMainWindowClose;
            application.InitializeComponent();
            application.DispatcherUnhandledException += AppObject_DispatcherUnhandledException;

            application.Run(new Main());
        }

        /// <summary>
        /// The log entry puts the exception message under "Description" and the exception's type
        /// name under "Exception Info", with event id 1. Any failure while writing it is swallowed,
        /// and setting e.Handled keeps the application running instead of ending it.
        /// </summary>
        public static void AppObject_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                EventLog logWriter = new EventLog("Application");
                logWriter.Source = "BRATALIN Signature";
                logWriter.WriteEntry(
                string.Format("Application: {0}\nVersion: {1}\nFramework Version: {2}\nDescription: {3}\nException Info: {4}\nStack:\n{5}",
                     AppDomain.CurrentDomain.FriendlyName,
                     FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion,
                     Environment.Version,
                     e.Exception.Message,
                     e.Exception.GetType().ToString(),
                     e.Exception.StackTrace),
                     EventLogEntryType.Error,
                     1);
            }
            catch { }

            e.Handled = true;
        }

        /// <summary>
        /// Joins the message of ex and of each nested InnerException, outermost first, one per
        /// line. For example, "Save failed" wrapping "Access denied" gives those two messages on
        /// two lines. ex must not be null.
        /// </summary>
        public static string ExtractException(Exception ex)
        {
            string msg = ex.Message;
            if (ex.InnerException != null)
                msg += Environment.NewLine + ExtractException(ex.InnerException);
            return msg;
        }
    }
}
