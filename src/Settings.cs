/*
 * Keeps every setting as a value under the current user's registry key returned by getRegistryKey.
 * Each property read or write goes straight to the registry, with no cached copy, and keyLock
 * serializes the helpers that touch that key. CheckForDefaults, run through Setup, creates the
 * working folders, fills in any missing folder paths and the database path, and replaces a missing
 * or short access code. AutoStart works on the Windows Run key instead of that key.
 */
using System;
using Microsoft.Win32;
using System.Reflection;
using System.Windows.Forms;
using System.IO;

namespace SeldaTia
{
    public static class Settings
    {
        private const string AutoStartValueName = "SeldaTia";
        /// <summary>
        /// Used to parse the LastSync round-trip string the same way on any machine culture.
        /// </summary>
        private static System.Globalization.CultureInfo enUS = new System.Globalization.CultureInfo("en-US");

        /// <summary>
        /// 512 × 1024 = 524,288 bytes.
        /// </summary>
        public const int LogFileSize = 524288;
        /// <summary>
        /// Service.Start and Service.Restart replace any ScheduleMinutes outside this range (30 to
        /// 1440 minutes) with ScheduleMinutesDefault.
        /// </summary>
        public const int ScheduleMinutesMin = 30;
        public const int ScheduleMinutesMax = 1440;
        public const int ScheduleMinutesDefault = 60;

        /// <summary>
        /// 256 × 1024 = 262,144 bytes. SplitFragmentSize returns this value when the registry has
        /// none.
        /// </summary>
        public const int DefaultSplitFragmentSize = 256 * 1024;

        public static void Setup()
        {
            // This call creates the registry key when it is missing.
            getRegistryKey().Dispose();
            CheckForDefaults();
        }

        /// <summary>
        /// The order of steps matters. The base folder must exist before anything else is set up,
        /// and ImportFolder and ExportFolder are filled in before their Bak defaults, which are
        /// built under them. The import and export folders are set up only for sync types other
        /// than QuickBooks3x and Sage100, including 0; PdfFolder is set up for every type.
        /// </summary>
        public static void CheckForDefaults()
        {
            string BaseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                @"DorleVia");
            try
            {
                if (!Directory.Exists(BaseFolder))
                {
                    Directory.CreateDirectory(BaseFolder);
                }
            }
            catch (Exception e)
            {
                Logging.Entry(e.Message);
            }
            // Checks again after the create attempt, because a failure there was only logged.
            if (!Directory.Exists(BaseFolder))
            {
                MessageBox.Show("Base Folder doesn't exist!\r\n\r\n" + BaseFolder);
                // Application.Exit only posts the shutdown, so nothing more is set up here.
                Application.Exit();
                return;
            }
            BaseFolder = Path.Combine(BaseFolder, "Fusion");
            if (!Directory.Exists(BaseFolder))
            {
                Directory.CreateDirectory(BaseFolder);
            }
            if (SyncTypeID != (int)SeldaTia.SyncType.QuickBooks3x && SyncTypeID != (int)SeldaTia.SyncType.Sage100)
            {
                if (String.IsNullOrEmpty(ImportFolder))
                {
                    ImportFolder = Path.Combine(BaseFolder, "Import");
                }
                if (String.IsNullOrEmpty(ImportBakFolder))
                {
                    ImportBakFolder = Path.Combine(ImportFolder, "Bak");
                }
                if (String.IsNullOrEmpty(ExportFolder))
                {
                    ExportFolder = Path.Combine(BaseFolder, "Export");
                }
                if (String.IsNullOrEmpty(ExportBakFolder))
                {
                    ExportBakFolder = Path.Combine(ExportFolder, "Bak");
                }
                try
                {
                    if (!Directory.Exists(ImportFolder))
                    {
                        Directory.CreateDirectory(ImportFolder);
                    }
                    if (!Directory.Exists(ImportBakFolder))
                    {
                        Directory.CreateDirectory(ImportBakFolder);
                    }
                    if (!Directory.Exists(ExportFolder))
                    {
                        Directory.CreateDirectory(ExportFolder);
                    }
                    if (!Directory.Exists(ExportBakFolder))
                    {
                        Directory.CreateDirectory(ExportBakFolder);
                    }
                }
                catch (Exception e)
                {
                    Logging.Entry(e.ToString());
                }
            }

            if (String.IsNullOrEmpty(PdfFolder))
            {
                PdfFolder = Path.Combine(BaseFolder, "Pdf");
            }
            try
            {
                if (!Directory.Exists(PdfFolder))
                {
                    Directory.CreateDirectory(PdfFolder);
                }
            }
            catch (Exception e)
            {
                Logging.Entry(e.ToString());
            }
            // A code shorter than 39 characters is treated as invalid. A new one is generated, and
            // SyncTypeID is reset to 0, so run syncs nothing until a type is chosen again.
            if (String.IsNullOrEmpty(AccessCode) || AccessCode.Length < 39)
            {
                AccessCode = AccessCodeGen.GenerateAccessCode();
                SyncTypeID = 0;
            }
            // Writes the code back through the setter only when it was not read from AccessCodeEnc,
            // so a decrypted code is never stored in plain text.
            if (String.IsNullOrEmpty(AccessCodeEnc))
            {
                AccessCode = AccessCode;
            }

            // The path is reset to LocalDatabase.db under the base folder when it is unset or
            // points to a file that no longer exists.
            if (String.IsNullOrEmpty(LocalDatabase) || !File.Exists(LocalDatabase))
            {
                LocalDatabase = Path.Combine(BaseFolder, "LocalDatabase.db");
            }
        }

        // Mono's registry is not safe for two threads using the key at once: the sync writes
        // while the main window reads.
        private static readonly object keyLock = new object();

        /// <summary>
        /// CreateSubKey opens the key if it exists and creates it otherwise. The caller owns the
        /// returned key, and every caller here disposes it.
        /// </summary>
        private static RegistryKey getRegistryKey()
        {
            return Registry.CurrentUser.CreateSubKey(@"Software\DorleVia\Fusion");
        }

        /// <summary>
        /// A null value deletes the registry value instead of writing it.
        /// RegistryKey.DeleteValue(string) throws ArgumentException when the value is absent, so
        /// setting null on an unset value throws.
        /// </summary>
        private static void setRegValue(string name, string value)
        {            
            lock (keyLock)
            using (RegistryKey rKey = getRegistryKey())
            {
                if (value == null)
                {
                    rKey.DeleteValue(name);
                }
                else
                {
                    rKey.SetValue(name, value, RegistryValueKind.String);
                }
            }
        }
        /// <summary>
        /// Ints are stored as DWORD, which getRegValueAsInt later reads back with an int cast.
        /// </summary>
        private static void setRegValue(string name, int value)
        {
            lock (keyLock)
            using (RegistryKey rKey = getRegistryKey())
            {
                rKey.SetValue(name, value, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Returns null when the value is missing. A value stored with a non-string kind makes the
        /// cast throw InvalidCastException.
        /// </summary>
        public static string getRegValueAsString(string name)
        {
            lock (keyLock)
            using (RegistryKey rKey = getRegistryKey())
            {
                return (string)rKey.GetValue(name);
            }
        }
        /// <summary>
        /// Returns defaultValue when the value is missing. A value that is present must be a DWORD,
        /// or the unboxing cast throws.
        /// </summary>
        private static int getRegValueAsInt(string name, int defaultValue)
        {
            lock (keyLock)
            using (RegistryKey rKey = getRegistryKey())
            {
                object o = rKey.GetValue(name);
                if (o != null)
                {
                    return (int)o;
                }
                return defaultValue;
            }
        }
        
        /// <summary>
        /// True only when the Run value matches the quoted path of the running assembly followed by
        /// /systrayonly, exactly. After the executable moves, this reads false until the value is
        /// set again.
        /// </summary>
        public static bool AutoStart {
            get
            {
                string startupValue = "\"" + Assembly.GetExecutingAssembly().Location + "\" /systrayonly";
                using (RegistryKey rKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                {
                    object o = rKey.GetValue(AutoStartValueName);
                    if (o != null && o is string && (string)o == startupValue)
                    {
                        return true;
                    }
                    return false;
                }
            }
            // True writes the current path. False deletes the value, and the ArgumentException
            // thrown when it is already gone is ignored.
            set
            {
                string startupValue = "\"" + Assembly.GetExecutingAssembly().Location + "\" /systrayonly";
                using (RegistryKey rKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                {
                    if (value)
                    {
                        rKey.SetValue(AutoStartValueName, startupValue);
                    }
                    else
                    {
                        try
                        {
                            rKey.DeleteValue(AutoStartValueName);
                        }
                        catch (ArgumentException)
                        {
                            // NOOP
                        }
                    }
                }
            }
        }

        /// <summary>
        /// All getters read the registry directly, so after this call they return null or their
        /// default values until settings are written again.
        /// </summary>
        public static void EraseAll()
        {
            using (RegistryKey rKey = Registry.CurrentUser.CreateSubKey(@"Software\DorleVia"))
            {
                // Removes every setting under Software\DorleVia\Fusion for the current user.
                rKey.DeleteSubKeyTree("Fusion");
            }
        }

        public static string ImportFolder {
            get
            {
                return getRegValueAsString("ImportFolder");
            }
            set
            {
                setRegValue("ImportFolder", value);
            }
        }
        public static string ImportBakFolder
        {
            get
            {
                return getRegValueAsString("ImportBakFolder");
            }
            set
            {
                setRegValue("ImportBakFolder", value);
            }
        }
        public static string ExportFolder
        {
            get
            {
                return getRegValueAsString("ExportFolder");
            }
            set
            {
                setRegValue("ExportFolder", value);
            }
        }
        public static string ExportBakFolder
        {
            get
            {
                return getRegValueAsString("ExportBakFolder");
            }
            set
            {
                setRegValue("ExportBakFolder", value);
            }
        }
        public static string BCFolder
        {
            get
            {
                return getRegValueAsString("BCFolder");
            }
            set
            {
                setRegValue("BCFolder", value);
            }
        }
        public static string SageFolder
        {
            get
            {
                return getRegValueAsString("SageFolder");
            }
            set
            {
                setRegValue("SageFolder", value);
            }
        }
        /// <summary>
        /// Booleans are stored as a 1 or 0 DWORD, and any nonzero value reads as true. This one
        /// defaults to false.
        /// </summary>
        public static bool AutomaticFusionPdfExport
        {
            get
            {
                return getRegValueAsInt("AutomaticFusionPdfExport", 0) != 0;
            }
            set
            {
                setRegValue("AutomaticFusionPdfExport", value ? 1 : 0);
            }
        }
        public static string PdfFolder
        {
            get
            {
                return getRegValueAsString("PdfFolder");
            }
            set
            {
                setRegValue("PdfFolder", value);
            }
        }
        public static string CompanyName
        {
            get
            {
                return getRegValueAsString("CompanyName");
            }
            set
            {
                setRegValue("CompanyName", value);
            }
        }
        public static string SyncType
        {
            get
            {
                return getRegValueAsString("SyncType");
            }
            set
            {
                setRegValue("SyncType", value);
            }
        }
        /// <summary>
        /// Reads 0 when unset. run treats 0 as no sync type and compares other values with the
        /// SyncType enum.
        /// </summary>
        public static int SyncTypeID
        {
            get
            {
                return getRegValueAsInt("SyncTypeID", 0);
            }
            set
            {
                setRegValue("SyncTypeID", value);
            }
        }
        /// <summary>
        /// Stored in the round-trip "o" format. A missing or unparsable value yields
        /// DateTime.MinValue, because TryParseExact leaves d at its default on failure.
        /// </summary>
        public static DateTime LastSync
        {
            get
            {
                DateTime d = DateTime.MinValue;
                string s = getRegValueAsString("LastSync");
                if (s != null)
                {
                    DateTime.TryParseExact(s, "o", enUS, System.Globalization.DateTimeStyles.None, out d);
                }
                return d;
            }
            set
            {
                setRegValue("LastSync", value.ToString("o"));
            }
        }
        public static string SyncStatus
        {
            get
            {
                return getRegValueAsString("SyncStatus");
            }
            set
            {
                setRegValue("SyncStatus", value);
            }
        }
        /// <summary>
        /// The getter prefers the decrypted AccessCodeEnc, but the setter writes only the plain
        /// AccessCode value. Once AccessCodeEnc is set, a write through this setter does not change
        /// what the getter returns.
        /// </summary>
        public static string AccessCode
        {
            get
            {
                string encrypted = AccessCodeEnc;
                string accessCode;
                if (!String.IsNullOrEmpty(encrypted))
                {
                    accessCode = Encryption.Decrypt(encrypted);
                }
                else
                {
                    accessCode = getRegValueAsString("AccessCode");
                }
                return accessCode;
            }
            set
            {
                setRegValue("AccessCode", value);
            }
        }
        public static string AccessCodeEnc
        {
            get
            {
                return getRegValueAsString("AccessCodeEnc");
            }
            set
            {
                setRegValue("AccessCodeEnc", value);
            }
        }
        public static string LogFile
        {
            get
            {
                return getRegValueAsString("LogFile");
            }
            set
            {
                setRegValue("LogFile", value);
            }
        }
        public static string LogFile2
        {
            get
            {
                return getRegValueAsString("LogFile2");
            }
            set
            {
                setRegValue("LogFile2", value);
            }
        }
        /// <summary>
        /// Defaults to 60 when unset. The range is enforced by Service, not here.
        /// </summary>
        public static int ScheduleMinutes
        {
            get
            {
                return getRegValueAsInt("ScheduleMinutes", ScheduleMinutesDefault);
            }
            set
            {
                setRegValue("ScheduleMinutes", value);
            }
        }
        /// <summary>
        /// Defaults to true when unset.
        /// </summary>
        public static bool NotifyOnTrans
        {
            get
            {
                return getRegValueAsInt("NotifyOnTrans", 1) != 0;
            }
            set
            {
                setRegValue("NotifyOnTrans", value ? 1 : 0);
            }
        }
        /// <summary>
        /// Defaults to true. runQB reads it to decide whether to show an error popup.
        /// </summary>
        public static bool NotifyOnError
        {
            get
            {
                return getRegValueAsInt("NotifyOnError", 1) != 0;
            }
            set
            {
                setRegValue("NotifyOnError", value ? 1 : 0);
            }
        }
        /// <summary>
        /// Defaults to false. runQB reads it to decide whether to show the completion popup.
        /// </summary>
        public static bool NotifyOnSync
        {
            get
            {
                return getRegValueAsInt("NotifyOnSync", 0) != 0;
            }
            set
            {
                setRegValue("NotifyOnSync", value ? 1 : 0);
            }
        }
        public static string QBCompanyFile
        {
            get
            {
                return getRegValueAsString("QBCompanyFile");
            }
            set
            {
                setRegValue("QBCompanyFile", value);
            }
        }
        public static string LocalDatabase
        {
            get
            {
                return getRegValueAsString("LocalDatabase");
            }
            set
            {
                setRegValue("LocalDatabase", value);
            }
        }
        /// <summary>
        /// When true, connectToQuickBooks fails instead of offering to switch to a different open
        /// company file.
        /// </summary>
        public static bool LockCompanyFile
        {
            get
            {
                return getRegValueAsInt("LockCompanyFile", 0) != 0;
            }
            set
            {
                setRegValue("LockCompanyFile", value ? 1 : 0);
            }
        }
        public static bool ProxyEnabled
        {
            get
            {
                return getRegValueAsInt("ProxyEnabled", 0) != 0;
            }
            set
            {
                setRegValue("ProxyEnabled", value ? 1 : 0);
            }
        }
        public static string ProxyServer
        {
            get
            {
                return getRegValueAsString("ProxyServer");
            }
            set
            {
                setRegValue("ProxyServer", value);
            }
        }
        /// <summary>
        /// Defaults to 8080 when unset.
        /// </summary>
        public static int ProxyPort
        {
            get
            {
                return getRegValueAsInt("ProxyPort", 8080);
            }
            set
            {
                setRegValue("ProxyPort", value);
            }
        }
        
        public static int SplitFragmentSize
        {
            get
            {
                return getRegValueAsInt("SplitFragmentSize", DefaultSplitFragmentSize);
            }
            set
            {
                setRegValue("SplitFragmentSize", value);
            }
        }
    }
}
