/*
 * Extends a mailbox type with two alternative mailbox types, their display names, and a Hidden
 * flag that binding code can observe through PropertyChanged.
 */
using System.ComponentModel;
using De.Lantavo.Common;
using System.Runtime.CompilerServices;

namespace PrivoZo.Helpers
{
    public class LantavoExtendedMailboxType : LantavoMailboxType, INotifyPropertyChanged
    {
        private bool _hidden;

        public LantavoExtendedMailboxType Alternative1 { get; set; }

        public string Alternative1DisplayName { get; set; }

        public LantavoExtendedMailboxType Alternative2 { get; set; }

        public string Alternative2DisplayName { get; set; }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes; the other properties here
        /// are auto-properties and raise nothing.
        /// </summary>
        public bool Hidden
        {
            get => _hidden;
            set
            {
                if (_hidden != value)
                {
                    _hidden = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Copies every base constructor value from an existing mailbox type. The alternatives
        /// start as null and Hidden starts as false.
        /// </summary>
        public LantavoExtendedMailboxType(LantavoMailboxType mailboxType) :
            base(mailboxType.DisplayName, 
                mailboxType.LocalizationKey,
                mailboxType.MailboxTypeId,
                mailboxType.Group,
                mailboxType.RequiredFields,
                mailboxType.OptionalFields,
                mailboxType.SupportedMailboxActions,
                mailboxType.DefaultPort,
                mailboxType.MailboxLogo)
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the Hidden setter reports
        /// "Hidden".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
