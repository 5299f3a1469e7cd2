/*
 * Keeps a cache of panel views, with one slot for each panel XML file in the project, and fills or
 * trims it on a background thread according to how much of the Java heap is in use. Each
 * navigation request (SetCurrentPanel, SetInitialPanel, or GetCachedPanel with setRootPanel) bumps
 * a shared sequence number. The thread then loads the requested panel, reports it through a
 * handler set for that request, and follows the panel's AccessiblePanels links to preload its
 * neighbours. Heap usage is mapped to fuzzy memory levels, whose navigation depth limits how far
 * preloading reaches and whether stale panels are disposed. Requests reach the thread only through
 * a single pending-task slot, so a newer request replaces an older one that has not run yet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using HMI.Core;
using HMI.Views;

namespace HMI.Utils
{
  public class PanelCacheManager<V> : IDisposable where V : class
  {
    /// <summary>
    /// Ordered from least to most memory pressure; the levels table inside CacheThread has one row
    /// per value, in this same order.
    /// </summary>
    public enum MemoryState
    {
      MEMORY_OK = 0,
      MEMORY_WARNING_0 = 1,
      MEMORY_WARNING_1 = 2,
      MEMORY_WARNING_2 = 3,
      MEMORY_WARNING_3 = 4,
      MEMORY_CRITICAL = 5
    };

    public delegate void CurrentPanelNotificationHandler(V currentPanel);
    private object notificationMutex = new object();
    /// <summary>
    /// Set per request; it is cleared after an immediate notification so the cache thread's later
    /// report for the same request does nothing.
    /// </summary>
    private CurrentPanelNotificationHandler notification = null;
    /// <summary>
    /// Incremented once per navigation request; NotifyCurrentPanelLoaded compares against it to
    /// drop reports that belong to an older request.
    /// </summary>
    private int currentSequence = 0;
    private int panelRequestCount = 0;
    /// <summary>
    /// Keyed by panel file name without extension and filled only in the constructor, so a name not
    /// found here is rejected by every lookup.
    /// </summary>
    private Dictionary<string, PanelCachePriority> hashTable = new Dictionary<string, PanelCachePriority>();
    private CacheThread cacheThread;

    public PanelCacheManager()
    {
      string projectFolder = Util.GetProjectFolder(Global.Project.DeviceUuid, Global.Project.ProjectUuid, Global.Project.Version);
      string[] files = Directory.GetFiles(projectFolder + "/panels/");
      List<string> panelFiles = (from item in files where item != null && item.EndsWith(".xml")
                                 select item).ToList();
      foreach (string file in panelFiles)
      {
        string key = Path.GetFileNameWithoutExtension(file);
        hashTable.Add(key, new PanelCachePriority(key));
      }
      // The thread starts only after the table is complete, because it walks the table.
      cacheThread = new CacheThread(this);
      cacheThread.StartCacheThread();
    }

    /// <summary>
    /// Returns whatever is in the slot now, which is null for an unknown name or a panel not yet
    /// loaded; it never loads. With setRootPanel the panel becomes level 0 of a new sequence, and
    /// the thread's next idle check builds the preload queue from it, with no load or notification.
    /// </summary>
    public V GetCachedPanel(string key, bool setRootPanel = false)
    {
      if (!hashTable.ContainsKey(key))
      {
        return default(V);
      }

      panelRequestCount++;
      PanelCachePriority priority = hashTable[key];
      lock (priority)
      {
        if (setRootPanel)
        {
          currentSequence += 1;
          cacheThread.SetSequence(currentSequence, key);
          priority.SetPriority(currentSequence, 0);
        }

        return priority.PanelViewObject;
      }
    }

    /// <summary>
    /// An already cached panel is reported at once on the caller's thread. An unknown name is
    /// reported as null at once.
    /// </summary>
    public void SetCurrentPanel(string name, CurrentPanelNotificationHandler handler = null)
    {
      currentSequence++;
      PanelCachePriority priority;
      V currentPanel;
      // The handler is stored before the name check so the null report for an unknown name reaches
      // it.
      lock (this.notificationMutex)
      {
        notification = handler;
      }

      if (!hashTable.ContainsKey(name))
      {
        NotifyCurrentPanelLoaded(default(V), currentSequence);
        return;
      }

      priority = hashTable[name];
      currentPanel = default(V);

      lock (priority)
      {
        priority.SetPriority(this.currentSequence, 0);
        currentPanel = priority.PanelViewObject;
      }
      if (currentPanel != null)
      {
        lock (this.notificationMutex)
        {
          NotifyCurrentPanelLoaded(currentPanel, currentSequence);
          notification = null;
        }
      }

      cacheThread.SetCurrentPanel(currentSequence, name, false);
      // if the current page is not in memory, it will be loaded by the CacheThread.
      // Also, the LoadCurrentPanel() function in the thread will notify the
      // notification handler of its loading.
    }

    /// <summary>
    /// Unlike SetCurrentPanel it does not look at the cache here. With doBulkLoad the handler is
    /// called only after every panel reachable within the current navigation depth has loaded;
    /// otherwise it is called right after the panel itself loads.
    /// </summary>
    public void SetInitialPanel(string name, bool doBulkLoad, CurrentPanelNotificationHandler handler = null)
    {
      currentSequence++;
      lock (this.notificationMutex)
      {
        notification = handler;
      }

      if (!hashTable.ContainsKey(name))
      {
        NotifyCurrentPanelLoaded(default(V), currentSequence);
        return;
      }

      cacheThread.SetCurrentPanel(currentSequence, name, doBulkLoad);
      // The CacheThread will notify the notification handler of its loading.
    }

    private void NotifyCurrentPanelLoaded(V currentPanel, int seq)
    {
      // When called from the cache thread, the handler runs there, not on the caller's thread, and
      // it runs while this lock is held. A panel loaded for an older request (seq) is not
      // reported, since the handler now belongs to the newer one.
      lock (notificationMutex)
      {
        if (notification != null && seq == currentSequence)
          notification(currentPanel);
      }
    }

    public void StopCacheThread()
    {
      if (cacheThread != null)
        cacheThread.StopCacheThread();
    }

    /// <summary>
    /// The slot keeps its sequence and level, so the panel can be preloaded again the next time it
    /// is reachable.
    /// </summary>
    public void FlushPanel(string panelName)
    {
      if (hashTable.ContainsKey(panelName))
      {

        PanelCachePriority priority = hashTable[panelName];
        lock (priority)
        {
          DisposePanel(priority.PanelViewObject);
          priority.PanelViewObject = default(V);
        }
      }
    }

    /// <summary>
    /// Re-measures heap use on the calling thread; the cache thread acts on the new level at its
    /// next idle or queue step.
    /// </summary>
    public void ReceivedMemoryWarning()
    {
      panelRequestCount = 0;
      cacheThread.UpdateCurrentMemoryLevel(true);
    }

    /// <summary>
    /// The handler is cleared first so no report arrives during shutdown. Stopping is asynchronous,
    /// and the thread disposes every cached panel itself when its loop ends.
    /// </summary>
    public void Dispose()
    {
      CancelNotification();
      if (cacheThread != null)
      {
        cacheThread.Dispose();
        cacheThread = null;
      }
    }

    public void CancelNotification()
    {
      lock (notificationMutex)
      {
        notification = null;
      }
    }

    /// <summary>
    /// Only values that are PanelView instances are disposed; null and other types are ignored.
    /// </summary>
    private static void DisposePanel(V v)
    {
      PanelView pv = v as PanelView;
      if (pv != null)
        pv.Dispose();
    }

    /// <summary>
    /// Per-panel slot holding the cached view and its rank. The sequence is the navigation request
    /// it was last ranked under, and the level is its link distance from that request's root, where
    /// 0 is the root. Callers lock the slot object itself.
    /// </summary>
    private class PanelCachePriority : IComparable<PanelCachePriority>
    {
      private object mutex = new object();
      private V _panelView;
      private int sequence = -1;
      private int level = -1;

      public int Level { get { return level; } }
      public int Sequence { get { return sequence; } }
      public V PanelViewObject { get { return _panelView; } set { _panelView = value; } }
      public string PanelName { get; private set; }

      public PanelCachePriority(string key)
      {
        PanelName = key;
      }

      /// <summary>
      /// A slot ranked under a newer sequence than seq always qualifies, an older one never does,
      /// and within the same sequence only levels up to maxLevel qualify.
      /// </summary>
      public bool CandidateForCaching(int seq, int maxLevel)
      {
        if (sequence > seq)
        {
          return true;
        }
        if (seq > sequence)
        {
          return false;
        }
        return (level <= maxLevel);
      }

      /// <summary>
      /// Only a loaded slot can be deleted. With seq 7 and maxLevel 1, a slot at (6,0) is deletable
      /// because it is stale, (7,2) is deletable because it is too far away, and (7,1) and (8,3)
      /// are kept.
      /// </summary>
      public bool CandidateForDeletion(int seq, int maxLevel)
      {
        if (_panelView == null)
          return false;
        if (seq > sequence)
          return true;
        if (sequence > seq)
          return false;
        return level > maxLevel;
      }

      /// <summary>
      /// Ranks only improve: a newer sequence replaces the rank outright, while the same sequence
      /// can only lower the level. From (5,2), the ranks (5,1) and (6,4) are accepted, and (5,3)
      /// and (4,0) are rejected. The result tells AddPanelToCacheQueue whether the queue order
      /// changed.
      /// </summary>
      public bool SetPriority(int seq, int lev)
      {
        if (seq > sequence || (seq == sequence && lev < level))
        {
          sequence = seq;
          level = lev;
          return true;
        }
        return false;
      }

      /// <summary>
      /// A newer sequence compares greater; within one sequence the result is negated, so a lower
      /// level compares greater. Each slot is queued as its own priority, so rank changes made in
      /// place alter queue order, which is why AddPanelToCacheQueue calls RebuildQueue.
      /// </summary>
      int IComparable<PanelCachePriority>.CompareTo(PanelCachePriority other)
      {
        if (this.sequence != other.sequence)
        {
          return sequence.CompareTo(other.sequence);
        }
        return (level.CompareTo(other.level) * -1);
      }
    } // private class PanelCachePriority : IComparable<PanelCachePriority>

    /// <summary>
    /// Owns the background thread and the preload and delete queues. Queue state is changed on that
    /// thread, and outside requests arrive as closures through SetAsynchronousTask.
    /// </summary>
    private class CacheThread : IDisposable
    {
      enum ThreadState 
      {
        INACTIVE = 0,
        LOADINGCURRENTPANEL = 1,
        PRECACHING = 2,
        BULKCACHING = 3,
        CLEANING = 4,
        EXITING = 5
      }

      /// <summary>
      /// The thread's own copy of the request sequence, set only inside tasks together with
      /// currentPanel so the two always match.
      /// </summary>
      private int sequence = 0;
      private FuzzyMemoryLevel CurrentFuzzyLevel;
      private string currentPanel;
      /// <summary>
      /// Serves both as the loop's wake-up signal and, through lock, as the guard for asyncTask.
      /// While it stays set, WaitOne returns at once, so precaching runs cycle after cycle without
      /// pausing.
      /// </summary>
      private ManualResetEvent controller = new ManualResetEvent(false);
      private PriorityQueue<PanelCachePriority, PanelCachePriority> cacheQueue = new PriorityQueue<PanelCachePriority, PanelCachePriority>(true);
      /// <summary>
      /// Names already visited in the current preload walk, including loaded panels that were never
      /// enqueued, so each panel is expanded once per sequence and link cycles terminate.
      /// </summary>
      private HashSet<string> cacheQueueContents = new HashSet<string>();
      private PriorityQueue<PanelCachePriority, PanelCachePriority> deleteQueue = new PriorityQueue<PanelCachePriority, PanelCachePriority>(false);
      private Thread thread;
      private PanelCacheManager<V> parent;
      private bool isUnderMemoryWarning = false;
      private ThreadState state = ThreadState.INACTIVE;
      /// <summary>
      /// Poll period: 500 ms while inactive, 100 ms between deletions while cleaning.
      /// </summary>
      private int threadWaitInMillis = 500;
      /// <summary>
      /// Columns are state, navigation depth, delete flag, extend flag, then four trapezoid corners
      /// over heap usage as a fraction of the maximum. Neighbouring rows overlap on a ramp; at
      /// 0.42, MEMORY_OK has truth 0.6 and MEMORY_WARNING_0 has 0.4. MEMORY_WARNING_1 neither
      /// deletes nor extends, so the cache holds steady there.
      /// </summary>
      private static FuzzyMemoryLevel[] levels = new FuzzyMemoryLevel[] {
        new FuzzyMemoryLevel(MemoryState.MEMORY_OK,        Int32.MaxValue, false, true,  Double.MinValue, Double.MinValue, 0.40, 0.45),
        new FuzzyMemoryLevel(MemoryState.MEMORY_WARNING_0, 2,              false, true,  0.40,           0.45,           0.50, 0.55),
        new FuzzyMemoryLevel(MemoryState.MEMORY_WARNING_1, 2,              false, false, 0.50,           0.55,           0.60, 0.65),
        new FuzzyMemoryLevel(MemoryState.MEMORY_WARNING_2, 1,              true,  false, 0.60,           0.65,           0.70, 0.75),
        new FuzzyMemoryLevel(MemoryState.MEMORY_WARNING_3, 1,              true,  false, 0.70,           0.75,           0.80, 0.85),
        new FuzzyMemoryLevel(MemoryState.MEMORY_CRITICAL,  0,              true,  false, 0.80,           0.85,           Double.MaxValue, Double.MaxValue)
      };
      private Action asyncTask;
      private Java.Lang.Runtime rt;

      private class FuzzyMemoryLevel
      {
        public MemoryState State { get; private set; }
        public int NavigationDepth { get; private set; }
        public bool DeleteLowPriority { get; private set; }
        public bool ExtendCache { get; private set; }
        private double x0, x1, x2, x3;

        public FuzzyMemoryLevel(MemoryState state, int depth, bool delete, bool extend, double p0, double p1, double p2, double p3)
        {
          State = state;
          NavigationDepth = depth;
          DeleteLowPriority = delete;
          ExtendCache = extend;
          this.x0 = p0;
          this.x1 = p1;
          this.x2 = p2;
          this.x3 = p3;
        }
        /// <summary>
        /// Trapezoid membership: 0 outside x0..x3, 1 on x1..x2, and linear on the slopes. For
        /// MEMORY_WARNING_0 at 0.53, (0.55 - 0.53) / (0.55 - 0.50) = 0.4. The infinite outer edges
        /// of the first and last rows mean their zero-width slopes are never reached, so no
        /// division by zero occurs.
        /// </summary>
        public double Truth(double memoryUsage)
        {
          if (memoryUsage < x0 || memoryUsage > x3)
            return 0;
          if (memoryUsage >= x1 && memoryUsage <= x2)
            return 1;
          if (memoryUsage < x1)
          {
            return (memoryUsage - x0) / (x1 - x0);
          }
          else
          {
            return (x3 - memoryUsage) / (x3 - x2);
          }
        }
      } // FuzzyMemoryLevel

      /// <summary>
      /// Picks an initial level before the thread starts, since the queue code dereferences
      /// CurrentFuzzyLevel.
      /// </summary>
      public CacheThread(PanelCacheManager<V> instance)
      {
        parent = instance;
        state = ThreadState.INACTIVE;
        UpdateCurrentMemoryLevel();
      }
      public void StartCacheThread()
      {
        thread = new Thread(new ThreadStart(threadCycle));
        thread.IsBackground = true;
        thread.Start();
      }
      /// <summary>
      /// Raises the thread's priority so a busy thread reaches the exit sooner. The exit is a
      /// queued task, so it replaces any pending task, and the loop ends after its current step.
      /// </summary>
      public void StopCacheThread()
      {
        if (thread.IsAlive)
          thread.Priority = ThreadPriority.Highest;
        SetAsynchronousTask(() => 
        {
          state = ThreadState.EXITING;
          this.controller.Set();
        });
      }

      /// <summary>
      /// The priority change applies to the calling thread, since it runs outside the closure.
      /// Clearing the queue inside the task drops the previous sequence's preload work before the
      /// new panel is handled.
      /// </summary>
      public void SetCurrentPanel(int seq, string panelName, bool doBulkLoad)
      {
        Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
        SetAsynchronousTask(() =>
        {
          ClearCacheQueue();
          this.sequence = seq;
          this.currentPanel = panelName;
          if (!doBulkLoad)
            state = ThreadState.LOADINGCURRENTPANEL;
          else
            state = ThreadState.BULKCACHING;
          this.controller.Set();
        });
      }
      public void SetSequence(int seq, string panelName)
      {
        // The queue and current panel belong to the cache thread, so they change there.
        SetAsynchronousTask(() =>
        {
          ClearCacheQueue();
          this.sequence = seq;
          this.currentPanel = panelName;
        });
      }
      /// <summary>
      /// Pending tasks run both before and after the wait, so a request posted during the wait is
      /// applied before the state switch. Most passes do one unit of work, such as one panel loaded
      /// or deleted, so new requests are seen between units; BULKCACHING loads everything in one
      /// pass.
      /// </summary>
      private void threadCycle()
      {
        while (state != ThreadState.EXITING)
        {
          HandleAsynchronousTask();

          controller.WaitOne(threadWaitInMillis);

          HandleAsynchronousTask();

          switch (state)
          {
            case ThreadState.LOADINGCURRENTPANEL:
              {
                try
                {
                  LoadCurrentPanel();
                }
                catch (Exception e)
                {
                  Trace.Debug(e.StackTrace);
                  Trace.Debug("Exception caught in PanelCacheManager.threadCycle(). ThreadState.LOADINGCURRENTPANEL");
                  // The panel that failed is reported as null, and is not loaded again every cycle.
                  state = ThreadState.INACTIVE;
                  parent.NotifyCurrentPanelLoaded(default(V), sequence);
                }
              }
              break;
            case ThreadState.PRECACHING:
              {
                Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                bool status = true;
                try
                {
                  status = ServiceCacheQueue();
                }
                catch
                {
                  Trace.Debug("Exception caught in PanelCacheManager.threadCycle(). ThreadState.PRECACHING");
                }
                if (status == false)
                {
                  // The next inactive check waits, so a panel that failed to load is not tried
                  // again at once.
                  state = ThreadState.INACTIVE;
                  controller.Reset();
                }
              }
              break;
            case ThreadState.BULKCACHING:
              {
                try
                {
                  LoadBulkPanels();
                }
                catch
                {
                  Trace.Debug("Exception caught in PanelCacheManager.threadCycle(). ThreadState.BULKCACHING");
                  state = ThreadState.INACTIVE;
                  parent.NotifyCurrentPanelLoaded(default(V), sequence);
                }
              }
              break;
            case ThreadState.CLEANING:
              {
                Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                threadWaitInMillis = 100;
                // Resetting here makes every deletion wait the 100 ms period, so disposal is
                // spread out.
                controller.Reset();
                bool status = true;
                try
                {
                  status = ServiceDeleteQueue();
                }
                catch
                {
                  Trace.Debug("Exception caught in PanelCacheManager.threadCycle(). ThreadState.CLEANING");
                }
                if (status == false)
                  state = ThreadState.INACTIVE;
              }
              break;
            case ThreadState.INACTIVE:
              {
                Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                threadWaitInMillis = 500;
                controller.Reset();
                CheckInactiveThread();
              }
              break;
            case ThreadState.EXITING:
              break;
          }
        }
        // Runs on the cache thread after EXITING: every cached view is disposed and its slot
        // cleared.
        foreach (PanelCachePriority priority in parent.hashTable.Values)
        {
          DisposePanel(priority.PanelViewObject);
          priority.PanelViewObject = default(V);
        }
      } // private void threadCycle()

      /// <summary>
      /// Deletes one panel per call after re-measuring memory. An entry whose rank was raised after
      /// BuildDeleteQueue, for example by a new navigation, fails the recheck and ends the cleaning
      /// pass with false; the next idle check rebuilds the queue.
      /// </summary>
      private bool ServiceDeleteQueue()
      {
        UpdateCurrentMemoryLevel();
        if (deleteQueue.Count > 0)
        {
          PanelCachePriority priority = deleteQueue.Dequeue().Value;
          lock (priority)
          {
            if (priority.CandidateForDeletion(sequence, CurrentFuzzyLevel.NavigationDepth))
            {
              DisposePanel(priority.PanelViewObject);
              priority.PanelViewObject = default(V);
              return true;
            }
          }
        }
        else if (deleteQueue.Count == 0)
        {
          if (isUnderMemoryWarning)
          {
            CurrentFuzzyLevel = levels[2];
          }
          isUnderMemoryWarning = false;
          parent.panelRequestCount = 0;
        }
        return false;
      }

      /// <summary>
      /// Deletion takes precedence over extension; at a level that does neither, the thread stays
      /// inactive.
      /// </summary>
      private void CheckInactiveThread()
      {
        UpdateCurrentMemoryLevel();
        if (CurrentFuzzyLevel.DeleteLowPriority)
        {
          BuildDeleteQueue();
        }
        else if (CurrentFuzzyLevel.ExtendCache)
        {
          BuildCacheQueue();
        }
      }

      /// <summary>
      /// Before any request currentPanel is null and nothing happens. The root is marked visited so
      /// links back to it are skipped, and its links start at level 1. If nothing needs loading,
      /// the thread goes idle with the event reset.
      /// </summary>
      private void BuildCacheQueue()
      {
        ClearCacheQueue();
        if (currentPanel == null)
          return;

        PanelCachePriority currentPriority = parent.hashTable[currentPanel];
        lock (currentPriority)
        {
          cacheQueueContents.Add(currentPanel);
          AddAccessiblePanelsToCache(currentPriority.PanelViewObject, 1);
          if (cacheQueue.Count > 0)
          {
            state = ThreadState.PRECACHING;
            controller.Set();
          }
          else
          {
            state = ThreadState.INACTIVE;
            controller.Reset();
          }
        }
      }

      /// <summary>
      /// Checks every slot against the thread's sequence and current depth; a non-empty queue
      /// switches to CLEANING with the 100 ms period.
      /// </summary>
      private void BuildDeleteQueue()
      {
        deleteQueue.Clear();
        foreach (PanelCachePriority priority in parent.hashTable.Values)
        {
          lock (priority)
          {
            if (priority.CandidateForDeletion(sequence, CurrentFuzzyLevel.NavigationDepth))
            {
              deleteQueue.Enqueue(priority, priority);
            }
          }
        }
        if (deleteQueue.Count > 0)
        {
          state = ThreadState.CLEANING;
          threadWaitInMillis = 100;
          controller.Set();
        }
        else
        {
          state = ThreadState.INACTIVE;
          controller.Reset();
        }
      }

      /// <summary>
      /// The task runs while the lock is held, so SetAsynchronousTask on another thread waits until
      /// it finishes.
      /// </summary>
      private void HandleAsynchronousTask()
      {
        lock (controller)
        {
          if (asyncTask != null)
          {
            asyncTask();
            asyncTask = null;
          }
        }
      }

      /// <summary>
      /// A single slot: a task not yet run is overwritten by the next one. The event is set after
      /// the lock is released, to wake the loop early.
      /// </summary>
      private void SetAsynchronousTask(Action task)
      {
        lock (controller)
        {
          asyncTask = task;
        }
        controller.Set();
      }

      /// <summary>
      /// Names not in the table are ignored. The rank is raised first. A panel already visited is
      /// not expanded again, but if it is still unloaded and its level just dropped, the queue is
      /// reordered. A loaded panel is never enqueued; its links are expanded at once at the next
      /// level.
      /// </summary>
      private void AddPanelToCacheQueue(string panelName, int level)
      {
        if (!parent.hashTable.ContainsKey(panelName))
        {
          return;
        }
          
        PanelCachePriority priority = parent.hashTable[panelName];
        lock (priority)
        {
          bool changed = priority.SetPriority(this.sequence, level);
          if (cacheQueueContents.Contains(panelName))
          {
            if (priority.PanelViewObject == null && changed)
              cacheQueue.RebuildQueue();
            return;
          }

          cacheQueueContents.Add(panelName);
          if (priority.PanelViewObject == null)
          {
            cacheQueue.Enqueue(priority, priority);
          }
          else
          {
            AddAccessiblePanelsToCache(priority.PanelViewObject, priority.Level + 1);
          }
        }
      }

      /// <summary>
      /// Stops when the queue is empty or when the head lies beyond the current navigation depth,
      /// which happens if memory use rose after the queue was built; for example, depth falling
      /// from unlimited to 2 halts at a head of level 3.
      /// </summary>
      private bool ServiceCacheQueue()
      {
        if (cacheQueue.Count == 0)
        {
          return false;
        }
        UpdateCurrentMemoryLevel();
        if (cacheQueue.Peek().Value.Level > CurrentFuzzyLevel.NavigationDepth)
        {
          return false;
        }
        DequeueAndLoadPanel();
        return true;
      }

      /// <summary>
      /// A failed load leaves the slot null, and expanding a null view does nothing, so the walk
      /// ends on that branch.
      /// </summary>
      private void DequeueAndLoadPanel()
      {
        PanelCachePriority priority = cacheQueue.Dequeue().Value;
        if (priority.PanelViewObject == null)
        {
          priority.PanelViewObject = LoadPanel(priority.PanelName) as V;
        }
        AddAccessiblePanelsToCache(priority.PanelViewObject, priority.Level + 1);
      }

      private void ClearCacheQueue()
      {
        cacheQueue.Clear();
        cacheQueueContents.Clear();
      }

      /// <summary>
      /// Loads the root at level 0 and drains the preload queue in one pass up to the current
      /// depth; only then is the root reported. Ending in INACTIVE lets the next idle check decide
      /// on deletion or further preloading.
      /// </summary>
      private void LoadBulkPanels()
      {
        Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
        PanelCachePriority priority = parent.hashTable[currentPanel];
        priority.SetPriority(sequence, 0);

        lock (priority)
        {
          if (priority.PanelViewObject == null)
          {
            priority.PanelViewObject = LoadPanel(currentPanel) as V;
            cacheQueueContents.Add(currentPanel);
          }
        }
        AddAccessiblePanelsToCache(priority.PanelViewObject, 1);
        bool status = ServiceCacheQueue();
        while (status)
        {
          status = ServiceCacheQueue();
        }
        state = ThreadState.INACTIVE;
        parent.NotifyCurrentPanelLoaded(priority.PanelViewObject, sequence);
        
        Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
      }

      /// <summary>
      /// Returns the row one step less severe than the current one; for the first row, MEMORY_OK,
      /// it returns the current level.
      /// </summary>
      private FuzzyMemoryLevel GetPreviousFuzzyMemoryLevel()
      {
        for (int i = 1; i < levels.Length; i++)
        {
          FuzzyMemoryLevel level = levels[i];
          if (this.CurrentFuzzyLevel.State == level.State)
          {
            return levels[i - 1];
          }
        }
        return CurrentFuzzyLevel;
      }

      /// <summary>
      /// Usage is used heap over maximum heap, as reported by the Java runtime. The current level
      /// is kept while its truth is above 0: at 0.44, a thread already at MEMORY_OK stays there
      /// (truth 0.2) even though MEMORY_WARNING_0 scores 0.8. Otherwise the highest truth wins,
      /// with ties going to the earlier row. Returns whether a level was reselected.
      /// </summary>
      public bool UpdateCurrentMemoryLevel(bool memoryWarning = false)
      {
        if (rt == null)
          rt = Java.Lang.Runtime.GetRuntime();

        long used = rt.TotalMemory() - rt.FreeMemory();
        long max = rt.MaxMemory();
        double memoryUsage = ((double)used) / max;

        if (CurrentFuzzyLevel != null && CurrentFuzzyLevel.Truth(memoryUsage) > 0)
          return false;

        FuzzyMemoryLevel selectedLevel = levels[0];
        double selectedTruth = selectedLevel.Truth(memoryUsage);
        for (int i = 1; i < levels.Length; i++)
        {
          double truth = levels[i].Truth(memoryUsage);
          if (truth > selectedTruth)
          {
            selectedLevel = levels[i];
            selectedTruth = truth;
          }
        }
        CurrentFuzzyLevel = selectedLevel;
        return true;
      }

      /// <summary>
      /// The slot lock is released during the load, so GetCachedPanel and FlushPanel are not
      /// blocked by a slow view build. After reporting, it builds the preload queue, which also
      /// picks the next state.
      /// </summary>
      private void LoadCurrentPanel()
      {
        PanelCachePriority priority = parent.hashTable[currentPanel];
        bool toLoad;
        lock (priority)
        {
          priority.SetPriority(sequence, 0);
          toLoad = priority.PanelViewObject == null;
        }
        if (toLoad)
        {
          PanelView pv = LoadPanel(currentPanel);
          lock (priority)
          {
            priority.PanelViewObject = pv as V;
          }
        }
        parent.NotifyCurrentPanelLoaded(priority.PanelViewObject, sequence);
        Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
        BuildCacheQueue();
      }

      /// <summary>
      /// Returns null when the project yields no data for the name.
      /// </summary>
      private PanelView LoadPanel(string panelName)
      {
        CoreStruct cs = Global.Project.LoadPanel(panelName);
        if (cs == null)
          return null;
        return ViewFactory.CreateViewForPanel(cs);
      }

      private void AddAccessiblePanelsToCache(V v, int level)
      {
        PanelView pv = v as PanelView;
        AddAccessiblePanelsToCache(pv, level);
      }

      /// <summary>
      /// Links beyond the current navigation depth are not followed; at MEMORY_CRITICAL the depth
      /// is 0, so no links are followed at all.
      /// </summary>
      private void AddAccessiblePanelsToCache(PanelView pv, int level)
      {
        if (level > CurrentFuzzyLevel.NavigationDepth || pv == null)
          return;
        foreach (string accessiblePanel in pv.AccessiblePanels)
        {
          AddPanelToCacheQueue(accessiblePanel, level);
        }
      }
      /// <summary>
      /// Stopping is a queued request and the thread is not joined; nulling the field makes repeat
      /// calls do nothing.
      /// </summary>
      public void Dispose()
      {
        if (thread != null)
        {
          StopCacheThread();
          thread = null;
        }
      }
    } // CacheThread
  } // PanelCacheManager
}
