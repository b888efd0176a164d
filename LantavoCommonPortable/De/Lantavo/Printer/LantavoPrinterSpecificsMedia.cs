using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Printer
{
    /// <summary>
    /// Represents a <see cref="LantavoPrinterSpecificsMedia"/>.
    /// </summary>
    public class LantavoPrinterSpecificsMedia : MarshalByRefObject, ILantavoPrinterMediaManager
    {
        private readonly System.Xml.Serialization.XmlSerializer _serializer;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPrinterSpecificsMedia"/> class.
        /// </summary>
        public LantavoPrinterSpecificsMedia()
        {
            // The serializer is built once per instance, with the extra types from
            // RetrieveKnownTypes, and reused for every deserialize call.
            _serializer = new System.Xml.Serialization.XmlSerializer(typeof(LantavoMediaInfo), RetrieveKnownTypes().ToArray());
        }

        /// <summary>
        /// Retrieves the known types.
        /// </summary>
        /// <returns>An enumeration of known types.</returns>
        public IEnumerable<Type> RetrieveKnownTypes()
        {
            // Returns an empty list, so the serializer knows only LantavoMediaInfo and the types
            // it declares itself.
            return new List<Type>();
        }

        /// <summary>
        /// Serializes the media info.
        /// </summary>
        /// <param name="mediaInfo">Information describing the media.</param>
        /// <returns>A <see cref="string"/> holding the serialized media info.</returns>
        public string SerializeMediaInfo(LantavoMediaInfo mediaInfo)
        {
            // Serializing goes through the shared XML manager and does not use the known types
            // given to _serializer.
            return LantavoXmlManager.EntityToXml(mediaInfo);
        }

        /// <summary>
        /// Deserializes the media info.
        /// </summary>
        /// <param name="stream">The file stream containing the media info/>.</param>
        /// <returns>The deserialized media info.</returns>
        public LantavoMediaInfo DeserializeMediaInfo(Stream stream)
        {
            return LantavoXmlManager.XmlToEntity<LantavoMediaInfo>(stream, _serializer);
        }

        /// <summary>
        /// Parses the media.
        /// </summary>
        /// <param name="mediaInfoPath">information describing the media</param>
        /// <param name="resourcePath">The resource path.</param>
        /// <returns>The printer parameters of the selected print mode version.</returns>
        public string ParseMedia(LantavoMediaPrintModeVersionPath mediaInfoPath, string resourcePath)
        {
            if (mediaInfoPath == null)
            {
                throw new ArgumentNullException("mediaInfoPath");
            }

            // Only the printer parameters of the selected version are returned; resourcePath is
            // not read, and a null PrintModeVersion throws NullReferenceException.
            return mediaInfoPath.PrintModeVersion.PrinterParams;
        }

        /// <summary>
        /// Creates the media print mode version path.
        /// </summary>
        /// <param name="media">The media.</param>
        /// <param name="printModeId">The print mode identifier.</param>
        /// <param name="printModeVersionId">The print mode version identifier.</param>
        /// <returns>The media print mode version path.</returns>
        public LantavoMediaPrintModeVersionPath CreateMediaPrintModeVersionPath(LantavoMediaInfo media, int printModeId, int printModeVersionId)
        {
            if (media == null)
            {
                throw new ArgumentNullException("media");
            }

            var result = new LantavoMediaPrintModeVersionPath { MediaId = media.MediaId };
            // The result holds clones stripped of child collections, so later edits to the result
            // never change the source media tree.
            var activeMediaInfoVersion = media.ActiveMediaInfoVersion();
            result.MediaInfoVersion = activeMediaInfoVersion.CloneWithoutColorantCompatibilities();
            // Only the first colorant compatibility is used; an empty collection throws
            // InvalidOperationException outside the try blocks, with no trace.
            var mediaColorantCompatibility = activeMediaInfoVersion.MediaColorantCompatibilities.First();
            result.MediaColorantCompatibility = mediaColorantCompatibility.CloneWithoutColorantPrintModes();
            try
            {
                // Single throws when no print mode or more than one has this id; the outer catch
                // traces the available modes and rethrows.
                var dictionaryPrintMode = mediaColorantCompatibility.PrintModes.Single(x => x.Id == printModeId);
                result.PrintMode = dictionaryPrintMode.CloneWithoutColorantPrintModes();
                try
                {
                    // A version id of -1 picks the version with the highest Id, for example 3 out
                    // of versions 1, 2 and 3; any other id must match exactly one version.
                    var selectedPrintModeVersion = printModeVersionId == -1 ? dictionaryPrintMode.PrintModeVersions.OrderByDescending(current => current.Id).First() : dictionaryPrintMode.PrintModeVersions.Single(x => x.Id == printModeVersionId);
                    result.PrintModeVersion = selectedPrintModeVersion.Clone();
                }
                catch (InvalidOperationException ex)
                {
                    LantavoTracer.TraceException(ex);
                    LantavoTracer.TraceDebug("Can't find PrintModeVersion. printModeVersionId is set to {0}", printModeVersionId);
                    foreach (var printModeVersion in dictionaryPrintMode.PrintModeVersions)
                    {
                        LantavoTracer.TraceInfo("PrintModeVersion: {0}", printModeVersion);
                    }

                    // Rethrows the same exception, so the outer catch also traces it and lists the
                    // print modes before it goes to the caller.
                    throw;
                }
            }
            catch (InvalidOperationException ex)
            {
                LantavoTracer.TraceException(ex);
                LantavoTracer.TraceDebug("Can't find PrintMode. printModeId is set to {0}", printModeId);
                foreach (var printMode in mediaColorantCompatibility.PrintModes)
                {
                    LantavoTracer.TraceInfo("PrintMode: {0}", printMode);
                }

                throw;
            }

            return result;
        }

        /// <inheritdoc />
        public override object InitializeLifetimeService()
        {
            // Returning null keeps this remoted object alive for the life of its application
            // domain instead of letting its lease expire.
            return null;
        }
    }
}
