namespace De.Lantavo.Client.Common.Converters
{
   using System;
   using De.Lantavo.Common.FileSystem;


   /// <summary>
   /// Converts a full path to the directory name (without a file name)
   /// </summary>
   public class LantavoPathToDirectoryNameConverter : LantavoGenericConverter<string, string>
   {
      /// <summary>
      /// Initializes a new instance of the LantavoPathToDirectoryNameConverter class.
      /// </summary>
      public LantavoPathToDirectoryNameConverter()
      {
         SetConverters();
      }

      
      private void SetConverters()
      {
         // One-way only. Null and odd paths are handled as LantavoPath.GetDirectoryName handles
         // them.
         ForeConverter = new Func<string, string>(LantavoPath.GetDirectoryName);
         BackConverter = null;
      }
   }
}
