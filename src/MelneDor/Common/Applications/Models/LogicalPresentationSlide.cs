/*
 * Wraps one presentation slide over either of two backing record types, a CLM presentation slide
 * or a binder node, and exposes the same properties for both. Each constructor and backing-object
 * setter passes its record together with a matching property-to-field table to Initialize in the
 * base class, and the mapped properties read and write through the base class's GetValue and
 * SetValue. ToClmVod produces a CLM slide record for saving, and Clone copies the slide onto
 * another presentation, optionally with fresh ids. KeyMessage, IsHidden and the guid live on the
 * wrapper itself, and only members marked for JSON are serialized.
 */
using Newtonsoft.Json;
using System.Collections.Frozen;
using System.Collections.Generic;
using SeltaVo.Model;

namespace MelneDor.Common.Applications.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LogicalPresentationSlide : LogicalObjectBase, ISObjectInfo
    {
        /// <summary>
        /// Backing field for guid; it stays null until guid is first read.
        /// </summary>
        private string _guid;

        /// <summary>
        /// Property-to-field table used when a CLM slide backs this wrapper; for example,
        /// DisplayOrder maps to display_order__v and PresId maps to clm_presentation__v.
        /// </summary>
        protected static readonly FrozenDictionary<string, string> PresentationSlideFieldLookup = new Dictionary<string, string>
        {
            { nameof(Id), "id" },
            { nameof(MobileId), "mobile_id__v" },
            { nameof(Name), "name__v" },
            { nameof(SubPresentationId), "sub_presentation__v" },
            { nameof(DisplayOrder), "display_order__v" },
            { nameof(IsDeleted), "IsDeleted" },
            { nameof(IsNew), "IsNew_vod" },
            { nameof(IsChanged), "IsChanged_vod" },
            { nameof(LastModified), "modified_date__v" },
            { nameof(PresId), "clm_presentation__v" },
        }.ToFrozenDictionary();

        /// <summary>
        /// Same keys as the CLM table, so every mapped property works with either backing type. Id,
        /// MobileId, the three flags and LastModified map to the same fields, while Name,
        /// SubPresentationId, DisplayOrder and PresId map to different binder-node fields, such as
        /// order__sys for DisplayOrder.
        /// </summary>
        protected static readonly FrozenDictionary<string, string> DocumentSlideFieldLookup = new Dictionary<string, string>
        {
            { nameof(Id), "id" },
            { nameof(MobileId), "mobile_id__v" },
            { nameof(Name), "slideDocument_name_backing_field__x" },
            { nameof(SubPresentationId), "subpresentation_backing_field__x" },
            { nameof(DisplayOrder), "order__sys" },
            { nameof(IsDeleted), "IsDeleted" },
            { nameof(IsNew), "IsNew_vod" },
            { nameof(IsChanged), "IsChanged_vod" },
            { nameof(LastModified), "modified_date__v" },
            { nameof(PresId), "pres_id_backing_field__x" },
        }.ToFrozenDictionary();

        /// <summary>
        /// Written to JSON only when a CLM slide is the backing object; otherwise the cast returns
        /// null and the property is left out. On JSON load, this setter restores the backing record
        /// and selects the CLM field table.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MCLMPresentationSlide SlideBackingObject
        {
            get => BackingObject as MCLMPresentationSlide;
            set => Initialize(value, PresentationSlideFieldLookup);
        }

        /// <summary>
        /// Binder-node counterpart of SlideBackingObject: it is written only when a binder node
        /// backs the slide, and loading it selects the binder-node table.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MBinderNode DocBackingObject
        {
            get => BackingObject as MBinderNode;
            set => Initialize(value, DocumentSlideFieldLookup);
        }

        // Private parameterless constructor for JSON deserialization
        [JsonConstructor]
        private LogicalPresentationSlide() { }

        /// <summary>
        /// The key message is wrapped only when one is given; otherwise KeyMessage stays null.
        /// </summary>
        public LogicalPresentationSlide(MCLMPresentationSlide backingObject, MKeyMessage keyMessage = null)
        {
            Initialize(backingObject, PresentationSlideFieldLookup);
            if (keyMessage != null) {
                KeyMessage = new LogicalKeyMessage(keyMessage);
            }
        }

        /// <summary>
        /// The slide's document is always wrapped as the key message, and Clone later rebuilds its
        /// copy from that document.
        /// </summary>
        public LogicalPresentationSlide(MBinderNode backingObject, MDocument slideDocumentBackingObject)
        {
            Initialize(backingObject, DocumentSlideFieldLookup);
            KeyMessage = new LogicalKeyMessage(slideDocumentBackingObject);
        }

        /// <summary>
        /// If a CLM record already backs the slide, that same record is returned and presId is not
        /// applied to it. A new CLM record is built from the properties only when no CLM record
        /// backs the slide, for example when a binder node does.
        /// </summary>
        public MCLMPresentationSlide ToClmVod(string presId)
        {
            // A blank Id is replaced with a new mobile id first, so the returned or built record
            // has one.
            if (string.IsNullOrWhiteSpace(Id))
            {
                Id = SObject.GetNewMobileID();
            }
            // MobileId is filled from Id only when it is blank and Id is longer than 18
            // characters; an 18-character Id leaves MobileId blank.
            if (string.IsNullOrWhiteSpace(MobileId) && Id.Length > 18)
            {
                MobileId = Id;
            }

            //only create new version if we don't have one.  Otherwise, return what we have
            MCLMPresentationSlide clm = BackingObject as MCLMPresentationSlide;
            // KeyMessageId comes from the wrapped key message and is null when there is none.
            clm ??= new MCLMPresentationSlide
            {
                id = Id,
                mobile_id__v = MobileId,
                clm_presentation__v = presId,
                key_message__v = KeyMessage?.KeyMessageId,
                name__v = Name,
                display_order__v = DisplayOrder,
                sub_presentation__v = SubPresentationId,
                IsDeleted = IsDeleted,
                IsNew_vod = IsNew,
                IsChanged_vod = IsChanged,
                modified_date__v = LastModified
            };
            return clm;
        }

		/// <summary>
		/// Clones the backing record and wraps the clone for presentation newPresId. With keepIds
		/// false, the clone goes through InitializeClonedObject first. The result is null when
		/// neither backing type is present.
		/// </summary>
		public LogicalPresentationSlide Clone(string newPresId, bool keepIds)
		{
            LogicalPresentationSlide resultSlide = null;
            if (BackingObject is MCLMPresentationSlide oldSlide)
            {
                // A clone of the wrong type throws here instead of giving a wrapper with no
                // backing record.
                var newSlide = oldSlide.Clone() as MCLMPresentationSlide ?? throw new System.InvalidOperationException("Clone returned unexpected type for MCLMPresentationSlide");

                if (!keepIds)
                {
                    newSlide.InitializeClonedObject();
                }

                // The CLM copy shares the source's KeyMessage object instead of getting a new one.
                resultSlide = new LogicalPresentationSlide(newSlide)
                {
                    PresId = newPresId,
                    KeyMessage = KeyMessage
                };
            }
            else if (BackingObject is MBinderNode oldSlideDoc)
            {
                var newSlide = oldSlideDoc.Clone() as MBinderNode ?? throw new System.InvalidOperationException("Clone returned unexpected type for MDocument");

                if (!keepIds)
                {
                    newSlide.InitializeClonedObject();
                }

                // The binder-node copy builds a new key message wrapper from the source's
                // document. Its PresId is written through the binder-node table, to
                // pres_id_backing_field__x.
                resultSlide = new LogicalPresentationSlide(newSlide, this.KeyMessage.DocumentBackingObject)
                {
                    PresId = newPresId
                };
            }

            return resultSlide;
		}

		#region Accessors

		/// <summary>
		/// This and each mapped property below use the field named for it in whichever table
		/// Initialize last received.
		/// </summary>
		public string Id {
			get => GetValue<string>();
			set => SetValue(value);
		}

        public string MobileId {
          get => GetValue<string>();
          set => SetValue(value);
        }

        public string PresId {
			get => GetValue<string>();
			set => SetValue(value);
		}

        /// <summary>
        /// Stored on the wrapper rather than in the backing record, and serialized as its own
        /// object.
        /// </summary>
        [JsonProperty]
		public LogicalKeyMessage KeyMessage { get; set; }

        public string Name {
			get => GetValue<string>();
			set => SetValue(value);
		}

		public int DisplayOrder {
			get => GetValue<int>();
			set => SetValue(value);
		}

		public string SubPresentationId {
			get => GetValue<string>();
			set => SetValue(value);
		}

		public bool IsDeleted {
			get => GetValue<bool>();
			set => SetValue(value);
		}

		public bool IsNew {
			get => GetValue<bool>();
			set => SetValue(value);
		}

		public bool IsChanged {
			get => GetValue<bool>();
			set => SetValue(value);
		}

        /// <summary>
        /// Has no entry in either table and is not serialized, so its value exists only on this
        /// instance.
        /// </summary>
        public bool IsHidden { get; set; }

		public System.DateTime? LastModified {
			get => GetValue<System.DateTime?>();
			set => SetValue(value);
		}

		/// <summary>
		/// Creates a random GUID string on first read and returns that same value afterwards.
		/// Because it is not serialized, a deserialized or cloned slide gets a different one.
		/// </summary>
		public string guid {
			get {
				if(string.IsNullOrWhiteSpace(_guid)) {
					_guid = System.Guid.NewGuid().ToString();
				}
				return _guid;
			}
		}

		#endregion
	}
}
