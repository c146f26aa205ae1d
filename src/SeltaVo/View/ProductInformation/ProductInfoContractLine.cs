/*
 * Builds a product-information tab listing the lines of one contract that apply to an ordered
 * product. On first read of LineUnits it loads all non-deleted products, gathers the ordered
 * product, its parent chain and its group products, then queries contract lines on the contract
 * for those products or with a blank product. Product lines come first in related-product order,
 * followed by blank-product lines shown as total entries. That cached list drives the visibility
 * check, the title count and the UI, which renders each line's visible sections into one list
 * view.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.View.ProductInformation;

public class ProductInfoContractLine : IProductInfoTab
{
	/// <summary>
	/// Pairs a contract line with the name displayed for it; a total entry takes a catalog message,
	/// "Total Order" by default, instead of a product name.
	/// </summary>
	private class LineUnit
	{
		public MContractLine ContractLine { get; private set; }

		public string ProductName { get; private set; }

		public LineUnit(MContractLine contractLine, MProduct product, bool totalEntry = false)
		{
			ContractLine = contractLine;
			if (totalEntry)
			{
				ProductName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONTRACTS_TOTAL_ORDER, MessageCatalogConstants.MSG_CAT_CONTRACTS, "Total Order");
				return;
			}
			// A missing product or product name gives an empty string rather than null.
			ProductName = ((product == null || product.name__v == null) ? string.Empty : product.name__v);
		}
	}

	private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

	private MProduct _product;

	private OrderProduct _orderProduct;

	private double _expectedWidth;

	private string _contractId;

	private ObservableCollection<LineUnit> _units;

	/// <summary>
	/// Built once per instance, so the product and contract-line queries run only on first access
	/// and every member here shares the same result.
	/// </summary>
	private ObservableCollection<LineUnit> LineUnits
	{
		get
		{
			if (_units == null)
			{
				_units = GetContractLines();
			}
			return _units;
		}
	}

	public ProductInfoContractLine(OrderProduct orderProduct, string contractId, double width)
	{
		// A null contract id becomes empty so the quote escaping in the query filter has a string
		// to work on.
		_contractId = contractId ?? string.Empty;
		_expectedWidth = width;
		_orderProduct = orderProduct;
		if (_orderProduct != null)
		{
			_product = _orderProduct.Product;
		}
	}

	private ObservableCollection<LineUnit> GetContractLines()
	{
		ObservableCollection<LineUnit> observableCollection = new ObservableCollection<LineUnit>();
		// Any of these early exits yields an empty list, which hides the tab and gives a title
		// count of zero.
		if (_product == null || _orderProduct == null)
		{
			return observableCollection;
		}
		List<MProduct> list = AllRelatedProducts(_orderProduct);
		if (list.Count == 0)
		{
			return observableCollection;
		}
		List<string> list2 = list.Select((MProduct x) => x.id).ToList();
		IDataService instance = DataServiceFactory.GetInstance();
		instance.ObjectName = "contract_line__v";
		instance.SelectFields = new HashSet<string> { "id", "name__v", "object_type__v", "product__v", "contract__v" };
		// Single quotes in the contract id are doubled, so an id a'b appears as 'a''b' in the
		// filter.
		instance.WhereClause = $"(product__v in {StringUtils.ToCommaSeperated(list2)} OR product__v = '') AND contract__v = '{_contractId.Replace("'", "''")}' AND IsDeleted = 'false'";
		instance.Execute(true);
		if (instance.GetSObjects().Count == 0)
		{
			return observableCollection;
		}
		// Blank-product lines become total entries; Except removes them, leaving only the
		// product-specific lines.
		IEnumerable<MContractLine> enumerable = from x in instance.GetSObjects()
			where BlankForTotal(x as MContractLine, _contractId)
			select x as MContractLine;
		IEnumerable<MContractLine> enumerable2 = instance.GetSObjects().Select((SObject x) => x as MContractLine).Except(enumerable);
		// Follows related-product order, so the parent chain comes before the sorted group
		// products; for each id only the first matching line is taken.
		foreach (string prodId in list2)
		{
			MContractLine mContractLine = enumerable2.FirstOrDefault((MContractLine x) => !string.IsNullOrEmpty(x.product__v) && x.product__v == prodId);
			if (mContractLine != null)
			{
				MProduct product = list.FirstOrDefault((MProduct x) => x.id == prodId);
				observableCollection.Add(new LineUnit(mContractLine, product));
			}
		}
		// Total entries are appended after every product line.
		foreach (MContractLine item in enumerable)
		{
			observableCollection.Add(new LineUnit(item, null, totalEntry: true));
		}
		return observableCollection;
	}

	private bool BlankForTotal(MContractLine m, string id)
	{
		// True only for a non-null line with no product whose contract equals the given id.
		if (m != null && string.IsNullOrEmpty(m.product__v))
		{
			return m.contract__v == id;
		}
		return false;
	}

	public bool IsAllowedToShowTabInfo()
	{
		int num = 0;
		// Without metadata for contract_line__v the lines are never queried and the tab is not
		// shown.
		if (_metadataProvider.GetDescribeObjectResult("contract_line__v") != null)
		{
			num = LineUnits.Count;
		}
		return num > 0;
	}

	public FrameworkElement GetContentUI()
	{
		// Returns null when there are no lines; otherwise each line adds its own items to the
		// single list view.
		if (LineUnits.Count == 0)
		{
			return null;
		}
		ListView listView = new ListView
		{
			ItemContainerTransitions = new TransitionCollection(),
			SelectionMode = ListViewSelectionMode.None,
			ItemContainerStyle = Application.Current.Resources["TortenexListViewItemStyle3"] as Style,
			BorderThickness = new Thickness(0.0),
			IsSwipeEnabled = false
		};
		Grid grid = new Grid
		{
			MinHeight = 560.0,
			Width = _expectedWidth,
			Background = ColorUtils.AppColorC
		};
		grid.RowDefinitions.Add(new RowDefinition
		{
			Height = new GridLength(1.0, GridUnitType.Star)
		});
		grid.Children.Add(listView);
		Grid.SetRow(listView, 0);
		foreach (LineUnit lineUnit in LineUnits)
		{
			MakeBody(lineUnit, listView);
		}
		return grid;
	}

	public string TabTitle
	{
		get
		{
			DescribeObjectResult describeObjectResult = _metadataProvider.GetDescribeObjectResult("contract_line__v");
			if (describeObjectResult == null)
			{
				return string.Empty;
			}
			// For example a plural label L with three lines gives "L (3)".
			return $"{describeObjectResult.LabelPlural} ({LineUnits.Count})";
		}
	}

	public void PreGetContent()
	{
	}

	public void PostGetContent()
	{
	}

	/// <summary>
	/// Loads every non-deleted product once and resolves relations in memory: the product's parent
	/// chain first, then its groups.
	/// </summary>
	private List<MProduct> AllRelatedProducts(OrderProduct orderProduct)
	{
		IDataService instance = DataServiceFactory.GetInstance();
		instance.ObjectName = "product__v";
		instance.SelectFields = new HashSet<string> { "id", "name__v", "object_type__v", "parent_product__v", "product_type__v", "product_identifier__v" };
		instance.WhereClause = "IsDeleted = 'false'";
		instance.Execute(true);
		List<MProduct> list = instance.GetSObjects().Cast<MProduct>().ToList();
		// The products are already copied into the list, so the service result is cleared before
		// the tracing starts.
		instance.ResetResult();
		List<MProduct> list2 = new List<MProduct>();
		TraceParents(list, orderProduct.Product, list2);
		TraceGroups(list, orderProduct, list2);
		list.Clear();
		list = null;
		return list2;
	}

	/// <summary>
	/// Walks parent_product__v upward from the product, adding each found product at most once; it
	/// stops at an empty parent or an id absent from the loaded list. For A with parent B and B
	/// without a parent, the result gains A then B.
	/// </summary>
	private void TraceParents(IEnumerable<MProduct> allProducts, MProduct product, List<MProduct> result)
	{
		string s = product.id;
		while (!string.IsNullOrEmpty(s))
		{
			MProduct mProduct = allProducts.FirstOrDefault((MProduct x) => x.id == s);
			if (mProduct == null)
			{
				break;
			}
			if (!result.Contains(mProduct))
			{
				result.Add(mProduct);
			}
			s = mProduct.parent_product__v;
		}
	}

	/// <summary>
	/// Empty or unknown group ids are skipped; the found groups are appended sorted by name.
	/// </summary>
	private void TraceGroups(IEnumerable<MProduct> allProducts, OrderProduct orderProduct, List<MProduct> result)
	{
		if (orderProduct.GroupIds == null)
		{
			return;
		}
		List<MProduct> collection = new List<MProduct>();
		foreach (string grp in orderProduct.GroupIds)
		{
			if (!string.IsNullOrEmpty(grp))
			{
				MProduct mProduct = allProducts.FirstOrDefault((MProduct x) => x.id == grp);
				if (mProduct != null)
				{
					collection.Add(mProduct);
				}
			}
		}
		foreach (MProduct item in collection.OrderBy((MProduct x) => x.name__v))
		{
			result.Add(item);
		}
	}

	private void MakeBody(LineUnit unit, ListView listView)
	{
		if (unit == null || listView == null)
		{
			return;
		}
		MContractLine contractLine = unit.ContractLine;
		// Creates the line's view model from its id and object type; when the builder returns null
		// the line adds nothing.
		VMBase vMBase = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(contractLine.id, "contract_line__v", contractLine.object_type__v);
		if (vMBase == null)
		{
			return;
		}
		vMBase.DisableLink = true;
		TortenexPage tortenexPage = TortenexPageBuilder.CreateTortenexPage(vMBase);
		tortenexPage.PageWidth = _expectedWidth;
		Dictionary<string, VMField> dictionary = new Dictionary<string, VMField>();
		foreach (TortenexSection vSection in tortenexPage.VSections)
		{
			// Only visible sections that produce an element are added, and only their fields are
			// collected.
			if (vSection.ToRender() == Visibility.Visible)
			{
				FrameworkElement frameworkElement = vSection.BuildToggleSection(new Thickness(16.0, 0.0, 16.0, 10.0), null, headerTypographyKey: TypographyThemeResourceKey.BodyExtraBold);
				if (!(frameworkElement == null))
				{
					foreach (VMField vMFields in vSection.VMFields)
					{
						// Fields are keyed by definition field name, so a later field with the
						// same name replaces an earlier one.
						dictionary[vMFields.DescribeControl.DefnField.Name] = vMFields;
					}
					foreach (VMField addedVMField in vSection.AddedVMFields)
					{
						dictionary[addedVMField.DescribeControl.DefnField.Name] = addedVMField;
					}
					// Every section element of this line binds to the same view model.
					frameworkElement.DataContext = vMBase;
					listView.Items.Add(frameworkElement);
				}
			}
		}
		// Fields are handed over only after all sections are built, without keeping earlier
		// errors.
		vMBase.SetVMFields(dictionary, keepErrors: false);
	}
}
