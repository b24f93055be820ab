namespace BelriVo.FlexiCapture.Common.Mapping
{
    public class DateTimeMappingConfig : MappingConfig
    {
        /// <summary>
        /// Hours added to the mapped time, fractional allowed.
        /// </summary>
        public double TimeZoneDifference { get; set; }
        public bool ConvertToUtc { get; set; }
    }
}
