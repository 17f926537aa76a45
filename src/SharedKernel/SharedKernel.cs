/*
 * Shared helpers and settings: an empty log holder, local-time and Hijri date conversion, the
 * audit DTO, the process-wide archive folder settings, and deletion of a stored file.
 */
using System.Globalization;

namespace SharedKernel.Global.Helper
{
    public interface ILogData
    {
        LogData LogData { get; set; }
    }

    public class LogData;

    public static class HelperMethods
    {
        /// <summary>
        /// ToLocalTime converts a Utc or Unspecified value as if it were UTC and returns a Local
        /// value unchanged.
        /// </summary>
        public static DateTime GetClientDateTime(DateTime utc) => utc.ToLocalTime();
    }

    public static class DateUtilities
    {
        public static string ConvertDateToHijri(DateTime date, int adjustment)
        {
            // HijriCalendar accepts only adjustments from -2 to 2 and throws outside that range.
            var calendar = new HijriCalendar { HijriAdjustment = adjustment };
            // Formats as year/month/day with a four-digit year and two-digit month and day.
            return $"{calendar.GetYear(date):0000}/{calendar.GetMonth(date):00}/{calendar.GetDayOfMonth(date):00}";
        }
    }
}

namespace SharedKernel.Global.Dto
{
    public class AuditDto
    {
        public int CreatedBy { get; set; }
        public DateTime CreationDate { get; set; }
    }
}

namespace SharedKernel.BLL
{
    public class AppConfiguration
    {
        public string BranchFolder { get; set; } = "";
        public string TempArchiveFolder { get; set; } = "";
    }

    public static class ApplicationContext
    {
        /// <summary>
        /// Static, so one configuration serves the whole process. The tests reassign it for each
        /// test and run tests one at a time.
        /// </summary>
        public static AppConfiguration AppConfiguration { get; set; } = new();
    }
}

namespace SharedKernel.Archive
{
    public class LocalStorageManagement
    {
        public void DeleteFile(string basePath, string folderName, string fileName)
        {
            var path = Path.Combine(basePath, folderName, fileName);
            // A missing file is skipped, so a second call for the same file has no effect.
            if (File.Exists(path)) File.Delete(path);
        }
    }
}
