namespace belvaLio.Models
{
    /// <summary>
    /// Fields every reply of the web service carries; the JSON keys are lower-case and Json.NET
    /// matches them without regard to case.
    /// </summary>
    public class Response
    {
        public string Status { get; set; }
        public string Message { get; set; }
    }
}
