using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common.Controllers
{
    public partial class LantavoJobItemsController
    {
        /// <summary>
        /// Returns one file info per path of an existing file, in the order of the paths.
        /// </summary>
        public List<ILantavoFileInfo> CreateFileInfosFromFilePaths(IEnumerable<string> filePaths)
        {
            return (filePaths ?? Enumerable.Empty<string>()).Select(path => _fileSystemFactory.CreateFileInfo(path)).Where(fileInfo => fileInfo.Exists).ToList();
        }
    }
}
