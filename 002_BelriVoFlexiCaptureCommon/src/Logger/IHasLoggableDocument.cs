/*
 * A script that also exposes the document it works on.
 */
using ABBYY.FlexiCapture;

namespace BelriVo.FlexiCapture.Common.Logger
{
    public interface IHasLoggableDocument : IFlexiCaptureScript
    {
        IDocument Document { get; }
    }
}
