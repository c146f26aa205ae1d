/*
 * Holds one multichannel activity line record as properties named after its fields. The inline
 * setters store a value only when it differs from the backing field and then call
 * RaisePropertyChanged with the property's name. The slide, binder, share-channel and
 * products-on-slide properties go through SetProperty instead. The constructor sets SObjName to
 * the line's record-type name. Two read-only properties depend on slide_document__v:
 * SourceKeyMessageId returns it when it passes IsSomething and otherwise falls back to
 * key_message__v, and IsLegacyKeyMessageBased is true exactly when that fallback is taken.
 */
using System;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Model
{
/// <summary>
/// Derives from SObject, which supplies the SObjName, RaisePropertyChanged and SetProperty members
/// used below but not declared in this class.
/// </summary>
public class MMultiChannelActivityLine : SObject
  {
    /// <summary>
    /// Unlike the activity class, this class has no constant holding the record-type name, so this
    /// literal is the only place in the class where it is spelled out.
    /// </summary>
    public MMultiChannelActivityLine()
    {
      this.SObjName = "multichannel_activity_line__v";
    }

    /// <summary>
    /// The asset version and asset id are plain strings, so this class checks no format, numbering
    /// or ordering of versions.
    /// </summary>
    string _multichannel_content_asset_version__v;
    public string multichannel_content_asset_version__v {
      get
      {
        return _multichannel_content_asset_version__v;
      }
      set
      {
        if (_multichannel_content_asset_version__v != value)
        {
          _multichannel_content_asset_version__v = value;
          RaisePropertyChanged("multichannel_content_asset_version__v");
        }
      }
    }

    string _multichannel_content_asset_id__v;
    public string multichannel_content_asset_id__v {
      get
      {
        return _multichannel_content_asset_id__v;
      }
      set
      {
        if (_multichannel_content_asset_id__v != value)
        {
          _multichannel_content_asset_id__v = value;
          RaisePropertyChanged("multichannel_content_asset_id__v");
        }
      }
    }

    /// <summary>
    /// call__v, sent_email__v and the external-id fields are plain strings with no format check;
    /// null is their unset state.
    /// </summary>
    string _call__v;
    public string call__v {
      get
      {
        return _call__v;
      }
      set
      {
        if (_call__v != value)
        {
          _call__v = value;
          RaisePropertyChanged("call__v");
        }
      }
    }

    string _clm_presentation__v;
    public string clm_presentation__v {
      get
      {
        return _clm_presentation__v;
      }
      set
      {
        if (_clm_presentation__v != value)
        {
          _clm_presentation__v = value;
          RaisePropertyChanged("clm_presentation__v");
        }
      }
    }

    /// <summary>
    /// Starts false, so assigning false first raises nothing. debug__v behaves the same way.
    /// </summary>
    bool _custom__v;
    public bool custom__v {
      get
      {
        return _custom__v;
      }
      set
      {
        if (_custom__v != value)
        {
          _custom__v = value;
          RaisePropertyChanged("custom__v");
        }
      }
    }

    /// <summary>
    /// Nullable, so a line with no recorded time reads null. Setting it from null to any value
    /// raises a notification.
    /// </summary>
    DateTime? _datetime__v;
    public DateTime? datetime__v {
      get
      {
        return _datetime__v;
      }
      set
      {
        if (_datetime__v != value)
        {
          _datetime__v = value;
          RaisePropertyChanged("datetime__v");
        }
      }
    }

    bool _debug__v;
    public bool debug__v {
      get
      {
        return _debug__v;
      }
      set
      {
        if (_debug__v != value)
        {
          _debug__v = value;
          RaisePropertyChanged("debug__v");
        }
      }
    }

    string _detail_group__v;
    public string detail_group__v {
      get
      {
        return _detail_group__v;
      }
      set
      {
        if (_detail_group__v != value)
        {
          _detail_group__v = value;
          RaisePropertyChanged("detail_group__v");
        }
      }
    }

    string _detail_group_vexternal_id__v;
    public string detail_group_vexternal_id__v {
      get
      {
        return _detail_group_vexternal_id__v;
      }
      set
      {
        if (_detail_group_vexternal_id__v != value)
        {
          _detail_group_vexternal_id__v = value;
          RaisePropertyChanged("detail_group_vexternal_id__v");
        }
      }
    }

    /// <summary>
    /// Nullable, so an unrecorded duration reads null. The video timing fields below are plain long
    /// and read 0 when unset, so the two kinds cannot be treated alike when checking for missing
    /// data.
    /// </summary>
    long? _duration__v;
    public long? duration__v {
      get
      {
        return _duration__v;
      }
      set
      {
        if (_duration__v != value)
        {
          _duration__v = value;
          RaisePropertyChanged("duration__v");
        }
      }
    }

    string _entity_reference_km_id__v;
    public string entity_reference_km_id__v {
      get
      {
        return _entity_reference_km_id__v;
      }
      set
      {
        if (_entity_reference_km_id__v != value)
        {
          _entity_reference_km_id__v = value;
          RaisePropertyChanged("entity_reference_km_id__v");
        }
      }
    }

    string _event_subtype__v;
    public string event_subtype__v {
      get
      {
        return _event_subtype__v;
      }
      set
      {
        if (_event_subtype__v != value)
        {
          _event_subtype__v = value;
          RaisePropertyChanged("event_subtype__v");
        }
      }
    }

    string _event_type__v;
    public string event_type__v {
      get
      {
        return _event_type__v;
      }
      set
      {
        if (_event_type__v != value)
        {
          _event_type__v = value;
          RaisePropertyChanged("event_type__v");
        }
      }
    }

    string _key_message__v;
    public string key_message__v {
      get
      {
        return _key_message__v;
      }
      set
      {
        if (_key_message__v != value)
        {
          _key_message__v = value;
          RaisePropertyChanged("key_message__v");
        }
      }
    }

    string _key_message_version__v;
    public string key_message_version__v {
      get
      {
        return _key_message_version__v;
      }
      set
      {
        if (_key_message_version__v != value)
        {
          _key_message_version__v = value;
          RaisePropertyChanged("key_message_version__v");
        }
      }
    }

    string _key_message_vexternal_id__v;
    public string key_message_vexternal_id__v {
      get
      {
        return _key_message_vexternal_id__v;
      }
      set
      {
        if (_key_message_vexternal_id__v != value)
        {
          _key_message_vexternal_id__v = value;
          RaisePropertyChanged("key_message_vexternal_id__v");
        }
      }
    }

    /// <summary>
    /// A plain long with no unit or range enforced here, so negative values are stored as given.
    /// The same holds for video_length__v and video_total_time_spent__v.
    /// </summary>
    long _video_last_viewed_time__v;
    public long video_last_viewed_time__v {
      get
      {
        return _video_last_viewed_time__v;
      }
      set
      {
        if (_video_last_viewed_time__v != value)
        {
          _video_last_viewed_time__v = value;
          RaisePropertyChanged("video_last_viewed_time__v");
        }
      }
    }

    long _video_length__v;
    public long video_length__v {
      get
      {
        return _video_length__v;
      }
      set
      {
        if (_video_length__v != value)
        {
          _video_length__v = value;
          RaisePropertyChanged("video_length__v");
        }
      }
    }

    string _mobile_id__v;
    public string mobile_id__v {
      get
      {
        return _mobile_id__v;
      }
      set
      {
        if (_mobile_id__v != value)
        {
          _mobile_id__v = value;
          RaisePropertyChanged("mobile_id__v");
        }
      }
    }

    /// <summary>
    /// The activity class excludes a field with this name from cloning. This class does not
    /// override FieldsToNotClone, so it adds no such exclusion of its own.
    /// </summary>
    string _multichannel_activity__v;
    public string multichannel_activity__v {
      get
      {
        return _multichannel_activity__v;
      }
      set
      {
        if (_multichannel_activity__v != value)
        {
          _multichannel_activity__v = value;
          RaisePropertyChanged("multichannel_activity__v");
        }
      }
    }

    string _multichannel_content__v;
    public string multichannel_content__v {
      get
      {
        return _multichannel_content__v;
      }
      set
      {
        if (_multichannel_content__v != value)
        {
          _multichannel_content__v = value;
          RaisePropertyChanged("multichannel_content__v");
        }
      }
    }

    string _multichannel_content_asset__v;
    public string multichannel_content_asset__v {
      get
      {
        return _multichannel_content_asset__v;
      }
      set
      {
        if (_multichannel_content_asset__v != value)
        {
          _multichannel_content_asset__v = value;
          RaisePropertyChanged("multichannel_content_asset__v");
        }
      }
    }

    string _product__v;
    public string product__v {
      get
      {
        return _product__v;
      }
      set
      {
        if (_product__v != value)
        {
          _product__v = value;
          RaisePropertyChanged("product__v");
        }
      }
    }

    string _product_vexternal_id__v;
    public string product_vexternal_id__v {
      get
      {
        return _product_vexternal_id__v;
      }
      set
      {
        if (_product_vexternal_id__v != value)
        {
          _product_vexternal_id__v = value;
          RaisePropertyChanged("product_vexternal_id__v");
        }
      }
    }

    string _reaction__v;
    public string reaction__v {
      get
      {
        return _reaction__v;
      }
      set
      {
        if (_reaction__v != value)
        {
          _reaction__v = value;
          RaisePropertyChanged("reaction__v");
        }
      }
    }

    string _segment__v;
    public string segment__v {
      get
      {
        return _segment__v;
      }
      set
      {
        if (_segment__v != value)
        {
          _segment__v = value;
          RaisePropertyChanged("segment__v");
        }
      }
    }

    string _sent_email__v;
    public string sent_email__v {
      get
      {
        return _sent_email__v;
      }
      set
      {
        if (_sent_email__v != value)
        {
          _sent_email__v = value;
          RaisePropertyChanged("sent_email__v");
        }
      }
    }

    long _video_total_time_spent__v;
    public long video_total_time_spent__v {
      get
      {
        return _video_total_time_spent__v;
      }
      set
      {
        if (_video_total_time_spent__v != value)
        {
          _video_total_time_spent__v = value;
          RaisePropertyChanged("video_total_time_spent__v");
        }
      }
    }

    string _user_input__v;
    public string user_input__v {
      get
      {
        return _user_input__v;
      }
      set
      {
        if (_user_input__v != value)
        {
          _user_input__v = value;
          RaisePropertyChanged("user_input__v");
        }
      }
    }

    string _vexternal_id__v;
    public string vexternal_id__v {
      get
      {
        return _vexternal_id__v;
      }
      set
      {
        if (_vexternal_id__v != value)
        {
          _vexternal_id__v = value;
          RaisePropertyChanged("vexternal_id__v");
        }
      }
    }

    /// <summary>
    /// Nullable, so a line with no order reads null rather than 0. Code that sorts lines by this
    /// value has to place nulls explicitly.
    /// </summary>
    int? _view_order__v;
    public int? view_order__v {
      get
      {
        return _view_order__v;
      }
      set
      {
        if (_view_order__v != value)
        {
          _view_order__v = value;
          RaisePropertyChanged("view_order__v");
        }
      }
    }

    /// <summary>
    /// The backing field name differs in case from the property. The raised string is the
    /// lower-case property name record_type_name__v.
    /// </summary>
    string _record_Type_Name;
    public string record_type_name__v
    {
      get
      {
        return _record_Type_Name;
      }
      set
      {
        if (_record_Type_Name != value)
        {
          _record_Type_Name = value;
          RaisePropertyChanged("record_type_name__v");
        }

      }
    }

    /// <summary>
    /// Uses SetProperty rather than the inline compare-and-raise pattern. The four properties after
    /// it, including slide_document__v, do the same.
    /// </summary>
    string _share_channel__v;
    public string share_channel__v
    {
      get
      {
        return _share_channel__v;
      }
      set
      {
        SetProperty(ref _share_channel__v, value);
      }
    }
    
    string _products_on_slide_document__v;
    public string products_on_slide_document__v
    {
      get
      {
        return _products_on_slide_document__v;
      }
      set
      {
        SetProperty(ref _products_on_slide_document__v, value);
      }
    }
    
    string _user_products_on_slide_document__v;
    public string user_products_on_slide_document__v
    {
      get
      {
        return _user_products_on_slide_document__v;
      }
      set
      {
        SetProperty(ref _user_products_on_slide_document__v, value);
      }
    }
    
    string _presentation_binder__v;
    public string presentation_binder__v
    {
      get
      {
        return _presentation_binder__v;
      }
      set
      {
        SetProperty(ref _presentation_binder__v, value);
      }
    }
    
    /// <summary>
    /// Both SourceKeyMessageId and IsLegacyKeyMessageBased depend on this value, so setting it
    /// changes what both return on their next read.
    /// </summary>
    string _slide_document__v;
    public string slide_document__v
    {
      get
      {
        return _slide_document__v;
      }
      set
      {
        SetProperty(ref _slide_document__v, value);
      }
    }

    /// <summary>
    /// For example, with slide_document__v "S1" and key_message__v "K1" the result is "S1". If
    /// slide_document__v fails IsSomething, the result is "K1", and if key_message__v is null as
    /// well, the result is null.
    /// </summary>
    public string SourceKeyMessageId
    {
      get
      {
        // IsLegacyKeyMessageBased uses this same test, which keeps the two properties consistent.
        // Changing the test in one place only would let a line be reported as legacy while still
        // returning its slide id.
        if (slide_document__v.IsSomething())
        {
          return slide_document__v;
        }

        // Reached only when slide_document__v fails the IsSomething test. key_message__v is
        // returned as it is, without any check of its own.
        return key_message__v;
      }
    }

    /// <summary>
    /// True exactly when SourceKeyMessageId falls back to key_message__v. It does not check whether
    /// key_message__v is set, so a line with neither value still reports true.
    /// </summary>
    public bool IsLegacyKeyMessageBased
    {
      get
      {
        if (slide_document__v.IsSomething())
        {
          return false;
        }

        return true;
      }
    }
  }
}
