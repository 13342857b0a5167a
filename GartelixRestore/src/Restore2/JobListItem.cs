/*
 * Holds one job entry, pairing a display name and instance id with a message sink controller and
 * optional settings. Code that shows these items in lists or combo boxes through ToString sees
 * only the name.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using Microsoft.Windows.Forms.Navigation;
using XMLSettings;
using Galvilix.Utility;
using Galvilix.BMU;
using Galvilix.BMU.BusinessLogic;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;

namespace Restore2 {
	[CLSCompliant(false)]
	public class JobListItem {
		private string mName;
		private string mInstanceId;
		private Settings mSettings;
		/// <summary>
		/// Only the three-argument constructor sets this, and no setter exists, so items made with
		/// the parameterless constructor keep a null controller.
		/// </summary>
		private IMessageSinkController mController;

		public string Name {
			get { return mName; }
			set { mName = value; }
		}

		public string InstanceId {
			get { return mInstanceId; }
			set { mInstanceId = value; }
		}

		public IMessageSinkController Controller {
			get{return mController;}
		}

		/// <summary>
		/// Neither constructor assigns the settings, so this stays null until a caller sets it.
		/// </summary>
		public Settings InstanceSettings {
			get{return mSettings;}
			set{mSettings = value;}
		}

		public JobListItem() {
		}

		public JobListItem(string name, string instanceId, IMessageSinkController controller) {
			this.mName = name;
			this.mInstanceId = instanceId;
			this.mController = controller;
		}

		/// <summary>
		/// Returns the name, which becomes the visible text wherever the item is rendered through
		/// ToString.
		/// </summary>
		public override string ToString() {
			return mName;
		}
	}
}
