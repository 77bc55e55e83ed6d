/*
 * Wraps one LogEntry for display and maps its level text to a brush: the six named levels get
 * fixed colours, and any other text falls back to black.
 */
using WelnoTra.WebApi.Models;
using System.Windows.Media;

namespace WelnoTra.ProxyPlayground.ViewModels;

public class LogEntryViewModel
{
    public LogEntry Entity { get; }

    public LogEntryViewModel(LogEntry entity) => Entity = entity;

    /// <summary>Colour hint for the level column.</summary>
    public Brush LevelBrush => Entity.LogLevel switch
    {
        "Trace" => Brushes.Gray,
        "Debug" => Brushes.DarkGray,
        "Info" => Brushes.Black,
        "Warn" => Brushes.DarkOrange,
        "Error" => Brushes.Red,
        "Fatal" => Brushes.DarkRed,
        _ => Brushes.Black,
    };
}
