/*
 * Sets up the QR code reading page, which yields a QrCodeResponse through its base page, and
 * configures its barcode reader view once the XAML is loaded.
 */
namespace RalriTec.UI.ReadQrCode;

using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Common.UI.Abstract;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Data.QrCode.Api.Dto;
using ZXing.Net.Maui.Controls;

public partial class ReadQrCodePage : BasePageWithResult<ReadQrCodePageViewModel, QrCodeResponse>
{
    public ReadQrCodePage()
    {
        this.InitializeComponent();
        // BarcodeReaderView is created by InitializeComponent, so this must come after it;
        // Multiple is false, so only one barcode is reported per detection.
        this.BarcodeReaderView.Options = new()
        {
            Multiple  = false,
        };
    }
}
