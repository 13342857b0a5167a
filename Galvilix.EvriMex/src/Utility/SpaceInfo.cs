/*
 * Holds a read-only snapshot of a destination's provider status, whether its space can be queried,
 * its free and used space, and its count of backed-up files. The values are set once by a
 * constructor and read through getters. ToString joins them into one line, with labels taken from
 * localized resource strings.
 */
namespace Galvilix.EvriMex.Utility
{
    using System;
    using System.Resources;
    using System.Reflection;
    using System.Text;

    /// <summary>
    /// CLSCompliant(false) is needed because public members expose ulong, which is not
    /// CLS-compliant. The two FullTrust demands require full trust from callers that link to this
    /// class and from any subclass.
    /// </summary>
    [CLSCompliant(false),System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust"),System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.InheritanceDemand, Name="FullTrust")]
    public class SpaceInfo
    {
        //
        // Constructor
        //

        //------------------------------------------------------
        public SpaceInfo(
            ProviderDestinationStatus destinationStatus,
            bool canQuerySpace,
            ulong freeSpace, 
            ulong usedSpace, 
            int backedUpFileCount
            )
        {
            // Values are stored as given, with no validation. The status-only constructor routes
            // here with canQuerySpace false and zeros for both sizes and the count.
            mProviderDestinationStatus = destinationStatus;
            mCanQuerySpace = canQuerySpace;
            mFreeSpace = freeSpace;
            mUsedSpace = usedSpace;
            mBackedUpFileCount = backedUpFileCount;
        }

        /// <summary>
        /// A destination whose space is not known.
        /// </summary>
        public SpaceInfo(ProviderDestinationStatus destinationStatus)
            : this(destinationStatus, false, 0, 0, 0)
        {
        }

        //
        // Public properties
        //

        //------------------------------------------------------
        public ProviderDestinationStatus ProviderDestinationStatus
        {
            get
            {
                return mProviderDestinationStatus;
            }
        }

        //------------------------------------------------------
        public bool CanQuerySpace
        {
            get
            {
                return mCanQuerySpace;
            }
        }

        //------------------------------------------------------
        public ulong FreeSpace
        {
            get
            {
                return mFreeSpace;
            }
        }

        //------------------------------------------------------
        public ulong UsedSpace
        {
            get
            {
                return mUsedSpace;
            }
        }

        //------------------------------------------------------
        public int BackedUpFileCount
        {
            get
            {
                return mBackedUpFileCount;
            }
        }

        //
        // Private data members
        //

        //------------------------------------------------------
        private ProviderDestinationStatus mProviderDestinationStatus;

        //------------------------------------------------------
        private bool mCanQuerySpace;

        //------------------------------------------------------
        private ulong mFreeSpace;

        //------------------------------------------------------
        private ulong mUsedSpace;

        //------------------------------------------------------
        private int mBackedUpFileCount;

        /// <summary>
        /// Each instance builds its own ResourceManager over the FormStrings resources of the
        /// executing assembly. Lookups happen only when ToString runs.
        /// </summary>
        private System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.EvriMex.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
        //
        // Public methods
        //

        //------------------------------------------------------
        public override string ToString()
        {
            // Example: a queryable status S with free 100, used 50 and count 3 yields S, a space,
            // the Queryable label, the FreeSpace label, 100, the UsedSpace label, 50, the Count
            // label and 3, concatenated in that order.
            StringBuilder stb = new StringBuilder();

            stb.Append(mProviderDestinationStatus);
            stb.Append(" ");
            // mCanQuerySpace chooses which of the two label keys is looked up.
            stb.Append(mCanQuerySpace ? resourcesFormStrings.GetString("Queryable.Text") : resourcesFormStrings.GetString("Non-Queryable.Text"));

            // No separator is added after the status space, so any spacing must come from the
            // resource text. A missing key makes GetString return null, and appending null adds
            // nothing.
            stb.Append(resourcesFormStrings.GetString("FreeSpace.Text"));
            stb.Append(mFreeSpace);

            stb.Append(resourcesFormStrings.GetString("UsedSpace.Text"));
            stb.Append(mUsedSpace);

            stb.Append(resourcesFormStrings.GetString("Count.Text"));
            stb.Append(mBackedUpFileCount);

            return stb.ToString();
        }
    }
}
