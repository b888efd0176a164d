namespace De.Lantavo.Client.Common.Converters
{
   using System;
   using De.Lantavo.Common.FileSystem;


   /// <summary>
   /// Converts a full path to the file name (without a directory)
   /// </summary>
   public class LantavoPathToFileNameConverter : LantavoGenericConverter<string, string>
   {
      /// <summary>
      /// Initializes a new instance of the LantavoPathToFileNameConverter class.
      /// </summary>
      public LantavoPathToFileNameConverter()
      {
         SetConverters();
      }

          
      private void SetConverters()
      {
         // One-way only. The result depends on LantavoPath.GetFileName.
         ForeConverter = new Func<string, string>(LantavoPath.GetFileName);
         BackConverter = null;
      }
   }
}
