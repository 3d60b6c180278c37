/*
 * Results that operations return as a status and a message, built through static factories.
 * ActionResult<T> adds an entity payload and hides the base factories with typed ones, so the
 * result type follows the factory that is called.
 */
using System;

namespace ApplicationUtils
{
    /// <summary>
    /// Success is the zero value, so a result created without a factory reads as Success.
    /// </summary>
    public enum ActionStatus
    {
        Success,
        Failure
    }

    public class ActionResult
    {
        public string Message { get; set; }
        public ActionStatus Status { get; set; }

        public static ActionResult Success()
        {
            return new ActionResult()
            {
                Status = ActionStatus.Success,
                Message = String.Empty
            };
        }
        public static ActionResult Failure(string message)
        {
            return new ActionResult()
            {
                Status = ActionStatus.Failure,
                Message = message
            };
        }
    }
    public class ActionResult<T> : ActionResult where T : class
    {
        /// <summary>
        /// The private setter means only code in this class, such as its factories, can set Entity.
        /// </summary>
        public T Entity { get; private set; }

        /// <summary>
        /// Message is not set here and stays null, while the non-generic Success sets an empty
        /// string.
        /// </summary>
        public static new ActionResult<T> Success(T entity)
        {
            return new ActionResult<T>()
            {
                Status = ActionStatus.Success,
                Entity = entity
            };
        }

        public static new ActionResult<T> Failure(string message)
        {
            return new ActionResult<T>()
            {
                Status = ActionStatus.Failure,
                Message = message
            };
        }
    }
}
