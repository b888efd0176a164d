using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine {
    /// <summary>
    /// Event arguments containing information about a retrieved file detail (discovered by a graphics engine call).
    /// </summary>
    public class LantavoFileDetailDetectEventArgs : EventArgs {
        /// <summary>
        /// Gets the file detail.
        /// </summary>
        public LantavoFileDetail FileDetail { get; private set; }

        /// <summary>
        /// Gets the tag.
        /// </summary>
        public object Tag { get; private set; }

        /// <summary>
        /// Gets or sets the log file.
        /// </summary>
        public string LogFile { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoFileDetailDetectEventArgs"/> class.
        /// </summary>
        /// <param name="fileDetail">The file detail.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="logFile">The log file.</param>
        public LantavoFileDetailDetectEventArgs(LantavoFileDetail fileDetail, object tag, string logFile) {
            // All three values are stored exactly as passed; no null check is done, so FileDetail
            // and Tag may be null for handlers to deal with.
            this.FileDetail = fileDetail;
            this.Tag = tag;
            this.LogFile = logFile;
        }
    }

    /// <summary>Event arguments containing information about a retrieved file detail (discovered by a graphics engine call).</summary>
    public class LantavoPageDetailDetectEventArgs : EventArgs {
        /// <summary>Gets the page detail.</summary>
        public LantavoPageDetail PageDetail { get; private set; }

        /// <summary>Gets or sets the index of the page detail within the list of page details.</summary>
        /// <value>The index of the <see cref="LantavoPageDetail" /> within the list of all retrieved <see cref="LantavoPageDetail" />s.</value>
        public int IndexWithinPageDetails { get; private set; }

        /// <summary>Gets the tag.</summary>
        public object Tag { get; private set; }

        /// <summary>Initializes a new instance of the <see cref="LantavoPageDetailDetectEventArgs" /> class.</summary>
        /// <param name="pageDetail">The page detail.</param>
        /// <param name="indexWithinPageDetails">
        /// The index of the <see cref="LantavoPageDetail" />
        /// within the list of all retrieved <see cref="LantavoPageDetail" />s.
        /// </param>
        /// <param name="tag">The tag.</param>
        public LantavoPageDetailDetectEventArgs(LantavoPageDetail pageDetail, int indexWithinPageDetails, object tag) {
            // IndexWithinPageDetails is stored unchecked, so a handler that indexes a page detail
            // list with it must do its own range check.
            PageDetail = pageDetail;
            IndexWithinPageDetails = indexWithinPageDetails;
            Tag = tag;
        }
    }

    /// <summary>Event arguments containing cost tracking data.</summary>
    public class LantavoCostTrackingEventArgs : EventArgs {
        /// <summary>Gets the cost tracking data.</summary>
        public LantavoCostTrackingData CostTrackingData { get; private set; }

        /// <summary>
        /// Gets the internal identifier of the print object.
        /// </summary>
        /// <value>The internal identifier of the print object.</value>
        public long PrintObjectId { get; private set; }

        /// <summary>Initializes a new instance of the <see cref="LantavoCostTrackingEventArgs" /> class.</summary>
        /// <param name="costTrackingData">The cost tracking data.</param>
        /// <param name="printObjectId">The internal identifier of the print object.</param>
        public LantavoCostTrackingEventArgs(LantavoCostTrackingData costTrackingData, long printObjectId) {
            // PrintObjectId is the key a handler uses to match this cost tracking data with its
            // print object; it is passed through unchanged.
            CostTrackingData = costTrackingData;
            PrintObjectId = printObjectId;
        }
    }

    /// <summary>Event arguments containing information about an updated page of a multipage PS file.</summary>
    public class LantavoMultipagePsEventArgs : EventArgs {
        /// <summary>Gets the page file path.</summary>
        public string PageFilePath { get; private set; }

        /// <summary>Gets the index of the page.</summary>
        /// <value>The index of the page.</value>
        public int PageIndex { get; private set; }

        /// <summary>Initializes a new instance of the <see cref="LantavoMultipagePsEventArgs" /> class.</summary>
        /// <param name="pageFilePath">The page file path.</param>
        /// <param name="pageIndex">Index of the page.</param>
        public LantavoMultipagePsEventArgs(string pageFilePath, int pageIndex) {
            // PageIndex is stored as given, so whether it starts at zero or one depends on the
            // engine that raises the event.
            PageFilePath = pageFilePath;
            PageIndex = pageIndex;
        }
    }

    /// <summary>Event arguments containing information about an updated page of a multipage PS file including print set information.</summary>
    public class LantavoMultipagePsSeparatedEventArgs : EventArgs {
        /// <summary>Gets the page file path.</summary>
        public string PageFilePath { get; private set; }

        /// <summary>Gets the index of the page.</summary>
        /// <value>The index of the page.</value>
        public int PageIndex { get; private set; }

        /// <summary>Gets the print set information.</summary>
        public LantavoPrintSet PrintSet { get; private set; }

        /// <summary>Initializes a new instance of the <see cref="LantavoMultipagePsSeparatedEventArgs" /> class.</summary>
        /// <param name="pageFilePath">The page file path.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="printSet">The print set information.</param>
        public LantavoMultipagePsSeparatedEventArgs(string pageFilePath, int pageIndex, LantavoPrintSet printSet) {
            // PrintSet is kept beside the page path so a handler can tell which print set a
            // separated page belongs to without another lookup.
            PageFilePath = pageFilePath;
            PageIndex = pageIndex;
            PrintSet = printSet;
        }
    }

    /// <summary>Event arguments containing information about some graphic data that was received (scanned or generated over graphics engine intern).</summary>
    public class LantavoGraphicDataReceivedEventArgs : EventArgs {
        /// <summary>Gets the graphic data.</summary>
        public byte[] Data { get; private set; }

        /// <summary>Gets a value indicating whether this is the last data message.</summary>
        public bool EndOfData { get; private set; }

        /// <summary>Initializes a new instance of the <see cref="LantavoGraphicDataReceivedEventArgs" /> class.</summary>
        /// <param name="data">The graphic data.</param>
        /// <param name="endOfData">if set to <c>true</c> [end of data].</param>
        public LantavoGraphicDataReceivedEventArgs(byte[] data, bool endOfData) {
            // The data array is kept by reference, not copied; a handler that holds on to it past
            // the event should copy it if the sender may reuse the buffer. EndOfData marks the
            // last message, and that message may still carry data.
            Data = data;
            EndOfData = endOfData;
        }
    }

    /// <summary>Event arguments containing the format of data that will be received.</summary>
    public class LantavoGraphicDataInitEventArgs : EventArgs {
        /// <summary>Gets the format of the graphic data.</summary>
        public LantavoGraphicsDataFormat DataFormat { get; private set; }

        /// <summary>Initializes a new instance of the <see cref="LantavoGraphicDataInitEventArgs" /> class.</summary>
        /// <param name="dataFormat">The format of the graphic data.</param>
        public LantavoGraphicDataInitEventArgs(LantavoGraphicsDataFormat dataFormat) {
            // This is raised before the data events so a receiver knows the size, resolution and
            // BytesPerLine needed to read the blocks that follow.
            DataFormat = dataFormat;
        }
    }

    /// <summary>Event arguments containing the status information of the scanner.</summary>
    public class LantavoScannerStatusEventArgs : EventArgs {
        /// <summary>Gets the scanner status.</summary>
        public LantavoScannerStatus Status { get; private set; }

        /// <summary>Initializes a new instance of the <see cref="LantavoScannerStatusEventArgs" /> class.</summary>
        /// <param name="status">The scanner status.</param>
        public LantavoScannerStatusEventArgs(LantavoScannerStatus status) {
            // Status is stored as given; this event can follow a method call or come with no call
            // at all.
            Status = status;
        }
    }
}
