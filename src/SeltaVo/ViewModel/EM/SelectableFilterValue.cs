/*
 * A checkable, hideable filter option with an id, label and filter type; changes to IsChecked and
 * IsVisible raise change notifications. Details, location and icon come from optional resolver
 * delegates, each wrapped in a Lazy so it runs at most once and only when first read. Static
 * factories build options for products, statuses and object types with label only, or for speakers
 * and accounts with details, location and an icon. Matches drives search by comparing the label.
 */
using System;
using Microsoft.UI.Xaml.Media.Imaging;
using ReactiveUI;
using Tortenex.CrmDesktop.ViewModels.Core;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository;

namespace SeltaVo.ViewModel.EM
{
    public class SelectableFilterValue : ViewModelBase
    {
        /// <summary>
        /// These Lazy wrappers hold the values resolved for display; the Resolve* properties only
        /// store the delegates.
        /// </summary>
        public Lazy<SvgImageSource> IconSvg { get; }
        public Lazy<string> Details { get; }
        public Lazy<string> Location { get; }
        public string Id { get; init; }
        public string Label { get; init; }
        public EMFilterType Type { get; init; }
        public Func<string> ResolveDetails { get; init; }
        public Func<string> ResolveLocation { get; init; }
        public Func<SvgImageSource> ResolveImageSource { get; init; }

        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set => this.RaiseAndSetIfChanged(ref _isChecked, value);
        }

        private bool _isVisible = true;
        public bool IsVisible
        {
            get => _isVisible;
            set => this.RaiseAndSetIfChanged(ref _isVisible, value);
        }

        /// <summary>
        /// The parameter names match the property names, which is why the assignments below need
        /// this.
        /// </summary>
        public SelectableFilterValue(
            string Id,
            string Label,
            EMFilterType Type,
            Func<string> ResolveDetails = null,
            Func<string> ResolveLocation = null,
            Func<SvgImageSource> ResolveImageSource = null,
            bool IsChecked = false,
            bool IsVisible = true)
        {
            this.Id = Id;
            this.Label = Label;
            this.Type = Type;
            this.ResolveDetails = ResolveDetails;
            this.ResolveLocation = ResolveLocation; 
            this.ResolveImageSource = ResolveImageSource;
            // Set through the property, so the initial values go through RaiseAndSetIfChanged.
            this.IsChecked = IsChecked;   
            this.IsVisible = IsVisible;
            // The Lazy closures capture the constructor arguments, so a Resolve* property set
            // later by an initializer does not change what the Lazy returns.
            this.IconSvg = new Lazy<SvgImageSource>(() => ResolveImageSource?.Invoke());
            this.Details = new Lazy<string>(() =>
            {
                var value = ResolveDetails?.Invoke();
                // Null or empty details show "-", so label-only options display "-".
                return !string.IsNullOrEmpty(value) ? value : "-";
            });
            // Location has no fallback and stays null when no resolver is given.
            this.Location = new Lazy<string>(() => ResolveLocation?.Invoke());
        }

        public void SetChecked(bool isChecked)
        {
            IsChecked = isChecked;
        }

        public void Toggle()
        {
            IsChecked = !IsChecked;
        }

        public void UpdateVisibility(bool isVisible)
        {
            IsVisible = isVisible;
        }

        /// <summary>
        /// Blank or whitespace search text matches every option; otherwise the label must contain
        /// the text, ignoring case, so "card" matches "Cardiology".
        /// </summary>
        public bool Matches(string searchText)
        {
            return string.IsNullOrWhiteSpace(searchText) ||
                   Label.Contains(searchText, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Product, status and object-type options carry only id, label and type, with no icon or
        /// location.
        /// </summary>
        public static SelectableFilterValue CreateFromProduct((string Id, string Name) product)
        {
            return new SelectableFilterValue(
                product.Id,
                product.Name,
                EMFilterType.Product);
        }

        public static SelectableFilterValue CreateFromStatus((string Id, string Name) status)
        {
            return new SelectableFilterValue(
                status.Id,
                status.Name,
                EMFilterType.Status);
        }

        public static SelectableFilterValue CreateFromObjectType((string Id, global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType ObjectType) objectType)
        {
            return new SelectableFilterValue(
                objectType.Id,
                objectType.ObjectType.Name,
                EMFilterType.ObjectType);
        }

        public static SelectableFilterValue CreateFromSpeaker((string Id, IEMSpeakerObjectResponding Speaker) speaker)
        {
            return new SelectableFilterValue(
                speaker.Id,
                speaker.Speaker.name,
                EMFilterType.Speaker,
                ResolveDetails: () => speaker.Speaker.Identifier,
                ResolveLocation: () => null,
                ResolveImageSource: () => new SvgImageSource(
                    new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-avatar-genericperson.svg")));
        }

        public static SelectableFilterValue CreateFromAccount((string Id, MAccount Account) account)
        {
            return new SelectableFilterValue(
                account.Id,
                account.Account.FormattedName,
                EMFilterType.Account,
                ResolveDetails: () => account.Account.account_identifier__v,
                ResolveLocation: () =>
                {
                    // The default address is looked up only when Location is first read; a missing
                    // or empty address string shows "-".
                    var address = RepoAccounts.getDefaultAddress(account.Id);
                    if (!string.IsNullOrEmpty(address?.AddressStringNoCountry))
                    {
                        return address.AddressStringNoCountry;
                    }
                    return "-";
                },
                ResolveImageSource: () => MAccount.GetAccountIconSource(account.Account.object_type__v, account.Account.kol_cda__v));
        }
    }
}
