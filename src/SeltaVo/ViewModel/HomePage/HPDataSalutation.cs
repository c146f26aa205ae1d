/*
 * Builds the home-page greeting once, in the constructor: an image from the path that the
 * user-content utilities return, and a text from the tablet message catalog whose "{0}"
 * placeholder is filled with the current user's full name from the metadata provider. Both values
 * go through properties that raise a change notification only when the new value differs from the
 * stored one.
 */
using System;
using System.Linq;
using CommonServiceLocator;
using Microsoft.UI.Xaml.Media.Imaging;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.HomePage
{
    public class HPDataSalutation : TortenexObservableObject
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the provider is already resolved
        /// from the service locator when the constructor calls GetSalutationText.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        public HPDataSalutation()
        {
            this.SalutationBitmap = this.GetSalutationBitmap();
            this.SalutationText = this.GetSalutationText();
        }

        private BitmapImage _salutationBitmap;
        public BitmapImage SalutationBitmap
        {
            get { return this._salutationBitmap; }
            set
            {
                if (this._salutationBitmap != value)
                {
                    this._salutationBitmap = value;
                    RaisePropertyChanged(nameof(this.SalutationBitmap));
                }
            }
        }

        private string _salutationText;
        public string SalutationText
        {
            get { return this._salutationText; }
            set
            {
                if (this._salutationText != value)
                {
                    this._salutationText = value;
                    RaisePropertyChanged(nameof(this.SalutationText));
                }
            }
        }

        private BitmapImage GetSalutationBitmap()
        {
            string path = SeltaVo.Utils.UserContentUtils.GetImagePathHomePage();

            // A null or empty path gives a null image rather than an exception from Uri; any other
            // path is handed to Uri unchanged.
            if (!string.IsNullOrEmpty(path))
            {
                return new BitmapImage(new Uri(path));
            }
            else
            {
                return null;
            }
        }
        private string GetSalutationText()
        {
            string salutationText = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("HOME_SALUTATION_TEXT", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_TABLET, "Welcome, {0}!");
            // The name is filled in only when the text contains the placeholder: "Welcome, {0}!"
            // becomes "Welcome, " plus the user's full name plus "!". If user info is null, the
            // template is returned with "{0}" still in it.
            if (!string.IsNullOrEmpty(salutationText) && salutationText.Contains("{0}"))
            {
                SeltaVo.Metadata.GetUserInfoResult ui = _metadataProvider.GetUserInfo();
                if (ui != null)
                {
                    salutationText = string.Format(salutationText, ui.userFullName);
                }
            }
            return salutationText;
        }
    }
}
