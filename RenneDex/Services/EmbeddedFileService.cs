/*
 * Reads text files embedded as manifest resources in the executing assembly, looking them up under
 * the "RenneDex.Graphics." prefix plus the given filename and returning an empty string when no
 * such resource exists.
 */
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using RenneDex.DataAccess.Services;

namespace RenneDex.Services
{
    public class EmbeddedFileService : IFileService
    {
        private Assembly _assembly;

        private Assembly CurrentAssembly => _assembly ??= Assembly.GetExecutingAssembly();

        public async Task<string> LoadTextFile(string filename)
        {
            using var stream = CurrentAssembly.GetManifestResourceStream("RenneDex.Graphics." + filename);
            if (stream != null)
            {
                using var reader = new StreamReader(stream);
                return await reader.ReadToEndAsync();
            }

            return string.Empty;
        }
    }
}
