using System;
using System.Diagnostics;

namespace Galvilix.EvriMex.DataAccess
{
	/// <summary>
	/// Settings shared by the data access classes. The trace level is read from the
	/// "EvriMexDataAccess" switch of the application's config file.
	/// </summary>
	public sealed class AppGlobals
	{
		public static readonly AppGlobals Instance = new AppGlobals();

		private TraceSwitch mTracer = new TraceSwitch("EvriMexDataAccess", "Galvilix.EvriMex.DataAccess tracing");

		private AppGlobals()
		{
		}

		public TraceSwitch Tracer
		{
			get { return mTracer;}
		}
	}
}
