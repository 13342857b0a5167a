// Stand-in for the eSellerate purchase engine COM library (Interop.eSellerate), written from its caller
// (030 eSellerateHelper.cs). Billing is not rebuilt: every purchase answers "not completed" (-1), no serial
// number is ever handed out, and every serial number is invalid (-1).
namespace Interop.eSellerate
{
    public class eSeller
    {
        private const int NotCompleted = -1;
        private const int Invalid = -1;

        public int Purchase(string publisherId, string eSellerId, string previewId, string errorUrl, string openingTitle,
            string openingText, int flags, string trackingId, string affiliateId, string couponId, string activationId,
            string extra)
        {
            return NotCompleted;
        }

        public int GetSerialNumberCount()
        {
            return 0;
        }

        public string GetSerialNumber(int index)
        {
            return string.Empty;
        }

        public int ValidateSerialNumber(string serialNumber, string nameBasedKey, string extraDataKey, string publisherKey)
        {
            return Invalid;
        }
    }
}
