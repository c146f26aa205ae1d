namespace SeltaVo.Utils
{
    /// <summary>
    /// Field names; each member's name is the field (column) name, read with ToString().
    /// </summary>
    public enum SystemFields
    {
        id,
        name__v,
        account__v,
        street_address_1_cda__v,
        street_address_2_cda__v,
        city_cda__v,
        state_province__v,
        postal_code_cda__v,
        country__v,
        /// <summary>The content column of attachment__sys.</summary>
        Body,
    }
}
