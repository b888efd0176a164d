using System;
using System.IO;

namespace De.Lantavo.Common.FileSystem
{
    // Constructor the WPF client (018) calls with a file the file picker already holds.
    public partial class LantavoFileInfo
    {
        public LantavoFileInfo(FileInfo fileInfo)
        {
            _fileInfo = fileInfo ?? throw new ArgumentNullException(nameof(fileInfo));
        }
    }
}
