/*
 * A script that also exposes the batch it works on.
 */
using ABBYY.FlexiCapture;

namespace BelriVo.FlexiCapture.Common.Logger
{
    public interface IHasLoggableBatch : IFlexiCaptureScript
    {
        IBatch Batch { get; }
    }
}
