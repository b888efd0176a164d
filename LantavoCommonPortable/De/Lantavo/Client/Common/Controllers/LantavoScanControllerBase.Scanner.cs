namespace De.Lantavo.Client.Common.Controllers
{
    public partial class LantavoScanControllerBase
    {
        /// <summary>
        /// Resets the scanner through the scan service.
        /// </summary>
        public void ResetScanner()
        {
            ExecuteServiceProxyCall(() => ScanService.ResetScanner());
        }

        /// <summary>
        /// Runs light normalization on the scanner through the scan service.
        /// </summary>
        public void LightNormalization()
        {
            ExecuteServiceProxyCall(() => ScanService.LightNormalization());
        }
    }
}
