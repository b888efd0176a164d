/*
 * Job item contract that also takes file detail and job management callbacks from the server. Jobs
 * open in the client are addressed by a Guid job key and held in JobItems. Several methods, such
 * as OpenJobItem and ConstructNewJobItemFromExisting, take both a Guid key and a long job item id.
 * Templates are addressed by Guid; they are created from job items, applied to them and updated
 * with them.
 */
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoJobItemsController : ILantavoController, ILantavoServiceCallbackFileDetail, ILantavoServiceCallbackJobManagement
    {
        /// <summary>
        /// The dictionary is exposed read-only, so changes go through methods such as
        /// ConstructNewJobItem and RemoveJobItemByKey.
        /// </summary>
        System.Collections.Generic.IReadOnlyDictionary<System.Guid, LantavoJobItem> JobItems { get; }
        System.Collections.ObjectModel.ObservableCollection<LantavoJobTemplateSubset> JobTemplateSubsets { get; }


        event System.EventHandler<LantavoJobInfoChangedEventArgs> JobInfoChanged;
        event System.EventHandler<LantavoJobItemChangedEventArgs> JobItemChanged;

        ILantavoClientJobInfoReadOnly GetJobInfoOrNullByKey(System.Guid jobKey);

        LantavoJobItem GetJobItemOrNullByKey(System.Guid jobKey);

        /// <summary>
        /// The async variant hands back the new item. The synchronous one returns nothing and takes
        /// color detection and extension check flags, so its caller reads the result through
        /// JobItems or GetJobItemOrNullByKey.
        /// </summary>
        Task<LantavoJobItem> ConstructNewJobItemAsync(System.Guid jobKey, LantavoJobTypes jobType);

        void ConstructNewJobItem(System.Guid jobKey, LantavoJobTypes jobType, bool doColorDetection, bool ignoreFileExtensionCheck);

        void ConstructNewJobItemFromExisting(System.Guid jobKey, long jobItemId, bool onlyNotPrintedItems, string securityToken, bool getLastJobTemplate);

        void OpenJobItem(System.Guid jobKey, long jobItemId, string securityToken);

        void ResetJobItem(System.Guid jobKey, LantavoJobTypes jobType, System.Guid? templateId);

        void RemoveJobItemByKey(System.Guid jobKey);

        void SetTargetForJobItemByKey(System.Guid jobKey, long targetId);

        bool SubmitJobItem(System.Guid jobKey, LantavoSubmissionMode submissionMode, System.Guid authenticationToken);

        /// <summary>
        /// ignoreFileExtensionCheckOption is a bool?, so null is a third choice besides true and
        /// false. The task yields an int.
        /// </summary>
        Task<int> TriggerAddFilesToJobItemAsync(System.Guid jobKey, LantavoJobTypes jobType, System.Collections.Generic.IEnumerable<ILantavoFileInfoBasic> fileInfos, LantavoJobPage neighborJobPage, bool? ignoreFileExtensionCheckOption);

        bool DeleteJobFilesFromJobItem(System.Guid jobKey, System.Collections.Generic.IEnumerable<LantavoJobFile> jobFiles);

        LantavoJobItemSubset GetJobItemSubset(long jobId);

        bool UpdateTemplate(System.Guid templateId, LantavoJobItem templateJob);

        /// <summary>
        /// Both template creation methods return the new template's Guid; only this one takes a
        /// reference page.
        /// </summary>
        System.Guid CreateTemplateFromJob(System.Guid jobKey, string displayName, LantavoJobPage referencePage, string userSid, bool isPrivate);

        System.Guid CreateTemplateFromWorkingTemplate(System.Guid jobKey, string displayName, string userSid, bool isPrivate);

        /// <summary>
        /// There are two overloads: one uses a bool to decide whether existing pages change, the
        /// other takes the exact pages to modify.
        /// </summary>
        void ApplyTemplate(System.Guid jobKey, System.Guid templateId, bool modifyExistingPages, bool createWorkingTemplate);

        void ApplyTemplate(System.Guid jobKey, System.Guid templateId, System.Collections.Generic.IEnumerable<LantavoJobPage> pagesToModify, bool createWorkingTemplate);

        void DeleteTemplate(System.Guid templateId);

        void RenameTemplate(System.Guid templateId, string newName);

        void SetTemplatePrivacy(System.Guid templateId, bool isPrivate);

        void ResetAccountingSetting();

        System.Collections.Generic.List<ILantavoFileInfo> CreateFileInfosFromFilePaths(System.Collections.Generic.IEnumerable<string> filePaths);
    }
}
