using System;
using System.IO;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>Folders the file picker offers as roots.</summary>
    public enum LantavoKnownFolder
    {
        Desktop,
        Documents,
        Downloads,
        Pictures,
        Videos,
        Favorites,
        Links,
        Remote,
        ComputerFolder,
        NetworkFolder,
    }

    /// <summary>Paths and display names of the known folders.</summary>
    public static class LantavoKnownFolders
    {
        /// <summary>The path of a known folder of the current user; null for the virtual ones (computer, network).</summary>
        public static string GetPath(LantavoKnownFolder knownFolder)
        {
            var profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            switch (knownFolder)
            {
                case LantavoKnownFolder.Desktop: return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                case LantavoKnownFolder.Documents: return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                case LantavoKnownFolder.Pictures: return Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                case LantavoKnownFolder.Videos: return Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                case LantavoKnownFolder.Favorites: return Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
                case LantavoKnownFolder.Downloads: return Path.Combine(profile, "Downloads");
                case LantavoKnownFolder.Links: return Path.Combine(profile, "Links");
                case LantavoKnownFolder.Remote: return Path.Combine(profile, "Remote");
                default: return null;
            }
        }

        /// <summary>The localized name of a known folder (resource "_EditorString_" + name), else the folder's own name.</summary>
        public static string GetLocalizedDisplayName(LantavoKnownFolder knownFolder)
        {
            var name = knownFolder == LantavoKnownFolder.ComputerFolder ? "Computer"
                     : knownFolder == LantavoKnownFolder.NetworkFolder ? "Network"
                     : knownFolder.ToString();
            var localized = LantavoLocalization.GetLocalizedObject(null, "_EditorString_" + name, nameof(LantavoKnownFolders)) as string;
            if (!string.IsNullOrEmpty(localized))
                return localized;

            var path = GetPath(knownFolder);
            return string.IsNullOrEmpty(path) ? name : Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));
        }
    }

    /// <summary>Display name of a drive.</summary>
    public static class LantavoDriveLabel
    {
        /// <summary>"Label (C:\)" if the drive has a volume label, else the drive name.</summary>
        public static string GetDriveLabel(string driveName)
        {
            try
            {
                var label = new DriveInfo(driveName).VolumeLabel;
                return string.IsNullOrEmpty(label) ? driveName : label + " (" + driveName + ")";
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                return driveName;
            }
        }
    }
}
