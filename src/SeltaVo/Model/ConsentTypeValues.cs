namespace SeltaVo.Model
{
    /// <summary>
    /// Values of the consent type's default_consent_type__v picklist.
    /// </summary>
    public static class ConsentTypeValues
    {
        public const string IMPLICIT = "implicit__v";
    }
}
