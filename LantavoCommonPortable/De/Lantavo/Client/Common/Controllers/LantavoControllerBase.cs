/*
 * Supplies one-shot background initialization with an IsInitialized flag and change notification,
 * plus default download-acceptor members. Passing true to the constructor marks the object
 * initialized at once. Passing false leaves ConstructorFinalizationTask null until
 * FinalizeConstructor starts it on the thread pool. The download members trace the interaction
 * category as unhandled and return null or false.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common.Controllers
{
    public abstract class LantavoControllerBase : ILantavoControllerBase, ILantavoDownloadAcceptor, INotifyPropertyChanged
    {
        #region Properties

        public Task ConstructorFinalizationTask { get; private set; }
        public bool IsInitialized { get; private set; }

        public const string IsInitializedPropertyName = nameof(IsInitialized);
        #endregion
        #region Construction / Destruction

        /// <summary>
        /// The null task in the false branch is what FinalizeConstructor tests to allow its single
        /// start.
        /// </summary>
        protected LantavoControllerBase(bool finalizeConstructor)
        {
            if(finalizeConstructor)
            {
                this.ConstructorFinalizationTask = LantavoTaskExtensions.CreateCompletedTask();
                this.IsInitialized = true;
            }
            else
            {
                this.ConstructorFinalizationTask = null;
                this.IsInitialized = false;
            }
        }

        /// <summary>
        /// Implementers of derived types must be very cautious about its usage!
        /// </summary>
        protected virtual bool FinalizeConstructor(Func<Task> finalizeAsync)
        {
            // Only the first call starts finalization; later calls return false and their delegate
            // is never run.
            if(this.ConstructorFinalizationTask == null)
            {
#pragma warning disable 4014
                // The work runs on the thread pool, so the caller returns before it finishes. If
                // finalizeAsync throws, the task faults, IsInitialized stays false and no change
                // is raised.
                this.ConstructorFinalizationTask = Task.Run(async () =>
                {
                    if(finalizeAsync != null)
                        await finalizeAsync().ConfigureAwait(false);

                    this.IsInitialized = true;

                    // Ensure crossthread MVVM property change.
                    LantavoTaskExtensions.WaitNot(Task.Run(() => this.OnPropertyChanged(IsInitializedPropertyName)), $"RaiseIsInitializedPropertyChanged of {this.GetType().Name}");
                });
#pragma warning restore 4014
                return true;
            }
            else
                return false;
        }
        #endregion
        #region Methods: Handling plugins that want to download files

        /// <summary>
        /// Both defaults trace a warning and return null or false through the extension methods;
        /// derived types override them to accept downloads for specific categories.
        /// </summary>
        public virtual Tuple<string, bool> GetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic) => this.GetDownloadPathUnhandled(interactionCategory);
        public virtual bool InformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath) => this.InformDownloadFinishedUnhandled(interactionCategory);
        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
           LantavoNewToolsPortable.Raise(this.PropertyChanged, this, e);
        }

        /// <summary>
        /// When called from a property without an argument, CallerMemberName supplies that
        /// property's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            LantavoNewToolsPortable.Raise(this.PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
