namespace CANEthernet_Flash_Tool
{
    /// <summary>
    /// Level of a log line; InsertMsg picks the log colour by it.
    /// </summary>
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warn,
        Error,
        Assert
    }
}
