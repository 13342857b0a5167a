/*
 * A serializable UserInterventionTask whose constructors only pass their arguments to the base
 * class and whose Run returns true at once without using the form or context.
 */
using System;
using System.Windows.Forms;

namespace Galvilix.EvriMex.Utility
{
    [Serializable]
    public class OutOfDestinationSpaceUserInterventionTask : UserInterventionTask
    {
        public OutOfDestinationSpaceUserInterventionTask() : base()
        {
        }

        public OutOfDestinationSpaceUserInterventionTask(Exception originalException, object context) : base(originalException, context)
        {
        }

        public override bool Run(Form parentForm, object context)
        {
            return true;
        }
    }
}
