namespace De.Lantavo.Client.Common.Converters
{
   using System;


   /// <summary>Multi converter that converts and reconverts to multiple BindingTargets.</summary>
   /// <remarks>
   /// The converter expects the DataContext Type to be object[]
   /// <code language="XAML">
   /// &lt;DataTrigger>
   ///   &lt;DataTrigger.Binding>
   ///      &lt;MultiBinding Converter="{StaticResource IdentityMultiConverter}">
   ///         &lt;Binding Path="Target.DefaultMedia" /> &lt;!- required for a converter list like this, in order to prevent running into the target ->
   ///         &lt;Binding Path="Target.DefaultMedium.Size.X"/>
   ///         &lt;Binding Path="Target.DefaultMedium.Size.Y"/>
   ///         &lt;Binding Path="Target.DefaultMedium.CutType"/>
   ///      &lt;/MultiBinding>
   ///   &lt;/DataTrigger.Binding>
   /// </code>
   /// With any other DataContext type an exception is thrown.
   /// </remarks>
   public class LantavoIdentityMultiConverter : LantavoGenericMultiConverter
   {
      /// <summary>
      /// Initializes a new instance of the LantavoIdentityMultiConverter class.
      /// </summary>
      public LantavoIdentityMultiConverter()
      {
         // The values array is handed to the target unchanged.
         ForeConverter = new Func<object[], object>(v => v);
         // Any value that is not an object[] makes the cast throw InvalidCastException. The base
         // class traces it and returns DoNothing for each source.
         BackConverter = new Func<object, object[]>(v => (object[])v);
      }
   }
}
