namespace MigrationManager
{
    /// <summary>
    /// Severity attached to each migration event message.
    /// </summary>
    public enum SeverityLevel
    {
        Information,
        Error
    }
}
