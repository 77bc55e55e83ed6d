using System;

namespace WelnoTra.WebApi.Models
{
    /// <summary>
    /// One line of the server log; LogLevel is one of Trace, Debug, Info, Warn, Error, Fatal.
    /// </summary>
    public class LogEntry
    {
        public string Id { get; set; } = "";
        public DateTime Date { get; set; }
        public string LogLevel { get; set; } = "";
        public string Message { get; set; } = "";
    }
}
