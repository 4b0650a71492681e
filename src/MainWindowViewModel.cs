/*
 * The constructor starts a background thread that deletes the previous log and finds versioned ini
 * files under the program folders. For each file it writes a configured coefficient and reads a
 * database name and server, then runs each line of an embedded SQL script against each database.
 * Finally it checks that every file holds the configured coefficient and exits the process.
 * Progress, ProgressMessage and ErrorMessage raise PropertyChanged so a bound view can follow the
 * run. Log updates these properties and appends to the log file. A failing stage ends the thread
 * with an error shown and does not exit the process.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.VisualBasic;
using System.Configuration;
using System.Data.SqlClient;
using System.Threading;
using pu_PrijsUpdater.My.Resources;
using pu_PrijsUpdater.My;
using Microsoft.VisualBasic.CompilerServices;

namespace pu_PrijsUpdater
{

    public class MainWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// WritePrivateProfileString writes Value under KeyName in Section of the ini file at
        /// FilePath and creates the section or key if it is missing.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString")]
        public static extern long WriteIniValue(string Section, string KeyName, string Value, string FilePath);

        /// <summary>
        /// GetPrivateProfileString copies the key's value, or Default when the key is absent, into
        /// RetVal and truncates it to fit Size characters.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString")]
        public static extern int GetIniValue(string Section, string KeyName, string Default, StringBuilder RetVal, int Size, string FilePath);


        /// <summary>
        /// Backing delegate for PropertyChanged. The accessors below change it with a
        /// compare-and-swap loop, so concurrent subscribe and unsubscribe calls do not overwrite
        /// each other.
        /// </summary>
        private PropertyChangedEventHandler PropertyChangedEvent;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler currentHandler = PropertyChangedEvent;
                PropertyChangedEventHandler previousHandler;
                do
                {
                    previousHandler = currentHandler;
                    // CompareExchange stores the new delegate only if the field still holds
                    // previousHandler, and it returns the value it found. A different result means
                    // another thread changed the field, so the loop retries with that value.
                    currentHandler = Interlocked.CompareExchange(ref PropertyChangedEvent, (PropertyChangedEventHandler)Delegate.Combine(previousHandler, value), previousHandler);
                }
                while (currentHandler != previousHandler);
            }
            remove
            {
                PropertyChangedEventHandler currentHandler = PropertyChangedEvent;
                PropertyChangedEventHandler previousHandler;
                do
                {
                    previousHandler = currentHandler;
                    currentHandler = Interlocked.CompareExchange(ref PropertyChangedEvent, (PropertyChangedEventHandler)Delegate.Remove(previousHandler, value), previousHandler);
                }
                while (currentHandler != previousHandler);
            }
        }
        private void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a removal on another thread between the
            // null check and the call cannot lead to a null invocation.
            PropertyChangedEventHandler propertyChangedEvent = PropertyChangedEvent;
            if (propertyChangedEvent != null)
                propertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
        }

        private double mProgress;
        public double Progress
        {
            get
            {
                return mProgress;
            }

            set
            {
                mProgress = value;
                // The event is raised on every set, even when the value is unchanged.
                // ExecuteUpdates raises the value step by step toward 100, the value set on finish
                // or on error.
                NotifyPropertyChanged("Progress");
            }
        }

        private string mProgressMessage;
        public string ProgressMessage
        {
            get
            {
                return mProgressMessage;
            }

            set
            {
                mProgressMessage = value;
                NotifyPropertyChanged("ProgressMessage");
            }
        }


        private readonly string mLogFile;

        private string mErrorMessage;
        public string ErrorMessage
        {
            get
            {
                return mErrorMessage;
            }
            set
            {
                mErrorMessage = value;
                NotifyPropertyChanged("ErrorMessage");
                // HasError has no setter and is derived from ErrorMessage, so its change is
                // announced here.
                NotifyPropertyChanged("HasError");
            }
        }

        public bool HasError
        {
            get
            {
                // The empty string set by the constructor means no error.
                return !string.IsNullOrEmpty(ErrorMessage);
            }
        }

        private string _Title;
        public string Title
        {
            get
            {
                return _Title;
            }

        }


        public MainWindowViewModel()
        {
            mProgress = 0d;
            mProgressMessage = string.Empty;
            // Major and minor are joined with no separator, so version 3.2 yields a file name
            // ending in 32_update.txt.
            mLogFile = string.Format(@"C:\Logs\melrevex_dbofferte{0}{1}_update.txt", MyWpfExtension.Application.Info.Version.Major, MyWpfExtension.Application.Info.Version.Minor);
            mErrorMessage = string.Empty;
            _Title = "MELREVEX Update " + MyWpfExtension.Application.Info.Version.Major + "." + MyWpfExtension.Application.Info.Version.Minor;
            // The thread starts only after every field is set, because ExecuteUpdates reads
            // mLogFile and the properties at once. IsBackground keeps the thread from holding the
            // process open.
            new Thread(ExecuteUpdates) { IsBackground = true }.Start();
        }

        private void ExecuteUpdates()
        {
            try
            {
                // The folder must exist before the first Log call, because File.AppendAllText
                // creates the file but not its directory. Deleting the old file makes each run
                // start with an empty log.
                if (!Directory.Exists(@"C:\Logs"))
                {
                    Directory.CreateDirectory(@"C:\Logs");
                }
                if (File.Exists(mLogFile))
                {
                    File.Delete(mLogFile);
                }
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // Log is not used here because the log file may be unusable. The error reaches
                // only the bound ErrorMessage, and the thread ends with the window still open.
                ErrorMessage = ex.Message;
                ProjectData.ClearProjectError();
                return;
            }

            Log("Logging folder gemaakt");
            // Each finished stage adds one point. With versions 1 to 3, this step, the three
            // searches and the step after the ini files give Progress 5 before the SQL stage.
            Progress += 1d;
            var IniFiles = new List<string>();

            try
            {
                // The range is inclusive, so settings of 1 and 3 search for three file names. The
                // checked increment turns a counter overflow into an exception caught below.
                int minimumVersion = Conversions.ToInteger(ConfigurationManager.AppSettings["MinimumVersion"]);
                int maximumVersion = Conversions.ToInteger(ConfigurationManager.AppSettings["MaximumVersion"]);
                for (int i = minimumVersion; i <= maximumVersion; i = checked(i + 1))
                {
                    Log(string.Format("Zoeken naar offerte pakket {0}", i));
                    // The x86 program folder is searched first. The other folder is tried only
                    // when that search finds nothing, so a version present in both keeps only the
                    // x86 matches.
                    List<string> files = GetFiles(@"C:\Program Files (x86)", string.Format("DKWofferte{0}.ini", i));
                    if (files.Count == 0)
                    {
                        files = GetFiles(@"C:\Program Files", string.Format("DKWofferte{0}.ini", i));
                    }
                    IniFiles.AddRange(files);
                    Progress += 1d;
                }
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // GetFiles handles only access errors itself, so any other IO failure during the
                // search ends up here.
                Log(ex.Message, true);
                ProjectData.ClearProjectError();
                return;
            }

            var DatabaseSettings = new List<Database>();
            Log(string.Format("{0} ini bestand(en) gevonden", IniFiles.Count));

            try
            {
                foreach (string iniFile in IniFiles)
                {
                    Log(string.Format("{0} aanpassen", iniFile));
                    // The coefficient is written into each file before its database keys are read
                    // from it.
                    WriteToFile(iniFile);
                    var stringBuilder = new StringBuilder(255);
                    var database = new Database();
                    // The same buffer is filled by both calls, each overwriting it. A missing key
                    // yields the empty default, so Name or Server can be empty.
                    GetIniValue("Server", "DBName", string.Empty, stringBuilder, stringBuilder.Capacity, iniFile);
                    database.Name = stringBuilder.ToString();
                    GetIniValue("Server", "DBServerName", string.Empty, stringBuilder, stringBuilder.Capacity, iniFile);
                    database.Server = stringBuilder.ToString();
                    DatabaseSettings.Add(database);
                }
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Log(ex.Message, true);
                ProjectData.ClearProjectError();
                return;
            }

            Progress += 1d;
            Log("Alle data geupdate en nodige data opgehaald");
            Log("Connectie maken met database");

            try
            {
                // Each script segment counts once per database. For example, Progress 5, a script
                // that splits into 4 parts on '\r' and 2 databases give (100 - 5) / 8 = 11.875 per
                // executed command.
                double progressStep = (100d - Progress) / checked(Resources.Updates.Split('\r').Length * DatabaseSettings.Count);
                foreach (Database database in DatabaseSettings)
                {
                    Log(string.Format("Updates uitvoeren op {0}", database.Name));
                    // The DBServerAppendix setting is appended straight after the ini server name
                    // with no separator, and the database name comes from the ini file.
                    using (var sqlConnection = new SqlConnection(string.Format("Server={0}{1};Database={2};User Id=sa;Password=YOUR_PASSWORD;", database.Server, ConfigurationManager.AppSettings["DBServerAppendix"], database.Name)))
                    {
                        sqlConnection.Open();
                        var stringReader = new StringReader(Resources.Updates);
                        // Each line of the script runs as its own command, in order. The first
                        // failure stops all remaining lines and databases, while commands already
                        // executed stay applied.
                        while (stringReader.Peek() > -1)
                        {
                            using (var sqlCommand = new SqlCommand(stringReader.ReadLine(), sqlConnection))
                            {
                                Log(sqlCommand.CommandText);
                                sqlCommand.ExecuteNonQuery();
                                Progress += progressStep;
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Log(ex.Message, true);
                ProjectData.ClearProjectError();
                return;
            }

            foreach (string iniFile in IniFiles)
            {
                var coefficient = new StringBuilder(255);
                GetIniValue("Coeff", "Coeff Kast", string.Empty, coefficient, coefficient.Capacity, iniFile);
                // The comparison is case-sensitive because the text-compare flag is false. The
                // first file whose Coeff Kast value differs from the configured Coefficient shows
                // an error box and exits with code 0.
                if (Operators.CompareString(ConfigurationManager.AppSettings["Coefficient"], coefficient.ToString(), false) != 0)
                {
                    Log("Fout in coëfficienten");
                    MessageBox.Show(string.Format("Er is een fout opgetreden tijdens de update.{0}Gelieve contact op te nemen met itservice@company.example.", "\r\n"));
                    Environment.Exit(0);
                }
            }
            // This point is reached only when every file matched. MessageBox.Show blocks, so the
            // process exits right after the user closes the box.
            Progress = 100d;
            Log("Klaar!");
            MessageBox.Show("De update was succesvol.");
            Environment.Exit(0);
        }

        private void Log(string message, bool isError = false)
        {
            if (isError)
            {
                // An error replaces the step text with a fixed message and fills the bar, while
                // the detailed message still goes to the log file.
                ProgressMessage = string.Empty;
                ErrorMessage = "Er is een fout opgetreden. Gelieve contact op te nemen met itservice@company.example.";
                Progress = 100d;
            }
            else
            {
                ProgressMessage = message;
            }

            // {0:G} writes the current time in the current culture's general date and time
            // pattern. Every message, error or not, is appended with CRLF, and the file is opened
            // and closed on each call.
            File.AppendAllText(mLogFile, string.Format("{0:G} => {1}{2}", DateAndTime.Now, message, "\r\n"));
        }

        private List<string> GetFiles(string root, string searchPattern)
        {
            // Searches root recursively and returns the full paths of files whose name equals
            // searchPattern. A folder's own files come before those in its subfolders.
            List<string> files = new List<string>();
            try
            {
                // The search pattern is a plain file name: a file counts only when its own name
                // equals it, ignoring case.
                Directory.GetFiles(root).ToList()
                    .ForEach(s =>
                    {
                        if (string.Equals(Path.GetFileName(s), searchPattern, StringComparison.OrdinalIgnoreCase))
                        {
                            files.Add(s);
                        }
                    });
                Directory.GetDirectories(root).ToList()
                    .ForEach(s =>
                    {
                        files.AddRange(GetFiles(s, searchPattern));
                    });
            }
            catch (UnauthorizedAccessException ex)
            {
                // A folder that cannot be read is logged as an ordinary step and skipped. Matches
                // already found are kept, but an access error on root's file list also skips its
                // subfolders.
                ProjectData.SetProjectError(ex);
                Log(ex.Message);
                ProjectData.ClearProjectError();
            }
            return files;
        }

        /// <summary>
        /// The coefficient is edited in a copy placed in the current directory, and the copy is
        /// then written back over the original. A copy left by an earlier run is overwritten.
        /// The AllDialogs option shows the shell's progress and error dialogs
        /// during the copy back.
        /// </summary>
        private void WriteToFile(string FileName)
        {
            // For example, a source path ending in \Sub\a.ini gives a copy path of the current
            // directory followed by \a.ini.
            string copyPath = string.Format("{0}\\{1}", MyWpfExtension.Computer.FileSystem.CurrentDirectory, FileName.Split('\\').Last());
            MyWpfExtension.Computer.FileSystem.CopyFile(FileName, copyPath, true);
            WriteIniValue("Coeff", "Coeff Kast", ConfigurationManager.AppSettings["Coefficient"], copyPath);
            MyWpfExtension.Computer.FileSystem.CopyFile(copyPath, FileName, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs);
            // An exception from any step here propagates to the loop's catch in ExecuteUpdates,
            // which logs it and stops the run.
            MyWpfExtension.Computer.FileSystem.DeleteFile(copyPath);
        }

        public void MailTo()
        {
            // Hands the mailto URI to the shell, which opens the default mail handler.
            Process.Start("mailto:itservice@company.example");
        }
    }
}
