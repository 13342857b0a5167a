using System;
using System.Collections;
using System.Data;
using System.Threading;

using Finisar.SQLite;
using Galvilix.Utility;
using Galvilix.EvriMex.Providers;

namespace Galvilix.EvriMex.MessageQueue
{
	/// <summary>
	/// An IMessageQueue kept in a SQLite file (the engine's sourceq.db3), so queued changes
	/// outlive a restart. One row per label, in the order the labels were first queued.
	/// </summary>
	public class SQLiteMessageQueue : MarshalByRefObject, IMessageQueue
	{
		private const string COLUMNS = "[path], [name], [type], [size], [provider], [rule], [message_id], [additional_info], [last_updated], [result]";

		private SQLiteConnection mConnection;
		private object mSyncRoot = new object();
		private AutoResetEvent mWaitHandle = new AutoResetEvent(false);

		public event EventArrivedHandler Notify;

		/// <summary>
		/// Opens the file, creating it and its table when missing. A damaged file throws here.
		/// </summary>
		public SQLiteMessageQueue(string dbPath)
		{
			mConnection = new SQLiteConnection(String.Format("Data Source={0};Version=3", dbPath));
			mConnection.Open();
			Execute("CREATE TABLE IF NOT EXISTS [messages] ([id] integer primary key autoincrement, [label] text not null unique, " +
				"[path] text, [name] text, [type] integer, [size] integer, [provider] text, [rule] text, [message_id] text, " +
				"[additional_info] text, [last_updated] integer, [result] integer)");
			DBG.INFO("SQLiteMessageQueue - " + GetCount() + " messages queued in " + dbPath);
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		#region IMessageQueue Members

		/// <summary>
		/// A label already queued has its message replaced in place (an Update); a new label goes
		/// to the end.
		/// </summary>
		public void Enqueue(Message msg, string label)
		{
			MessageQueueEventArgs.OperationCode operation;
			lock (mSyncRoot)
			{
				object[] values = new object[] { "@label", label, "@path", msg.Path, "@name", msg.Name, "@type", (int)msg.Type,
					"@size", (long)msg.Size, "@provider", msg.Provider.ToString(), "@rule", msg.Rule.ToString(),
					"@message_id", msg.MessageID.ToString(), "@additional_info", msg.AdditionalInfo,
					"@last_updated", msg.LastUpdatedTime.Ticks, "@result", (int)msg.Result };
				if (Execute("UPDATE [messages] SET [path] = @path, [name] = @name, [type] = @type, [size] = @size, [provider] = @provider, " +
					"[rule] = @rule, [message_id] = @message_id, [additional_info] = @additional_info, [last_updated] = @last_updated, " +
					"[result] = @result WHERE [label] = @label", values) > 0)
				{
					operation = MessageQueueEventArgs.OperationCode.Update;
				}
				else
				{
					Execute("INSERT INTO [messages] ([label], " + COLUMNS + ") VALUES " +
						"(@label, @path, @name, @type, @size, @provider, @rule, @message_id, @additional_info, @last_updated, @result)", values);
					operation = MessageQueueEventArgs.OperationCode.Enqueue;
				}
			}
			mWaitHandle.Set();
			DoNotify(new MessageQueueEventArgs(operation, msg));
		}

		public Message Dequeue()
		{
			Message msg = null;
			lock (mSyncRoot)
			{
				object id = null;
				using (SQLiteCommand cmd = Command("SELECT [id], " + COLUMNS + " FROM [messages] ORDER BY [id] LIMIT 1"))
				using (IDataReader reader = cmd.ExecuteReader())
				{
					if (reader.Read())
					{
						id = reader.GetValue(0);
						msg = ReadMessage(reader);
					}
				}
				if (msg == null)
					return null;
				Execute("DELETE FROM [messages] WHERE [id] = @id", "@id", id);
			}
			DoNotify(new MessageQueueEventArgs(MessageQueueEventArgs.OperationCode.Dequeue, msg));
			return msg;
		}

		public int GetCount()
		{
			lock (mSyncRoot)
			{
				using (SQLiteCommand cmd = Command("SELECT COUNT(*) FROM [messages]"))
				{
					return Convert.ToInt32(cmd.ExecuteScalar());
				}
			}
		}

		public ulong GetBytes()
		{
			lock (mSyncRoot)
			{
				using (SQLiteCommand cmd = Command("SELECT TOTAL([size]) FROM [messages]"))
				{
					return (ulong)Convert.ToDouble(cmd.ExecuteScalar());
				}
			}
		}

		public int Find(Message msg)
		{
			Array messages = Copy();
			for (int i = 0; i < messages.Length; i++)
			{
				if (String.Compare(((Message)messages.GetValue(i)).Path, msg.Path, true) == 0)
					return i;
			}
			return -1;
		}

		public Array Copy()
		{
			ArrayList messages = new ArrayList();
			lock (mSyncRoot)
			{
				using (SQLiteCommand cmd = Command("SELECT [id], " + COLUMNS + " FROM [messages] ORDER BY [id]"))
				using (IDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						messages.Add(ReadMessage(reader));
					}
				}
			}
			return messages.ToArray(typeof(Message));
		}

		public object GetSyncRoot()
		{
			return mSyncRoot;
		}

		public WaitHandle GetWaitHandle()
		{
			return mWaitHandle;
		}

		public IEnumerator GetEnumerator()
		{
			return Copy().GetEnumerator();
		}

		#endregion

		#region private helpers

		/// <summary>
		/// Reads the columns after the id, in the order of COLUMNS.
		/// </summary>
		private static Message ReadMessage(IDataReader reader)
		{
			Message msg = new Message();
			msg.Path = reader.IsDBNull(1) ? null : reader.GetString(1);
			msg.Name = reader.IsDBNull(2) ? null : reader.GetString(2);
			msg.Type = (Message.MessageTypes)Convert.ToInt32(reader.GetValue(3));
			msg.Size = (ulong)Convert.ToInt64(reader.GetValue(4));
			msg.Provider = new Guid(reader.GetString(5));
			msg.Rule = new Guid(reader.GetString(6));
			msg.MessageID = new Guid(reader.GetString(7));
			msg.AdditionalInfo = reader.IsDBNull(8) ? null : reader.GetString(8);
			msg.LastUpdatedTime = new DateTime(Convert.ToInt64(reader.GetValue(9)));
			msg.Result = (ResultCode)Convert.ToInt32(reader.GetValue(10));
			return msg;
		}

		/// <summary>
		/// Builds a command with its parameters given as name, value pairs.
		/// </summary>
		private SQLiteCommand Command(string sql, params object[] nameValues)
		{
			SQLiteCommand cmd = mConnection.CreateCommand();
			cmd.CommandText = sql;
			for (int i = 0; i < nameValues.Length; i += 2)
			{
				cmd.Parameters.Add((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
			}
			return cmd;
		}

		private int Execute(string sql, params object[] nameValues)
		{
			using (SQLiteCommand cmd = Command(sql, nameValues))
			{
				return cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// A listener that fails (a remote one that went away) is dropped.
		/// </summary>
		private void DoNotify(MessageQueueEventArgs args)
		{
			EventArrivedHandler handlers = Notify;
			if (handlers == null)
				return;
			foreach (EventArrivedHandler handler in handlers.GetInvocationList())
			{
				try
				{
					handler(args);
				}
				catch (Exception e)
				{
					DBG.ERROR("SQLiteMessageQueue::DoNotify() - removing listener: " + e.Message);
					Notify -= handler;
				}
			}
		}

		#endregion
	}
}
