/*
 * Per-field settings read by MapToClass. Parse errors are ignored unless IgnoreParsingErrors is
 * set to false.
 */
namespace BelriVo.FlexiCapture.Common.Mapping
{
    public class MappingConfig
    {
        public string PropertyName { get; set; }
        public bool UseDefaultValue { get; set; }
        public object DefaultValue { get; set; }
        public bool IgnoreParsingErrors { get; set; } = true;
    }
}
