/*
 * Models one user_detail__v record on top of SObject as a set of string fields. photo__v, user__v
 * and user_signature__v compare values and raise change notification by hand; the other fields go
 * through SetProperty inherited from SObject. The hand-written setters store the value exactly as
 * given, with no trimming or null mapping.
 */
using System;
using System.Linq;
using SeltaVo.Repository;

namespace SeltaVo.Model
{
    /*
     * Note: Converted from crm.salesforce.com User Detail object - user_detail__v
     */

    // Convert to use common Save logic
    public class MUserDetail : SObject
    {
        public MUserDetail()
        {
            // Sets the object name that SObject keeps for this record type.
            SObjName = "user_detail__v";
        }

        private string _additional_zoom_dial_in_countries__v;
        public string additional_zoom_dial_in_countries__v
        {
            get
            {
                return _additional_zoom_dial_in_countries__v;
            }

            set { SetProperty(ref _additional_zoom_dial_in_countries__v, value); }

        }
        
        private string _photo;
        public string photo__v
        {
            get
            {
                return _photo;
            }

            set
            {
                // Notifies only on a real change; assigning the same string again leaves the field
                // and listeners untouched.
                if (_photo != value)
                {
                    _photo = value;
                    RaisePropertyChanged("photo__v");
                }
            }
        }

        private string _user;
        public string user__v
        {
            get
            {
                return _user;
            }

            set
            {
                // A null value replacing a non-null one counts as a change and is stored as null.
                if (_user != value)
                {
                    _user = value;
                    RaisePropertyChanged("user__v");
                }
            }
        }

        private string _userSignature;
        public string user_signature__v
        {
            get
            {
                return _userSignature;
            }

            set
            {
                if (_userSignature != value)
                {
                    _userSignature = value;
                    RaisePropertyChanged("user_signature__v");
                }
            }
        }

        private string _remoteMeetingName;
        public String remote_meeting_name__v
        {
            get { return _remoteMeetingName; }
            set { SetProperty(ref _remoteMeetingName, value); }
        }


        #region Photo Attributes

        private string _photo_file__v;
        public string photo_file__v
        {
            get { return _photo_file__v; }
            set { SetProperty(ref _photo_file__v, value); }
        }

        private string _photo_crop_properties__v;
        public string photo_crop_properties__v
        {
            get { return _photo_crop_properties__v; }
            set { SetProperty(ref _photo_crop_properties__v, value); }
        }

        private string _approved_email_photo_url__v;
        public string approved_email_photo_url__v
        {
            get { return _approved_email_photo_url__v; }
            set { SetProperty(ref _approved_email_photo_url__v, value); }
        } 

        private string _digital_business_card_photo_url__v;
        public string digital_business_card_photo_url__v
        {
            get { return _digital_business_card_photo_url__v; }
            set { SetProperty(ref _digital_business_card_photo_url__v, value); }
        }
        #endregion
    }
}
