using System;
using System.Web.Mvc;
using QRCoder;

namespace DaltaVik.CustomerUI.HtmlHelpers;

public static class QRCodeHtmlHelper
{
    /// <summary>
    /// An img tag showing the text as a QR code (a PNG in the tag), iPixelsPerModule pixels to a
    /// module of the code. The levels are QRCoder's L, M, Q and H, in that order.
    /// </summary>
    public static MvcHtmlString QRCode(this HtmlHelper htmlHelper, string text, int iPixelsPerModule = 4, QRCodeErrorCorrectionLevel level = QRCodeErrorCorrectionLevel.Medium)
    {
        using QRCodeGenerator generator = new QRCodeGenerator();
        using QRCodeData data = generator.CreateQrCode(text, (QRCodeGenerator.ECCLevel)level);
        TagBuilder img = new TagBuilder("img");
        img.MergeAttribute("src", "data:image/png;base64," + Convert.ToBase64String(new PngByteQRCode(data).GetGraphic(iPixelsPerModule)));
        img.MergeAttribute("alt", text);
        return MvcHtmlString.Create(img.ToString(TagRenderMode.SelfClosing));
    }
}
