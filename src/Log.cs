/*
 * Writes level-filtered text entries to a dated log file and echoes each one to the console, using
 * static state shared by every caller. The public level methods all go through LogWriter. Under a
 * lock, LogWriter opens the file through OpenFile, writes one pipe-separated line, then closes the
 * writer, so each entry reopens the file. OpenFile builds the folder dir/yyyyMMdd, creates any
 * missing folder or file, and stores that folder in transdir. SaveTransLog appends separate blocks
 * to other files in the same folder, and SetLevel changes the threshold and logs the change.
 */
using System;
using System.IO;

namespace UniLib.Logger
{
    public class Log
    {
        /// <summary>
        /// Null between entries, because LogWriter closes the writer and resets it after every
        /// write.
        /// </summary>
        static StreamWriter sw = null;
        static readonly object sync = new object();

        /// <summary>
        /// Entries below this threshold are dropped; with the default ERROR, Debug, Info and Warn
        /// produce nothing until SetLevel lowers it.
        /// </summary>
        static LEVELS level = LEVELS.LVL_ERROR;
        static string file = "default.log";
        static string dir = "Log";
        /// <summary>
        /// Set by OpenFile to the dated folder, which SaveTransLog uses as the base for its file
        /// names.
        /// </summary>
        static string transdir = null;

        public Log()
        { }

        /// <summary>
        /// Overwrites the static file and dir, so constructing any instance changes the target for
        /// all callers.
        /// </summary>
        public Log(string logfile, string logdir)
        {
            file = logfile;
            dir = logdir;
        }

        public static int Debug(string msg)
        {
            return LogWriter(msg, LEVELS.LVL_DEBUG);
        }
        public static int Error(Exception ex)
        {
            // Message, inner exception text and stack trace are joined with no separator; a null
            // InnerException adds nothing.
            return LogWriter(ex.Message + ex.InnerException + ex.StackTrace,
                LEVELS.LVL_ERROR);
        }

        public static int Error(string msg)
        {
            return LogWriter(msg, LEVELS.LVL_ERROR);
        }

        public static int Fatal(string msg)
        {
            return LogWriter(msg, LEVELS.LVL_FATAL);
        }

        public static int Info(string msg)
        {
            return LogWriter(msg, LEVELS.LVL_INFO);
        }

        /// <summary>
        /// The inner result is discarded, so callers get 0 even when msg is null (-1) or the write
        /// fails (-2).
        /// </summary>
        static int LogWriter(string msg, LEVELS lvl)
        {
            LogWriter(null, msg, lvl);

            return 0;
        }

        static int LogWriter(System.Diagnostics.StackTrace st, string msg, LEVELS lvl)
        {
            // One entry at a time: the shared writer is opened, written and closed under the lock.
            lock (sync)
            try
            {
                if (msg == null)
                    return -1;

                // Example: with level ERROR (4), a Warn entry (3) is skipped while a Fatal entry
                // (5) is written.
                if (lvl >= level)
                {
                    if (sw == null)
                        OpenFile(file, dir);

                    string time = DateTime.Now.ToLongTimeString();
                    if (st != null)
                    {
                        System.Diagnostics.StackFrame sf = st.GetFrame(0);
                        // Frame 0 of the supplied trace gives the method name and source line
                        // number, placed between the time and the message.
                        sw.WriteLine(lvl + "|" + time + "|" + sf.GetMethod().Name + "|" + sf.GetFileLineNumber() + "|" + msg);

                        Console.WriteLine(lvl + "|" + time + "|" + sf.GetMethod().Name + "|" + sf.GetFileLineNumber() + "|" + msg);
                    }
                    else
                    {
                        sw.WriteLine(lvl + "|" + time + "|" + msg);

                        Console.WriteLine(lvl + "|" + time + "|" + msg);
                    }

                    if (sw != null)
                    {
                        sw.Flush();
                        sw.Close();
                    }

                    // Resetting forces the next entry to call OpenFile again, which recomputes the
                    // dated folder from the current date.
                    sw = null;
                }
            }
            catch
            {
                return -2;
            }

            return 0;
        }

        public static void OpenFile(string logfile, string logdir)
        {
            // Null or empty arguments keep the current static file and dir values.
            if (logfile != null && logfile.CompareTo("") != 0)
                file = logfile;

            if (logdir != null && logdir.CompareTo("") != 0)
                dir = logdir;
            
             if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            transdir = dir + "//" + DateTime.Now.ToString("yyyyMMdd");

            if (!Directory.Exists(transdir))
                Directory.CreateDirectory(transdir);

            logfile = transdir + "//" + file;
            
            if (!File.Exists(logfile))
                File.Create(logfile).Close();

           // Opens in append mode with UTF-8, so existing entries are kept.
           sw = new StreamWriter(logfile, true, System.Text.Encoding.UTF8);
        }

        public void SaveTransLog(string msg, string filename)
        {
            lock (sync)
            try
            {
                // With no writer open, OpenFile is called only to set transdir and create the
                // folders; the writer it opens is closed at once.
                if (sw == null)
                {
                    OpenFile(file, dir);
                    sw.Close();
                    sw = null;
                }

                // The given name is taken as relative to the dated folder.
                filename = transdir + "//" + filename;

                if (!File.Exists(filename))
                    File.Create(filename).Close();

                StreamWriter swTrans = new StreamWriter(filename, true, System.Text.Encoding.UTF8);
                // Each block starts with a dashed separator line; msg is written without a
                // trailing newline.
                swTrans.WriteLine("----------------------------------");
                swTrans.Write(msg);

                swTrans.Flush();
                swTrans.Close();
                
            }
            catch
            {
            }
        }

        public static int SetLevel(LEVELS lvl)
        {
            // Values below LVL_DEBUG are clamped up to LVL_DEBUG.
            if (lvl < LEVELS.LVL_DEBUG)
            {
                 level = LEVELS.LVL_DEBUG;

                 Info("Log Level: [" + LEVELS.LVL_DEBUG + "]");
            }

            else if (lvl > LEVELS.LVL_FATAL)
            {
                // Values above FATAL are clamped to FATAL.
                level = LEVELS.LVL_FATAL;
                Fatal("Log Level: [" + LEVELS.LVL_FATAL + "]");
            }
            else
            {
                level = lvl;
                // Each case logs the change at a level at or above the new threshold, so the
                // notice itself passes the filter.
                switch (lvl)
                {
                    case LEVELS.LVL_DEBUG:
                        Info("Log Level: [" + LEVELS.LVL_DEBUG + "]");
                        break;

                    case LEVELS.LVL_INFO:
                        Info("Log Level: [" + LEVELS.LVL_INFO + "]");
                        break;

                    case LEVELS.LVL_WARN:
                        Warn("Log Level: [" + LEVELS.LVL_WARN + "]");
                        break;

                    case LEVELS.LVL_ERROR:
                        Error("Log Level: [" + LEVELS.LVL_ERROR + "]");
                        break;

                    case LEVELS.LVL_FATAL:
                        Fatal("Log Level: [" + LEVELS.LVL_FATAL + "]");
                        break;
                }
            }

            return 0;
        }

        public static void SetValue(string logfile, string logdir)
        {
            file = logfile;
            dir = logdir;
        }

        public static int Warn(string msg)
        {
            return LogWriter(msg, LEVELS.LVL_WARN);
        }
    }

    /// <summary>
    /// LogWriter compares these with &gt;=, so a higher value means a more severe entry.
    /// </summary>
    public enum LEVELS
    {
        LVL_DEBUG = 1,
        LVL_INFO = 2,
        LVL_WARN = 3,
        LVL_ERROR = 4,
        LVL_FATAL = 5,
    };
}
