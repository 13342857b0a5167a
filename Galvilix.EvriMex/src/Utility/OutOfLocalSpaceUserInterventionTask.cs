/*
 * Shows a modal message box telling the user local disk space has run out, with the product's
 * short name from Branding filled into a localized message.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using Galvilix.Utility;
using Galvilix.EvriMex.DataAccess;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// Tells the user that local disk space has run out.
	/// </summary>
	[Serializable]
	public class OutOfLocalSpaceUserInterventionTask : UserInterventionTask
	{
		public OutOfLocalSpaceUserInterventionTask()
		{
		}

        public override bool Run(Form parentForm, object context)
        {
            ResourceManager resMan = new ResourceManager("Galvilix.EvriMex.FormStrings", Assembly.GetExecutingAssembly());
            Branding myBranding = Branding.Instance;

            // The localized message is used as a format string and receives the short product name
            // as its first argument, while the caption is shown as loaded.
            MessageBox.Show(parentForm,
                            string.Format(resMan.GetString("OutOfLocalSpaceMsg.Text"), myBranding.GetName(Branding.NameType.ShortProduct)),
                            resMan.GetString("OutOfLocalSpaceCaption.Text"));

            // Returns true once the message box is closed.
            return true;
        }

		/// <summary>
		/// Passes the exception and context to the base task unchanged.
		/// </summary>
		public OutOfLocalSpaceUserInterventionTask(Exception originalException, object context)
			:base(originalException, context)
		{
		}
	}
}
