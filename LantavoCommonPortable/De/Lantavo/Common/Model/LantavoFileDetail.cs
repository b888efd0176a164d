/*
 * Describes a job file and its pages for exchange between client and server. The contracts set
 * IsReference, so the page's FileDetail back reference and the list of pages round-trip as
 * references, and the KnownType entries let raster and vector pages sit in the list of base pages.
 * The download path and the downloading flag carry no DataMember; they are set on the client and
 * raise PropertyChanged on change. A page's InkedAreaRelative relates the inked area to the page
 * size and gives the whole page, 0,0 to 1,1, when the size is missing or has a zero side.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>What is known about a job file: type, pages, where it lies.</summary>
    [DataContract(IsReference = true), KnownType(typeof(LantavoRasterPageDetail)), KnownType(typeof(LantavoVectorPageDetail))]
    public class LantavoFileDetail : INotifyPropertyChanged
    {
        private string _downloadFilePath;
        private bool _downloadingSourceFile;

        public LantavoFileDetail()
        {
            // The list exists from construction on; deserialization can replace it through the
            // setter.
            PageDetails = new List<LantavoPageDetail>();
        }

        [DataMember] public string OriginalFileName { get; set; }
        [DataMember] public string FileFingerprint { get; set; }
        [DataMember] public string FilePoolFileName { get; set; }
        [DataMember] public LantavoFileType FileType { get; set; }
        [DataMember] public LantavoImageDataFormat ImageDataFormat { get; set; }
        [DataMember] public long FileSizeInBytes { get; set; }
        [DataMember] public int TotalNumberOfPages { get; set; }
        /// <summary>Pages of the file; lock the list while reading or changing it.</summary>
        [DataMember] public List<LantavoPageDetail> PageDetails { get; set; }

        /// <summary>Local path of the downloaded file (client side).</summary>
        public string DownloadFilePath
        {
            get => _downloadFilePath;
            // Raises PropertyChanged only when the path really changes, so rebinding to an equal
            // value stays silent.
            set { if (_downloadFilePath != value) { _downloadFilePath = value; OnPropertyChanged(nameof(DownloadFilePath)); } }
        }

        public bool DownloadingSourceFile
        {
            get => _downloadingSourceFile;
            set { if (_downloadingSourceFile != value) { _downloadingSourceFile = value; OnPropertyChanged(nameof(DownloadingSourceFile)); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Counts the entries in PageDetails, not TotalNumberOfPages, and treats a null list as 0.
        /// </summary>
        public override string ToString() => $"{OriginalFileName} ({FileType}, {PageDetails?.Count ?? 0} pages)";
    }

    /// <summary>What is known about one page of a file.</summary>
    [DataContract(IsReference = true)]
    public class LantavoPageDetail : INotifyPropertyChanged
    {
        /// <summary>
        /// Points back at the owning file; IsReference on both contracts keeps this cycle
        /// serializable.
        /// </summary>
        [DataMember] public LantavoFileDetail FileDetail { get; set; }
        [DataMember] public int PageIndex { get; set; }
        [DataMember] public string Title { get; set; }
        /// <summary>Page size in millimeters.</summary>
        [DataMember] public LantavoMillimeterSize Size { get; set; } = new LantavoMillimeterSize();
        /// <summary>The inked part of the page in millimeters.</summary>
        [DataMember] public LantavoMillimeterRectangle InkedArea { get; set; } = new LantavoMillimeterRectangle();
        [DataMember] public LantavoColorMode ColorMode { get; set; }
        [DataMember] public LantavoCorner LegendLocation { get; set; }
        /// <summary>The colour spaces found on the page.</summary>
        [DataMember] public List<LantavoColorSpaceInfo> ColorSpaceInfos { get; set; }

        /// <summary>The inked part relative to the page size.</summary>
        public LantavoRelativeRectangle InkedAreaRelative =>
            Size == null || Size.Width == 0 || Size.Height == 0
                ? new LantavoRelativeRectangle(0, 0, 1, 1)
                : new LantavoRelativeRectangle(InkedArea.CreateRelativeRectangle(new LantavoMillimeterRectangle(0, 0, Size.Width, Size.Height)));

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public override string ToString() => $"Page {PageIndex} {Size}";
    }

    /// <summary>A raster page: it has a resolution.</summary>
    [DataContract(IsReference = true)]
    public class LantavoRasterPageDetail : LantavoPageDetail
    {
        /// <summary>
        /// Only raster pages carry a resolution; vector pages add nothing to the base.
        /// </summary>
        [DataMember] public LantavoResolution Resolution { get; set; }
    }

    /// <summary>A vector page.</summary>
    [DataContract(IsReference = true)]
    public class LantavoVectorPageDetail : LantavoPageDetail
    {
    }
}

namespace De.Lantavo.Common
{
    using System.Runtime.Serialization;

    /// <summary>A corner of a page.</summary>
    [DataContract]
    public enum LantavoCorner
    {
        /// <summary>
        /// As the zero value, None is what an unset LegendLocation reads as.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] NorthWest = 1,
        [EnumMember] NorthEast = 2,
        [EnumMember] SouthWest = 3,
        [EnumMember] SouthEast = 4,

        /// <summary>
        /// The aliases share values with the compass names, so both spellings compare equal; only
        /// the compass members are marked EnumMember.
        /// </summary>
        Unknown = None, TopLeft = NorthWest, TopRight = NorthEast, BottomLeft = SouthWest, BottomRight = SouthEast,
    }
}
