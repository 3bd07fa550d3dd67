using com.rational.ag.loader.io;
using System;
using System.Windows;
using System.Threading;
using System.Globalization;
using com.rational.ag.loader.settings;
using System.Reflection;
using System.IO;

namespace com.rational.ag.loader
{
    public class MainApplication : System.Windows.Application
    {
        static Mutex rationalLoaderMutex;

        //====================
        // APPLICATION STARTUP
        //====================
        public void ApplicationStartup(object sender, StartupEventArgs e)
        {
            try
            {
                bool firstLoaderInstance;
                string filePath = System.Reflection.Assembly.GetExecutingAssembly().CodeBase.Replace("file:///", "");

                rationalLoaderMutex = new Mutex(true, "RATIONAL-LoaderMutext", out firstLoaderInstance);
                Directory.SetCurrentDirectory(Path.GetDirectoryName(filePath));
                if (firstLoaderInstance)
                {
                    try
                    {
                        System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(SettingsContext.get("clientLanguage"));
                    }
                    catch (Exception) { }
                    Logging.logInformation("**************************************************************");
                    Logging.logInformation("***                                                        ***");
                    Logging.logInformation("***                   APPLICATION STARTUP                  ***");
                    Logging.logInformation("***                                                        ***");
                    Logging.logInformation("***      APPLICATION  :   VCC-Loader                       ***");
                    Logging.logInformation("***      VERSION      :   " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString() + "                          ***");
                    Logging.logInformation("***                                                        ***");
                    Logging.logInformation("**************************************************************");
                    MainWindow window = new MainWindow();
                    window.Show();
                }
                else
                {
                    Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                io.Logging.logError(ex);
            }
        }

        //=========
        // MAIN
        //=========
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            SplashScreen splash = new SplashScreen("splashscreenvccneu.png");
            splash.Show(true);
            MainApplication app = new MainApplication();
            app.InitializeComponent();
            app.Run();
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            this.Startup += new StartupEventHandler(ApplicationStartup);
        }
    }
}
