/*
 * Gets an encryption password from the user and connects the provider with it. Run expects its
 * context to be an IMessageSinkController and loads that controller's settings file. With no saved
 * password it shows SetPasswordDialog and sets the password on the provider; otherwise it shows
 * AskPassword. Either way the entry is protected, saved, pushed into the provider's configuration
 * and used to connect. A PasswordException shows the dialog again, until connecting succeeds or
 * the user cancels.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Galvilix.Utility;
using XMLSettings;
using Galvilix.EvriMex.UI;
using Galvilix.EvriMex.Providers;
using System.Collections;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;
using System.Resources;
using System.Reflection;

namespace Galvilix.EvriMex.Utility
{
    [Serializable]
    public class StorePasswordUserInterventionTask : Galvilix.EvriMex.Utility.UserInterventionTask
    {
        /// <summary>
        /// Supplies the caption and message text of the error box shown when configuring or
        /// connecting fails.
        /// </summary>
        ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.EvriMex.FormStrings",
                Assembly.GetExecutingAssembly());


        public StorePasswordUserInterventionTask()
        {
        }

    

        public StorePasswordUserInterventionTask(Exception originalException, Object context) : base(originalException, context)
        {
        }

        /// <summary>
        /// Builds the provider configuration from every ProviderSettings name/value row, with a
        /// later duplicate name overwriting an earlier one. "Job Name" is set last, so it wins over
        /// any row of that name.
        /// </summary>
        private void RunConfig(IProvider provider, XMLSettings.Settings settings)
        {
            Hashtable settingsHash = new Hashtable();

            string[,] namesVals = settings.GetSettingAll("ProviderSettings");
            if (namesVals != null)
            {
                for (int i = 0; i < namesVals.GetLength(0); i++)
                {
                    settingsHash[namesVals[i, 0]] = namesVals[i, 1];
                }
            }

            // JobName is not stored under ProviderSettings, it has been changed to "Instance" - "User Name"
            settingsHash["Job Name"] = settings.GetSettingStr("Instance", "User Name", "<unknown>");

            provider.Config(settingsHash);
        }


        public override bool Run(System.Windows.Forms.Form parentForm, Object context)
        {
            // The as cast gives null for any other context type, and the next line then throws
            // outside every try block, so callers must pass a controller.
            IMessageSinkController msc = context as IMessageSinkController;
            IProvider provider =  msc.GetProvider();
            XMLSettings.Settings settings = new XMLSettings.Settings(string.Empty, msc.PathToSettings());

            string pass = settings.GetSettingStr("ProviderSettings", "encryption_password", string.Empty);
            // A missing setting comes back as the given default, which selects the first-time
            // branch.
            if (pass == string.Empty) // if there is no password saved
            {
                SetPasswordDialog dlg = new SetPasswordDialog();
                bool resultIsTrue = false;
                while (!resultIsTrue)
                {
                    try
                    {
                        DialogResult result = dlg.ShowDialog();
                        if (result == DialogResult.OK)
                        {
                            // The entry is saved before the provider accepts it; both branches
                            // protect it with the same extra arguments.
                            string encryptedPassword = Microsoft.Samples.DPAPI.DataProtection.ProtectData(dlg.Password.Text, "Galvilix.BMU.Configuration", 5);
                            settings.SaveSettingStr("ProviderSettings", "encryption_password", encryptedPassword);

                            try
                            {
                                // Empty is passed as the old password in this first-time branch.
                                // The provider is then reconfigured from the settings object just
                                // saved to, and connected.
                                provider.ChangePassword(string.Empty, dlg.Password.Text);
                                this.RunConfig(provider, settings);

                                provider.Connect();
                                resultIsTrue = true;
                            }
                            catch (PasswordException)
                            {
                                // resultIsTrue is still false, so the loop shows the same dialog
                                // instance again.
                                continue; // ask for the new password again
                            }
                            catch (Exception e)
                            {
                                Galvilix.Utility.DBG.ERROR("StorePasswordUserInterventionTask error: " + e.ToString());
                                MessageBox.Show((string) resourcesFormStrings.GetString("SetPasswordErrorMsg.Text") + "\n\n" + e.Message, 
                                    (string) resourcesFormStrings.GetString("SetPasswordErrorCaption.Text"),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Exclamation);
                                // Any other configuration or connect failure ends the task with a
                                // message box instead of another prompt.
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures outside the inner try, such as from the dialog or from saving,
                        // end the task with only a log entry.
                        Galvilix.Utility.DBG.ERROR("StorePasswordUserInterventionTask error: " + e.ToString());
                        return false;
                    }
                }
            }
            else // if a password is saved
            {
                // Unlike the first-time branch, ChangePassword is not called here; the entered
                // password is only stored and then tried through Connect.
                AskPassword dlg = new AskPassword();
                bool resultIsTrue = false;
                while (!resultIsTrue)
                {
                    try
                    {
                        DialogResult result = dlg.ShowDialog();
                        if (result == DialogResult.OK)
                        {
                            string encryptedPassword = Microsoft.Samples.DPAPI.DataProtection.ProtectData(dlg.Password.Text, "Galvilix.BMU.Configuration", 5);
                            settings.SaveSettingStr("ProviderSettings", "encryption_password", encryptedPassword);

                            try
                            {
                                this.RunConfig(provider, settings);

                                provider.Connect();
                                resultIsTrue = true;
                            }
                            catch (PasswordException) 
                            {
                                continue; // ask for the new password again
                            }
                            catch (Exception e)
                            {
                                Galvilix.Utility.DBG.ERROR("StorePasswordUserInterventionTask error: " + e.ToString());
                                MessageBox.Show((string) resourcesFormStrings.GetString("SetPasswordErrorMsg.Text") + "\n\n" + e.Message,
                                    (string) resourcesFormStrings.GetString("SetPasswordErrorCaption.Text"),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Exclamation);                                
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        Galvilix.Utility.DBG.ERROR("StorePasswordUserInterventionTask error: " + e.ToString());
                        return false;
                    }
                }

            }
            // Reached only after Connect has succeeded in one of the branches.
            return true;

        }
    }
}
