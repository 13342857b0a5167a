using System;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Gives a program the engine the service publishes: a ProxyEngineController attached to the
	/// engine's remoting address (the restore wizard's Gartelix.Client.GartelixEngineUrl).
	/// </summary>
	[CLSCompliant(false)]
	public class ProxyEngineControllerFactory
	{
		public static readonly ProxyEngineControllerFactory Instance = new ProxyEngineControllerFactory();

		private ProxyEngineControllerFactory()
		{
		}

		public IEngineController GetEngineController(string controllerURL)
		{
			return new ProxyEngineController(controllerURL);
		}
	}
}
