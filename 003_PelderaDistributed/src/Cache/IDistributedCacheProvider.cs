using System;
using System.Threading.Tasks;

namespace Peldera.Distributed.Cache
{
    /// <summary>
    /// Cache contract; values and grouped fields share one key space, and every write takes an
    /// expiration time.
    /// </summary>
    public interface IDistributedCacheProvider
    {
        /// <summary>
        /// Retrieve a key from the provider. Considers Timeout Policy.
        /// </summary>
        /// <typeparam name="T">Return type. If is nullable and the value in provider is null, doesn't considers Timeout Policies.</typeparam>
        /// <param name="key">Key Identifier.</param>
        /// <param name="keyExpirationTime">Renew key expiration time. Only applicable to a Sliding Expiration Policy.</param>
        /// <returns>The T value from the key or NULL if doesn't exists.</returns>
        Task<T> GetValue<T>(string key, TimeSpan? keyExpirationTime = null);

        /// <summary>
        /// Set a Key value with the value. If exists it replaces the value.
        /// </summary>
        /// <typeparam name="T">Value/Key type.</typeparam>
        /// <param name="key">Key Identifier.</param>
        /// <param name="value">Value for setting. If null is a requirement. Use <see cref="RemoveKey"/>.</param>
        /// <param name="keyExpirationTime">Expiration Time. Only applicable to a Sliding Expiration Policy.</param>
        /// <returns>TRUE if the Key is set/replaced or FALSE if not.</returns>
        Task<bool> PutValue<T>(string key, T value, TimeSpan keyExpirationTime);

        /// <summary>
        /// Removes a Key.
        /// </summary>
        /// <param name="key">Key Identifier.</param>
        /// <returns>TRUE if successfully removed the key or FALSE if not.</returns>
        Task<bool> RemoveKey(string key);

        /// <summary>
        /// Sets a Value at the Key location only when is empty.
        /// </summary>
        /// <typeparam name="T">Key/Value type.</typeparam>
        /// <param name="key">Key Identifier.</param>
        /// <param name="value">Value for setting. If null is a requirement. Use <see cref="RemoveKey"/>.</param>
        /// <param name="keyExpirationTime">Expiration Time. Only applicable to a Sliding Expiration Policy.</param>
        /// <returns>If the value is already set returns FALSE and if is successfully set returns TRUE.</returns>
        Task<bool> SetNxValue<T>(string key, T value, TimeSpan keyExpirationTime);

        /// <summary>
        /// Removes all keys starting with a prefix.
        /// </summary>
        /// <returns>How many keys has been removed.</returns>
        Task<long> RemoveByPrefix(string keyPrefix);

        /// <summary>
        /// Sets a value to a member in a group.
        /// </summary>
        /// <typeparam name="T">Member Field/Value type.</typeparam>
        /// <param name="groupKey">Group Key Identifier.</param>
        /// <param name="field">Member Field Identifier.</param>
        /// <param name="value">Field Value. If NULL is a requirement.</param>
        /// <param name="keyExpirationTime">Key Expiration Time. Only applicable to a Sliding Expiration Policy.</param>
        /// <returns>TRUE if the field is set/replaced or FALSE if not.</returns>
        Task<bool> PutGroupValue<T>(string groupKey, string field, T value, TimeSpan keyExpirationTime);

        /// <summary>
        /// Retrieves the member's field value. Considers Timeout Policy.
        /// </summary>
        /// <typeparam name="T">Return type. If is nullable and the value in provider is null, doesn't considers Timeout Policies.</typeparam>
        /// <param name="groupKey">Group Key Identifier.</param>
        /// <param name="field">Member Field Identifier.</param>
        /// <param name="keyExpirationTime">Renew key expiration time. Only applicable to a Sliding Expiration Policy.</param>
        /// <returns>The T value from the member's field or NULL if not found.</returns>
        Task<T> GetGroupValue<T>(string groupKey, string field, TimeSpan? keyExpirationTime = null);

        /// <summary>
        /// Removes a Group Key.
        /// </summary>
        /// <param name="groupKey">Group Key Identifier.</param>
        /// <returns>TRUE if the Group Key has been removed or FALSE if not.</returns>
        Task<bool> RemoveGroup(string groupKey);

        /// <summary>
        /// Removes a member's field from the Group Key.
        /// </summary>
        /// <param name="groupKey">Group Key Identifier.</param>
        /// <param name="field">Member Field Identifier.</param>
        /// <returns>TRUE if the member's field has been removed or FALSE if not.</returns>
        Task<bool> RemoveGroupField(string groupKey, string field);
    }
}
