namespace De.Lantavo.Common.Model
{
    // Member the WPF client (018) uses on the providers.
    public partial interface ILantavoProviders
    {
        /// <summary>The selection of the job creator (job tree nodes) that the views share.</summary>
        LantavoJobSelectedItemsHolder2 SelectedItemsHolder2 { get; set; }
    }
}
