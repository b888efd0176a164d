/*
 * Job info changes are add or remove; job item changes may also be replace.
 */
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public enum LantavoJobInfoChangedAction { Add = 0, Remove = 1 }

    public enum LantavoJobItemChangedAction { Add = 0, Remove = 1, Replace = 2 }
}
