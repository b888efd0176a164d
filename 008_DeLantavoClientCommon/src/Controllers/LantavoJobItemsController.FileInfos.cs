using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common.Controllers
{
    public partial class LantavoJobItemsController
    {
        /// <summary>
        /// Returns one file info per path, in the order of the paths.
        /// </summary>
        public List<ILantavoFileInfo> CreateFileInfosFromFilePaths(IEnumerable<string> filePaths)
        {
            return (filePaths ?? Enumerable.Empty<string>()).Select(path => _fileSystemFactory.CreateFileInfo(path)).ToList();
        }
    }
}
