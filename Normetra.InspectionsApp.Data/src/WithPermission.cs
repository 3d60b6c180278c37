/*
 * Pairs the outcome of a permission check with an entity of type T. Each static factory builds one
 * outcome, and only Allowed sets the entity.
 */
namespace Normetra.InspectionsApp.Data
{
    public class WithPermission<T>
    {
        public SecurityResultStatus SecurityResultStatus { get; set; }
        public T Entity { get; set; }

        public static WithPermission<T> Allowed(T entity)
        {
            return new WithPermission<T>
            {
                SecurityResultStatus = SecurityResultStatus.Allowed,
                Entity = entity
            };
        }

        /// <summary>
        /// Entity is left at default(T), which is null for reference types.
        /// </summary>
        public static WithPermission<T> Denied()
        {
            return new WithPermission<T>
            {
                SecurityResultStatus = SecurityResultStatus.Denied
            };
        }
        
        /// <summary>
        /// Like Denied, this leaves Entity at default(T).
        /// </summary>
        public static WithPermission<T> AccountDisabled()
        {
            return new WithPermission<T>
            {
                SecurityResultStatus = SecurityResultStatus.AccountDisabled
            };
        }
    }
}
