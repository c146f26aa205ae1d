namespace SeltaVo.Repository
{
    /// <summary>
    /// Display order of the address license fields that RepoAddress.InitFLSUpdateLicenseFields
    /// lists (FLSAccessField.Sequence).
    /// </summary>
    public enum EnumUpdateLicense
    {
        network_sample_eligibility__v,
        license_expiration_date__v,
        license_status__v,
        sample_status__v,
        dea_expiration_date__v,
        dea_status__v,
        dea_schedule__v,
        license_valid_to_sample__v
    }
}
