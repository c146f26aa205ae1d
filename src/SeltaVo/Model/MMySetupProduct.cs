/*
 * Record for my_setup_products__v. Its favorite and product fields notify through the inherited
 * SetProperty, alongside a plain MProduct reference and two plain flags.
 */
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Model
{
    public class MMySetupProduct : SObject
    {
        public MMySetupProduct()
        {
            SObjName = "my_setup_products__v";
        }

        /// <summary>
        /// Starts as true, so a new instance counts as a favorite until it is set otherwise.
        /// </summary>
        private bool _favorite = true;
        public bool favorite__v
        {
            get
            {
                return _favorite;
            }

            set
            {
                SetProperty(ref _favorite, value, "favorite__v");
            }
        }

        private string _product;
        public string product__v
        {
            get
            {
                return _product;
            }

            set
            {
                SetProperty(ref _product, value, "product__v");
            }
        }

        public MProduct Product;
        public bool IsAllowed { get; set; }
        public bool IsRestricted { get; set; }
    }
}
