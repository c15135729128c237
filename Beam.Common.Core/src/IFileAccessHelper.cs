/*
 * Builds a local path for a file name, with an optional storage path that defaults to null.
 */
namespace Beam.Common.Core
{
    public interface IFileAccessHelper
    {
        string GetLocalFilePath(string filename, string storagePath = null);
    }
}
