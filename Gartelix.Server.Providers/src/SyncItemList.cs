/*
 * Typed CollectionBase of relative-path strings whose members forward to the base List, which
 * accepts duplicates through Add and Insert.
 */
using System;
using System.Security.Permissions;
using System.Collections;

namespace Gartelix.Server.Providers
{
	public class SyncItemList : CollectionBase
	{
		/// <summary>
		/// The Contains check keeps a path from being stored twice; the comparison is exact string
		/// equality, so paths that differ only in case count as different.
		/// </summary>
		public void AddUnique(string relPath)
		{
			if (!this.Contains(relPath))
			{
				this.List.Add(relPath);
			}
		}

		public int Add(string relPath)
		{
			return this.List.Add(relPath);
		}

		public void Remove(string relPath)
		{
			this.List.Remove(relPath);
		}

		public string this[int index]
		{
			get
			{
				return ((string)this.List[index]);
			}
			set
			{
				this.List[index] = value;
			}
		}

		public bool Contains(string relPath)
		{
			return this.List.Contains(relPath);
		}

		public void Insert(int index, string relPath)
		{
			this.List.Insert(index, relPath);
		}

	}
}
