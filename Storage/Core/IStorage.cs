/*
 * Abstracts a storage backend that resolves a path to an item asynchronously.
 */
using System.Threading.Tasks;

namespace Storage.Core
{
    public interface IStorage
    {
        Task<IStorageItem> GetItem(string path);
    }
}
