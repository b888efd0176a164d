/*
 * Serializable, change-notifying setting for job templates: NewJobTemplateType and
 * NewJobTemplateId raise PropertyChanged only when their value actually changes, while JobTypes is
 * set only by the constructors and UpdateFrom and raises nothing. The copy constructor,
 * ValueEquals and UpdateFrom each handle the same three values, so a new member has to be added to
 * all of them to keep them in step.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    [DataContract]
    public partial class LantavoClientTemplateSetting : INotifyPropertyChanged
    {
        #region fields

        /// <summary>
        /// Backing fields of the two notifying properties; assigning them directly skips
        /// PropertyChanged.
        /// </summary>
        private LantavoTemplateType _newJobTemplateType;
        private Guid _newJobTemplateId;

        #endregion

        #region properties

        /// <summary>
        /// <see cref="LantavoTemplateType"/> of the NEW new jobtemplate
        /// </summary>
        [DataMember]
        public LantavoTemplateType NewJobTemplateType
        {
            get { return _newJobTemplateType; }
            set
            {
                // Equal values return without raising, so assigning the same type twice notifies
                // only once.
                if (_newJobTemplateType != value)
                {
                    _newJobTemplateType = value;
                    OnPropertyChanged(NewJobTemplateTypePropertyName);
                }
            }
        }

        /// <summary>
        /// Passed to OnPropertyChanged as the property name; it has to match the property's name
        /// for bindings to react.
        /// </summary>
        public const string NewJobTemplateTypePropertyName = "NewJobTemplateType";

        /// <summary>
        /// Id of the job template, that is used to create new jobtemplates from
        /// </summary>
        [DataMember]
        public Guid NewJobTemplateId
        {
            get { return _newJobTemplateId; }
            set
            {
                if (_newJobTemplateId != value)
                {
                    _newJobTemplateId = value;
                    OnPropertyChanged(NewJobTemplateIdPropertyName);
                }
            }
        }

        public const string NewJobTemplateIdPropertyName = "NewJobTemplateId";

        /// <summary>
        /// <see cref="JobTypes"/> of the jobtemplates in templatecontroller
        /// </summary>
        [DataMember]
        public LantavoJobTypes JobTypes { get; private set; }

        #endregion

        #region constructor(s) and destructor(es)

        /// <summary>
        /// NewJobTemplateId keeps its default Guid.Empty here; the type goes through its setter,
        /// but no handler can have subscribed yet.
        /// </summary>
        public LantavoClientTemplateSetting(
            LantavoJobTypes jobTypes,
            LantavoTemplateType templateType)
        {
            NewJobTemplateType = templateType;
            JobTypes = jobTypes;
        }

        /// <summary>
        /// Creates a deep copy of the given <see cref="LantavoClientTemplateSetting"/>
        /// </summary>
        /// <param name="other">A <see cref="LantavoClientTemplateSetting"/> to copy from</param>
        public LantavoClientTemplateSetting(
            LantavoClientTemplateSetting other)
        {
            // A null source throws before anything is copied; otherwise all three values are
            // copied through the setters onto this fresh instance.
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            NewJobTemplateType = other.NewJobTemplateType;
            NewJobTemplateId = other.NewJobTemplateId;
            JobTypes=other.JobTypes;
        }

        #endregion
        #region methods

        /// <summary>
        /// Test for equal values
        /// </summary>
        /// <param name="other"><see cref="LantavoClientTemplateSetting"/> to test against</param>
        /// <returns>Flag if the are equal</returns>
        public bool ValueEquals(
            LantavoClientTemplateSetting other)
        {
            // Null throws rather than returning false; otherwise the result is true only when
            // type, id and JobTypes all compare equal with ==.
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            return NewJobTemplateType == other.NewJobTemplateType &&
                   NewJobTemplateId==other.NewJobTemplateId&&
                   JobTypes == other.JobTypes;
        }

        /// <summary>
        /// Copies other's three values onto this instance; PropertyChanged fires for type and id
        /// only where they differ, and a JobTypes change goes unannounced.
        /// </summary>
        public void UpdateFrom(
            LantavoClientTemplateSetting other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            NewJobTemplateType = other.NewJobTemplateType;
            NewJobTemplateId = other.NewJobTemplateId;
            JobTypes = other.JobTypes;
        }
        #endregion
        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Hands the event, this instance as sender and the arguments to the shared Raise
            // helper.
            LantavoNewToolsPortable.Raise(PropertyChanged, this, e);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
