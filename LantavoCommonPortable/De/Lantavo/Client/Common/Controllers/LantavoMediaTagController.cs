/*
 * Exposes media tags and print mode tags from two sub-controllers, and keeps a media group
 * collection derived from the printer info controller's available printers. At construction it
 * registers itself as the media tag provider and builds the group collection once. It also
 * subscribes so that each change to the printer list builds a fresh group collection and merges it
 * into the existing one, which keeps the same instance behind MediaGroupDisplayer. Construction
 * finalization awaits the media tag sub-controller's finalization first and the print mode one
 * second.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System.Collections.Concurrent;

namespace De.Lantavo.Client.Common.Controllers
{
   public class LantavoMediaTagController : LantavoController, ILantavoMediaTagController, ILantavoMediaTagProvider
   {
      private readonly ILantavoPrinterInfoController _printerInfoController;
      private readonly LantavoMediaTagSubController _mediaTagSubController;
      private readonly LantavoPrintModeTagSubController _printModeTagSubController;
      /// <summary>
      /// Stays the same instance for the controller's lifetime; after construction it changes only
      /// through MergeMediaGroups.
      /// </summary>
      private readonly ObservableCollection<LantavoMediaGroupDisplayer> _mediaGroupDisplayer;

      public ReadOnlyObservableCollection<LantavoTag> MediaTags => _mediaTagSubController.AllListEntries;
      public ReadOnlyObservableCollection<LantavoPrintModeTag> PrintModeTags => _printModeTagSubController.AllListEntries;
      public ReadOnlyObservableCollection<LantavoMediaGroupDisplayer> MediaGroupDisplayer { get; }

      public LantavoMediaTagController(ILantavoCommunicationContext communicationContext,
         ILantavoChangesManager changesManager, ILantavoConnectionController connectionController,
         ILantavoPrinterInfoController printerInfoController, ILantavoProviders providers)
         : base(communicationContext, changesManager, connectionController)
      {
         if (providers == null)
            throw new ArgumentNullException(nameof(providers));

         _printerInfoController = printerInfoController;
         // The subscription is made before the initial group collection is built from the same
         // printer list.
         _printerInfoController.AvailablePrinterInfos.CollectionChanged += AvailablePrinterInfos_CollectionChanged;
         _mediaGroupDisplayer = LantavoMediaGroupDisplayer.CreateMediaGroupCollection(_printerInfoController.AvailablePrinterInfos);
         MediaGroupDisplayer = new ReadOnlyObservableCollection<LantavoMediaGroupDisplayer>(_mediaGroupDisplayer);
         providers.MediaTagProvider = this;
         _mediaTagSubController = new LantavoMediaTagSubController(communicationContext, changesManager, connectionController);
         _printModeTagSubController = new LantavoPrintModeTagSubController(communicationContext, changesManager, connectionController);

         FinalizeConstructor(async () =>
         {
            // ConfigureAwait(true) resumes on the captured context between the two awaits.
            await _mediaTagSubController.ConstructorFinalizationTask.ConfigureAwait(true);
            await _printModeTagSubController.ConstructorFinalizationTask.ConfigureAwait(true);
         }, null);
      }

      private void AvailablePrinterInfos_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
      {
         try
         {
            // Rebuilds the groups from the whole current printer list instead of applying the
            // change in e, then merges the result into the existing collection.
            LantavoMediaGroupDisplayer.MergeMediaGroups(_mediaGroupDisplayer, LantavoMediaGroupDisplayer.CreateMediaGroupCollection(_printerInfoController.AvailablePrinterInfos));
         }
         catch (Exception ex)
         {
            // Exceptions are traced and swallowed, so a failed merge does not reach the code that
            // changed the printer collection.
            LantavoTracer.TraceException(ex);
         }

      }
   }
}
