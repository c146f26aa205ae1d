using System.Collections.Generic;
using System.Linq;


namespace MelneDor.Common.Applications.Services.Sync
{
    /// <summary>
    /// Static field lists per transaction type, kept as arrays so callers can append them to a
    /// Field List built from metadata.
    /// </summary>
    public class MobileTransactionBuilder
    {
        /**
         * The fields specified below are not included in the metadata response
         * and must be properly added to the Field List of each transaction type
         */

        // Adding the below fields to the Field List of Multichannel Activity (MCA) objects
        public static readonly string[] MCA_FIELD_LIST = { "start_datetime__v"
         , "total_duration__v"
         , "media_preview__v"
         , "client_name__v"
         , "icon__v"
         , "saved_for_later__v"
         , "remote_clm_id__v"
         , "remote_clm_participant_url__v"
         , "remote_clm_presenter_url__v"
         , "remote_clm_uuid__v"
         , "object_type__v" // Required to distinguish CLM_MCA from EMAIL_MCA and EVENT_MCA
         , "ownerid__v"
         , "mobile_id__v"
     };

        // Adding the below fields to the Field List of Multichannel Activity Line (MCAL) objects
        public static readonly string[] MCAL_FIELD_LIST = { "clm_presentation__v"
         , "datetime__v"
         , "detail_group__v"
         , "detail_group_vexternal_id__v"
         , "duration__v"
         , "entity_reference_km_id__v"
         , "event_type__v"
         , "key_message__v"
         , "key_message_vexternal_id__v"
         , "key_message_version__v"
         , "multichannel_activity__v"
         , "product__v"
         , "product_vexternal_id__v"
         , "share_channel__v"
         , "view_order__v"
         , "object_type__v" // Required to distinguish CLM_MCAL from EMAIL_MCAL and EVENT_MCAL
         , "mobile_id__v"
         , "segment__v"
         , "reaction__v"
         , "slide_document__v"
         , "presentation_binder__v"
         , "user_products_on_slide_document__v"
         , "products_on_slide_document__v"
        };

        // Adding the below fields to the Field List of CLM_Presentation objects
        public static readonly string[] PRES_FIELD_LIST = { "name__v"
         , "total_slides__v"
         , "mobile_id__v"
         , "type__v"
         , "description__v"
         , "keywords__v"
         , "product__v"
         , "clm_presentation_status__v"
         , "language__v"
         , "ownerid__v"
         , "external_display_name__v"
        };

        // Adding the below fields to the Field List of CLM_Presentation_Slide objects
        public static readonly string[] SLIDE_FIELD_LIST = { "name__v"
         , "clm_presentation__v"
         , "key_message__v"
         , "display_order__v"
         , "sub_presentation__v"
         , "mobile_id__v"
        };

        /// <summary>
        /// Fields appended to the Field List of sent message transactions; like the lists above,
        /// these are not in the metadata response.
        /// </summary>
        public static readonly string[] SENT_MESSAGE_FIELD_LIST = { "name__v"
         , "sent_from_platform__v"
         , "shortened_engage_link__v"
         , "engage_link__v"
         , "clm_presentation__v"
         , "call__v"
         , "account__v"
         , "object_type__v"
         , "user__v"
         , "capture_datetime__v"
         , "transaction_type__v"
         , "sent_via__v"
         , "vexternal_id__v"
         , "product__v"
         , "detail_group__v"
         , "clm_presentation_name__v"
         , "message_content__v"
         , "message_template__v"
         , "message_config_values__v"
         , "ownerid__v"
         , "multichannel_activity__v"
         , "mobile_id__v"
        };

        /// <summary>
        /// Fields appended to the Field List of content preference transactions, which the metadata
        /// response does not supply either.
        /// </summary>
        public static readonly string[] CONTENT_PREFERENCE_FIELD_LIST = { "name__v"
            ,"clm_presentation__v"
            ,"label__v"
            ,"external_id__v"
            ,"object_type__v"
            ,"ownerid__v"
            ,"mobile_id__v"
            ,"presentation_vexternal_id__v"
            ,"preference_document__v"
            ,"preference_document_unbound__v"
        };
    }
}
