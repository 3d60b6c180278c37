/*
 * Results of creating an entity: the non-generic class reports the new Guid, and the generic one
 * returns the created object. Neither Success factory sets Message, so it stays null.
 */
using System;

namespace ApplicationUtils
{
    public class EntityCreationResult : ActionResult
    {
        public Guid Id { get; set; }
        public static new EntityCreationResult Success(Guid id)
        {
            return new EntityCreationResult()
            {
                Status = ActionStatus.Success,
                Id = id
            };
        }

        /// <summary>
        /// Id is left as Guid.Empty on failure.
        /// </summary>
        public static new EntityCreationResult Failure(string message)
        {
            return new EntityCreationResult()
            {
                Status = ActionStatus.Failure,
                Message = message
            };
        }
    }
    /// <summary>
    /// Unlike ActionResult&lt;T&gt;, T has no class constraint and Entity has a public setter, so
    /// value types are allowed.
    /// </summary>
    public class EntityCreationResult<T> : ActionResult
    {
        public T Entity { get; set; }
        public static new EntityCreationResult<T> Success(T entity)
        {
            return new EntityCreationResult<T>()
            {
                Status = ActionStatus.Success,
                Entity = entity
            };
        }

        public static new EntityCreationResult<T> Failure(string message)
        {
            return new EntityCreationResult<T>()
            {
                Status = ActionStatus.Failure,
                Message = message
            };
        }
    }
}
