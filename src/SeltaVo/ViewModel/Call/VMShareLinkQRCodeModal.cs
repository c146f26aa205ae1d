/*
 * Shows a link as a QR code in a modal. Setting QrCodeValue encodes it into a PNG, loads that into
 * a BitmapImage through an in-memory stream, and publishes it via QrCodeImgSource for binding. The
 * primary button reports "qr_code__v" to the close callback.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.ViewModels.Common;
using SeltaVo.Localization;
using SeltaVo.Service;
using SeltaVo.ViewModel;
using Microsoft.UI.Xaml.Media.Imaging;
using QRCoder;
using Windows.Storage.Streams;
using SeltaVo.Settings;
using static SeltaVo.ViewModel.VmShareLinkShareSelectionModallControl;

namespace SeltaVo.ViewModel.Call;

public class VMShareLinkQRCodeModal : VmTortenexModalControl
{
    /// <summary>
    /// H is QRCoder's highest error correction level, so the code can still be read when part of it
    /// is damaged.
    /// </summary>
    private const QRCodeGenerator.ECCLevel _eccLevel = QRCodeGenerator.ECCLevel.H;
    private VmShareLinkShareSelectionModallControl.OnCloseDelegate _onClose;

    private string _qrCodeValue;
    private BitmapImage _qrCodeImgSource;

    public string CloseLabel => MessageManager.getMessageCatalogWithDefault("CLOSE", MessageCatalogConstants.MSG_CAT_COMMON, "Close");
    public string ScanQrLabel => MessageManager.getMessageCatalogWithDefault("SCAN_QR_CODE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Scan this QR code to sign using your own device.");

    public OnCloseDelegate OnClose
    {
        get => _onClose;
        set
        {
            _onClose = value;
            RaisePropertyChanged(nameof(OnClose));
            render();
        }
    }

    public string QrCodeValue
    {
        get => _qrCodeValue;
        set
        {
            _qrCodeValue = value;
            RaisePropertyChanged(nameof(QrCodeValue));
            render();
        }
    }

    public BitmapImage QrCodeImgSource
    {
        get => _qrCodeImgSource;
        set
        {
            _qrCodeImgSource = value;
            RaisePropertyChanged(nameof(QrCodeImgSource));
        }
    }

    public VMShareLinkQRCodeModal() { }

    public VMShareLinkQRCodeModal(string qrCodeValue, OnCloseDelegate onClose)
    {
        QrCodeValue = qrCodeValue;
        // The value goes through the property, which triggers a render. The callback is stored in
        // the field, so no second render is started.
        _onClose = onClose;
    }

    /// <summary>
    /// This method is async void and so runs fire-and-forget. Any failure is logged and leaves the
    /// previous image in place.
    /// </summary>
    private async void render()
    {
        try
        {
            byte[] bytes;

            using (var qrGenerator = new QRCodeGenerator())
            {
                var qrCodeData = qrGenerator.CreateQrCode(QrCodeValue, _eccLevel);
                using var qrCode = new PngByteQRCode(qrCodeData);
                // Draws 20 pixels per module, with black on white and no quiet zone around the
                // code.
                bytes = qrCode.GetGraphic(20, new byte[]{0,0,0}, new byte[]{255,255,255}, false);
            }

            using var stream = new InMemoryRandomAccessStream();
            using (var writer = new DataWriter(stream.GetOutputStreamAt(0)))
            {
                writer.WriteBytes(bytes);
                // StoreAsync commits the bytes to the stream, and the writer is disposed before
                // the image reads the stream.
                await writer.StoreAsync();
            }

            var bitmapImage = new BitmapImage();
            await bitmapImage.SetSourceAsync(stream);
            QrCodeImgSource = bitmapImage;
        }
        catch(Exception e)
        {
            Logger.WriteException(nameof(render), e);
        }
    }

    protected override void primaryBtnAction()
    {
        base.primaryBtnAction();
        // The base action runs first, then the callback is told that the QR code option closed.
        _onClose?.Invoke("qr_code__v");
    }
}
