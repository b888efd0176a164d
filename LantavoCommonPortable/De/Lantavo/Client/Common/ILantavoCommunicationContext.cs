/*
 * Communication context bound to ILantavoService and its callback. It adds offline file and
 * setting writes whose bool? results allow null besides true and false.
 */
using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    public interface ILantavoCommunicationContext : ILantavoCommunicationContextBase<ILantavoService, ILantavoServiceCallback>
    {
        ILantavoClientConnectionSettingReadOnly ReadConnectionSettingForWorkingOffline();
        bool? WriteConnectionSettingForWorkingOffline(ILantavoClientConnectionSettingReadOnly connectionSetting);

        bool? CopyImageFile(string sourcePath, LantavoTagType tagType, bool overwrite);
        /// <summary>
        /// Given a List&lt;X&gt; and no explicit type argument, C# binds this single-item overload
        /// with T = List&lt;X&gt;, because an identity conversion beats a conversion to
        /// IEnumerable&lt;X&gt;.
        /// </summary>
        bool? WriteXmlFile<T>(T item);
        bool? WriteXmlFile<T>(IEnumerable<T> items);
        bool? WriteXmlFiles<T>(IEnumerable<T> items) where T: ILantavoListEntry;
        bool? WriteCsvFile<T>(string fileNameSuffix, IEnumerable<T> items);
    }
}
