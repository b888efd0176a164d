/*
 * Holds the view state for one mailbox, identified by the key given at construction. Requests for
 * navigation, authentication and scan-path testing go to the mailbox controller. Results come back
 * through public setters such as SetCurrentLocation, UpdateChildren, SetAuthenticationNeeded and
 * SetPathTestResult, and are exposed as change-notifying properties and an observable Children
 * collection for binding. The helper also watches the controller's list of available mailboxes and
 * clears its current directory and children once that directory's mailbox is no longer listed.
 */
namespace De.Lantavo.Client.Common.Controllers {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;

    using global::De.Lantavo.Common;
    using global::De.Lantavo.Common.Model;

    /// <summary>
    /// Every property setter below first compares with the stored value and returns early, so
    /// PropertyChanged fires only on a real change and bound views are not refreshed needlessly.
    /// </summary>
    public class LantavoMailboxHelper : INotifyPropertyChanged {

        private readonly ILantavoMailboxController _mailboxController;
        private readonly Guid _mailboxKey;

        public LantavoMailboxHelper(ILantavoMailboxController mailboxController, Guid mailboxKey) {
            _mailboxController = mailboxController ?? throw new ArgumentNullException(nameof(mailboxController));
            _mailboxKey = mailboxKey;

            // The handler keeps CurrentDirectory consistent with the controller's mailbox list
            // from the moment the helper exists.
            _mailboxController.AvailableMailboxes.CollectionChanged += AvailableMailboxes_CollectionChanged;

            Children = new ObservableCollection<LantavoMailboxObject>();
        }

        public const string CurrentDirectoryPropertyName = nameof(CurrentDirectory);
        private LantavoMailboxObject _currentDirectory;
        public LantavoMailboxObject CurrentDirectory {
            get => _currentDirectory;
            private set {
                if (_currentDirectory == value) {
                    return;
                }

                _currentDirectory = value;
                OnPropertyChanged(CurrentDirectoryPropertyName);
            }
        }

        public ObservableCollection<LantavoMailboxObject> Children { get; }


        /// <summary>
        /// Only asks the controller to move to the mailbox root. CurrentDirectory itself has a
        /// private setter and changes here only through SetCurrentLocation or when its mailbox
        /// disappears.
        /// </summary>
        public void SetLocation(LantavoMailboxInfo mailboxInfo) {
            if (mailboxInfo is null) { throw new ArgumentNullException(nameof(mailboxInfo)); }
            _mailboxController.SetCurrentDirectoryToRoot(_mailboxKey, mailboxInfo);
        }

        /// <summary>
        /// The counterpart to the SetLocation requests: it records the directory that was actually
        /// reached and notifies listeners.
        /// </summary>
        public void SetCurrentLocation(LantavoMailboxObject mailboxObject) {
            CurrentDirectory = mailboxObject;
        }
        
        public void SetLocation(LantavoMailboxObject mailboxObject) {
            _mailboxController.SetCurrentDirectory(_mailboxKey, mailboxObject);
        }




        public const string AuthenticationNeededPropertyName = nameof(AuthenticationNeeded);
        private bool _authenticationNeeded;
        public bool AuthenticationNeeded {
            get => _authenticationNeeded;
            private set {
                if (_authenticationNeeded == value) {
                    return;
                }

                _authenticationNeeded = value;
                OnPropertyChanged(AuthenticationNeededPropertyName);
            }
        }

        public const string AuthenticationUrlPropertyName = nameof(AuthenticationUrl);
        private Uri _authenticationUrl;
        public Uri AuthenticationUrl {
            get => _authenticationUrl;
            set {
                if (_authenticationUrl == value) {
                    return;
                }

                _authenticationUrl = value;
                OnPropertyChanged(AuthenticationUrlPropertyName);
            }
        }

        

        /// <summary>
        /// Links an authentication prompt to the controller request that raised it, so the answer
        /// can be sent back to that request.
        /// </summary>
        private Guid _requestIdForFinishAuthentication = Guid.Empty;

        /// <summary>
        /// Clears the prompt state before reporting back, then passes the stored request id and the
        /// cancel flag to the controller and resets the id, so it belongs to one prompt only.
        /// </summary>
        public void FinishMailboxAuthenticationNeeded(bool canceled) {
            AuthenticationNeeded = false;
            AuthenticationUrl = null!;

            _mailboxController.FinishMailboxAuthenticationNeeded(_requestIdForFinishAuthentication, canceled);
            _requestIdForFinishAuthentication = Guid.Empty;
        }


        /// <summary>
        /// Sets the prompt state inside a normal-priority dispatcher call, and passes the returned
        /// task to WaitNot with a label naming this method.
        /// </summary>
        public void SetAuthenticationNeeded(Uri url, Guid requestIdForFinishAuthentication) {
            LantavoDispatcherHelper.RunNormalPriorityAsync(() => {
                AuthenticationNeeded = true;
                // The request id is stored before AuthenticationUrl changes, so a handler that
                // reacts to the new URL and finishes at once already reports the right id.
                _requestIdForFinishAuthentication = requestIdForFinishAuthentication;
                AuthenticationUrl = url;
            }).WaitNot($"{nameof(LantavoMailboxHelper)}.{nameof(SetAuthenticationNeeded)}");
        }




        /// <summary>
        /// True from ClearChildren until the next UpdateChildren, so a view can show a loading
        /// state while Children is empty.
        /// </summary>
        public const string ChildrenPendingPropertyName = nameof(ChildrenPending);
        private bool _childrenPending;
        public bool ChildrenPending {
            get => _childrenPending;
            private set {
                if (_childrenPending == value) {
                    return;
                }

                _childrenPending = value;
                OnPropertyChanged(ChildrenPendingPropertyName);
            }
        }
        /// <summary>
        /// Clears and then refills the same collection instance rather than replacing it, so
        /// existing bindings to Children stay attached. Each Add raises its own change
        /// notification.
        /// </summary>
        public void UpdateChildren(IEnumerable<LantavoMailboxObject> newChildren) {
            if (newChildren is null) { throw new ArgumentNullException(nameof(newChildren)); }

            Children.Clear();
            foreach (var newChild in newChildren) {
                Children.Add(newChild);
            }

            ChildrenPending = false;
        }


        public void ClearChildren() {
            Children.Clear();
            ChildrenPending = true;
        }


        public const string PathAlreadyExistsPropertyName = nameof(PathAlreadyExists);
        /// <summary>
        /// Nullable on purpose: null means no test result yet, and true or false is the result
        /// reported through SetPathTestResult.
        /// </summary>
        private bool? _pathAlreadyExists;
        public bool? PathAlreadyExists {
            get => _pathAlreadyExists;
            set {
                if (_pathAlreadyExists == value) {
                    return;
                }

                _pathAlreadyExists = value;
                OnPropertyChanged(PathAlreadyExistsPropertyName);
            }
        }

        public const string SuggestedUniqueNamePropertyName = nameof(SuggestedUniqueName);
        private string _suggestedUniqueName = string.Empty;
        public string SuggestedUniqueName {
            get => _suggestedUniqueName;
            private set {
                if (_suggestedUniqueName == value) {
                    return;
                }

                _suggestedUniqueName = value;
                OnPropertyChanged(SuggestedUniqueNamePropertyName);
            }
        }

        public const string OriginalFilePathPropertyName = nameof(OriginalFilePath);
        private string _originalFilePath = string.Empty;
        public string OriginalFilePath {
            get => _originalFilePath;
            private set {
                if (_originalFilePath == value) {
                    return;
                }

                _originalFilePath = value;
                OnPropertyChanged(OriginalFilePathPropertyName);
            }
        }

        public const string NewNamingSchemaPropertyName = nameof(NewNamingSchema);
        private string _newNamingSchema = string.Empty;
        public string NewNamingSchema {
            get => _newNamingSchema;
            private set {
                if (_newNamingSchema == value) {
                    return;
                }

                _newNamingSchema = value;
                OnPropertyChanged(NewNamingSchemaPropertyName);
            }
        }

        public const string NewCounterPropertyName = nameof(NewCounter);
        private int _newCounter;
        public int NewCounter {
            get => _newCounter;
            set {
                if (_newCounter == value) {
                    return;
                }

                _newCounter = value;
                OnPropertyChanged(NewCounterPropertyName);
            }
        }


        /// <summary>
        /// PathAlreadyExists is assigned last, so a listener that reacts to it already sees the
        /// suggested name, path, schema and counter for the same result.
        /// </summary>
        public void SetPathTestResult(bool pathAlreadyExists, 
            string suggestedUniqueName, 
            string originalFilePath, 
            string newNamingSchema, 
            int newCounter) {
            SuggestedUniqueName = suggestedUniqueName;
            OriginalFilePath = originalFilePath;
            NewNamingSchema = newNamingSchema;
            NewCounter = newCounter;
            PathAlreadyExists = pathAlreadyExists;
        }
        /// <summary>
        /// Resets every result property, including PathAlreadyExists to null, before the controller
        /// is asked to test the path. A later SetPathTestResult then counts as a new result.
        /// </summary>
        public void TestScanToFileDestinationPath(LantavoScanSetting scanSetting, string currentNamingSchema, int namingSchemaCounter) {
            SuggestedUniqueName = string.Empty;
            OriginalFilePath = string.Empty;
            NewNamingSchema = string.Empty;
            NewCounter = 0;
            PathAlreadyExists = null;

            _mailboxController.TestScanToFileDestinationPath(Guid.Empty, scanSetting, currentNamingSchema, namingSchemaCounter);
        }

        /// <summary>
        /// Expands the schema with the mailbox's current counter. For example, if the expanded text
        /// equals the schema (ignoring case), the schema comes back unchanged and the counter stays
        /// the same. Any other result, with incrementCounter true, moves the counter, say from 4 to
        /// 5, and stores the mailbox entry before the expanded text is returned.
        /// </summary>
        public string ExpandNamingSchema(LantavoMailboxInfo mailboxInfo, string currentSchema, bool incrementCounter = true) {
            if (mailboxInfo is null) { throw new ArgumentNullException(nameof(mailboxInfo)); }
            if (string.IsNullOrWhiteSpace(currentSchema)) { throw new ArgumentException("Invalid schema"); }

            var (result, error) = LantavoMailboxInfo.ExpandNamingSchema(currentSchema, mailboxInfo.NamingSchemaCounter);
            // When expansion reports an error, the error text replaces the schema. If the result
            // then matches that text, the error text is what the method returns.
            if (!string.IsNullOrEmpty(error)) {
                currentSchema = error;
            }

            if (string.Equals(result, currentSchema, StringComparison.OrdinalIgnoreCase)) {
                return currentSchema;
            }

            if (incrementCounter) {
                mailboxInfo.NamingSchemaCounter += 1;
                _mailboxController.AddOrUpdateListEntry(mailboxInfo);
            }

            return result;
        }




        /// <summary>
        /// Handles every kind of collection change the same way: it checks whether any listed
        /// mailbox still has the current directory's MailboxId. Exceptions are traced instead of
        /// rethrown, so a failure here cannot break the controller's collection update.
        /// </summary>
        private void AvailableMailboxes_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
            try {
                if (!(CurrentDirectory is null) && _mailboxController.AvailableMailboxes.FirstOrDefault(x => x.Id == CurrentDirectory.MailboxId) is null) {
                    CurrentDirectory = null!;
                    Children.Clear();
                }
            }
            catch (Exception exception) {
                LantavoTracer.TraceException(exception);
            }
        }



        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
            PropertyChanged.Raise(this, e);
        }

        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
