namespace Belrivo.Conventions.Constants
{
    public static class FCConstants
    {
        /// <summary>
        /// Names of the batch attachments. Changing one makes attachments stored under the old name
        /// unreadable.
        /// </summary>
        public const string BatchAttachmentName = "BatchInfo";
        public const string BatchUnencryptedAttachmentName = "BatchInfoUnencrypted";
        public const string BatchStructureAttachmentName = "BatchStructureInfo";
    }
}
