using System.Threading.Tasks;
using Xamarin.Essentials;

namespace RenneDex.Services
{
    /// <summary>
    /// Secure key/value storage as EncryptionUtils reads and writes it.
    /// </summary>
    public interface ISecuredStorageWrapper
    {
        Task<string> GetStoredValueAsync(string key);
        Task SetStoredValueAsync(string key, string value);
    }

    /// <summary>
    /// ISecuredStorageWrapper over Xamarin.Essentials SecureStorage.
    /// </summary>
    public class SecuredStorageWrapper : ISecuredStorageWrapper
    {
        public Task<string> GetStoredValueAsync(string key)
        {
            return SecureStorage.GetAsync(key);
        }

        public Task SetStoredValueAsync(string key, string value)
        {
            return SecureStorage.SetAsync(key, value);
        }
    }
}
