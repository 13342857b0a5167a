// Stand-in for the eSellerate web control COM library (eWebControl), written from its caller
// (030 eSellerateWebHelper.cs). Billing is not rebuilt: every purchase answers "not completed" (-1) and every
// serial number is invalid (-1).
namespace eWebControl
{
    public interface eWebResultData
    {
        void eWeb_DisposeResultData();
    }

    public class eWebResultDataClass : eWebResultData
    {
        public void eWeb_DisposeResultData()
        {
        }
    }

    public interface eWebSDK
    {
        int eWeb_Purchase(string eSellerId, string sku, string previewId, string clientIP, string trackingId,
            string affiliateId, string couponId, string activationId, string serial, eWebResultData resultData);

        int eWeb_ValidateSerialNumber(string serialNumber, string nameBasedKey, string extraDataKey, string publisherKey);
    }

    public class eWebSDKClass : eWebSDK
    {
        private const int NotCompleted = -1;
        private const int Invalid = -1;

        public int eWeb_Purchase(string eSellerId, string sku, string previewId, string clientIP, string trackingId,
            string affiliateId, string couponId, string activationId, string serial, eWebResultData resultData)
        {
            return NotCompleted;
        }

        public int eWeb_ValidateSerialNumber(string serialNumber, string nameBasedKey, string extraDataKey, string publisherKey)
        {
            return Invalid;
        }
    }
}
