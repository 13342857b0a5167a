/*
 * Wraps the eSeller interop object for purchasing and validating serial numbers, creating a new
 * eSeller on each call so no state is shared between calls. Purchase logs its arguments, calls
 * eSeller.Purchase with 0 and an empty string in two extra positions, and reads serial number 1
 * when the result is 0. For any other result, HandleBadESellerResult either throws with a
 * user-facing message or returns quietly, leaving an empty serial number. ValidateSerialNumber
 * reduces the eSeller result to a bool.
 */
using System.Text;
using Galvilix.Utility;
using Interop.eSellerate;

namespace Galvilix.Utility
{
	/// <summary>
	/// Purchase and serial number APIs using eSellerate
	/// </summary>
	public class eSellerateHelper
	{
		#region Constructors

		/// <summary>
		/// The constructor is private because every member is static.
		/// </summary>
		private eSellerateHelper()
		{
		}
		
		#endregion

		public static string Purchase(string publisherId,
				string eSellerId,
				string previewId,
				string errorUrl,
				string openingTitle,
				string openingText,
				string trackingId,
				string affiliateId,
				string couponId, 
				string activationId)
		{
			eSeller eseller = new eSeller();
			int result = 0;
			int nSerialCount = 0;

			string serialNumber = string.Empty;

			StringBuilder logString = new StringBuilder();
			// Every argument is written to the log as passed, including the publisher and coupon
			// ids.
			logString.AppendFormat("Calling eSellerate.Purchase({0},{1},{2},{3},{4},{5},{6},{7},{8},{9})",
				publisherId,
				eSellerId,
				previewId,
				errorUrl,
				openingTitle,
				openingText,
				trackingId,
				affiliateId,
				couponId,
				activationId);

			DBG.INFO(logString.ToString());

			result = eseller.Purchase(publisherId,
									eSellerId,
									previewId,
									errorUrl,
									openingTitle,
									openingText,
									0,
									trackingId,
									affiliateId,
									couponId,
									activationId,
									string.Empty);

			DBG.INFO("eSellerate.Purchase returned " + result);

			if (result == 0)
			{
				// Purchase succeeded. Get the serial number.
				nSerialCount = eseller.GetSerialNumberCount();
				// A count other than 1 is only logged; execution still continues and reads index
				// 1.
				if (nSerialCount != 1)
				{
					DBG.ERROR("eSellerate.GetSerialNumberCount returned " + nSerialCount);
				}


				serialNumber = eseller.GetSerialNumber(1);
				// Only the serial number's length is logged, with 0 for null, so the value itself
				// never appears in the log.
				DBG.VERBOSE("eSellerate.GetSerialNumber returned a serial number of length " + (serialNumber == null ? 0 : serialNumber.Length));
			}
			else
			{
				// If this returns instead of throwing, serialNumber is still empty, so the caller
				// receives an empty string for the quietly handled codes.
				HandleBadESellerResult(result);
			}

			return serialNumber;
		}		

		public static bool ValidateSerialNumber(string serialNumber,
												string nameBasedKey,
												string extraDataKey,
												string publisherKey)
		{
			eSeller eseller = new eSeller();
			
			int result = eseller.ValidateSerialNumber(serialNumber, nameBasedKey, extraDataKey, publisherKey);
			DBG.VERBOSE("eSellerate.ValudateSerialNumber returned " + result);
			
			// Only -1 counts as invalid; every other result, including other negative values,
			// gives true.
			return (result != -1);
		}

		private static void HandleBadESellerResult(int result)
		{
			// The application name and support URL are looked up before the switch, so these
			// lookups run for every code, even for codes whose messages don't use them.
			Branding branding = Branding.Instance;
			string appName = branding.GetName(Branding.NameType.AutoBackup);
			string techSupportUrl = branding.GetName(Branding.URLType.TechSupportURL);
			
			switch (result)
			{

				// -2 raises ConfigurationException, while the other listed codes raise
				// eSellerateException.
				case -2:
					throw new ConfigurationException("eSellerate Purchase engine was not found.");
				case -1:
					throw new eSellerateException("Purchase not completed.");

				case -25000:
					throw new eSellerateException("Product activation failed.  Please contact " + techSupportUrl + " for help. (Error -25000)");

				case -25001:
					throw new eSellerateException("Product activation for " + appName + " failed. Our server may not have finished processing your order yet. Please recheck your product key and try again in a few minutes. (Error -25001)");

				case -25002:
					throw new eSellerateException("Product activation for " + appName + " failed. Please contact " + techSupportUrl + " for help.\n\n(Error = -25002)");

				case -25003:
					throw new eSellerateException("Product activation for " + appName + " failed. Please contact " + techSupportUrl + " for further information.\n\n(Error = -25003)");

				case -25004:
					throw new eSellerateException("Product activation for " + appName + " failed. Please contact " + techSupportUrl + " for further information.\n\n(Error = -25004)");

				// These codes return without throwing, as does any code the switch doesn't list.
				case -3:
				case -25008:
				case -25007:
				case -25006:
					return;

				case -25005:
					throw new eSellerateException("Product activation for " + appName + " failed. This copy of " + appName + " has already been registered on another computer. Please contact " + techSupportUrl + " for further information.\n\n(Error = -25005");
				case -25009:
					throw new eSellerateException("Product activation for " + appName + " failed. This copy of " + appName + " has already been registered on another computer. Please contact " + techSupportUrl + " for further information.\n\n(Error = -25009");
			}
		}		
	}
}
