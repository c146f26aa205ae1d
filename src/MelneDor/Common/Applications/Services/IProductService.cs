using System;
using System.Collections.Generic;
using SeltaVo.Model;

namespace MelneDor.Common.Applications.Services
{
    /// <summary>
    /// Product and my-setup lookups, and an IDisposable, so owners must dispose it.
    /// </summary>
    public interface IProductService : IDisposable
    {
        List<MMySetupProduct> GetMySetups();

        /// <summary>
        /// The parameterless overload leaves out includeNonCompanyProds.
        /// </summary>
        List<MMySetupProduct> GetMySetups(bool includeNonCompanyProds);

        Dictionary<string, MProduct> GetProducts(IEnumerable<string> prodIds);

        List<string> GetAllProdIds();

        List<MProduct> GetAllMySetupProducts();

        List<MProduct> GetCompanyDetailProducts();

        List<MProduct> GetAllValidProductsForCall();

        /// <summary>
        /// Retrieve the MProduct model based on productId
        /// </summary>
        /// <param name="productId">id of the product__v</param>
        /// <returns><see cref="MProduct"/></returns>
        MProduct GetCallProduct(string productId);
        /// <summary>
        /// Looks up a product within a product group, unlike the overload above that takes only the
        /// product id.
        /// </summary>
        MProduct GetCallProduct(string productGroupId, string productId);

        /// <summary>
        /// Groups are keyed by product id, and each product may have several.
        /// </summary>
        Dictionary<string, List<MProductGroup>> GetProductGroups(IEnumerable<string> prodIds);

        bool IsKeyMsgProdViewable(ValidProdDetailsKeyMsg keyMsg);
        bool IsProdViewable(string product__v, string detail_group__v);
        string GetProductName(string productId);

        /// <summary>
        /// Returns surveys whose detail groups are not in the user's my setups.
        /// </summary>
        IReadOnlySet<string> GetSurveysRestrictedByMySetups(IReadOnlyList<MSurvey> surveys);
    }
}
