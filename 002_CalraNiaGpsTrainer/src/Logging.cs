/*
 * Offers two separate logging paths. The first is a shared stream appending to a per-day ".gps"
 * file in the database temp directory; it is opened on first request and cached in a static until
 * CloseLogStream clears it. The second is per-instance text logs at Utilities.GetPath plus a
 * suffix, where each Log call opens the file, appends and closes it again. LogErrors hands out one
 * shared instance writing to "errors.txt". The heading overload wraps each message in opening and
 * closing markers with the time and revision.
 */
using System;
using System.IO;
using System.Globalization;

using GeoFramework;

namespace CalraNia.GpsTrainer {
    public class Logging {
        static Logging logErrors = null;
        string          _filePath;

        static Stream   logStream = null;

        public static void CloseLogStream() {
            if (logStream != null) logStream.Close();
            logStream = null;
        }

        public static string LogStreamPath() {
            // The name embeds day, month and four-digit year in invariant culture, so each
            // calendar day gets its own file; a cached stream keeps its file even after the day
            // changes.
            return Path.Combine(DataLayer.DatabaseTempDirectory(), "path" + DateTime.Now.ToString("ddMMyyyy", CultureInfo.InvariantCulture) + "Out.gps");
        }
       
        public static Stream LogStream() {
            if (logStream == null) {
                try {
                    // If the open fails, logStream stays null, so the caller receives null and the
                    // next call tries to open it again.
                    logStream = File.AppendText(LogStreamPath()).BaseStream;
                } catch (UnauthorizedAccessException) {
                    logStream = null;
                } catch (IOException) {
                    logStream = null;
                }
            }
            return logStream;
        }

        public static Logging LogErrors {
            get {
                // Created on first access; every later access returns the same instance.
                if (logErrors == null) logErrors = new Logging("errors.txt");
                return logErrors;
            }
        }

        public Logging(string suffix) {
            // The suffix is appended directly, with no separator added between it and GetPath.
            _filePath = Utilities.GetPath + suffix;
        }

        public void Log(string s, string heading) { 
            using(StreamWriter sw = File.AppendText(_filePath)) {
                sw.WriteLine("<<< " + heading);
                sw.WriteLine(DateTime.Now.ToShortDateString() + "Time: " + DateTime.Now.ToLongTimeString() );
                sw.WriteLine("Rev. " + Revision.MajorMinor + " Build " + Revision.Build);
                sw.WriteLine(s);
                sw.WriteLine(">>> " + heading);
            }
        }
        /// <summary>
        /// Log the contents of the exception and possibly the inner exception.
        ///   
        /// </summary>
        /// <param name="e"> Exception </param>
        public void Log(Exception e) { 
            if (e == null) return;
            string s = e.ToString();
            // Only the inner exception's message is added here, not its stack trace.
            if (e.InnerException != null) s += "\r\n" + e.InnerException.Message;
            try {
                // Only ObjectDisposedException is swallowed; IO or access errors from the append
                // still propagate to the caller.
                Log(s, "Exception"); 
            } catch (ObjectDisposedException) {
                // Just because we may not be able to log doesn't mean
                // we want the program itself to shut down because of it
            }
        }

        public void LogCrash(string s) { Log(s, "Crash"); }
        public void LogWarning(string s) { Log(s, "Warning"); }
        public void LogInfo(string s) { Log(s, "Info"); }        
        /// <summary>
        /// Writes the text as is, without heading markers, timestamp or revision lines.
        /// </summary>
        public void Log(string s) { 
            using(StreamWriter sw = File.AppendText(_filePath)) {
                sw.WriteLine(s);
            }
        }     
    }
}
