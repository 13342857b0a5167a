/*
 * Declares a task run against a parent Form and a context, returning bool.
 */
using System.Windows.Forms;

using Galvilix.EvriMex.MessageQueue;

namespace Galvilix.EvriMex.Utility
{
	public interface IUserInterventionTask
	{
		bool Run(Form parentForm, object context);
	}
}
