using Newtonsoft.Json;

namespace Metadata;

/// <remarks>
/// If adding a value, be sure to update the dictionary in SectionSignalTranslator.cs as well.
/// </remarks>
public enum SectionSignalType
{
    /// <summary>
    /// Unknown is 0, the value TryTranslate's out parameter gets when the lookup fails.
    /// </summary>
    Unknown,

    /// <summary>
    /// DescribeMedicalInqPage reads the failed-lookup value as NONE.
    /// </summary>
    NONE = Unknown,

    // ********************
    // Address
    // ********************

    AddNewAddress = 1000,

    // ********************
    // Contact information
    // ********************

    AddNewEmail = 2000,
    AddNewPhone = 2001,
    AddNewFax = 2002,
    EmailOptional = 2003,
    PhoneOptional = 2004,
    FaxOptional = 2005,
    MailOptional = 2006,
    MultipleProductInquiries = 2007,

    // ********************
    // Attendees
    // ********************

    AttendeesOptional = 3000,
    NoSampleOrSuppressRecipient = 3001,
    PersonAccountAttendees = 3002,
    AddTypeColumn = 3003,
    SearchUsers = 3004,
    NoNewContacts = 3005,

    // ********************
    // Products
    // ********************

    AttendeeSpecificFields = 4000,
    AttendeeTargetFilter = 5000,
    Categories = 6000,
    DisableEDetailDelete = 6001,
    DeselectProductDetails = 6002,
    EnableEngage = 7000,
    HighlightTargetProducts = 8000,
    RequireDetails = 8001,
    SignForDetails = 8002,

    // ********************
    // Samples
    // ********************

    MassSamples = 9000,
    MassSamplesPromo = 9001,
    NoHighValuePromotional = 9002,
    NoSamplingLicenseNoSignature = 9003,
    
    /// <summary>
    /// These blocks do not follow the group headers above. Keep existing numbers unchanged so that
    /// stored values still map to the same member.
    /// </summary>
    SelectBusinessLocation = 10000,
    DisableSubmit = 11000,
    NoNewAddressBusiness = 12000,
    NoNewAddressPerson = 12001,
    GroupPicklists = 13000,
    NoBRC = 13001,
    NoOtherProduction = 13002,
    NoPromoItems = 13003,
    NonPDMASampling = 13004,
    ProductGroups = 13005,
    ResetAll = 13006,
    EnableSignature = 13007,

    NoAlternativeSamples = 14000,
    NoSampleLicense = 15000,

    DisableNewQuestions = 16000,

    // Signals the SeltaVo views test on sections; SectionSignalTranslator has no short
    // code for them yet.
    EmailControlSection = 17000,                        // ContractPartnerSignaturePage
    SIG_LAYOUT_SECTION_WITH_RELATIONSHIP_ERRORS = 17001, // DescribeContract
    Billing_Shipping_Fields = 17002,                    // DescribeOrderPageConfig
    AllowEditShipToAddress = 17003,                     // DescribeOrderSectionConfig
    CustomAddress = 17004,                              // OrderBillingAddress
    SHOW_CUSTOM_ADDR = CustomAddress                    // OrderShipAddress
}
