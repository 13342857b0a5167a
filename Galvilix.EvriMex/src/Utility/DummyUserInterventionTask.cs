using System;
using System.Windows.Forms;

namespace Galvilix.EvriMex.Utility
{
    /// <summary>
    /// This is an example InterventionTask to show how to implement one.
    /// This Task is called when ConflictManager has no other valid methods
    /// of conflict resolution, so lets the user resolve the problem himself.
    /// </summary>
    [Serializable]
    public class DummyUserInterventionTask : UserInterventionTask
    {
        public DummyUserInterventionTask() 
        {
        }

        public DummyUserInterventionTask(Exception originalException, object context)
            : base(originalException, context)
        {
        }

        /// <summary>
        /// Returns true only when the user clicks OK. Cancel or closing the dialog returns false,
        /// which marks the problem as unresolved.
        /// </summary>
        public override bool Run(Form parentForm, object context)
        {
            DialogResult result = MessageBox.Show(parentForm, "Resolve this problem by clicking OK.", "Resolve Problem", MessageBoxButtons.OKCancel);
            if (result == DialogResult.OK)
                return true;
            else
                return false;
        }
    }
}
