/*
 * Models a catalog record whose fields keep their API names, and every setter goes through the
 * base SetProperty. IEMCatalogResponding narrows the record to its catalog name. The nested Names
 * and ObjectType give the API names and the record types as text.
 */
using System.Data.Common;
using System.Linq.Expressions;

namespace SeltaVo.Model.EM
{
    public interface IEMCatalogResponding : IEMObjectResponding
    {

        #region Catalog
        string EMCatalogName { get; }

        #endregion

    }
    public class MEMCatalog : MEMObject, IEMCatalogResponding
    {
        /// <summary>
        /// API names (object and fields) as the lookups and filters write them.
        /// </summary>
        public static class Names
        {
            public const string em_catalog = "em_catalog__v";
            public const string em_catalog_name = "em_catalog_name__v";
        }

        /// <summary>
        /// These record type names are not bound to any field here, so matching them against stored
        /// text goes through the member name.
        /// </summary>
        public enum ObjectType { event_topic__v, general_topic__v, speaker_service__v }

        #region Catalog
        /// <summary>
        /// None of the catalog fields has an initializer, so each reads null until it is set.
        /// </summary>
        private string _base_language_name__v;
        public string base_language_name__v
        {
            get => _base_language_name__v;
            set => base.SetProperty(ref _base_language_name__v, value);
        }

        private string _description__v;
        public string description__v
        {
            get => _description__v;
            set => base.SetProperty(ref _description__v, value);
        }

        private string _em_catalog_name__v;
        public string em_catalog_name__v
        {
            get => _em_catalog_name__v;
            set => base.SetProperty(ref _em_catalog_name__v, value);
        }

        private string _em_catalog_status__v;
        public string em_catalog_status__v
        {
            get => _em_catalog_status__v;
            set => base.SetProperty(ref _em_catalog_status__v, value);
        }

        /// <summary>
        /// The display name and EMCatalogName both read em_catalog_name__v, so the two always
        /// agree.
        /// </summary>
        protected override string PreferredDisplayName => this.em_catalog_name__v;

        public string EMCatalogName => this.em_catalog_name__v;

        #endregion
    }
}
