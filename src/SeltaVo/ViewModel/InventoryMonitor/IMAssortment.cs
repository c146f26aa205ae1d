/*
 * Wraps one assortment record and caches its assortment_line__v rows in two groups: section rows
 * and product rows, each found by assortment id plus an object type looked up by API name. The
 * constructor loads both groups only when the assortment and assortment_line__v objects and the
 * product__v field are described; otherwise Sections, Lines and the lookup stay empty. Product
 * rows that name a product also fill a map from product id to parent section, so callers can place
 * a product under its section without scanning Lines.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;

namespace SeltaVo.ViewModel.InventoryMonitor
{
    public class IMAssortment : TortenexObservableObject
    {
        #region Private Members

        private MAssortment _assortment;
        /// <summary>
        /// Resolved from the service locator each time an instance is created, before either
        /// constructor body runs.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        //This is a cached copy of the assortment line record representing a section value
        private List<MAssortmentLine> _Sections = new List<MAssortmentLine>();
        //This is a cached copy of the assortment line record representing a product to section link
        private List<MAssortmentLine> _Lines = new List<MAssortmentLine>();

        /// <summary>
        /// Maps product__v to parent_section__v for each cached product row; a product that appears
        /// on two rows keeps the section of the row read last.
        /// </summary>
        private Dictionary<string, string> _ProductSectionLookup = new Dictionary<string, string>();

        #endregion

        #region Constructors

        public IMAssortment()
        {
        }

        public IMAssortment(MAssortment assortment)
        {
            _assortment = assortment;

            // check to make sure all the objects and fields are there to build out the assortment.
            if (_metadataProvider.GetDescribeObjectResult("assortment__v") == null)
                return;
            if (_metadataProvider.GetDescribeObjectResult("assortment_line__v") == null)
                return;
            if (_metadataProvider.GetObjectField("product__v", "assortment_line__v", true) == null)
                return;

            InitializeAssortment();
        }

        #endregion

        #region Public Members

        public MAssortment Assortment
        {
            get { return _assortment; }
        }

        public string Name
        {
            get
            {
                return _assortment.name__v;
            }
        }

        /// <summary>
        /// Returns the cached list itself, so changes made by a caller alter this object's state.
        /// </summary>
        public List<MAssortmentLine> Sections
        {
            get { return _Sections; }
        }

        public List<MAssortmentLine> Lines
        {
            get { return _Lines; }
        }

        public Dictionary<string, string> ProductSectionLookup
        {
            get { return _ProductSectionLookup; }
        }

        #endregion

        #region Private Methods

        private void InitializeAssortment()
        {
            InitializeSections();
            InitializeLines();
        }

        private void InitializeSections()
        {
            // Cleared before the checks so an early return leaves an empty list rather than rows
            // from an earlier load.
            Sections.Clear();

            if (_metadataProvider.GetDescribeObjectResult("assortment_line__v") == null)
                return;

            var objTypeSection = _metadataProvider.GetObjectTypeByApiName("im_assortment_section__v", "assortment_line__v");

            if (objTypeSection == null)
                return;

            // Both ids pass through EscapeSql before being placed inside the quoted filter.
            var sections = DataServiceUtils.GetObjectsByQuery("assortment_line__v", string.Format("assortment__v = '{0}' and object_type__v = '{1}'", EscapeSql(_assortment.id), EscapeSql(objTypeSection.id)));

            foreach (MAssortmentLine section in sections)
            {
                Sections.Add(section);
            }

        }

        private void InitializeLines()
        {
            Lines.Clear();
            _ProductSectionLookup.Clear();

            if (_metadataProvider.GetDescribeObjectResult("assortment_line__v") == null)
                return;

            var objectTypeProduct = _metadataProvider.GetObjectTypeByApiName("im_assortment_product__v", "assortment_line__v");

            if (objectTypeProduct == null)
                return;

            if (_metadataProvider.GetObjectField("product__v", "assortment_line__v", true) == null)
                return;

            var products = DataServiceUtils.GetObjectsByQuery("assortment_line__v", string.Format("assortment__v = '{0}' and object_type__v = '{1}'", EscapeSql(_assortment.id), EscapeSql(objectTypeProduct.id)));
            foreach (MAssortmentLine product in products)
            {
                // Rows without a product are skipped entirely, so they appear neither in Lines nor
                // in the lookup.
                if (string.IsNullOrEmpty(product.product__v))
                    continue;

                Lines.Add(product);
                _ProductSectionLookup[product.product__v] = product.parent_section__v;
            }
        }

        /// <summary>
        /// Doubles each single quote for use inside a quoted query literal, and turns null into an
        /// empty string; for example a'b becomes a''b.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion

        //This is the default none assortment.
        internal static IMAssortment AssortmentNone = new IMAssortment(MAssortment.AssortmentNone);
    }


}
