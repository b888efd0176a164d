/*
 * Defines the keywords whose text can be replaced and a dictionary that maps each one to its text.
 * The text is kept in LantavoNotifyString, a string holder that raises PropertyChanged when its
 * value changes. The dictionary contract names its entries Keyword, Key and Text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>Keywords that can be renamed for the e-mails sent by e-mail print.</summary>
    [DataContract]
    public enum LantavoEmailSendCustomKeyword
    {
        [EnumMember] CopyCounter = 0,
        [EnumMember] FilesCounter = 1,
        [EnumMember] MediaName = 2,
        [EnumMember] Pin = 3,
        [EnumMember] Scale = 4,
        [EnumMember] PagesCounter = 5,
    }

    /// <summary>A string value that reports its changes.</summary>
    [DataContract]
    public class LantavoNotifyString : INotifyPropertyChanged
    {
        private string _value;

        public LantavoNotifyString() { }

        public LantavoNotifyString(string value) { _value = value; }

        /// <summary>
        /// A null source gives a null value instead of throwing.
        /// </summary>
        public LantavoNotifyString(LantavoNotifyString other) { _value = other?.Value; }

        [DataMember]
        public string Value
        {
            get => _value;
            // String comparison is by value, so setting an equal string raises nothing.
            set { if (_value != value) { _value = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value))); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns null when no value is set.
        /// </summary>
        public override string ToString() => Value;
    }

    /// <summary>The custom text of each keyword.</summary>
    [CollectionDataContract(ItemName = "Keyword", KeyName = "Key", ValueName = "Text")]
    public class LantavoEmailSendCustomKeywordDictionary : Dictionary<LantavoEmailSendCustomKeyword, LantavoNotifyString>
    {
    }
}
