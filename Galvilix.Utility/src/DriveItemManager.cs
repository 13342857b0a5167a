/*
 * Keeps a drive list for display, sorted by drive letter, and tracks three "most free space"
 * drives: overall, OEM and generic OEM. The constructor builds DriveItems from MDriveInfo entries,
 * then marks OEM drives from the matched device properties and generic OEM drives from all device
 * properties whose VID is in the valid list. AddDrive and RemoveDrive keep the list sorted and the
 * three cached best drives current. Lookups use binary search by drive letter, so the list must
 * stay sorted after every change.
 */
using System;
using System.Collections;

namespace Galvilix.Utility
{
	//*****************************************************************************
	//
	// Class: DriveItemManager
	//
	//*****************************************************************************
	public class DriveItemManager
	{
		/// <summary>
		/// Orders strings, MDriveInfo and DriveItem by their first character only, so "C:\" and "C"
		/// compare equal; the comparison is case-sensitive.
		/// </summary>
		private class DriveLetterComparer : IComparer
		{
			#region IComparer<T> Members

			public int Compare( object l, object r )
			{
				if ( l is string && r is string )
				{
					char lDriveLetter = ((string)l)[0];
					return lDriveLetter.CompareTo( ((string)r)[0] );
				}
				else if ( l is MDriveInfo && r is MDriveInfo )
				{
					MDriveInfo lDriveInfo = l as MDriveInfo;
					MDriveInfo rDriveInfo = r as MDriveInfo;
					char lDriveLetter = lDriveInfo.Name[0];

					return lDriveLetter.CompareTo( rDriveInfo.Name[ 0 ] );
				}
				else if ( l is DriveItem && r is DriveItem )
				{
					DriveItem lDriveItem = l as DriveItem;
					DriveItem rDriveItem = r as DriveItem;

					return lDriveItem.DriveName[ 0 ].CompareTo( rDriveItem.DriveName[ 0 ] );
				}

				// Arguments of different or unsupported types cannot be ordered and raise
				// ArgumentException.
				throw new ArgumentException();
			}

			#endregion Members
		}

		/// <summary>
		/// Devices matched to this product; drives at their locations become OEM drives.
		/// </summary>
		private ExternalDeviceProperties[]  mExternalDeviceProperties;

		/// <summary>
		/// Every detected device; drives whose VID is in mValidVids become generic OEM drives.
		/// </summary>
		private ExternalDeviceProperties[]  mAllExternalDeviceProperties;

		private ArrayList                   mValidVids = new ArrayList();

		/// <summary>
		/// The three cached best drives are null until a matching drive exists and are rescanned
		/// only when the cached drive itself is removed.
		/// </summary>
		private DriveItem                   mOEMDriveItemWithMostSpace;

		private DriveItem                   mGenericOEMDriveItemWithMostSpace;
		
		private DriveItem                   mDriveItemWithMostSpace;

		private ArrayList                   mDriveItems = new ArrayList();

		public ExternalDeviceProperties[] ExternalDeviceProperties
		{
			get
			{
				return mExternalDeviceProperties;
			}
			set
			{
				mExternalDeviceProperties = value;
			}
		}

		public ExternalDeviceProperties[] AllExternalDeviceProperties
		{
			get
			{
				return mAllExternalDeviceProperties;
			}
			set
			{
				mAllExternalDeviceProperties = value;
			}
		}

        public ArrayList ValidVids
        {
            get
            {
                return mValidVids;
            }
        }

		public ArrayList DriveItems
		{
			get
			{
				return mDriveItems;
			}
		}

		public DriveItem OEMDriveItemWithMostSpace
		{
			get
			{
				return mOEMDriveItemWithMostSpace;
			}
		}

		public DriveItem GenericOEMDriveItemWithMostSpace
		{
			get
			{
				return mGenericOEMDriveItemWithMostSpace;
			}
		}

		public DriveItem DriveWithMostSpace
		{
			get
			{
				return mDriveItemWithMostSpace;
			}
		}

		//*****************************************************************************
		//*****************************************************************************
		public DriveItemManager( ArrayList driveInfo, ExternalDeviceProperties[] externalDeviceProperties, ExternalDeviceProperties[] allExternalDeviceProperties, ArrayList validVids )
		{
			mDriveItems                 = new ArrayList();
			mExternalDeviceProperties   = externalDeviceProperties;
			mAllExternalDeviceProperties= allExternalDeviceProperties;
			mValidVids                  = validVids;

            DriveItem driveItem;

			foreach ( MDriveInfo drive in driveInfo )
			{
				driveItem = new DriveItem(	drive,
											drive.Name,
											String.Format( "{0} ({1})", drive.Label, drive.Name.Substring( 0, 2 ) ),
                                            GetDriveLabel( drive ) );

				mDriveItems.Add( driveItem );

				// The overall best drive is chosen before OEM marking, using the drive's own free
				// space, with a strictly larger value needed to replace it.
				if ( mDriveItemWithMostSpace == null || drive.TotalFreeSpace > mDriveItemWithMostSpace.DriveFreeSpace )
				{
					mDriveItemWithMostSpace = driveItem;
				}

				// The list must be sorted before the OEM passes below, because they find drives by
				// binary search.
				this.SortDrivesByLetter();
			}

			// OEM and generic OEM marking run only after all drives exist;
			// mExternalDeviceProperties must be non-null here, while the generic pass tolerates
			// null inputs.
			SetOEMInformationForDriveInfo();
			SetGenericOEMInformationForDriveInfo();
		}

		//*****************************************************************************
		//*****************************************************************************
		public DriveItem AddDrive( MDriveInfo driveInfo )
		{
			// A non-negative index means a drive with the same letter is already listed, and that
			// item is returned instead of creating a duplicate.
			int		driveIndex	= SearchForDrive( driveInfo );

            DriveItem newDriveItem = null;

			if ( driveIndex < 0 )
			{
                newDriveItem = new DriveItem(	driveInfo,
											driveInfo.Name,
											String.Format( "{0} ({1})", driveInfo.Label, driveInfo.Name.Substring( 0, 2 ) ),
                                            GetDriveLabel( driveInfo ), 
											false );

				// A new item is flagged against the device arrays directly by letter, since it is
				// not in the sorted list yet.
				SetOEMInformationForDriveInfo( newDriveItem );
				SetGenericOEMInformationForDriveInfo( newDriveItem );
				mDriveItems.Add( newDriveItem );

				if ( mDriveItemWithMostSpace == null || newDriveItem.DriveFreeSpace > mDriveItemWithMostSpace.DriveFreeSpace )
				{
					mDriveItemWithMostSpace = newDriveItem;
				}

				// Re-sorting after the append restores letter order for later binary searches.
				this.SortDrivesByLetter();
			}
			else
			{
				newDriveItem = (DriveItem)mDriveItems[ driveIndex ];
			}

			return newDriveItem;
		}

		//*****************************************************************************
		//*****************************************************************************
		public void RemoveDrive( DriveItem driveItem )
		{
			// A drive not found by letter is ignored.
			int driveIndex = this.SearchForDrive( driveItem );

			if ( driveIndex >= 0 )
			{
				mDriveItems.Remove( driveItem );

				// Each cached best drive is cleared and rescanned only if it is the one removed;
				// for OEM drives of 50 and 80 free, removing the 80 one leaves the 50 one.
				if ( mOEMDriveItemWithMostSpace == driveItem )
				{
					mOEMDriveItemWithMostSpace = null;
					SetFreestOEMDriveInformation();
				}
				if ( mGenericOEMDriveItemWithMostSpace == driveItem )
				{
					mGenericOEMDriveItemWithMostSpace = null;
					SetFreestGenericOEMDriveInformation();
				}
				if ( mDriveItemWithMostSpace == driveItem )
				{
					mDriveItemWithMostSpace = null;
					this.SetFreestDriveItem();
				}
				
				SortDrivesByLetter();
			}
		}

		//*****************************************************************************
		//*****************************************************************************
		private void SetFreestDriveItem()
		{
			// Ties keep the earlier drive because the comparison is strict; an empty list leaves
			// the field null.
			foreach( DriveItem driveItem in mDriveItems )
			{
				if ( mDriveItemWithMostSpace == null || mDriveItemWithMostSpace.DriveFreeSpace < driveItem.DriveFreeSpace )
				{
					mDriveItemWithMostSpace = driveItem;
				}
			}
		}

		//*****************************************************************************
		//*****************************************************************************
		private void SetFreestOEMDriveInformation()
		{
			foreach( DriveItem driveItem in mDriveItems )
			{
				if ( driveItem.IsOEMDrive )
				{
					if ( mOEMDriveItemWithMostSpace == null || mOEMDriveItemWithMostSpace.DriveFreeSpace < driveItem.DriveFreeSpace )
					{
						mOEMDriveItemWithMostSpace = driveItem;
					}
				}
			}
		}

		//*****************************************************************************
		//*****************************************************************************
		private void SetFreestGenericOEMDriveInformation()
		{
			foreach ( DriveItem driveItem in mDriveItems )
			{
				if ( driveItem.IsGenericOEMDrive )
				{
					if ( mGenericOEMDriveItemWithMostSpace == null || mGenericOEMDriveItemWithMostSpace.DriveFreeSpace < driveItem.DriveFreeSpace )
					{
						mGenericOEMDriveItemWithMostSpace = driveItem;
					}
				}
			}
		}

		//*****************************************************************************
		//*****************************************************************************
		private void SetOEMInformationForDriveInfo()
		{
			int driveIndex;
			DriveItem driveItem;

			foreach ( ExternalDeviceProperties prop in mExternalDeviceProperties )
			{
				// Location holds a drive letter such as "E", which the binary search matches
				// against the first letter of each drive name.
				driveIndex = SearchForDrive( prop );
				if ( driveIndex >= 0 )
				{
					driveItem = (DriveItem)mDriveItems[ driveIndex ];
					driveItem.IsOEMDrive = true;
					mDriveItems[ driveIndex ] = driveItem;
					if ( mOEMDriveItemWithMostSpace == null || driveItem.DriveFreeSpace > mOEMDriveItemWithMostSpace.DriveFreeSpace )
					{
						mOEMDriveItemWithMostSpace = driveItem;
					}
				}
			}
		}

		//*****************************************************************************
		//*****************************************************************************
		private void SetGenericOEMInformationForDriveInfo()
		{
			// Generic OEM marking needs both the full device list and the VID list; if either is
			// null no drive is marked and the cached drive stays null.
			if ( mAllExternalDeviceProperties != null && mValidVids != null )
			{
				int driveIndex;
				DriveItem driveItem;

				foreach ( ExternalDeviceProperties prop in mAllExternalDeviceProperties )
				{
					driveIndex = SearchForDrive( prop );
					if ( driveIndex >= 0 )
					{
						driveItem = (DriveItem)mDriveItems[driveIndex];
						// A drive is generic OEM only if its device's VID is exactly one of the
						// valid VID objects, compared with Equals.
						if ( mValidVids.Contains( prop.VID ) )
						{
							driveItem.IsGenericOEMDrive = true;
							mDriveItems[ driveIndex ] = driveItem;
							if ( mGenericOEMDriveItemWithMostSpace == null || driveItem.DriveFreeSpace > mGenericOEMDriveItemWithMostSpace.DriveFreeSpace )
							{
								mGenericOEMDriveItemWithMostSpace = driveItem;
							}
						}
					}
				}
			}
		}

		//*****************************************************************************
		//*****************************************************************************
		private void SetOEMInformationForDriveInfo( DriveItem driveItem )
		{
			foreach ( ExternalDeviceProperties prop in mExternalDeviceProperties )
			{
				// The drive letter is compared with the device location as whole strings, so
				// locations longer than one letter never match.
				if ( driveItem.DriveName[ 0 ].ToString() == prop.Location )
				{
					driveItem.IsOEMDrive = true;
					if ( mOEMDriveItemWithMostSpace == null || driveItem.DriveFreeSpace > mOEMDriveItemWithMostSpace.DriveFreeSpace )
					{
						mOEMDriveItemWithMostSpace = driveItem;
					}
				}
			}
		}

		//*****************************************************************************
		//*****************************************************************************
		private void SetGenericOEMInformationForDriveInfo( DriveItem driveItem )
		{
			if ( mAllExternalDeviceProperties != null && mValidVids != null )
			{
				foreach ( ExternalDeviceProperties prop in mAllExternalDeviceProperties )
				{
					if ( driveItem.DriveName[ 0 ].ToString() == prop.Location
						 && mValidVids.Contains( prop.VID ) )
					{
						driveItem.IsGenericOEMDrive = true;
						if ( mGenericOEMDriveItemWithMostSpace == null || driveItem.DriveFreeSpace > mGenericOEMDriveItemWithMostSpace.DriveFreeSpace )
						{
							mGenericOEMDriveItemWithMostSpace = driveItem;
						}
					}
				}
			}
		}

		//*****************************************************************************
		//*****************************************************************************
		private int SearchForDrive( MDriveInfo driveInfo )
		{
			// ArrayList.BinarySearch returns a negative number when nothing matches and only gives
			// correct answers while mDriveItems is sorted.
			int driveIndex = mDriveItems.BinarySearch( driveInfo.Name );

			return driveIndex;
		}

		//*****************************************************************************
		//*****************************************************************************
		private int SearchForDrive( DriveItem driveItem )
		{
			int driveIndex = mDriveItems.BinarySearch( driveItem );

			return driveIndex;
		}

		//*****************************************************************************
		//*****************************************************************************
		private int SearchForDrive( ExternalDeviceProperties externalDeviceProperties )
		{
			int driveIndex = mDriveItems.BinarySearch( externalDeviceProperties.Location );

			return driveIndex;
		}

		//*****************************************************************************
		//*****************************************************************************
		private void SortDrivesByLetter()
		{
			mDriveItems.Sort( new DriveLetterComparer() );
		}

		//*****************************************************************************
		//*****************************************************************************
        private string GetDriveLabel( MDriveInfo drive )
        {
            // A volume label, when present, takes priority over the branded generic name.
            if ( !String.IsNullOrEmpty( drive.Label ) )
                return drive.Label;

            string label = String.Empty;
            Branding branding =Branding.Instance;
            
            // Drive types other than fixed, remote and removable get an empty label.
            switch ( drive.DriveType )
            {
                case MDriveInfo.DeviceType.DRIVE_FIXED:
			        label = branding.GetName( Branding.ProviderType.HardDisk );
                    break;
                case MDriveInfo.DeviceType.DRIVE_REMOTE:
                    label = branding.GetName( Branding.ProviderType.NetworkPlaces );
                    break;
                case MDriveInfo.DeviceType.DRIVE_REMOVABLE:
                    label = branding.GetName( Branding.ProviderType.RemovableDevice );
                    break;
            }

            return label;
        }

		//*****************************************************************************
		//*****************************************************************************
		public void AddToAllExternalDeviceProperties( ExternalDeviceProperties prop )
		{
			// The array grows by one element per call, and it must already exist, since a null
			// array makes reading Length throw; drive items already listed are not re-flagged as
			// generic OEM.
			Array.Resize<ExternalDeviceProperties>( ref mAllExternalDeviceProperties, mAllExternalDeviceProperties.Length + 1 );
			mAllExternalDeviceProperties[ mAllExternalDeviceProperties.Length - 1 ] = prop;
		}
	}
}
