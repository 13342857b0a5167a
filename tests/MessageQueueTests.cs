using System;
using System.Collections;
using System.IO;
using Galvilix.EvriMex;
using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Utility;
using Xunit;

namespace Gartelix.Tests
{
    /// <summary>
    /// The engine's source queue (sourceq.db3) and a plan's error log (error.db3), the SQLite
    /// stores of Galvilix.EvriMex.
    /// </summary>
    public class MessageQueueTests
    {
        static Message Change(string path, Message.MessageTypes type, ulong size)
        {
            Message msg = new Message();
            msg.Path = path;
            msg.Name = Path.GetFileName(path);
            msg.Type = type;
            msg.Size = size;
            return msg;
        }

        [Fact]
        public void QueueKeepsOrderAndStatsAndOutlivesARestart()
        {
            string db = Path.Combine(Tools.NewTempDir(), "sourceq.db3");
            SQLiteMessageQueue queue = new SQLiteMessageQueue(db);
            ArrayList seen = new ArrayList();
            queue.Notify += delegate (MessageQueueEventArgs e) { seen.Add(e.Operation); };
            Message a = Change(@"C:\Data\a.txt", Message.MessageTypes.Created, 10);
            queue.Enqueue(a, a.Path);
            queue.Enqueue(Change(@"C:\Data\b.txt", Message.MessageTypes.Changed, 5), @"C:\Data\b.txt");
            Assert.True(queue.GetWaitHandle().WaitOne(0));
            Assert.Equal(2, queue.GetCount());
            Assert.Equal(15UL, queue.GetBytes());

            IMessageQueue reopened = new SQLiteMessageQueue(db);
            Message first = reopened.Dequeue();
            Assert.Equal(@"C:\Data\a.txt", first.Path);
            Assert.Equal(Message.MessageTypes.Created, first.Type);
            Assert.Equal(a.MessageID, first.MessageID);
            Assert.Equal(@"C:\Data\b.txt", reopened.Dequeue().Path);
            Assert.Null(reopened.Dequeue());
            Assert.Equal(new object[] { MessageQueueEventArgs.OperationCode.Enqueue, MessageQueueEventArgs.OperationCode.Enqueue }, seen.ToArray());
        }

        // A label already queued is replaced in its place: the engine queues one message per
        // path and rule.
        [Fact]
        public void RequeuingALabelUpdatesTheMessageInPlace()
        {
            SQLiteMessageQueue queue = new SQLiteMessageQueue(Path.Combine(Tools.NewTempDir(), "q.db3"));
            MessageQueueEventArgs last = null;
            queue.Notify += delegate (MessageQueueEventArgs e) { last = e; };
            queue.Enqueue(Change(@"C:\a.txt", Message.MessageTypes.Created, 1), "a:rule");
            queue.Enqueue(Change(@"C:\b.txt", Message.MessageTypes.Created, 1), "b:rule");
            queue.Enqueue(Change(@"C:\a.txt", Message.MessageTypes.Changed, 7), "a:rule");

            Assert.Equal(MessageQueueEventArgs.OperationCode.Update, last.Operation);
            Assert.Equal(2, queue.GetCount());
            Assert.Equal(0, queue.Find(Change(@"c:\A.TXT", Message.MessageTypes.Changed, 0)));
            Assert.Equal(-1, queue.Find(Change(@"C:\c.txt", Message.MessageTypes.Changed, 0)));
            Message first = queue.Dequeue();
            Assert.Equal(Message.MessageTypes.Changed, first.Type);
            Assert.Equal(7UL, first.Size);
        }

        // A listener that throws (a remote one that went away) is dropped; the queue goes on.
        [Fact]
        public void AFailingListenerIsDropped()
        {
            SQLiteMessageQueue queue = new SQLiteMessageQueue(Path.Combine(Tools.NewTempDir(), "q.db3"));
            int calls = 0;
            queue.Notify += delegate (MessageQueueEventArgs e) { calls++; throw new InvalidOperationException(); };
            queue.Enqueue(Change(@"C:\a.txt", Message.MessageTypes.Created, 1), "a");
            queue.Enqueue(Change(@"C:\b.txt", Message.MessageTypes.Created, 1), "b");
            Assert.Equal(1, calls);
            Assert.Equal(2, queue.GetCount());
        }

        // The error log the tray's ErrorLogDlg lists: one row per file, updated in place, removed
        // by file name whatever its letter case.
        [Fact]
        public void ErrorLogKeepsOneRowPerFile()
        {
            SQLiteFileError log = new SQLiteFileError(Path.Combine(Tools.NewTempDir(), "error.db3"));
            AutoBackupErrorItem item = new AutoBackupErrorItem();
            item.FileName = @"c:\data\a.txt";
            item.ErrorID = 8;
            item.OriginalExceptionMessage = "Access denied";
            log.Add(item);
            item.ErrorID = 7;
            log.Add(item);

            ArrayList all = log.GetAll();
            Assert.Single(all);
            Assert.Equal(7, ((AutoBackupErrorItem)all[0]).ErrorID);
            Assert.Equal("Access denied", log.Find(@"C:\Data\A.txt").OriginalExceptionMessage);
            Assert.Equal(1, log.Remove(@"C:\DATA\a.txt"));
            Assert.Empty(log.GetAll());

            // A name with capitals is kept as given, and is still updated in place and removed.
            item.FileName = "/data/Docs/A.txt";
            item.ErrorID = 8;
            log.Add(item);
            item.ErrorID = 7;
            log.Add(item);
            AutoBackupErrorItem kept = (AutoBackupErrorItem)Assert.Single(log.GetAll());
            Assert.Equal("/data/Docs/A.txt", kept.FileName);
            Assert.Equal(7, kept.ErrorID);
            Assert.Equal(1, log.Remove("/data/Docs/A.txt"));
            Assert.Empty(log.GetAll());
        }
    }
}
