namespace Manager.ValidatorHandlers
{
    /// <summary>
    /// Port is filled by Search only.
    /// </summary>
    public class ValidatorResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Port { get; set; }
    }
}
