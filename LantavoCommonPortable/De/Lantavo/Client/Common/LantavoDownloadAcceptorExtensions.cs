/*
 * Provides fallback results for download acceptors that do not handle an interaction category.
 * Each method traces a warning naming the instance's type and the category, then returns a null
 * path or false. The overloads taking a reason switch the warning wording from "does not handle"
 * to "could not handle" and append the reason.
 */
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using System;

namespace De.Lantavo.Client.Common
{
    public static class LantavoDownloadAcceptorExtensions
    {
        #region Methods: Handling plugins that want to download files

        public static Tuple<string, bool> GetDownloadPathUnhandled(this ILantavoDownloadAcceptor instance, LantavoInteractionCategory interactionCategory)
        {
            TraceUnhandledCategory(instance, interactionCategory, null);

            return null;
        }

        public static Tuple<string, bool> GetDownloadPathUnhandled(this ILantavoDownloadAcceptor instance, LantavoInteractionCategory interactionCategory, string reason)
        {
            TraceUnhandledCategory(instance, interactionCategory, reason);

            return null;
        }

        public static bool InformDownloadFinishedUnhandled(this ILantavoDownloadAcceptor instance, LantavoInteractionCategory interactionCategory)
        {
            TraceUnhandledCategory(instance, interactionCategory, null);

            return false;
        }

        public static bool InformDownloadFinishedUnhandled(this ILantavoDownloadAcceptor instance, LantavoInteractionCategory interactionCategory, string reason)
        {
            TraceUnhandledCategory(instance, interactionCategory, reason);

            return false;
        }

        /// <summary>
        /// With a null reason, the format is "{0} does not handle {1} '{2}'."; with a reason such
        /// as "disk full" it becomes "{0} could not handle {1} '{2}'. Reason: disk full". Here {1}
        /// is the literal enum type name and {2} is the category value.
        /// </summary>
        private static void TraceUnhandledCategory(ILantavoDownloadAcceptor instance, LantavoInteractionCategory interactionCategory, string reason)
        {
            LantavoTracer.TraceWarning(reason == null ? "{0} does not handle {1} '{2}'." : "{0} could not handle {1} '{2}'. Reason: " + reason, instance.GetTypeName(), nameof(LantavoInteractionCategory), interactionCategory);
        }
        #endregion
    }
}
