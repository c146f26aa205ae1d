namespace SeltaVo.Model
{
    /// <summary>
    /// Names of the sample limit table (sample_limit__v) that MSampleLimit maps.
    /// </summary>
    public interface ISampleLimit
    {
        public const string ObjectName = "sample_limit__v";
        public const string FieldLimitAmount = "limit_amount__v";
    }
}
