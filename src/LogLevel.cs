namespace ACEConnectorForSkype
{
    /// <summary>
    /// Log levels in rising order of detail. A message is written when its level is not above
    /// the configured one.
    /// </summary>
    public enum LogLevel
    {
        None,
        Error,
        Debug,
        Verbose
    }
}
