/*
 * Holds the object name and field names for account records: email, office phone, two specialties,
 * two group specialties, formatted name, identifier and primary parent.
 */
namespace SeltaVo.Repository.EM
{
    public class AccountSchema: GenericSchema
    {
        public const string Name = "account__v";
        public const string FldPersonEmail = "email_cda__v";
        public const string FldPhone = "office_phone_cda__v";
        public const string FldSpecialty1 = "specialty_1__v";
        public const string FldSpecialty2 = "specialty_2__v";
        public const string FldGroupSpecialty1 = "group_specialty_1__v";
        public const string FldGroupSpecialty2 = "group_specialty_2__v";
        public const string FldFormattedName = "formatted_name__v";
        public const string FldAccountIdentifier = "account_identifier__v";
        public const string FldPrimaryParent = "primary_parent__v";

    }
}
