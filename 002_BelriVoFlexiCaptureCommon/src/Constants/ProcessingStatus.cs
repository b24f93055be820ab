/*
 * Processing stages, whose numeric values are stored as stage ids in document properties;
 * undefined numbers can still be stored.
 */
namespace BelriVo.FlexiCapture.Common.Constants
{
    public enum ProcessingStatus
    {
        Import = 100,
        Recognition = 200,
        PreVerifiction = 490,
        Verification = 500,
        PostVerification = 510,
        Export = 800,
        Training = 850,
        Done = 900,
        Fail = 1000,
        OutOfProcessing = -1,
        None = 0
    }
}
