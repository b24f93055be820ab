namespace Belrivo.Conventions.Models
{
    /// <summary>
    /// What a batch carries about its origin: stored encrypted, or as plain JSON when the portal
    /// hands it in.
    /// </summary>
    public class BatchInfo
    {
        public string BatchName { get; set; }
        public string UserIdentifier { get; set; }
        public string CompanyIdentifier { get; set; }
        public FlexiCaptureProcessingParams FlexiCaptureProcessingParams { get; set; }
        public string AdditionalInfo { get; set; }
    }
}
