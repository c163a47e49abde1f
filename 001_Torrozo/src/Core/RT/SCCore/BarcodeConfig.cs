/*
 * Settings section for the barcode switch, keyed BarcodeConfig_EnableBarcode in SCValue.
 */
namespace Torrozo.Core.RT.SCCore
{
    public class BarcodeConfig
    {
        public bool EnableBarcode { get; set; }
    }
}
