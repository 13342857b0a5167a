using System;
using System.Text;
using eWebControl;

namespace Galvilix.Utility
{
	/// <summary>
	/// This class is a helper class to the ESellerate.Web component.
	/// Its primary purpose is to provide a wrapper around most of the ESellerate.Web methods,
	/// and eliminate some of the common usage issues.
	/// For example, rather than making multiple calls to eWeb_GetLastResultCode and
	/// eWeb_GetLastResultString, our wrapper method will simply throw an exception with an
	/// appropriate error message.  This gives users a consistent interface to using ESellerate,
	/// by having all the error handling done in one place.
	/// </summary>
	public class eSellerateWebHelper
	{
		/// <summary>
		/// The private constructor prevents instances. All members are static.
		/// </summary>
		private eSellerateWebHelper() {}

		/// <summary>
		/// A wrapper around the ESellerate.Web.eWeb_Purchase method.  It uses a default clientIP of
		/// an empty string, and exposes no outgoing parameters.
		/// </summary>
		/// <param name="publisherId"></param>
		/// <param name="eSellerId"></param>
		/// <param name="sku"></param>
		/// <param name="previewId"></param>
		/// <param name="errorUrl"></param>
		/// <param name="openingTitle"></param>
		/// <param name="openingText"></param>
		/// <param name="trackingId"></param>
		/// <param name="affiliateId"></param>
		/// <param name="couponId"></param>
		/// <param name="activationId"></param>
		/// <returns></returns>
		public static string Purchase(string publisherId,
									  string eSellerId, 
									  string sku, 
									  string previewId, 
									  string errorUrl, 
									  string openingTitle, 
									  string openingText, 
									  string trackingId,
									  string affiliateId,
									  string couponId,
									  string activationId
									  )
		{
			eWebSDK eWeb = new eWebSDKClass();

			string sClientIP = String.Empty;
			string sSerial = String.Empty;
			string sOut = String.Empty;

			eWebResultData rd = new eWebResultDataClass();
      StringBuilder sbLog = new StringBuilder();
      // sSerial and sClientIP are logged while still empty, since eWeb_Purchase has not been
      // called yet. publisherId is not logged.
      sbLog.AppendFormat("Calling eWeb_Purchase({0},{1},{2},{3},{4},{5},{6},{7},{8})",
        eSellerId,
        sku,
        previewId,
        sClientIP,
        trackingId,
        affiliateId,
        couponId,
        activationId,
        sSerial
        );
      DBG.INFO(sbLog.ToString());

			// publisherId, errorUrl, openingTitle and openingText are accepted but never passed to
			// eWeb_Purchase.
			int result = eWeb.eWeb_Purchase(eSellerId, sku, previewId, sClientIP, trackingId,
				affiliateId, couponId, activationId, sSerial, rd);

      DBG.INFO("eSellerate.Purchase returned " + result);

			// Zero and positive codes count as success. Only negative codes are checked.
			if(result < 0)
			{
				// Any exception thrown here skips eWeb_DisposeResultData below, so rd is only
				// released when no exception is thrown.
				HandleBadESellerResult(result);
			}

			rd.eWeb_DisposeResultData();

			// sOut is never assigned, so this always returns an empty string. A serial or other
			// output must not be expected from it.
			return sOut;
		}

		/// <summary>
		/// A wrapper around the ESellerate.Web.eWeb_ValidateSerialNumber method.
		/// The eSellerWeb method returns an integer result code: positive result indicates success.
		/// To make things more convenient, this wrapper method returns true on success
		/// and false otherwise.
		/// </summary>
		public static bool ValidateSerialNumber(string serialNumber, string nameBasedKey, string extraDataKey, string publisherKey)
		{
			eWebSDK eWeb = new eWebSDKClass();
      DBG.VERBOSE("Calling eWeb_ValidateSerialNumber...");

      int result = eWeb.eWeb_ValidateSerialNumber(serialNumber, nameBasedKey, extraDataKey, publisherKey);

      DBG.VERBOSE("eWeb_ValidateSerialNumber returned " + result);

      // Only a strictly positive code counts as valid, so zero returns false. This method never
      // throws for a failed validation.
      return result > 0;
		}

		private static void HandleBadESellerResult(int result)
		{
			Branding branding = Branding.Instance;
      // The product name and support contact are looked up before the switch, even for codes that
      // only log or are ignored.
      string productName = branding.GetName(Branding.NameType.AutoShare);
			string support = branding.GetName(Branding.URLType.TechSupportURL);

			// Only negative codes reach here. Each throw ends the purchase with a message for the
			// user. A code that breaks or falls to default returns normally, so Purchase goes on
			// and returns as if it had succeeded.
			switch(result)
			{
				case -1: // GENERAL_FAILURE:
					throw new eSellerateException("Purchase not completed.");

				case -2: // HOST_NOT_FOUND:
					throw new ConfigurationException("eSellerate Purchase engine was not found.");

				case -3: // ESELLERATEORDER_FAILURE:
				// These two codes are ignored on purpose: no exception and no log entry.
				case -536870908: //COMMUNICATION_ERROR
					break;

				case -25000: //DB_ERROR:
					throw new eSellerateException("Product activation failed.  Please contact " + support + " for help. (Error " + result + ")");

				case -25001: //NOTFILLEDIN_ERROR:
					throw new eSellerateException("Product activation for " + productName + " failed. Our server may not have finished processing your order yet. Please recheck your product key and try again in a few minutes. (Error " + result + ")");

				case -25002: //DCP_DOWNLOAD_ERROR:
					throw new eSellerateException("Product activation for " + productName + " failed. Please contact " + support + " for help.\n\n(Error = " + result + ")");

				case -536870912: //INTERNAL ERROR
				case -536739838: //SELLER_ERROR
				case -536739837: //PARAMETER_ERROR
				case -536870909:
				case -536739840: //HTTP_ERROR
					throw new eSellerateException("Product activation failed.  Please contact " + support + " for help. (Error " + result + ")");

				case -25005: // EARLY
				case -25009: // EARLY_ACTIVATION
					throw new eSellerateException("Product activation for " + productName + " failed. This copy of " + productName + " has already been registered on another computer. Please contact " + support + " for further information.\n\n(Error = " + result + ")");

				case -25004: // TIMESERROR:
					throw new eSellerateException("Product activation for " + productName + " failed. Please contact " + support + " for further information.\n\n(Error = " + result + ")");

				case -25003: // PENDING:
					throw new eSellerateException("Product activation for " + productName + " failed. Please contact " + support + " for further information.\n\n(Error = " + result + ")" );

				case -536739839: //DATABASE_ERROR
				case -536870911: // DB Connection failed
				case -536870910: // Stored procedures missing
				case -25006: // CONTINUE
				case -25008: // BAD_ADDLDATA
				case -25007: // BAD_RESERVED
				// Named codes listed here, and any code not listed, are only logged as errors. The
				// caller sees no failure for them.
				default:
					DBG.ERROR("HandleBadESellerResult - unhandled error condition: " + result);
					break;
			}
		}
	}
}
