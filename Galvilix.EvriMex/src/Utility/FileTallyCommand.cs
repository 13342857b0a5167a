/*
 * Totals the sizes of files matched by a list of processing rules, both per rule and overall,
 * raising TallyNotify after each counted file. The constructor adds each rule path, combined with
 * each of its filters, to a PathTree and keeps its MinimalPaths. DoCommand walks each of those
 * paths, recursing where the PathSpec asks, and the tree supplies the filters for each directory
 * visited. mCancelled is checked on entering each directory and before each notification.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Permissions;

using Galvilix.Utility;

namespace Galvilix.EvriMex.Utility
{
  [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
  [PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
  public class FileTallyCommand : AsyncCommand
  {
    protected IList mProcessingRules;
    protected ICollection mPaths;
    //tree used to eliminate subdirectories
    private PathTree mTree;

    protected Hashtable mItemTally = new Hashtable();
    protected long mTotalSize;  

    public Hashtable IndividualTallies
    {
      get
      {
        return mItemTally;
      }
    }

    public long TotalTally
    {
      get
      {
        return mTotalSize;
      }
    }

    public override String ToString()
    {
      return mTotalSize.ToString();
    }

      public FileTallyCommand(IList processingRules)
		{
			mProcessingRules = processingRules;
			mTree = new PathTree();
			foreach(ProcessingRule rule in processingRules)
			{
				// Boxed as a long so the unboxing cast in TallyFile works; a boxed int zero would
				// throw InvalidCastException there.
				mItemTally[rule] = (long)0;
        foreach(string filter in rule.Filters)
        {
          // For example, "C:\Docs" with "*.doc" gives "C:\Docs\*.doc".
          mTree.Add(Path.Combine(rule.Path,filter),rule.Subfolders);
        }
      }
      mPaths = mTree.MinimalPaths();
    }
    public event FileTallyEventHandler TallyNotify;

    protected override void DoCommand()
    {
      // An IOException from one path skips only that path; mDone is set after all paths are tried.
      foreach(PathSpec item in mPaths)
      {
        try
        {
          TallyDirectory(item.Path,null,item.SubFolders);
        } 
        catch(IOException)
        {
          continue;
        }                  
      }
      mDone = true;
    }

    protected void TallyDirectory(string path, string filter, bool recursive)
    {
      DBG.VERBOSE("Processing " + path);

      //add support to cancel during iteration
      if(mCancelled)
      {
        return;
      }
      // Drive roots such as "C:\" skip the attribute test. Any other hidden, system or temporary
      // directory is left out, along with everything beneath it.
      if(Directory.Exists(path))
      {
        //don't search root directories of drives
        if(!path.EndsWith(":\\"))
        {
          DirectoryInfo d = new DirectoryInfo(path);
          DBG.VERBOSE("Permissions = " + d.Attributes.ToString());
          //don't search "system" directories
          if ((d.Attributes & ( FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary)) != 0)
          {
            DBG.INFO("Skipping " + path);
            return;
          }
        }
        
        try
        {
          //check whether any filters will match
          ICollection filters = mTree.FiltersForPath(path);
          foreach(string f in filters)
          {
            DBG.VERBOSE("Looking for " + Path.Combine(path,f));
            string[] files = Directory.GetFiles(path,f);
            foreach(string file in files)
            {
              TallyFile(file);
            }
          }
        
          if(recursive)
          {
            string[] directories = Directory.GetDirectories(path);
            foreach(string dir in directories)
            {
              TallyDirectory(dir,filter,recursive);
            }
          }
        }
        catch(UnauthorizedAccessException ex)
        {
          // Either failure ends this directory, including its remaining filters and
          // subdirectories, but the caller continues with its siblings.
          DBG.VERBOSE(ex.Message);
          return;
        }
        catch (IOException ex)
        {
          DBG.INFO(ex.Message);
          return;
        }                
      }
    }

    protected void TallyFile(string path)
    {
      DBG.VERBOSE("Processing " + path);
      // The first matching rule in list order takes the file, so it is counted once even if later
      // rules also match. Example: a 2,048-byte file raises that rule's 10,000 to 12,048 and
      // raises the total by the same amount.
      foreach(ProcessingRule rule in mProcessingRules)
      {
        if (rule.Matches(path))
        {
          FileInfo file = new FileInfo(path);
          mTotalSize += file.Length;
          mItemTally[rule] = (long)mItemTally[rule] + file.Length;
          DoTallyNotify(this,rule,(long)mItemTally[rule],mTotalSize);
          return;
        }
      }
      DBG.ERROR("Failed to match rule for " + path);
    }

    protected void DoTallyNotify(object sender, ProcessingRule rule, long tally, long total)
    {
      if(TallyNotify != null && !mCancelled)
      {
        TallyNotify(sender, new FileTallyEventArgs(rule,tally,total));	
      }
    }
  }
}
