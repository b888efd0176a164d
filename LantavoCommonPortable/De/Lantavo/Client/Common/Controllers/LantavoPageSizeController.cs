/*
 * Groups three list entry controllers, for page sizes, page size groups and page size main groups.
 * Each one is exposed twice, as controller and as provider, and both properties return the same
 * instance. Every sub-controller passes its base class a load delegate and an add/update delegate
 * that call the matching service method through the communication context, plus a LantavoChanges
 * value. Two of them also pass a predicate that is true for entries to hide: page size groups that
 * fail IsActiveVisibleGroup for the given tag type, and page sizes whose group fails
 * IsActiveVisibleGroup.
 */
using System;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
   public class LantavoPageSizeController : ILantavoPageSizeProvider, ILantavoPageSizeController
   {
      /// <summary>
      /// The fields hold the concrete base class type, while the properties below narrow them to
      /// the controller and provider interfaces.
      /// </summary>
      private readonly LantavoListEntryController<LantavoPageSizeHelper> _pageSizeHelperController;
      private readonly LantavoListEntryController<LantavoPageSizeGroupHelper> _pageSizeGroupHelperController;
      private readonly LantavoListEntryController<LantavoPageSizeMainGroup> _pageSizeMainGroupController;

      public ILantavoListEntryController<LantavoPageSizeHelper> PageSizeHelperController => _pageSizeHelperController;
      public ILantavoListEntryController<LantavoPageSizeGroupHelper> PageSizeGroupHelperController => _pageSizeGroupHelperController;
      public ILantavoListEntryController<LantavoPageSizeMainGroup> PageSizeMainGroupController => _pageSizeMainGroupController;

      public ILantavoListEntryProvider<LantavoPageSizeHelper> PageSizeHelperProvider => _pageSizeHelperController;
      public ILantavoListEntryProvider<LantavoPageSizeGroupHelper> PageSizeGroupHelperProvider => _pageSizeGroupHelperController;
      public ILantavoListEntryProvider<LantavoPageSizeMainGroup> PageSizeMainGroupProvider => _pageSizeMainGroupController;

      public LantavoPageSizeController(ILantavoCommunicationContext communicationContext,
         ILantavoChangesManager changesManager, ILantavoConnectionController connectionController,
         ILantavoProviders providers)
      {
         if (providers == null)
            throw new ArgumentNullException(nameof(providers));

         // Registers itself as the page size provider before the three sub-controllers are
         // created.
         providers.PageSizeProvider = this;
         _pageSizeHelperController = new LantavoPageSizeSubController(communicationContext, changesManager, connectionController);
         // LantavoTagType.MediaGroup is what the group predicate passes to IsActiveVisibleGroup
         // for each entry.
         _pageSizeGroupHelperController = new LantavoPageSizeGroupSubController(communicationContext, changesManager, connectionController, LantavoTagType.MediaGroup);
         _pageSizeMainGroupController = new LantavoPageSizeMainGroupSubController(communicationContext, changesManager, connectionController);
      }
   }

   /// <summary>
   /// tagType is nullable and is captured by the predicate lambda, so it is checked again every
   /// time the predicate runs.
   /// </summary>
   public class LantavoPageSizeGroupSubController : LantavoListEntryController<LantavoPageSizeGroupHelper>
   {
      public LantavoPageSizeGroupSubController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager,
         ILantavoConnectionController connectionController, LantavoTagType? tagType)
         : base(communicationContext, changesManager, connectionController,
         entry => !entry.IsActiveVisibleGroup(tagType),
         context => context.Execute(service => service.ServiceGetPageSizeGroupHelpersAsync(), "service.ServiceGetPageSizeGroupHelpersAsync()"),
         (context, entries) => context.Execute(service => service.ServiceAddUpdatePageSizeGroupHelperAsync(entries), "service.ServiceAddUpdatePageSizeGroupHelperAsync(entries)"),
         LantavoChanges.PageSizeGroup)
      {
         FinalizeConstructor(null, null);
      }
   }

   public class LantavoPageSizeMainGroupSubController : LantavoListEntryController<LantavoPageSizeMainGroup>
   {
      public LantavoPageSizeMainGroupSubController(ILantavoCommunicationContext communicationContext,
         ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
         : base(communicationContext, changesManager, connectionController,
         context => context.Execute(service => service.ServiceGetPageSizeMainGroupsAsync(), "service.ServiceGetPageSizeMainGroupsAsync()"),
         (context, entries) => context.Execute(service => service.ServiceAddUpdatePageSizeMainGroupAsync(entries), "service.ServiceAddUpdatePageSizeMainGroupAsync(entries)"),
         LantavoChanges.PageSizeMainGroup)
      {
         // Unlike the other two sub-controllers, the main group one passes no hiding predicate.
         FinalizeConstructor(null, null);
      }
   }

   public class LantavoPageSizeSubController : LantavoListEntryController<LantavoPageSizeHelper>
   {
      public LantavoPageSizeSubController(ILantavoCommunicationContext communicationContext,
         ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
         : base(communicationContext, changesManager, connectionController,
         entry => !entry.PageSizeGroupHelper.IsActiveVisibleGroup(),
         context => context.Execute(service => service.ServiceGetPageSizeHelpersAsync(), "service.ServiceGetPageSizeHelpersAsync()"),
         (context, entries) => context.Execute(service => service.ServiceAddUpdatePageSizeHelperAsync(entries), "service.ServiceAddUpdatePageSizeHelperAsync(entries)"),
         LantavoChanges.PageSize)
      {
         FinalizeConstructor(null, null);
      }
   }
}
