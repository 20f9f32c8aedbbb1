namespace CymeTec.Models
{
    /// <summary>
    /// Log que se envía al servidor de control.
    /// </summary>
    public class LogData
    {
        public string? level { get; set; }
        public string? source { get; set; }
        public string? message { get; set; }
        public string? stackTrace { get; set; }
    }
}
