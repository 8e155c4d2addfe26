/*
 * Declares one async call that takes a file name and yields a string.
 */
using System.Threading.Tasks;

namespace RenneDex.DataAccess.Services
{
    public interface IFileService
    {
        Task<string> LoadTextFile(string filename);
    }
}
