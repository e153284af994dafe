namespace PrivaTo.Rest.Controllers.FormModeler
{
    /// <summary>
    /// Define methods to handle the cache for the Form Builder
    /// </summary>
    public interface IBuildCache
    {
        /// <summary>
        /// Add and item to the cache
        /// </summary>
        /// <param name="key">The key to be added</param>
        /// <param name="user">The current user</param>
        /// <param name="value">The value to be added</param>
        /// <returns>True if the Item was added, false otherwise</returns>
        bool Add(string key, string user, object value);

        /// <summary>
        /// Get the value of a key in cache
        /// </summary>
        /// <param name="key">The key to get the values</param>
        /// <param name="user">The current user</param>
        /// <returns>The value in the cache</returns>
        object GetValue(string key, string user);

        /// <summary>
        /// Delete an item in the cache
        /// </summary>
        /// <param name="key">The key to be deleted</param>
        /// <param name="user">The current user</param>
        void Delete(string key, string user);
    }
}
