/*
 * One-method contract that turns a path string into a DirectoryInfo.
 */
using System.IO;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoCheckOrCreateDirectory
    {
        DirectoryInfo CheckOrCreateDirectory(string path);
    }
}
