using System;
using System.IO;

namespace EllaLioSupport
{
    /// <summary>
    /// The product's error log, at the ErrorLogLocation that the installer records:
    /// &lt;LocalApplicationData&gt;\EllaLio\Log\ErrorLog.txt.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Appends one record, laid out as the installer's Helper.WriteException lays them, and
        /// creates the folder when it is missing. Every error is swallowed so logging never throws.
        /// </summary>
        public static void WriteLogEntries(Exception ex, string functionName)
        {
            try
            {
                var logDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EllaLio", "Log");
                Directory.CreateDirectory(logDirectory);
                File.AppendAllText(Path.Combine(logDirectory, "ErrorLog.txt"), string.Join(Environment.NewLine,
                    "Date -:" + DateTime.Now.ToString(),
                    "Function Name -:" + functionName,
                    "Exception -:" + ex.Message,
                    "Inner Exception -:" + Convert.ToString(ex.InnerException?.Message),
                    "Exceptin Stack Trace -:" + Convert.ToString(ex.StackTrace),
                    "InnerException Stack Trace -:" + Convert.ToString(ex.InnerException?.StackTrace),
                    "--------------------------------------------------------------",
                    string.Empty));
            }
            catch (Exception)
            {
            }
        }
    }
}
