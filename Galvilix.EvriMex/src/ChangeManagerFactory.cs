/*
 * Defines an abstract factory for ChangeManager objects; its file-system-watcher variant is a
 * singleton reached through Instance that builds a new FSWatcherChangeManager on each call.
 */
using System;
using Galvilix.Utility;

namespace Galvilix.EvriMex
{
	[CLSCompliant(false)]
	public abstract class ChangeManagerFactory
	{
		public abstract ChangeManager GetChangeManager();
	}

	public sealed class FSWatcherChangeManagerFactory : ChangeManagerFactory
	{
		public static readonly FSWatcherChangeManagerFactory Instance = new FSWatcherChangeManagerFactory();

		private FSWatcherChangeManagerFactory(){}

		public override ChangeManager GetChangeManager()
		{
			return new FSWatcherChangeManager();
		}
	}
}
