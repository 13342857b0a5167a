/*
 * A task for out-of-space failures that keeps the base class's exception, context and new id, and
 * whose Run returns true without using its arguments.
 */
using System;
using System.Windows.Forms;

namespace Galvilix.EvriMex.Utility
{
	[Serializable]
	public class OutOfSpaceUserInterventionTask : UserInterventionTask
	{
		public OutOfSpaceUserInterventionTask()
		{
		}

		public OutOfSpaceUserInterventionTask(Exception originalException, object context) 
			: base(originalException, context)
		{
		}

		public override bool Run(Form parentForm, object context)
		{
			return true;
		}
	}
}
