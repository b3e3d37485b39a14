/*
 * Supplies the read-only values shown in an About view: the database version, the application
 * version and build time, the referenced assemblies, and when the database was last updated. Each
 * getter works things out again on every read and catches any exception. On failure it returns a
 * placeholder: an empty string, an empty list, or a DateTime of zero ticks.
 */
using ERODS.Util;
using LANMEMEX.ELD.Data.Local;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ERODS.ViewModels
{
    public class AboutViewModel
    {
        public String DBVersion
        {
            get
            {
                try
                {
                    // The version is the whole text of a file under the user's roaming application
                    // data folder. If the file is missing or unreadable, the result is an empty
                    // string.
                    return System.IO.File.ReadAllText(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LANMEMEX\\ERODS\\DB\\DB_Version.txt"));
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }
        public string eRODSVersion
        {
            get
            {
                try
                {
                    // The version comes from the entry assembly, that is, the process's starting
                    // executable, not from the assembly that holds this class.
                    return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }
        public DateTime eRODSBuildDateTime
        {
            get
            {
                try
                {
                    // GetLinkerTime reads the linker timestamp from the entry assembly file's PE
                    // header and converts it to local time. If the file can't be read, the result
                    // is zero ticks.
                    return Util.AssemblyInfo.GetLinkerTime(System.Reflection.Assembly.GetEntryAssembly());
                }
                catch (Exception)
                {
                    return new DateTime(0);
                }
            }
        }

        public IEnumerable<string> ReferencedAssemblies
        {
            get
            {
                try
                {
                    return GetReferencedAssemblies.GetReferencedAssembliesRecursive(Assembly.GetEntryAssembly()).Select(a => string.Format("{0} ({1})", a.Key, a.Value.GetName().Version.ToString())).OrderBy(x => x);
                }
                catch (Exception)
                {
                    return new string[]{ };
                }
            }
        }
        public DateTime DBUpdate
        {
            get
            {
                try
                {
                    // The stored config value is Unix seconds. For example, "3600" gives one hour
                    // after the epoch in UTC, which is then shifted to local time. A missing or
                    // non-numeric value makes the conversion throw, and the catch handles it.
                    var dateTime = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(LocalDataAccess.GetConfigValue("last_db_update")));
                    dateTime = dateTime.ToLocalTime();
                    return dateTime.DateTime;
                }
                catch (Exception)
                {
                    return new DateTime(0);
                }
            }
        }
    }
}
