/*
 * A failure result that also names the argument that was out of range; its factory always sets
 * Status to Failure.
 */
namespace ApplicationUtils
{
    public class ArgumentOutOfRangeResult : ActionResult
    {
        public string Argument { get; set; }

        public new static ArgumentOutOfRangeResult Failure(string argument, string message)
        {
            return new ArgumentOutOfRangeResult()
            {
                Status = ActionStatus.Failure,
                Message = message,
                Argument = argument
            };
        }
    }
}
