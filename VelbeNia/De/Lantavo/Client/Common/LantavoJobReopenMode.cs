/*
 * Three ways to reopen a job: clone it fully, clone its unfinished part, or reopen it.
 */
namespace De.Lantavo.Client.Common
{
    public enum LantavoJobReopenMode
    {
        CloneJobCompletely,
        CloneJobUnfinished,
        ReopenJob
    }
}
