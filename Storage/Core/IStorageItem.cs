/*
 * Describes one stored entry: existence and kind checks, name and path, child listing and content
 * download.
 */
using System.Threading.Tasks;

namespace Storage.Core
{
    public interface IStorageItem
    {
       bool Exists();

       bool IsFile();

       bool IsDir();

       string Name { get; }

       string Path { get; }

       Task<IStorageItem[]> GetItems();

       Task<byte[]> Read();
    }
}
