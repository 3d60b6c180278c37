namespace MigrationManager
{
    /// <summary>
    /// Outcome of one Up or Down; a false Success makes the manager roll back the run.
    /// </summary>
    public class MigrationResult
    {
        public bool Success { get; private set; }
        public string Message { get; private set; }

        public MigrationResult(bool success, string message = "")
        {
            Success = success;
            Message = message;
        }
    }
}
