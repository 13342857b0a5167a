/*
 * Walks folders in the background and passes each file path it finds to TaggingDBHelper.InsertTag.
 * It works only while the user has given no input for mSystemIdleWaitMinutes and every message
 * sink controller reports Idle. Pending folders and files share one stack, guarded by a lock on
 * the stack itself: AddFolderToBeScanned and AddFileToBeScanned push onto it from any thread, and
 * the worker pops one item per pass. Popping a folder pushes its subfolders and files back on top,
 * so the walk proceeds depth-first. MessageSinkControllers must be set before the worker first
 * finds the machine idle, because DoWork clones that array.
 */
using System;
using System.Collections.Generic;
using Galvilix.Utility;
using System.Threading;
using System.Collections;
using System.IO;
using Galvilix.Interop;
using Galvilix.EvriMex.Utility;
using System.Runtime.Remoting.Lifetime;

namespace Galvilix.EvriMex
{
    public class TaggingEngine : MarshalByRefObject, IDisposable
    {

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool GetLastInputInfo(ref Win32LastInputInfo plii);

        /// <summary>
        /// Shared instance created at type initialization; its constructor already queues the
        /// default folders. The constructor is public, so any other instance gets its own separate
        /// stack.
        /// </summary>
        public static readonly TaggingEngine Instance = new TaggingEngine();
        
        private bool mStopThread;
        private bool IsDisposed;
        private Thread mWorkerThread;
        private IMessageSinkController[] mMessageSinkControllers;
        private Stack<TaggingStackItem> mTaggingStack;
        

        public bool IsRunning
        {
            get
            {
                return mIsRunning;
            }
        }

        private bool mIsRunning;
        private int mSystemIdleWaitMinutes = 15;

        public IMessageSinkController[] MessageSinkControllers
        {
            set
            {
                this.mMessageSinkControllers = value;
            }
        }

        public TaggingEngine()
        {
            this.mStopThread = false;
            this.mTaggingStack = new Stack<TaggingStackItem>();
            foreach (string path in TaggingHelper.GetDefaultFolders())
            {
                AddFolderToBeScanned(path);
            }

        }

        /// <summary>
        /// The push is skipped only when a FOLDER item with an exactly equal string is still
        /// pending. Items already popped can be queued again, and "C:\Data" and "C:\Data\" count as
        /// different paths.
        /// </summary>
        public void AddFolderToBeScanned(string folderPath)
        {
            lock (mTaggingStack)
            {
                foreach (TaggingStackItem item in mTaggingStack)
                {
                    if ((item.ItemType == TaggingStackItem.ItemTypes.FOLDER && item.Path.Equals(folderPath)))
                    {
                        return;
                    }
                }

                TaggingStackItem tsi = new TaggingStackItem(folderPath, TaggingStackItem.ItemTypes.FOLDER);
                mTaggingStack.Push(tsi);
            }
        }

        public void AddFileToBeScanned(string filePath)
        {
            lock (mTaggingStack)
            {
                foreach (TaggingStackItem item in mTaggingStack)
                {
                    if (item.ItemType == TaggingStackItem.ItemTypes.FILE && item.Path.Equals(filePath))
                    {
                        return;
                    }
                }

                TaggingStackItem tsi = new TaggingStackItem(filePath, TaggingStackItem.ItemTypes.FILE);
                mTaggingStack.Push(tsi);
            }
        }

        /// <summary>
        /// mIsRunning is set by the worker itself, not here, so it stays false until the new thread
        /// reaches DoWork.
        /// </summary>
        public void Start()
        {
            if (!mIsRunning)
            {
                mStopThread = false;
                // A new thread is created whenever the previous one has finished.
                if (mWorkerThread == null || !mWorkerThread.IsAlive)
                {
                    mWorkerThread = new Thread(new ThreadStart(DoWork));
                    mWorkerThread.Name = "WorkerThread";
                    mWorkerThread.Priority = ThreadPriority.Lowest;
                }
                mWorkerThread.Start();
            }
        }

        /// <summary>
        /// Only raises the flag. The worker sees it at the top of its next pass, after any sleep or
        /// item in progress has finished, and Stop does not wait for that.
        /// </summary>
        public void Stop()
        {
            mStopThread = true;
        }

        /// <summary>
        /// The loop stops when the stack is empty, and IsRunning then returns to false. Stop is
        /// noticed at the top of each pass, and IsRunning then also returns to false.
        /// </summary>
        protected void DoWork()
        {
            bool isIdle = true;
            mIsRunning = true;
            mStopThread = false;
            do
            {
                isIdle = true;
                if (mStopThread)
                    break;
                // A continue in a do-while jumps to the loop condition, so a waiting pass still
                // ends the loop once the stack is empty. Example: TickCount 1,000,000 with last
                // input at 100,000 gives 900,000 ms, which equals 15 minutes and is not below it,
                // so the machine counts as idle.
                if (GetLastInputTime() < TimeSpan.FromMinutes(mSystemIdleWaitMinutes).TotalMilliseconds)//system not idle. sleep
                {
                    System.Threading.Thread.Sleep(1000); //1 second
                    continue;
                }

                //system is idle, check the message sink controllers to see if they are idle
                IMessageSinkController[] mscA = (IMessageSinkController[])mMessageSinkControllers.Clone();
                // The loop runs over a copy, so changes to the array's elements during the check
                // do not affect this pass. A controller whose GetStatus throws is treated as Idle,
                // and any non-Idle controller causes a 5 second wait.
                foreach (IMessageSinkController msc in mscA)
                {
                    StatusCode status = StatusCode.Idle;
                    try
                    {
                        status = msc.GetStatus();
                    }
                    catch { }
                    if (status != StatusCode.Idle)
                    {
                        isIdle = false;
                        break;
                    }
                }
                if (!isIdle)
                {
                    System.Threading.Thread.Sleep(5000); //5 seconds
                    continue;
                }

                //system is idle, and msc is idle
                try
                {

                    TaggingStackItem tsi;
                    // Only the pop is locked, so producers can push while the item is processed. A
                    // folder's entries are pushed on top and popped before older items.
                    lock (mTaggingStack)
                    {
                        tsi = mTaggingStack.Pop();
                    }
                    if (tsi.ItemType == TaggingStackItem.ItemTypes.FOLDER)
                    {
                        GetTagItemsFromFolder(tsi.Path);
                    }
                    else
                    {
                        TaggingDBHelper.InsertTag(tsi.Path);
                    }
                }
                    catch (ThreadAbortException tae)
                    {
                        // The runtime raises the abort again when this handler ends, so the thread
                        // still stops. Other exceptions are logged below and the loop moves on to
                        // the next item.
                        DBG.ERROR("Tagging Engine Thread Aborted: " + tae.ToString());
                    }
                catch (Exception e)
                {
                    DBG.ERROR("Tagging Engine Thread Exception: " + e.ToString());
                }
            } while (mTaggingStack.Count > 0);
            mIsRunning = false;
        }

        private void GetTagItemsFromFolder(String folderPath)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(folderPath);
                if (di.Parent != null &&
                    (di.Attributes & (FileAttributes.Hidden |
                                      FileAttributes.System |
                                      FileAttributes.Temporary)) != 0 &&
                    !Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).StartsWith(folderPath) &&
                    !Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).StartsWith(folderPath) &&
                    !Environment.GetFolderPath(Environment.SpecialFolder.Desktop).StartsWith(folderPath) &&
                    !Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory).StartsWith(folderPath) &&
                    !Environment.GetFolderPath(Environment.SpecialFolder.Favorites).StartsWith(folderPath) &&                   
                    !Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).StartsWith(folderPath) && 
                    !Environment.GetFolderPath(Environment.SpecialFolder.Personal).StartsWith(folderPath)
                    )
                {
                    return;
                }
                string[] entries = Directory.GetFileSystemEntries(folderPath);
                DBG.VERBOSE("VerifyDirectory::VerifyDirectory() - Number of items = " + entries.Length + " for path = " + folderPath);
                foreach (string entry in entries)
                {
                    try
                    {

                        if (Directory.Exists(entry))
                        {
                            // The trailing separator keeps the prefix test above from matching a
                            // sibling such as "AppData2". Entries that are neither a folder nor a
                            // file are ignored.
                            string folder = entry.EndsWith("\\") ? entry : entry + System.IO.Path.DirectorySeparatorChar;
                            AddFolderToBeScanned(folder);
                        } 
                        else if (File.Exists(entry))
                        {
                            AddFileToBeScanned(entry.ToString());
                        }
                    }
                    catch (PathTooLongException)
                    {
                        // Only this entry is skipped. Any other exception leaves the rest of the
                        // folder unlisted and is logged by the outer handlers.
                        DBG.ERROR("Path too long.  Skipping: " + entry);
                    }
                }
            }
            catch(ObjectDisposedException ode)
            {
                 DBG.ERROR(ode.ToString());
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
            }
        }

        //Retrieve the system time when the last input event (mouse or keyboard) occurred
        public int GetLastInputTime()
        {
            // Stays 0 if GetLastInputInfo fails, which DoWork reads as recent input. Otherwise the
            // result is milliseconds since the last input, not a time of day.
            int IdleTime = 0;
            Win32LastInputInfo lastInputInfo = new Win32LastInputInfo();
            lastInputInfo.cbSize = (uint)Win32LastInputInfo.SizeOf;
            lastInputInfo.dwTime = 0;

            int envTicks = Environment.TickCount;

            if (GetLastInputInfo(ref lastInputInfo))
            {
                int lastInputTick = (int)lastInputInfo.dwTime;

                 IdleTime = envTicks - lastInputTick;
            }

            return IdleTime;
        }

        #region IDisposable Members implementation

        /// <summary>
        /// Dispose and the finalizer only signal the worker through Stop; neither waits for the
        /// thread to end.
        /// </summary>
        public void Dispose()
        {
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                this.Stop();
            }
        }

        ~TaggingEngine()
        {
            Dispose(false);
        }

        #endregion

    }
}
