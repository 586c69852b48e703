namespace Manager.DnpHandlers
{
    /// <summary>
    /// Port and Count are filled by Check only.
    /// </summary>
    public class DnpResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Code { get; set; }
        public string Status { get; set; }
        public int Count { get; set; }
        public int Port { get; set; }
    }
}
