/*
 * One progress or error message raised during a migration run.
 */
namespace MigrationManager
{
    public class MigrationEventArg
    {
        public string Message { get; set; }

        public SeverityLevel SeverityLevel { get; set; }
    }
}
