/*
 * Builds a LantavoClientPreviewManager whose previews live in a ClientPreviews folder under an
 * application data base directory, creating both folders through an injected
 * ILantavoCheckOrCreateDirectory; the small LantavoCheckOrCreateDirectory class is a default
 * implementation that delegates to LantavoNewTools.
 */
using System;
using System.IO;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoCheckOrCreateDirectory : ILantavoCheckOrCreateDirectory
    {
        #region Implementation of ILantavoCheckOrCreateDirectory

        public DirectoryInfo CheckOrCreateDirectory(string path)
            => LantavoNewTools.CheckOrCreateDirectory(path);
        #endregion
    }
    public static class LantavoPreviewManagerFactory
    {
        private const string _clientPreviewsSubDirectoryName = "ClientPreviews";

        public static LantavoClientPreviewManager CreateInstance(ILantavoPreviewProxy previewProxy, string applicationDataPath, ILantavoCheckOrCreateDirectory checkOrCreateDirectory,
            ILantavoGraphicsEngineController graphicsEngineController, ILantavoJobItemsController jobItemsController)
        {
            if (checkOrCreateDirectory == null)
            {
                throw new ArgumentNullException(nameof(checkOrCreateDirectory));
            }

            if (previewProxy == null)
            {
                {
                    throw new ArgumentNullException(nameof(previewProxy));
                }
            }

            if (jobItemsController == null)
            {
                {
                    throw new ArgumentNullException(nameof(jobItemsController));
                }
            }

            // A null path falls back to the temp path, so the factory still yields a usable
            // directory without a configured location.
            if (applicationDataPath == null)
            {
                applicationDataPath = LantavoNewTools.GetTempPath();
            }

            // The path is made absolute by GetRootedPath, which is given the ApplicationData
            // special folder with the Create option; the base folder is created before its
            // subfolder, since the subfolder lives inside it.
            var absoluteBasePath = LantavoNewTools.GetRootedPath(applicationDataPath, null, Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
            checkOrCreateDirectory.CheckOrCreateDirectory(absoluteBasePath);

            // For example, a base path of C:\Data gives C:\Data\ClientPreviews on Windows.
            var previewSubDirectoryPath = Path.Combine(absoluteBasePath, _clientPreviewsSubDirectoryName);
            checkOrCreateDirectory.CheckOrCreateDirectory(previewSubDirectoryPath);

            var lantavoClientPreviewManager = new LantavoClientPreviewManager(previewProxy, previewSubDirectoryPath, graphicsEngineController, jobItemsController);

            return lantavoClientPreviewManager;
        }
    }
}
