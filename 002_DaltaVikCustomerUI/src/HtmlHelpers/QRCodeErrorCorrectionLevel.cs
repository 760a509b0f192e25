/*
 * Levels of error correction that can be chosen for a generated QR code.
 */
using System.Security.Cryptography;

namespace DaltaVik.CustomerUI.HtmlHelpers
{
    public enum QRCodeErrorCorrectionLevel
    {
        Low,
        Medium,
        QuiteGood,
        High
    }
}
