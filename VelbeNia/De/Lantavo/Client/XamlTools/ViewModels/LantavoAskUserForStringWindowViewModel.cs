/*
 * Holds the state of a dialog that asks the user for one string: a request type, a label, the
 * entered text, an optional regular-expression Format, a text selection range and a TextValid
 * flag. Each property raises PropertyChanged only when its value actually changes. The view model
 * also listens to its own PropertyChanged, so any change of RequestedString or Format re-evaluates
 * TextValid. SelectAll sets the selection range to cover the whole entered text.
 */
namespace De.Lantavo.Client.XamlTools.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Text.RegularExpressions;

    using De.Lantavo.Common;

    using De.Lantavo.Client.XamlTools.ViewModelHelpers;

    public class LantavoAskUserForStringWindowViewModel : LantavoWindowViewModel
    {
        #region RequestType

        public const string RequestTypePropertyName = "RequestType";

        private LantavoAskUserForStringRequestType _requestType = default;

        public LantavoAskUserForStringRequestType RequestType
        {
            get
            {
                return this._requestType;
            }

            set
            {
                if (this._requestType != value)
                {
                    this._requestType = value;
                    this.OnPropertyChanged(LantavoAskUserForStringWindowViewModel.RequestTypePropertyName);
                }
            }
        }

        #endregion // RequestType

        #region RequestedLabel

        public const string RequestedLabelPropertyName = "RequestedLabel";

        private string _requestedLabel = null;

        public string RequestedLabel
        {
            get
            {
                return this._requestedLabel;
            }

            set
            {
                if (this._requestedLabel != value)
                {
                    this._requestedLabel = value;
                    this.OnPropertyChanged(LantavoAskUserForStringWindowViewModel.RequestedLabelPropertyName);
                }
            }
        }

        #endregion // RequestedLabel

        #region RequestedString

        /// <summary>
        /// The property-name constants are passed to OnPropertyChanged and compared in
        /// Self_PropertyChanged, so a renamed property must keep its constant in step or validation
        /// stops firing for it.
        /// </summary>
        public const string RequestedStringPropertyName = "RequestedString";

        private string _requestedString = null;

        public string RequestedString
        {
            get
            {
                return this._requestedString;
            }

            set
            {
                if (this._requestedString != value)
                {
                    this._requestedString = value;
                    this.OnPropertyChanged(LantavoAskUserForStringWindowViewModel.RequestedStringPropertyName);
                }
            }
        }

        #endregion // RequestedString

        #region Format

        public const string FormatPropertyName = "Format";

        private string _format = null;

        public string Format
        {
            get
            {
                return this._format;
            }

            set
            {
                if (this._format != value)
                {
                    this._format = value;
                    this.OnPropertyChanged(LantavoAskUserForStringWindowViewModel.FormatPropertyName);
                }
            }
        }

        #endregion // Format

        #region TextSelectionStart

        public const string TextSelectionStartPropertyName = "TextSelectionStart";

        private int _textSelectionStart = 0;

        public int TextSelectionStart
        {
            get
            {
                return this._textSelectionStart;
            }

            set
            {
                if (this._textSelectionStart != value)
                {
                    this._textSelectionStart = value;
                    this.OnPropertyChanged(LantavoAskUserForStringWindowViewModel.TextSelectionStartPropertyName);
                }
            }
        }

        #endregion // TextSelectionStart

        #region TextSelectionLength

        public const string TextSelectionLengthPropertyName = "TextSelectionLength";

        private int _textSelectionLength = 0;

        public int TextSelectionLength
        {
            get
            {
                return this._textSelectionLength;
            }

            set
            {
                if (this._textSelectionLength != value)
                {
                    this._textSelectionLength = value;
                    this.OnPropertyChanged(LantavoAskUserForStringWindowViewModel.TextSelectionLengthPropertyName);
                }
            }
        }

        #endregion // TextSelectionLength

        #region TextValid

        public const string TextValidPropertyName = "TextValid";

        /// <summary>
        /// TextValid starts false and stays false until RequestedString or Format is first set to a
        /// different value, because only those two changes trigger a check.
        /// </summary>
        private bool _TextValid = default;

        public bool TextValid
        {
            get
            {
                return this._TextValid;
            }

            set
            {
                if (this._TextValid != value)
                {
                    this._TextValid = value;
                    this.OnPropertyChanged(LantavoAskUserForStringWindowViewModel.TextValidPropertyName);
                }
            }
        }

        #endregion // TextValid

        /// <summary>
        /// Publisher and subscriber are the same object, so every setter in this class also drives
        /// validation, and the subscription keeps no other object alive.
        /// </summary>
        public LantavoAskUserForStringWindowViewModel()
            : base(false)
        {
            // ViewModel soll auf Änderungen in RequestedString reagieren
            base.PropertyChanged += this.Self_PropertyChanged;
        }

        private void Self_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                bool textCheckRequest;

                // Only RequestedString and Format trigger a check; the TextValid assignment below
                // raises PropertyChanged too, but it falls into the default case, so validation
                // does not recurse.
                switch (e.PropertyName)
                {
                    case LantavoAskUserForStringWindowViewModel.RequestedStringPropertyName:
                    case LantavoAskUserForStringWindowViewModel.FormatPropertyName:
                        textCheckRequest = true;
                        break;

                    default:
                        textCheckRequest = false;
                        break;
                }

                if (textCheckRequest)
                {
                    // Without a format, blank text is rejected except for the empty string: ""
                    // gives true, "   " and null give false, and "abc" gives true.
                    if (string.IsNullOrWhiteSpace(this.Format))
                    {
                        this.TextValid = !string.IsNullOrWhiteSpace(this.RequestedString) || (this.RequestedString == string.Empty);
                    }
                    else
                    {
                        // With a format, the text only has to contain a match somewhere, since
                        // Regex.IsMatch is not anchored: Format "[0-9]+" accepts "a1" unless the
                        // pattern itself uses ^ and $. A null RequestedString or an invalid
                        // pattern makes IsMatch throw, which lands in the catch below and leaves
                        // TextValid at its previous value.
                        this.TextValid = Regex.IsMatch(this.RequestedString, this.Format);
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is only traced, so a failed check does not propagate out of the
                // property setter that raised the event.
                LantavoTracer.TraceException(exc);
            }

        }

        /// <summary>
        /// Selects the whole text by setting start 0 and length to the text length, so "hello"
        /// gives start 0 and length 5. RequestedString must not be null here.
        /// </summary>
        public void SelectAll()
        {
            this.TextSelectionStart = 0;
            this.TextSelectionLength = this.RequestedString.Length;
        }

        #region ViewModelBase

        public override void Cleanup()
        {
            base.Cleanup();
        }

        protected override bool DoWorkWhenClosing()
        {
            return base.DoWorkWhenClosing();
        }

        #endregion // ViewModelBase
    }
}
