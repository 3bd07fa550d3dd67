/*
 * Writes timestamped error and information lines to application.log in a logs folder one level
 * above the working directory, and creates that folder when the class is first used. Both methods
 * build the same timestamp prefix and choose create or append by whether the file already exists.
 * They swallow every exception, so a failed write never reaches the caller.
 */
using System;
using System.IO;


namespace com.rational.ag.loader.io {

	class Logging {

        /// <summary>
        /// Resolved once from the working directory when the type initializes, so a later change of
        /// working directory does not move the log.
        /// </summary>
        static string logFile = Path.Combine(Directory.GetCurrentDirectory(), "../logs/application.log");
        /// <summary>
        /// The parentheses are literal. Day and month names follow the current culture, and each
        /// colon is the culture's time separator.
        /// </summary>
        static string logFileFormat = "(ddd MMM dd HH:mm:ss yyyy):";
        
        static Logging() {
            if (! Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), "../logs"))) {
                Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "../logs"));
            }
        }

        public static void logError(System.Exception ex) {
            try {
                string date = DateTime.Now.ToString(logFileFormat);
                if (! File.Exists(logFile)) {
                    using (StreamWriter writer = File.CreateText(logFile)) {
                        writer.WriteLine(date + " [ERROR] " + ex.Message);
                        // Each error takes two lines with the same timestamp: the message first,
                        // then the stack trace, which is empty for an exception that was never
                        // thrown.
                        writer.WriteLine(date + " [ERROR] " + ex.StackTrace);     
                    }
                } else {
                    using (StreamWriter writer = File.AppendText(logFile)) {
                        writer.WriteLine(date + " [ERROR] " + ex.Message);
                        writer.WriteLine(date + " [ERROR] " + ex.StackTrace);                        
                    }
                }
            } catch (System.Exception) {
                
            }
        }

        public static void logInformation(string message) {
            try {
                string date = DateTime.Now.ToString(logFileFormat);
                if (! File.Exists(logFile)) {
                    using (StreamWriter writer = File.CreateText(logFile)) {
                        writer.WriteLine(date + " [INFO] " + message);
                    }
                } else {
                    using (StreamWriter writer = File.AppendText(logFile)) {
                        writer.WriteLine(date + " [INFO] " + message);
                    }
                }
            } catch (System.Exception) {
                
            }
        }

    }

}
