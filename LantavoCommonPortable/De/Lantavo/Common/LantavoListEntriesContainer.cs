using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common
{
    /// <summary>
    /// The list entries of one kind (named by the full name of their type) in a preset file, with
    /// the binary resources (stamp images) they need.
    /// </summary>
    [DataContract]
    public class LantavoListEntriesContainer
    {
        public LantavoListEntriesContainer()
        {
        }

        public LantavoListEntriesContainer(Type entryType)
        {
            FullName = (entryType ?? throw new ArgumentNullException(nameof(entryType))).FullName;
        }

        [DataMember]
        public string FullName { get; set; }

        [DataMember]
        public List<ILantavoListEntry> Entries { get; set; } = new List<ILantavoListEntry>();

        [DataMember]
        public List<LantavoBinaryEntryContainer> Resources { get; set; }

        public void Add(ILantavoListEntry entry)
        {
            if (entry != null)
            {
                Entries.Add(entry);
            }
        }

        public void Add(IEnumerable<ILantavoListEntry> entries)
        {
            foreach (var entry in entries ?? Enumerable.Empty<ILantavoListEntry>())
            {
                Add(entry);
            }
        }

        /// <summary>
        /// Makes the entries new ones for the server they are imported to.
        /// </summary>
        public void ResetIds()
        {
            foreach (var entry in Entries)
            {
                entry.Id = 0;
            }
        }
    }

    /// <summary>
    /// A file carried along with list entries, by its name and the kind of resource it is.
    /// </summary>
    [DataContract]
    public class LantavoBinaryEntryContainer
    {
        public LantavoBinaryEntryContainer()
        {
        }

        public LantavoBinaryEntryContainer(string nameOfEntry, string nameOfType, byte[] data)
        {
            NameOfEntry = nameOfEntry;
            NameOfType = nameOfType;
            Data = data;
        }

        [DataMember]
        public string NameOfEntry { get; set; }

        [DataMember]
        public string NameOfType { get; set; }

        [DataMember]
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// The header of a preset file: its format version, when and by which module it was written.
    /// </summary>
    [DataContract]
    public class LantavoListEntriesContainerHeader
    {
        [DataMember]
        public int HeaderVersion { get; set; } = LantavoListOfListEntriesContainer.CurrentVersion;

        [DataMember]
        public DateTime CreationDate { get; set; }

        [DataMember]
        public LantavoXmlFileInfo XmlFile { get; set; } = new LantavoXmlFileInfo();

        [DataMember]
        public LantavoReaderModule ReaderModule { get; set; }
    }

    /// <summary>
    /// The name the preset file was written under.
    /// </summary>
    [DataContract]
    public class LantavoXmlFileInfo
    {
        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>
    /// A preset file: list entries grouped by kind.
    /// </summary>
    [DataContract]
    public class LantavoListOfListEntriesContainer
    {
        /// <summary>The file format version this program reads and writes.</summary>
        public const int CurrentVersion = 1;

        public LantavoListOfListEntriesContainer()
        {
        }

        /// <summary>
        /// Takes the enabled entries of the enabled kinds.
        /// </summary>
        public LantavoListOfListEntriesContainer(LantavoEnabledListOfEnabledListEntriesContainer enabledContainer)
        {
            if (enabledContainer == null)
            {
                throw new ArgumentNullException(nameof(enabledContainer));
            }
            foreach (var enabledEntries in enabledContainer.Entries.Where(x => x.IsEnabled != false))
            {
                var entries = new LantavoListEntriesContainer { FullName = enabledEntries.FullName, Resources = enabledEntries.Resources };
                entries.Add(enabledEntries.Entries.Where(x => x.IsEnabled).Select(x => x.ListEntry));
                if (entries.Entries.Any())
                {
                    Add(entries);
                }
            }
        }

        [DataMember]
        public LantavoListEntriesContainerHeader Header { get; set; } = new LantavoListEntriesContainerHeader();

        [DataMember]
        public List<LantavoListEntriesContainer> Entries { get; set; } = new List<LantavoListEntriesContainer>();

        public void Add(LantavoListEntriesContainer entries)
        {
            if (entries != null)
            {
                Entries.Add(entries);
            }
        }

        public void Clear()
        {
            Entries.Clear();
        }

        /// <summary>
        /// Replaces the content with the kinds of <paramref name="source"/> the filter selects.
        /// </summary>
        public void UpdateFrom(LantavoListOfListEntriesContainer source, Func<LantavoListEntriesContainer, bool> filter)
        {
            Clear();
            foreach (var entries in (source ?? throw new ArgumentNullException(nameof(source))).Entries.Where(filter ?? (x => true)))
            {
                Add(entries);
            }
        }
    }
}
