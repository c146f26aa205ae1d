/*
 * Lists the icon kinds an account can show, organisation types and person kinds, backed by int
 * with implicit values counting up from zero.
 */
namespace Tortenex.CrmDesktop.Common.Features;

public enum AccountIconType : int
{
    Board,
    BusinessProfessional,
    Distributor,
    Employer,
    ExtendedCare,
    GovernmentAgency,
    HealthSystem,
    Hospital,
    HospitalDepartment,
    Institution,
    Laboratory,
    Mco,
    Pharmacy,
    Practice,
    Publication,
    Wholesaler,
    Kol,
    Professional,
    GenericPerson,
    GenericBusiness
}
