/*
 * Hosts one provider's configuration panel at a time and forwards naming, validation, space and
 * commit calls to it. SetProvider looks up the registered provider and detaches the current child
 * panel. It then reuses the panel cached under that provider's Id, or loads and caches a new one,
 * adds it as a child and initializes it with mSettings, so Settings must be assigned before
 * SetProvider. Most query and commit methods throw once the control is disposed. While no provider
 * or panel is selected they return a neutral result: null, false, Guid.Empty or an Unavailable
 * SpaceInfo.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Permissions;

using Galvilix.Utility;
using XMLSettings;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex.UI
{
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name = "FullTrust")]
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.InheritanceDemand, Name = "FullTrust")]
    [System.CLSCompliant(false)]
    public class ProviderConfigPanelContainer : System.Windows.Forms.Panel
    {
        #region member variables
        /// <summary>
        /// The provider chosen by the last SetProvider; null until then, which the GetProvider...
        /// methods and GetID report as null or Guid.Empty.
        /// </summary>
        protected RegisteredProvider	mRegisteredProvider = null;
        /// <summary>
        /// The panel currently shown. The wrappers below call it without a null check, so they need
        /// SetProvider to have run first.
        /// </summary>
        protected IProviderConfigPanel	mConfigPanel = null;
        /// <summary>
        /// Passed to the panel's Initialize inside SetProvider; assigning it afterwards does not
        /// reach an already initialized panel.
        /// </summary>
        protected Settings				mSettings = null;
        #endregion

        #region public properties
        public Settings Settings
        {
            get 
            {
                if (this.IsDisposed)
                {
                    throw new ObjectDisposedException("Object Disposed");
                }

                return mSettings;
            }
            set 
            {
                if (this.IsDisposed)
                {
                    throw new ObjectDisposedException("Object Disposed");
                }
                this.mSettings = value;
            }
        }
        #endregion
    	
        #region IProviderConfigPanel wrappers

        public string GetJobName()
        {
            return mConfigPanel.GetJobName();
        }
        public string GetTask()
        {
            return mConfigPanel.GetTask();
        }

        public void SetJobName(string name)
        {
            mConfigPanel.SetJobName(name);
        }

        /// <summary>
        /// Returns the panel itself for callers that need more than these wrappers expose.
        /// </summary>
        public object GetConfigPanel() { return mConfigPanel; }
        #endregion //IProviderConfigPanel wrappers

        #region Cache ProviderConfigPanels

        /// <summary>
        /// Keyed by provider Id, so switching back to a provider shows the same panel instance,
        /// with whatever state it kept, instead of loading a new one.
        /// </summary>
        protected HybridDictionary mConfigPanels = new HybridDictionary();

        #endregion

        #region constructor

        public ProviderConfigPanelContainer()
        {
            InitializeComponent();
        }

        #endregion

        #region public method

        public void SetProvider(string name, string type)
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            if (mConfigPanel != null)
            {
                // Detaches the old panel from this control only; it stays in the cache for reuse.
                this.Controls.Remove( (UserControl) mConfigPanel);
            }

            mRegisteredProvider = RegisteredProvider.GetRegisteredProvider(name, type);
            
            // A load whose result is not an IProviderConfigPanel becomes null through "as". The
            // slot then stays empty and the next call for that Id loads again.
            if (mConfigPanels[mRegisteredProvider.Id] == null)
            {
                mConfigPanel = RegisteredProvider.LoadProviderConfigPanel( mRegisteredProvider) as IProviderConfigPanel;
                mConfigPanels[mRegisteredProvider.Id] = mConfigPanel;
            }
            else
            {
                mConfigPanel = (IProviderConfigPanel) mConfigPanels[mRegisteredProvider.Id];
            }

            this.Controls.Add( (UserControl)mConfigPanel);

            // The false flag and empty string select the new-job form of Initialize; the Guid
            // overload passes true and the rule config instead.
            mConfigPanel.Initialize(mSettings, false, string.Empty);
        }

        public void SetProvider(Guid providerID, Hashtable ruleConfig)
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            if (mConfigPanel != null)
            {
                this.Controls.Remove( (UserControl) mConfigPanel);
            }

            // ruleConfig must hold an AutoShareTask entry, because the check below unboxes it
            // directly.
            mRegisteredProvider = RegisteredProvider.GetRegisteredProvider(providerID);

            // Are we editing a subscription?
            if(((AutoShareTask)ruleConfig["AutoShareTask"]) == AutoShareTask.Subscription)
            {
                // The flag is only ever set here, never cleared, so a non-subscription rule leaves
                // whatever value the provider object already has.
                mRegisteredProvider.IsSubscription = true;
            }
            
            if (mConfigPanels[mRegisteredProvider.Id] == null)
            {
                mConfigPanel = RegisteredProvider.LoadProviderConfigPanel( mRegisteredProvider) as IProviderConfigPanel;
                mConfigPanels[mRegisteredProvider.Id] = mConfigPanel;
            }
            else
            {
                mConfigPanel = (IProviderConfigPanel) mConfigPanels[mRegisteredProvider.Id];
            }

            this.Controls.Add( (UserControl) mConfigPanel);
                
            // Editing an existing rule: the true flag plus the rule's own config.
            mConfigPanel.Initialize(mSettings, true, ruleConfig);
        }
		
        public string GetProviderType()
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            if (mRegisteredProvider == null)
            {
                return null;
            }
            return mRegisteredProvider.Type;
        }

        public Guid GetID()
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            if (mRegisteredProvider == null)
            {
                return Guid.Empty;
            }
            // A new Guid is built from the provider's Id on each call.
            return new Guid (mRegisteredProvider.Id);
        }

        public string GetProviderName()
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            if (mRegisteredProvider == null)
            {
                return null;
            }
            return mRegisteredProvider.Name;
        }

        public string GetProviderFriendlyName()
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            if (mRegisteredProvider == null)
            {
                return null;
            }
            return mRegisteredProvider.FriendlyName;
        }

        public bool ValidateSettings(string instanceID, string instanceUserName, Hashtable ruleConfig)
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            // Short-circuits: with no panel the answer is false and the panel is never asked.
            return ((mConfigPanel != null) && mConfigPanel.ValidateSettings(instanceID, instanceUserName, ruleConfig));
        }

        public bool IsV1Job()
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            return ((mConfigPanel != null) && mConfigPanel.IsV1Job());
        }

        public bool IsPasswordValid(string jobPassword)
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            return ((mConfigPanel != null) && mConfigPanel.IsPasswordValid(jobPassword));
        }

        public SpaceInfo GetSpaceInformation( Settings s)
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            if (mConfigPanel != null)
            {
                return mConfigPanel.GetSpaceInformation( s);
            }
            return null;
        }

        public Settings Serialize()
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            if (mConfigPanel != null)
            {
 	            //allow providers to store some environment variables to settings, in case the librarian needs to know about them
	            Settings settings = mConfigPanel.SerializeSettings();

				// On top of the panel's own settings, records the roaming application-data folder
				// and user name of the account running this UI, under the ProviderSettings
				// section.
				settings.SaveSettingStr("ProviderSettings", @"UserApplicationData", System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData));
				settings.SaveSettingStr("ProviderSettings", @"EnvUserName", System.Environment.UserName);

                return settings;
            }
            return null;
        }

        public bool CommitConfiguration(Settings settings, RuleTask task, bool bCopyOneClick)
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            bool ret = false;
            if (mConfigPanel != null)
            {
                // Without a panel nothing is committed and false is returned.
                ret = mConfigPanel.CommitConfiguration(settings, task, bCopyOneClick);
            }
            return ret;
        }
	
        /// <summary>
        /// The form the confirm pages call: a plan committed without copying a one-click restore.
        /// </summary>
        public bool CommitConfiguration(Settings settings, RuleTask task)
        {
            // Delegates with bCopyOneClick fixed to false.
            return CommitConfiguration(settings, task, false);
        }

        public bool CommitConfiguration(Hashtable config)
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            bool ret = false;
            if (mConfigPanel != null)
            {
                ret = mConfigPanel.CommitConfiguration( config);
            }
            return ret;
        }
        
        public SpaceInfo ValidateConfiguration(Settings settings)
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            if (mConfigPanel != null)
            {
                return mConfigPanel.ValidateConfiguration(settings);
            }
            // No panel means the destination is reported Unavailable, with zero sizes.
            return new SpaceInfo(Galvilix.EvriMex.Utility.ProviderDestinationStatus.Unavailable, false, (ulong)0, (ulong)0, 0);
        }

        #endregion

        #region Component Designer generated code

        protected override void Dispose( bool disposing )
        {
            // IsDisposed comes from Control, so a second Dispose call does nothing.
            if (!this.IsDisposed)
            {
	            try
	            {
		            if( disposing )
		            {
			            if(components != null)
				            components.Dispose();

			            // Only the dictionary is emptied; the panel currently added as a child is
			            // disposed along with the Controls collection in base.Dispose.
			            if (mConfigPanels != null)
			            {
				            mConfigPanels.Clear();
				            mConfigPanels = null;
			            }
		            }
	            }
	            finally
	            {
		            try
		            {
			            // Runs in finally so the base cleanup happens even if the cache cleanup
			            // throws; its own errors are logged, not rethrown.
			            base.Dispose( disposing );
		            }
		            catch (Exception ex)
		            {
			            DBG.ERROR(ex.ToString());
		            }
	            }
            }
        }
        #endregion

        private System.ComponentModel.Container components = null;
        private void InitializeComponent()
        {
        }

    }
}
