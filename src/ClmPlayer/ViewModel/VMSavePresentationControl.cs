/*
 * Backs a save-presentation form: it holds the name to save as, a chosen product and language and
 * a labels text, and hands every command's action to the injected ISavePresentationCore. The
 * constructor copies the core's title, labels, product id and language into the form, builds the
 * commands, and fills the product and language lists, preselecting the core's values or a "none"
 * entry. Save is allowed only while the name has a non-whitespace character, and that one check
 * feeds both IsSaveEnabled and the save command. Captions and several settings are fetched from
 * the message service or the service locator on each read.
 */
using ClmPlayer.Interfaces;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using DynamicData.Binding;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Utils;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;

namespace ClmPlayer.ViewModel;

public class VMSavePresentationControl : VMBase {
  private ISavePresentationCore      _core;
  private IMessageService            _messages;
  private IMetadataProvider           _metadata;
  private string?                    _saveAsValue;
  private string?                    _labels_LabelName;
  private string?                    _labelsValue;
  private bool                       _isSaveEnabled;
  private bool                       _showCancel;
  private bool                       _IsShowingDontSave;
  private MProduct?                  _SelectedProduct;
  private MPicklistEntry?            _SelectedLanguage;
  /// <summary>
  /// Only products whose product_type__v is in this list reach Products.
  /// </summary>
  private List<string>?              _allowedProductTypes = ["detail__v", "detail_topic__v"];
  private bool                       _showProperties      = true;

  public ObservableCollectionExtended<MProduct> Products { get; } = [];

  public ObservableCollectionExtended<MPicklistEntry> Languages { get; } = [];

  public VMSavePresentationControl(
    ISavePresentationCore       core,
    IMessageService             messages,
    IMetadataProvider           metadata,
    bool                        showProperties = true,
    bool                        showDontSave   = false,
    bool                        showCancel     = true) {
    _core = core;
    _messages = messages;
    _metadata = metadata;
    ShowProperties = showProperties;
    // SaveCommand is still null here, so the setter's null-conditional notify is skipped;
    // IsSaveEnabled is still computed from the title.
    SaveAsValue = core.Title;
    IsShowingDontSave = showDontSave;
    ShowCancel = showCancel;
    ShowAddLabelsWindowCommand = new RelayCommand(() => _core.ShowAddLabelsWindow());
    // The cancel commands differ only in the flag passed to Cancel.
    CancelCommand = new RelayCommand(() => _core.Cancel(false));
    CancelAndCloseCommand = new RelayCommand(() => _core.Cancel(true));
    SaveCommand = new RelayCommand(
      () => _core.SaveAndTakeActionIfPending(_saveAsValue, SelectedProduct, SelectedLanguage?.Value),
      CanExecuteSave);
    // Read once at construction; nothing in this class refreshes it from the core.
    LabelsValue = core.AllSelectedLabels;
    // Runs after the commands exist, and each list's selection goes through its setter so the
    // chosen entry's IsSelected flag is set.
    InitProducts(_core.ProductId);
    InitLanguages(_core.Language);
  }

  public string SaveLabel {
    get {
      // Each caption passes a catalog key, a category and a default text on every read; nothing is
      // cached.
      return _messages.GetMessageText(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");
    }
  }

  public string NameLabel {
    get {
      return _messages.GetMessageText(MessageCatalogConstants.MSG_COMMON_NAME, MessageCatalogConstants.MSG_CAT_COMMON, "Name");
    }
  }

  public string SaveAsLabel {
    get {
      return _messages.GetMessageText(MessageCatalogConstants.MSG_CLM_SAVE_AS, MessageCatalogConstants.MSG_CAT_CLM, "Save as:");
    }
  }

  public string CancelLabel {
    get {
      return _messages.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
    }
  }

  public string DontSaveLabel {
    get {
      return _messages.GetMessageText(MessageCatalogConstants.MSG_CLM_DONT_SAVE, MessageCatalogConstants.MSG_CAT_CLM, "Don't Save");
    }
  }

  public string ProductLabel {
    get {
      // Resolves the config service from the service locator on every read.
      return ServiceLocator.Current.GetInstance<IClmConfigService>().ProductLabel;
    }
  }

  public string LanguageLabel {
    get {
      return ServiceLocator.Current.GetInstance<IClmConfigService>().LanguageLabel;
    }
  }

  public bool IsLabelsEnabled {
    get {
      return ServiceLocator.Current.GetInstance<ILabelUtils>().IsLabelsEnabled;
    }
  }

  public string? SaveAsValue {
    get { return _saveAsValue; }
    set {
      _saveAsValue = value;
      OnPropertyChanged("SaveAsValue");
      // Keeps IsSaveEnabled and the command's CanExecute in step: "  " gives false, "Deck" gives
      // true.
      IsSaveEnabled = CanExecuteSave();
      (SaveCommand as RelayCommand)?.NotifyCanExecuteChanged();
    }
  }

  public string? Labels_LabelName {
    get {
      // Fills from the catalog when null or empty, so setting it to "" makes the next read load
      // the catalog text again.
      if (string.IsNullOrEmpty(_labels_LabelName)) {
        _labels_LabelName = _messages.GetMessageText("CLM_LABELS", MessageCatalogConstants.MSG_CAT_CLM, "Labels");
      }
      return _labels_LabelName;

    }
    set {
      _labels_LabelName = value;
      OnPropertyChanged("Labels_LabelName");
    }
  }

  public string? LabelsValue {
    get { return _labelsValue; }
    set {
      _labelsValue = value;
      OnPropertyChanged("LabelsValue");
    }
  }

  public bool ShowProperties {
    get { return _showProperties; }
    set {
      _showProperties = value;
      OnPropertyChanged("ShowProperties");
    }
  }

  public bool IsSaveEnabled {
    get { return _isSaveEnabled; }
    private set {
      _isSaveEnabled = value;
      OnPropertyChanged("IsSaveEnabled");
    }
  }

  //a non-modal control cannot be canceled as it can only be closed by
  //taking action on another level, it then should not show the think to cancel
  public bool ShowCancel {
    get { return _showCancel; }
    private set {
      _showCancel = value;
      OnPropertyChanged("ShowCancel");
    }
  }

  // if show dont save is enabled, show the don't save button and hide the two others
  public bool IsShowingDontSave {
    get { return _IsShowingDontSave; }
    private set {
      _IsShowingDontSave = value;
      OnPropertyChanged("IsShowingDontSave");
    }
  }

  public MProduct? SelectedProduct {
    get { return _SelectedProduct; }
    set {
      // The previous product's flag is cleared before the new one's is set; assigning the same
      // product clears it and then sets it back to true.
      if (_SelectedProduct != null) {
        _SelectedProduct.IsSelected = false;
      }
      _SelectedProduct = value;
      if (_SelectedProduct != null) {
        _SelectedProduct.IsSelected = true;
      }
      OnPropertyChanged("SelectedProduct");
    }
  }

  public MPicklistEntry? SelectedLanguage {
    get { return _SelectedLanguage; }
    set {
      // Same flag handover as SelectedProduct, for the language entry.
      if (_SelectedLanguage != null) {
        _SelectedLanguage.IsSelected = false;
      }
      _SelectedLanguage = value;
      if (_SelectedLanguage != null) {
        _SelectedLanguage.IsSelected = true;
      }
      OnPropertyChanged("SelectedLanguage");
    }
  }

  public ICommand ShowAddLabelsWindowCommand { get; }

  public ICommand CancelCommand { get; }

  public ICommand CancelAndCloseCommand { get; }

  public ICommand SaveCommand { get; }

  public int PresentationNameMaxLength {
    get {
      // Looked up from the service locator on every read.
      INewPresentationNaming svc = ServiceLocator.Current.GetInstance<INewPresentationNaming>();
      return svc.NameMaxLength;
    }
  }

  private bool CanExecuteSave() {
    // True only when the name has at least one non-whitespace character: null, "" and "   " all
    // give false.
    return (!string.IsNullOrEmpty(SaveAsValue) && !string .IsNullOrWhiteSpace(SaveAsValue));
	}

  private void InitProducts(string productId) {
    IDataBaseService dataBaseService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataBaseService>();
    ICallReportService callReportService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>();
    // The product service is built from the main database connection and the current call's id.
    IProductService productService = ProductServiceFactory.GetProductService(dataBaseService.MainDbConn, callReportService.CallId, true);

    // The "none" entry always comes first, then the allowed products sorted by name__v.
    Products.Add(MProduct.ProductNone);
    Products.AddRange(
      productService
        .GetAllMySetupProducts()
        .Where(x => _allowedProductTypes.Contains(x.product_type__v))
        .OrderBy(x => x.name__v));
    MProduct? product = Products.FirstOrDefault(x => x.id == productId);
    // A product id that matches no listed product, including null, falls back to ProductNone.
    SelectedProduct = product ?? MProduct.ProductNone;
  }

  private void InitLanguages(string? languageValue) {
    IClmConfigService clm = CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>();
    // Entries are appended to whatever Languages already holds.
    Languages.AddRange(clm.GetClmLanguagePicklistEntries());
    var lang = Languages.FirstOrDefault(x => x.Value == languageValue); //We've already confirmed that the product is valid so if the language isn't then set to default
    // PicklistEntryNone is not added to Languages by this method, so the fallback selection may be
    // absent from the list.
    SelectedLanguage = lang ?? MPicklistEntry.PicklistEntryNone;
  }
}
