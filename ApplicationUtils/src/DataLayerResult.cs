/*
 * A failure result from the data layer that can also carry the exception behind it.
 */
using System;

namespace ApplicationUtils
{
    public class DataLayerResult : ActionResult
    {
        public Exception InnerException { get; set; }

        public static DataLayerResult Failure(string message)
        {
            return new DataLayerResult()
            {
                Status = ActionStatus.Failure,
                Message = message
            };
        }
        /// <summary>
        /// Keeps the caught exception with the message; the one-argument overload leaves
        /// InnerException null.
        /// </summary>
        public static DataLayerResult Failure(Exception innerException, string message)
        {
            return new DataLayerResult()
            {
                Status = ActionStatus.Failure,
                Message = message,
                InnerException = innerException
            };
        }
    }
}
