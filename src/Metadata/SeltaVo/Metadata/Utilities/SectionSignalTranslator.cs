/*
 * Maps the short signal codes in layout metadata to SectionSignalType values. The static
 * constructor fills a lookup table once. TryTranslate trims and lowercases a code before looking
 * it up, and Translate wraps it to return Unknown on a miss. Because Unknown equals NONE, a miss
 * also compares equal to NONE. Signals with no code here, such as the 17000 group, can never come
 * out of a translation.
 */
using Tortenex.CrmDesktop.Common.Features;

namespace Metadata.SeltaVo.Metadata.Utilities;

public static class SectionSignalTranslator
{
    /// <summary>
    /// Keyed by lowercase code and written only in the static constructor, so every lookup reads
    /// the same fixed table.
    /// </summary>
    private static Dictionary<string, SectionSignalType> _sectionSignalTypes;

    /// <summary>
    /// The runtime runs this once, before the first call to Translate or TryTranslate.
    /// </summary>
    static SectionSignalTranslator()
    {
        // Every key must be lowercase, because lookups lowercase the input and the default
        // comparer is case-sensitive. A key such as "Ana" could never match. A duplicate key makes
        // Add throw, which fails type initialization.
        _sectionSignalTypes = new Dictionary<string, SectionSignalType>
        {
            { "ana", SectionSignalType.AddNewAddress },
            { "ane", SectionSignalType.AddNewEmail },
            { "anf", SectionSignalType.AddNewFax },
            { "anp", SectionSignalType.AddNewPhone },

            { "ao", SectionSignalType.AttendeesOptional },
            { "asf", SectionSignalType.AttendeeSpecificFields },
            { "atf", SectionSignalType.AttendeeTargetFilter },

            { "cat", SectionSignalType.Categories },
            { "ded", SectionSignalType.DisableEDetailDelete },
            { "eed", SectionSignalType.DeselectProductDetails },

            { "eoe", SectionSignalType.EmailOptional },
            { "eof", SectionSignalType.FaxOptional },
            { "eop", SectionSignalType.PhoneOptional },
            { "eom", SectionSignalType.MailOptional },

            { "gp", SectionSignalType.GroupPicklists },
             
            { "htp", SectionSignalType.HighlightTargetProducts },

            { "mas", SectionSignalType.MassSamples },
            { "masp", SectionSignalType.MassSamplesPromo },

            { "nab", SectionSignalType.NoNewAddressBusiness},
            { "nap", SectionSignalType.NoNewAddressPerson},
            { "nas", SectionSignalType.NoAlternativeSamples },

            { "nb", SectionSignalType.NoBRC },

            { "nhvp", SectionSignalType.NoHighValuePromotional },
            { "nnc", SectionSignalType.NoNewContacts},

            { "no", SectionSignalType.NoOtherProduction },

            { "np", SectionSignalType.NoPromoItems },

            { "npdma", SectionSignalType.NonPDMASampling },

            { "pg", SectionSignalType.ProductGroups },

            { "ra", SectionSignalType.ResetAll },

            { "rd", SectionSignalType.RequireDetails },

            { "rem", SectionSignalType.EnableEngage },

            { "sbl", SectionSignalType.SelectBusinessLocation },
            { "sd", SectionSignalType.SignForDetails },
            { "so", SectionSignalType.EnableSignature },

            { "st", SectionSignalType.AddTypeColumn },
            { "su", SectionSignalType.SearchUsers },

            { "mpi", SectionSignalType.MultipleProductInquiries },
            { "ns", SectionSignalType.NoSampleOrSuppressRecipient },

            {"nso", SectionSignalType.DisableSubmit},

            {"paa", SectionSignalType.PersonAccountAttendees},

            {"nsl", SectionSignalType.NoSampleLicense},
            {"nslns", SectionSignalType.NoSamplingLicenseNoSignature},

            {"qbo", SectionSignalType.DisableNewQuestions},
        };
    }

    /// <summary>
    /// Use this where a missing code should count as no signal. It returns Unknown (equal to NONE)
    /// rather than reporting failure.
    /// </summary>
    public static SectionSignalType Translate(string sectionSignalCode)
    {
        return TryTranslate(sectionSignalCode, out SectionSignalType sectionSignalType) ? sectionSignalType : SectionSignalType.Unknown;
    }

    /// <summary>
    /// The code must not be null, because Trim is called on it directly. On a miss the out value is
    /// default, which is Unknown.
    /// </summary>
    public static bool TryTranslate(string sectionSignalCode, out SectionSignalType sectionSignalType)
    {
        // Example: " ANA " becomes "ana" and yields AddNewAddress. "anx" is not a key, so the
        // method returns false.
        return _sectionSignalTypes.TryGetValue(sectionSignalCode.Trim().ToLower(), out sectionSignalType);
    }
}
