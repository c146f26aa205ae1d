using System.Collections.Concurrent;
using System.Collections.Frozen;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Universal;
using MelneDor.Common.Applications.Serializers;
using MelneDor.Common.Applications.Services;
using SeltaVo.Model;

namespace MelneDor.Common.Applications.Models;

/// <summary>
/// Represents a Logical Presentation
/// </summary>
[JsonObject(MemberSerialization.OptIn)]

public class LogicalPresentation : LogicalObjectBase, ISObjectInfo
{

    private string? _productName;

    /// <summary>
    /// This property gets or sets the PresentationBackingObject
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public MCLMPresentation? PresentationBackingObject
    {
        get
        {
            return this.BackingObject as MCLMPresentation;
        }
        set
        {
            // Every write goes through Initialize with the legacy-format field map, so the
            // MCLMPresentation fields decide what each mapped property reads and writes from then
            // on.
            this.Initialize(value, PresentationFieldLookup);
        }
    }

    /// <summary>
    /// This property gets or sets the DocBackingObject
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public MDocument? DocBackingObject
    {
        get
        {
            return this.BackingObject as MDocument;
        }
        set
        {
            // Goes through Initialize with the document-format field map. Assigning either backing
            // property replaces the other, because both read the same BackingObject.
            this.Initialize(value, DocumentFieldLookup);
        }
    }

     /// <summary>
    /// Document ids of slides that are staged hidden but not yet present in PresentationSlides.
    /// This prevents stale persisted slide references from hiding the entire presentation.
    /// </summary>
    public HashSet<string> StagedHiddenSlideDocumentIds { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Creates a new instance of the LogicalPresentation class
    /// </summary>
    /// <remarks>Do not use.  Only here for serialization compatibility</remarks>
    [JsonConstructor]
    private LogicalPresentation()
    {
    }

    /// <summary>
    /// Creates a new instance of the LogicalPresentation class
    /// </summary>
    /// <param name="backingObject">MDocument object representing the staged presentation and product detail values</param>
    /// <param name="slides">MBinderNode and MDocument tuple list representing the staged presentation slides</param>
    public LogicalPresentation(MDocument backingObject, IList<(MBinderNode, MDocument)>? slides = null)
    {
        // The document field map is used here. Id and DocumentId then resolve to id and
        // document_id, which are separate fields, whereas the legacy map sends both to id.
        Initialize(backingObject, DocumentFieldLookup);

        if (slides != null)
        {
            // Slides are sorted by their own DisplayOrder, so the order of the incoming tuple list
            // does not matter.
            PresentationSlides = slides.Select(s => new LogicalPresentationSlide(s.Item1, s.Item2)).OrderBy(x => x.DisplayOrder).ToList();
        }
        else
        {
            PresentationSlides = [];
        }

        // This is computed only here and in the other constructor, since the setter is private.
        // Replacing PresentationSlides later does not refresh it.
        IsWebsitePresentationSupported = ClmHelperService.IsWebsitePresentationSupported(this.KeyMessages);
    }

    /// <summary>
    /// Creates a new instance of the LogicalPresentation class
    /// </summary>
    /// <param name="backingObject">MCLMPresentation object representing the presentation and product detail values</param>
    /// <param name="clmVodSlides">List of MCLMPresentationSlide objects representing the presentation slides</param>
    /// <param name="clmVodKeyMessages">List of MKeyMessage objects representing the presentation key messages</param>
    public LogicalPresentation(MCLMPresentation backingObject, IList<MCLMPresentationSlide>? clmVodSlides = null,
        IList<MKeyMessage>? clmVodKeyMessages = null)
    {
        Initialize(backingObject, PresentationFieldLookup);

        // Both lists must be supplied. If either is null, the presentation starts with no slides,
        // even when the other list has entries.
        if (clmVodSlides != null && clmVodKeyMessages != null)
        {
            var slides = new List<LogicalPresentationSlide>();

            // Slides are taken in display_order__v order, and that order is kept in
            // PresentationSlides.
            foreach (var slide in clmVodSlides.OrderBy(x => x.display_order__v))
            {
                // A slide whose key_message__v matches no supplied key message still gets a
                // LogicalPresentationSlide, with a null key message.
                var keyMessage = clmVodKeyMessages.FirstOrDefault(x => x.id.Equals(slide.key_message__v));

                slides.Add(new LogicalPresentationSlide(slide, keyMessage));
            }

            PresentationSlides = slides;
        }
        else
        {
            PresentationSlides = [];
        }

        // Evaluated once from the slides built above, the same as in the document-format
        // constructor.
        IsWebsitePresentationSupported = ClmHelperService.IsWebsitePresentationSupported(this.KeyMessages);
    }

    /// <summary>
    /// These legacy single-product hooks return null whenever the backing object is a document, so
    /// callers fall through to whatever the base class does for that format.
    /// </summary>
    protected override MProduct? GetLegacySingleProduct() => (this.BackingObject as MCLMPresentation)?.Product;

    protected override string? GetLegacySingleProductId() => (this.BackingObject as MCLMPresentation)?.product__v;

    protected override string? GetLegacySingleProductName() => (this.BackingObject as MCLMPresentation)?.Product_Name_vod__x;

    protected override string? GetLegacySingleDetailGroupId() => (this.BackingObject as MCLMPresentation)?.detail_group__v;

    /// <summary>
    /// Gets or sets the list of product names
    /// </summary>
    public string? ProductName
    {
        get
        {
            // An explicitly assigned name wins. Otherwise the current product names are joined
            // with ", ", for example "A, B". An empty product list gives an empty string, not
            // null.
            return this._productName ?? string.Join(", ", this.GetProductNames());
        }
        set
        {
            this._productName = value;
        }
    }

    /// <summary>
    /// Set the Product Relationship
    /// </summary>
    /// <param name="product" filterable="true" label="Product">[(product)](?object=product__v&label=Product&field=id)</param>
    public void SetProduct(MProduct? product)
    {
        // On the legacy format the single product is replaced outright, and passing null clears
        // both the id and the cached reference.
        if (this.BackingObject is MCLMPresentation clmPres)
        {
            clmPres.product__v = product?.id;
            clmPres.Product = product;
        }
        else if (this.BackingObject is MDocument doc)
        {
            // On the document format this is append-only. A null product or a product without an
            // id leaves detail_product__v unchanged, and no existing product is ever removed.
            if (product != null && product.id.IsSomething())
            {
                // The stored value is a semicolon-separated id list. Empty entries and surrounding
                // spaces are dropped, so " a; ;b" becomes [a, b] before the duplicate check.
                var list = doc.detail_product__v?.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList() ?? [];

                if (!list.Contains(product.id))
                {
                    list.Add(product.id);

                    // Rewriting the field also normalises it, so "a; ;b" plus c is stored as
                    // "a;b;c".
                    doc.detail_product__v = string.Join(";", list);
                }
            }
        }

        // The explicit name and the product cache are both cleared so that ProductName and later
        // product lookups reflect the new ids.
        this._productName = null;
        this.ClearProductCache();
    }

    /// <summary>
    /// Set the Products on this Presentation
    /// </summary>
    /// <param name="product" filterable="true" label="Product" allowmany="true">[(product)](?object=detail_product__v&label=Product&field=id)</param>
    public void SetProduct(IEnumerable<MProduct?>? products)
    {
        // Setting several products is supported only on the document format. On a legacy
        // presentation this call does nothing, and it does not clear the cached name either.
        if (this.BackingObject is not MDocument doc)
        {
            return;
        }

        // Null entries and entries without ids are skipped, and duplicate ids collapse to their
        // first occurrence, which keeps the order of the input.
        var list = products?.Where(p => p != null && p.id.IsSomething()).Select((p) => p!.id)
            .Distinct().ToList() ?? [];

        // An empty or null input stores null rather than an empty string, so the field reads as
        // unset.
        doc.detail_product__v = list.Count > 0 ? string.Join(";", list) : null;
        _productName = null;
        this.ClearProductCache();
    }

    /// <summary>
    /// Get the list of Keyword IDs.
    /// Note: We are returning the list of Keyword IDs instead of the Keyword objects because
    /// we are currently not pulling Keywords on log in.
    /// </summary>
    public List<string> GetKeywordIds()
    {
        // The legacy format carries no keyword id list, so an empty list is returned there.
        // Free-text keywords live in the Keywords property instead.
        if (this.BackingObject is not MDocument doc
            || doc.keyword__v.IsNothing())
        {
            return [];
        }

        // This uses the same semicolon format and trimming rules as detail_product__v.
        return doc.keyword__v?.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList() ?? [];
    }

    /// <summary>
    /// Sets the Keywords for this presentation from a list of Keyword objects
    /// </summary>
    /// <param name="keywords" filterable="true" label="Keywords" allowmany="true">[(keyword)](?object=keyword__v&label=Keyword&field=id)</param>
    public void SetKeywords(IEnumerable<MKeyword?>? keywords)
    {
        if (this.BackingObject is not MDocument doc)
        {
            return;
        }

        // Null entries, entries without ids and duplicates are removed, as in SetProduct.
        var list = keywords?.Where(k => k != null && k.id.IsSomething()).Select((k) => k!.id)
            .Distinct().ToList() ?? [];

        // An empty selection clears the field to null. On the legacy format nothing is written.
        doc.keyword__v = list.Count > 0 ? string.Join(";", list) : null;
    }

    /// <summary>
    /// This property gets or sets the Id
    /// </summary>
    public string? Id
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the DocumentId
    /// </summary>
    public string? DocumentId
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the MobileId
    /// </summary>
    public string? MobileId
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the OwnerId
    /// </summary>
    public string? OwnerId
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the Name
    /// </summary>
    public string? Name
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the Directory
    /// </summary>
    public string? Directory
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets a boolean indicating if the Status is set to staged
    /// </summary>
    public bool IsStaged => string.Equals(this.Status, "staged__v", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// This property gets or sets the list of LogicalPresentationSlides directly related to the Presentation
    /// </summary>
    [JsonProperty]
    public List<LogicalPresentationSlide> PresentationSlides { get; set; }

    /// <summary>
    /// This property gets the list of existing LogicalPresentationSlides directly related to the Presentation (i.e. not deleted)
    /// </summary>
    public List<LogicalPresentationSlide>? ExistingPresentationSlides =>
        PresentationSlides?.Where(ps => !ps.IsDeleted).ToList();

    /// <summary>
    /// This property gets or sets the list of key message label names
    /// </summary>
    public HashSet<string>? StagedLabelNames { get; set; }

    /// <summary>
    /// This property gets the list of LogicalKeyMessages directly related to the Presentation and associated Slides (i.e. not deleted)
    /// </summary>
    public List<LogicalKeyMessage>? KeyMessages => this.ExistingPresentationSlides == null ? [] :
        this.ExistingPresentationSlides.Select(x => x.KeyMessage).ToList();

    /// <summary>
    /// This property gets or sets the TortenexExternalId
    /// </summary>
    public string? TortenexExternalId
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the VaultExternalId
    /// </summary>
    public string? VaultExternalId
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the PresentationId
    /// </summary>
    public string? PresentationId
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the IsHidden
    /// </summary>
    public bool IsHidden
    {
        get
        {
            return this.GetValue<bool>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the Version
    /// </summary>
    public string? Version
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the Status
    /// </summary>
    public string? Status
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the PresType
    /// </summary>
    public string? PresType
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the IsCustom
    /// </summary>
    public bool IsCustom
    {
        get
        {
            return this.GetValue<bool>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the StartDate
    /// </summary>
    public DateTime? StartDate
    {
        get
        {
            return this.GetValue<DateTime?>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the EndDate
    /// </summary>
    public DateTime? EndDate
    {
        get
        {
            return this.GetValue<DateTime?>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets a boolean indicating if this object has been changed 
    /// </summary>
    public bool IsChanged { get; set; }

    /// <summary>
    /// This property gets or sets a boolean indicating if this presentation is expired
    /// </summary>
    public bool IsExpired
    {
        get
        {
            return !string.IsNullOrEmpty(this.Status) && this.Status.Equals("expired__v", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// This property gets or sets a boolean indicating if this presentation is of transactional type
    /// </summary>
    public bool IsTransactional
    {
        get
        {
            return !string.IsNullOrEmpty(this.PresType) && this.PresType.Equals("transactional__v", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// This property gets or sets a boolean indicating if this object has been deleted
    /// </summary>
    public bool IsDeleted
    {
        get
        {
            return this.GetValue<bool>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets a boolean indicating if this object is new
    /// </summary>
    public bool IsNew
    {
        get
        {
            return this.GetValue<bool>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the Description
    /// </summary>
    public string? Description
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the Keywords
    /// </summary>
    public string? Keywords
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets if you are allowed to send a custom presentation
    /// </summary>
    public bool IsSendPresentationEnabled { get; set; }

    /// <summary>
    /// This property gets or sets the connections DNS
    /// </summary>
    public string? VaultDNS
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the vault document id (this is our notion of face document id)
    /// </summary>
    public string? VaultDocId
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the vault GUID
    /// </summary>
    public string? VaultGUID
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the vault last modified date time
    /// </summary>
    public DateTime? VaultLastModifiedDateTime
    {
        get
        {
            return this.GetValue<DateTime?>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the date time of last modification
    /// </summary>
    public DateTime? LastModifiedDateTime
    {
        get
        {
            return this.GetValue<DateTime?>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets if the presentation share with engage link is enabled
    /// </summary>
    public bool ShareasEngageLink
    {
        get
        {
            return this.GetValue<bool>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the language
    /// </summary>
    public string? Language_vod__c
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets or sets the external display name
    /// </summary>
    public string? ExternalDisplayName
    {
        get
        {
            return this.GetValue<string>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// This property gets a boolean indicating if IPad Content Mode is explicitly turned on for this presentation
    /// </summary>
    public bool IsFixedSize => false;

    /// <summary>
    /// This property gets a boolean indicating if IPad Content Mode is explicitly turned on for this presentation
    /// </summary>
    public bool LegacyIPadContentMode
    {
        get
        {
            return GetValue<bool>();
        }
        set
        {
            SetValue(value);
        }
    }

	/// <summary>
	/// This property gets or sets a boolean indicating if Remote CLM is explicitly turned on for this presentation
	/// </summary>
	public bool AllowRemoteClm
	{
		get
		{
			var value = GetValue<string>();
			return bool.TryParse(value, out var result) && result;
		}
		// The field is stored as the text "true" or "false", not as a bool. The getter treats
		// null, empty or any unparseable text as false, and parsing ignores case, so "True" reads
		// as true.
		set => SetValue(value ? "true" : "false");

    }

    /// <summary>
    /// This property gets a boolean indicating if the presentation is for training
    /// </summary>
    public bool IsTraining
    {
        get
        {
            return this.GetValue<bool>();
        }
        set
        {
            this.SetValue(value);
        }
    }

    /// <summary>
    /// Returns whether the presentation can be sent to AI
    /// Currently, we don't allow sending to AI if the presentation is:
    /// <list type="bullet">
    /// <item>staged (not committed)</item>
    /// <item>a website presentation (external URL as the landing page)</item>
    /// <item>training</item>
    /// <item>hidden</item>
    /// </list>
    /// </summary>
    public bool CanBeSentToAi
    {
        get
        {
            // Website support is the flag fixed at construction time, so it ignores slide changes
            // made afterwards.
            return !IsStaged && !IsWebsitePresentationSupported && !IsTraining && !IsHidden;
        }
    }

    /// <summary>
    /// Null when no backing object has been initialised yet.
    /// </summary>
    public ObservableDictionary<string, object>? CustomFields => this.BackingObject?.CustomFields;

    public bool IsWebsitePresentationSupported { get; private set; }

    /// <summary>
    /// This method populates an MCLMPresentation and MCLMPresentationSlides from this object for use in sync
    /// </summary>
    /// <param name="clmVodPres">Output of type MCLMPresentation and populated from this instance</param>
    /// <param name="clmVodSlides">Output of list of MCLMPresentationSlide populated from this instances PresentationSlides list</param>
    public void ToClmVod(out MCLMPresentation clmVodPres, out List<MCLMPresentationSlide> clmVodSlides)
    {
        // A presentation without an Id gets a fresh mobile id before conversion, so that the
        // slides below always have a parent id to reference.
        if(string.IsNullOrWhiteSpace(Id))
        {
            Id = SObject.GetNewMobileID();
        }

        // MobileId is filled from Id only when it is blank and Id is longer than 18 characters.
        // Shorter ids leave MobileId as it was.
        if(string.IsNullOrWhiteSpace(MobileId) && Id.Length > 18)
        {
            MobileId = Id;
        }
        
        // When the backing object is already an MCLMPresentation, that same instance is returned
        // and the initializer is skipped. Values set through the mapped properties have already
        // been written into it, but IsChanged is not copied in that case.
        clmVodPres = this.BackingObject as MCLMPresentation ?? new MCLMPresentation
        {
            name__v = this.Name,
            id = this.Id,
            mobile_id__v = this.MobileId,
            vault_external_id__v = this.VaultExternalId!,
            presentation_id__v = this.PresentationId!,
            hidden__v = this.IsHidden,
            product__v = GetPrimaryProductId(),
            detail_group__v = GetPrimaryDetailGroupId(),
            version__v = this.Version!,
            clm_presentation_status__v = this.Status!,
            IsCustom = this.IsCustom,
            description__v = this.Description!,
            keywords__v = this.Keywords!,
            vault_dns__v = this.VaultDNS,
            vault_doc_id__v = this.VaultDocId,
            vault_guid__v = this.VaultGUID,
            vault_last_modified_date_time__v = this.VaultLastModifiedDateTime,
            share_as_engage_link__v = this.ShareasEngageLink,
            language__v = this.Language_vod__c!,
            legacy_ipad_content_mode__v = this.LegacyIPadContentMode,
            external_display_name__v = this.ExternalDisplayName,
            allow_remote_clm__v = this.AllowRemoteClm ? "true" : "false",
            training__v = this.IsTraining,
            IsNew_vod = this.IsNew,
            IsChanged_vod = this.IsChanged,
            IsDeleted = this.IsDeleted,
            directory__v = this.Directory!,
            type__v = this.PresType,
            ownerid__v = this.OwnerId!,
            start_date__v = this.StartDate,
            end_date__v = this.EndDate,
        };

        clmVodSlides = [];

        foreach (var slideObj in this.PresentationSlides)
        {
            // Each slide is stamped with the presentation's id, which the earlier steps guarantee
            // is set when a new object is built.
            clmVodSlides.Add(slideObj.ToClmVod(clmVodPres.id!));
        }

        // Deleted slides are still returned in clmVodSlides but are left out of the count. For
        // example, 5 slides with 2 deleted give total_slides__v = 3.
        clmVodPres.total_slides__v = clmVodSlides.Count(s => !s.IsDeleted);
    }

    /// <summary>
    /// This property gets the boolean result on if the presentation backing object is MCLMPresentation.
    /// </summary>
    /// <returns></returns>
    public bool IsLegacyPresentation
    {
        get
        {
           return this.BackingObject is MCLMPresentation;
        }
    }

    /// <summary>
    /// Blank sub-presentation ids are dropped, and duplicates collapse because a set is built.
    /// </summary>
    public HashSet<string> SubPresentationIds => this.PresentationSlides.Select(x => x.SubPresentationId).Where(x => x.IsSomething()).ToHashSet();

    /// <summary>
    /// Creates a clone of the current LogicalPresentation.
    /// </summary>
    /// <param name="keepIds">false if it is a copy, true if it is a duplicate</param>
    /// <returns>LogicalPresentation clone of this object.</returns>
    public LogicalPresentation? Clone(bool keepIds = false)
    {
        // The backing object is cloned first, so that the slides below can be pointed at the
        // clone's id rather than the source's.
        var cloned = this.BackingObject.Clone();

        if (!keepIds)
        {
            // For a copy, the clone gets fresh identity values. For a duplicate (keepIds true),
            // the ids carry over unchanged.
            cloned.InitializeClonedObject();
        }

        if (cloned is MCLMPresentation clmPres)
        {
            // Built without slide lists, so PresentationSlides starts empty and is replaced just
            // below.
            LogicalPresentation result = new(clmPres);
            var newSlides = new List<LogicalPresentationSlide>();

            foreach (var slide in this.PresentationSlides!)
            {
                // Each slide is re-parented to the cloned id, which equals the source id when
                // keepIds is true.
                var s = slide.Clone(cloned.id, keepIds);
                newSlides.Add(s);
            }
            result.PresentationSlides = newSlides;
            result.IsWebsitePresentationSupported = ClmHelperService.IsWebsitePresentationSupported(result.KeyMessages);

            // If only one of the presentation has display order backed field values, set the new values on clone presentation.
            if (newSlides.All(x => x.DisplayOrder == 0))
            {
                // Renumbering happens only when every slide has order 0. For example, three such
                // slides become 1, 2 and 3 in their current list order, and existing non-zero
                // orders are left untouched.
                for (var i = 0; i < newSlides.Count; i++)
                {
                    newSlides[i].DisplayOrder = i + 1;
                }
            }

            return result;
        }
        else if (cloned is MDocument doc)
        {
            if (!keepIds)
            {
                // For a copy, document_id and unversioned_mobile_id__v are reset to the clone's
                // new id, so the copy no longer shares a document identity with its source.
                doc.document_id = cloned.id;
                doc.unversioned_mobile_id__v = cloned.id;
            }

            // The single-argument constructor starts with no slides, so the website-support flag
            // is computed again once the slides are set below.
            var logicalPresentation = new LogicalPresentation(doc);
            var newSlides = new List<LogicalPresentationSlide>();

            foreach (var slide in this.PresentationSlides!)
            {
                var s = slide.Clone(cloned.id, keepIds);
                // The display order is copied explicitly, so the clone keeps the source order even
                // if the slide's own Clone does not carry it.
                s.DisplayOrder = slide.DisplayOrder;
                newSlides.Add(s);
            }

            logicalPresentation.PresentationSlides = newSlides;
            logicalPresentation.IsWebsitePresentationSupported = ClmHelperService.IsWebsitePresentationSupported(logicalPresentation.KeyMessages);
            return logicalPresentation;
        }

        // Returned only when the backing object is neither of the two supported formats.
        return null;
    }

    /// <summary>
    /// Reconciles a locally stored custom presentation's document_id with the server-assigned
    /// value when the two instances represent the same presentation.
    /// Matching is intentionally based on MDocument.id (the value sent to the server during sync)
    /// rather than Id, which can differ (Id may be stripped by mobile-optimization code paths).
    /// </summary>
    /// <param name="syncedPres">The corresponding presentation from the sync response. May be null.</param>
    public void ReconcileDocumentIdFromSync(LogicalPresentation? syncedPres)
    {
        // Reconciliation applies only when both sides are custom presentations backed by
        // MDocument. A null syncedPres or a legacy-format object on either side leaves everything
        // unchanged.
        if (this is not { IsCustom: true }
            || this.DocBackingObject is not { } local
            || syncedPres is not { IsCustom: true }
            || syncedPres.DocBackingObject is not { } synced)
        {
            return;
        }

        // A blank server value never overwrites the local value. The comparison is ordinal and
        // case-sensitive, so a difference in case alone is enough to cause an overwrite.
        if (!string.IsNullOrWhiteSpace(synced.document_id)
            && !string.Equals(local.document_id, synced.document_id))
        {
            local.document_id = synced.document_id;
        }
    }

    #region Private Methods

    #region Constants

    /// <summary>
    /// FrozenDictionary that maps fields from presentation to tortenex mobile data
    /// </summary>
    protected static readonly FrozenDictionary<string, string> PresentationFieldLookup = new Dictionary<string, string>()
    {
        { nameof(Name), nameof(MCLMPresentation.name__v) },
        { nameof(Id), nameof(MCLMPresentation.id) },
        { nameof(DocumentId), nameof(MCLMPresentation.id) },
        { nameof(MobileId), nameof(MCLMPresentation.mobile_id__v) },
        { nameof(VaultExternalId), nameof(MCLMPresentation.vault_external_id__v) },
        { nameof(TortenexExternalId), nameof(MCLMPresentation.vexternal_id__v) },
        { nameof(PresentationId), nameof(MCLMPresentation.presentation_id__v) },
        { nameof(IsHidden), nameof(MCLMPresentation.hidden__v) },
        { nameof(Version), nameof(MCLMPresentation.version__v) },
        { nameof(Status), nameof(MCLMPresentation.clm_presentation_status__v) },
        { nameof(IsCustom), nameof(MCLMPresentation.IsCustom) },
        { nameof(Description), nameof(MCLMPresentation.description__v) },
        { nameof(Keywords), nameof(MCLMPresentation.keywords__v) },
        { nameof(VaultDNS), nameof(MCLMPresentation.vault_dns__v) },
        { nameof(VaultDocId), nameof(MCLMPresentation.vault_doc_id__v) },
        { nameof(VaultGUID), nameof(MCLMPresentation.vault_guid__v) },
        { nameof(VaultLastModifiedDateTime), nameof(MCLMPresentation.vault_last_modified_date_time__v) },
        { nameof(ShareasEngageLink), nameof(MCLMPresentation.share_as_engage_link__v) },
        { nameof(Language_vod__c), nameof(MCLMPresentation.language__v) },
        { nameof(LegacyIPadContentMode), nameof(MCLMPresentation.legacy_ipad_content_mode__v) },
        { nameof(ExternalDisplayName), nameof(MCLMPresentation.external_display_name__v) },
        { nameof(AllowRemoteClm), nameof(MCLMPresentation.allow_remote_clm__v) },
        { nameof(IsTraining), nameof(MCLMPresentation.training__v) },
        { nameof(IsDeleted), nameof(MCLMPresentation.IsDeleted) },
        { nameof(IsNew), nameof(MCLMPresentation.IsNew_vod) },
        { nameof(Directory), nameof(MCLMPresentation.directory__v) },
        { nameof(LastModifiedDateTime), nameof(MCLMPresentation.modified_date__v) },
        { nameof(PresType), nameof(MCLMPresentation.type__v) },
        { nameof(OwnerId), nameof(MCLMPresentation.ownerid__v) },
        { nameof(StartDate), nameof(MCLMPresentation.start_date__v) },
        { nameof(EndDate), nameof(MCLMPresentation.end_date__v) }
    }.ToFrozenDictionary();

    /// <summary>
    /// FrozenDictionary that maps fields from presentation to tortenex mobile data
    /// </summary>
    protected static readonly FrozenDictionary<string, string> DocumentFieldLookup = new Dictionary<string, string>()
    {
        { nameof(Name), nameof(MDocument.name__v) },
        { nameof(Id), nameof(MDocument.id) },
        { nameof(DocumentId), nameof(MDocument.document_id) },
        { nameof(MobileId), nameof(MDocument.mobile_id__v) },
        { nameof(VaultExternalId), nameof(MDocument.source_vault_external_id__v) },
        { nameof(TortenexExternalId), nameof(MDocument.vexternal_id__v) },
        { nameof(PresentationId), nameof(MDocument.presentation_id__v) },
        { nameof(IsHidden), nameof(MDocument.hidden__v) },
        { nameof(Version), nameof(MDocument.VersionString) },
        { nameof(Status), nameof(MDocument.status__v) },
        { nameof(IsCustom), nameof(MDocument.IsCustomPresentation) },
        { nameof(Description), nameof(MDocument.title__v) },
        { nameof(Keywords), nameof(MDocument.keyword_backing_field__x) },
        { nameof(VaultDNS), nameof(MDocument.source_vault_dns__v) },
        { nameof(VaultDocId), nameof(MDocument.document_id) },
        { nameof(VaultGUID), nameof(MDocument.source_vault_guid__v) },
        { nameof(VaultLastModifiedDateTime), nameof(MDocument.version_modified_date__v) },
        { nameof(ShareasEngageLink), nameof(MDocument.share_as_engage_link__v) },
        { nameof(Language_vod__c), nameof(MDocument.language__v) },
        { nameof(LegacyIPadContentMode), nameof(MDocument.legacy_ipad_content_mode__v) },
        { nameof(ExternalDisplayName), nameof(MDocument.external_display_name__v) },
        { nameof(AllowRemoteClm), nameof(MDocument.allow_remote_clm__v) },
        { nameof(IsTraining), nameof(MDocument.training__v) },
        { nameof(IsDeleted), nameof(MDocument.IsDeleted) },
        { nameof(IsNew), nameof(MDocument.IsNew_vod) },
        { nameof(Directory), nameof(MDocument.directory__v) },
        { nameof(LastModifiedDateTime), nameof(MDocument.modified_date__v) },
        { nameof(PresType), nameof(MDocument.presentation_type__v) },
        { nameof(OwnerId), nameof(MDocument.created_by__v) },
        { nameof(StartDate), nameof(MDocument.start_date__v) },
        { nameof(EndDate), nameof(MDocument.end_date__v) }
    }.ToFrozenDictionary();

    #endregion

    #endregion
}
