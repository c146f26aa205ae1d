/*
 * Loads an order assortment's section lines, product lines and linked campaigns from local data
 * into lists that order screens can read. The constructor stores the assortment, then checks the
 * metadata: the assortment object, the assortment line object and that line's product field must
 * all be described. Only when all three are present does it run the section, line and campaign
 * loaders in that order; otherwise every list stays empty. Each loader clears its list first, then
 * queries by the assortment id and, for lines, by an object type id resolved from metadata.
 * Product lines also fill a product-to-section map so a product can be placed under its section.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.ViewModel;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.ViewModel.OrderManagement
{
    public class OrderAssortment : TortenexObservableObject
    {
        /// <summary>
        /// Shared placeholder built when the type is initialized, which runs the full constructor
        /// and resolves the metadata provider, so the service locator must already be configured
        /// the first time this type is touched.
        /// </summary>
        static internal OrderAssortment AssortmentNone = new OrderAssortment(MAssortment.AssortmentNone);
        private MAssortment _assortment;
        /// <summary>
        /// Resolved from the service locator for each instance as it is created; both the
        /// constructor checks and the loaders consult it.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

        private List<MAssortmentLine> _sections = new List<MAssortmentLine>();
        private List<MAssortmentLine> _lines = new List<MAssortmentLine>();
        private List<string> _campaigns = new List<string>();
        /// <summary>
        /// Maps a product id to the parent section id of the line that lists it; if two product
        /// lines name the same product, the one read later overwrites the earlier entry.
        /// </summary>
        private Dictionary<string, string> _productSectionLookup = new Dictionary<string, string>();

        public OrderAssortment()
        {
        }

        public OrderAssortment(MAssortment assortment)
        {
            _assortment = assortment;

            // Any missing metadata ends the constructor early, leaving Sections, Lines, Campaigns
            // and the lookup empty.
            if (_metadataProvider.GetDescribeObjectResult("assortment__v", null) == null)
            {
                return;
            }

            if (_metadataProvider.GetDescribeObjectResult("assortment_line__v", null) == null)
            {
                return;
            }

            if (_metadataProvider.GetObjectField("product__v", "assortment_line__v", true) == null)
            {
                return;
            }

            this.InitializeAssortment();
        }

        public MAssortment Assortment
        {
            get { return _assortment; }
        }

        public string Name
        {
            get { return _assortment.name__v; }
        }

        public List<MAssortmentLine> Sections
        {
            get { return _sections; }
        }

        public List<MAssortmentLine> Lines
        {
            get { return _lines; }
        }

        public List<string> Campaigns
        {
            get { return _campaigns; }
        }

        private void InitializeAssortment()
        {
            this.InitializeSections();
            this.InitializeLines();
            this.InitializeCampaigns();
        }

        public Dictionary<string, string> ProductSectionLookup
        {
            get { return _productSectionLookup; }
        }

        private void InitializeSections()
        {
            Sections.Clear();

            if (_metadataProvider.GetDescribeObjectResult("assortment_line__v", null) == null)
            {
                return;
            }

            ObjectType sectionType = _metadataProvider.GetObjectTypeByApiName("om_assortment_section__v", "assortment_line__v");
            if (sectionType == null)
            {
                return;
            }

            // Each single quote in the ids is doubled so the id stays inside its quoted literal;
            // the direct cast throws if a returned object is not an assortment line.
            foreach (var obj in DataServiceUtils.GetObjectsByQuery("assortment_line__v",
                $"assortment__v = '{_assortment.id?.Replace("'", "''")}' and object_type__v = '{sectionType.id?.Replace("'", "''")}'"))
            {
                this.Sections.Add((MAssortmentLine)obj);
            }
        }

        private void InitializeLines()
        {
            Lines.Clear();
            _productSectionLookup.Clear();

            if (_metadataProvider.GetDescribeObjectResult("assortment_line__v", null) == null)
            {
                return;
            }

            // Sections and product lines share one object and are told apart only by this object
            // type id, so a missing type leaves Lines empty.
            ObjectType productType = _metadataProvider.GetObjectTypeByApiName("om_assortment_product__v", "assortment_line__v");
            if (productType == null)
            {
                return;
            }

            if (_metadataProvider.GetObjectField("product__v", "assortment_line__v", true) == null)
            {
                return;
            }

            foreach (MAssortmentLine line in DataServiceUtils.GetObjectsByQuery("assortment_line__v",
               $"assortment__v = '{_assortment.id?.Replace("'", "''")}' and object_type__v = '{productType.id?.Replace("'", "''")}'").Cast<MAssortmentLine>())
            {
                // Lines without a product are skipped entirely, so they appear neither in Lines
                // nor in the lookup.
                if (!string.IsNullOrEmpty(line.product__v))
                {
                    this.Lines.Add(line);
                    _productSectionLookup[line.product__v] = line.parent_section__v;
                }
            }
        }

        private void InitializeCampaigns()
        {
            _campaigns.Clear();
            if (_metadataProvider.GetDescribeObjectResult("assortment_link__v", null) == null)
            {
                return;
            }

            foreach (MAssortmentLink line in DataServiceUtils.GetObjectsByQuery("assortment_link__v",
               $"assortment__v = '{_assortment.id?.Replace("'", "''")}' ").Cast<MAssortmentLink>())
            {
                // Each link adds its campaign value as it stands, so repeated or empty campaign
                // values are kept.
                _campaigns.Add(line.order_campaign__v);
            }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
