/*
 * A single shared instance hands out a new BMUEngineController on each call, built with defaults
 * or from the given configuration path, and returned as EngineController.
 */
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;

using Galvilix.Utility;

namespace Galvilix.BMU
{
	public class BMUEngineControllerFactory
	{
		private BMUEngineControllerFactory()
		{
		}

		public static readonly BMUEngineControllerFactory Instance = new BMUEngineControllerFactory();

		public EngineController GetEngineController()
		{
			return new BMUEngineController();
		}

		public EngineController GetEngineController(string pathToConfig)
		{
			return new BMUEngineController(pathToConfig);
		}

	}
}
