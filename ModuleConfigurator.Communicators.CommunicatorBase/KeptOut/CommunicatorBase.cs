/*
 * Base class for device communicators that read and write lists of registers through one
 * background queue thread. BeginRead and BeginWrite split the registers into groups no larger than
 * MaxReadWriteByteLength and turn each group into a request through subclass hooks. They then
 * enqueue a task with a callback object and signal the wait handle. HandleQueue sends each
 * operation through ExecuteRequestWithRepeat, copies results into the registers, and reports
 * progress and final state on the callback. BeginConnect connects on its own thread, and once
 * IsConnected turns true a timer runs DoTestConnection periodically and disconnects on any
 * failure. Read and Write wrap the Begin methods and wait for a final state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using NLog;
using ModuleConfigurator.Communicators.CommunicatorBase.Properties;
using ModuleConfigurator.Interfaces.Communicators;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Splitter;

namespace ModuleConfigurator.Communicators.CommunicatorBase
{
  public abstract class CommunicatorBase : ICommunicator, IDisposable
  {
    /// <summary>
    /// Wait limit for Read and Write. When it passes they return, even though the task may still be
    /// queued or running.
    /// </summary>
    private const int ReadWriteTimeoutSec = 15;

    /// <summary>
    /// Held by the connection thread for the whole connect attempt. BeginRead and BeginWrite take
    /// it only around their not-connected log, so that log waits until a running attempt ends.
    /// </summary>
    private readonly object connectionLocker = new object();
    /// <summary>
    /// Holds the most recently started connection thread, which Disconnect aborts if it is still
    /// alive.
    /// </summary>
    private Thread connectingThread;

    /// <summary>
    /// AutoReset: each Set releases one WaitOne and then resets. A Set made while the queue thread
    /// is busy stays signalled, so its next WaitOne returns at once.
    /// </summary>
    private readonly EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
    /// <summary>
    /// Makes ExecuteRequestWithRepeat run one call at a time, because currentRequestNum is a single
    /// shared counter.
    /// </summary>
    private readonly object executeRequestLocker = new object();
    private readonly Logger logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Ordered through CommunicatorQueueTask.CompareTo on Priority. The Begin methods fill it;
    /// HandleQueue and Disconnect drain it.
    /// </summary>
    private readonly SynchPriorityQueue<CommunicatorQueueTask> synchPriorityTaskQueue = new SynchPriorityQueue<CommunicatorQueueTask>();
    /// <summary>
    /// Serialises Read callers only; Write takes no lock.
    /// </summary>
    private readonly object syncReadWriteLocker = new object();
    /// <summary>
    /// Keeps timer callbacks from overlapping when a test takes longer than the period.
    /// </summary>
    private readonly object testConnectionLocker = new object();
    private readonly Timer testConnectionTimer;

    /// <summary>
    /// Counts attempts for the request in progress. ExecuteRequestWithRepeat resets it and
    /// HandleRepeatRequest increments it.
    /// </summary>
    private int currentRequestNum;
    private bool isConnected;
    /// <summary>
    /// Volatile because Dispose clears it on another thread while the HandleQueue loop reads it.
    /// </summary>
    private volatile bool isHandleQueue = true;
    private string stateMessage;

    #region Constructors

    [Localizable(true)]
    protected CommunicatorBase()
    {
      // The timer is created stopped. The IsConnected setter starts it with due time 0 and
      // TestConnectionPeriodMs, and stops it again.
      testConnectionTimer = new Timer(o =>
          {
            lock (testConnectionLocker)
            {
              // A callback that was already scheduled when the timer was stopped exits here
              // without testing.
              if (TimerIsEnable == false)
              {
                return;
              }

              try
              {
                if (!IsConnected)
                {
                  // Throwing sends the not-connected case down the same catch path as a failed
                  // test.
                  throw new InvalidOperationException(Resources.ConnectedExceptionMessage);
                }

                DoTestConnection();
              }
              catch (Exception exception)
              {
                // Stopped here explicitly because, if IsConnected is already false, Disconnect's
                // setter call sees no change and leaves the timer untouched.
                TimerIsEnable = false;
                testConnectionTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                logger.Error(exception);
                Disconnect();
              }
            }
          }, null, Timeout.Infinite, Timeout.Infinite);


      // Background thread, so it does not keep the process alive. It runs until Dispose clears
      // isHandleQueue.
      var queueThread = new Thread(HandleQueue) { IsBackground = true };
      queueThread.Start();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Setting this to false from outside makes timer callbacks return without testing, although
    /// the timer keeps firing.
    /// </summary>
    public bool TimerIsEnable { get; set; }
    
    /// <summary>
    /// Counts all attempts, including the first, so the default of 5 means at most five sends per
    /// request.
    /// </summary>
    protected virtual int MaxCountRepeatRequest
    {
      get { return 5; }
    }

    /// <summary>
    /// Passed to the splitter as the largest group size in bytes.
    /// </summary>
    public abstract int MaxReadWriteByteLength { get; set; }
    /// <summary>
    /// Period between connection tests while connected.
    /// </summary>
    protected virtual int TestConnectionPeriodMs => 2000;

    #endregion

    #region Methods

    #region Interface implementation

    /// <summary>
    /// Blocks until the read ends in Completed, Error or Cancelled, or until 15 seconds pass. The
    /// timeout returns silently, with no error raised.
    /// </summary>
    public void Read(IEnumerable<IRegister> registers)
    {
      lock (syncReadWriteLocker)
      {
        var isCompleted = false;
        // The callback fires on every property change of the feedback; only the three final states
        // end the wait. When not connected, BeginRead sets Error before returning, so the loop
        // exits at once.
        BeginRead(registers, ECommunicatorRequestPriority.Immediately,
                                feedBack =>
                                {
                                  if (feedBack.State == ECommunicatorRequestState.Completed || feedBack.State == ECommunicatorRequestState.Error
                                      || feedBack.State == ECommunicatorRequestState.Cancelled)
                                  {
                                    isCompleted = true;
                                  }
                                });

        var stopWatch = Stopwatch.StartNew();
        // Polls the flag that the queue thread sets through the callback.
        while (!isCompleted)
        {
          if (stopWatch.Elapsed > TimeSpan.FromSeconds(ReadWriteTimeoutSec))
          {
            return;
          }
        }
      }
    }

    /// <summary>
    /// Same wait as Read but at High priority and without a lock, so concurrent Write callers each
    /// wait on their own task.
    /// </summary>
    public void Write(IEnumerable<IRegister> registers, bool isCommand = false)
    {
      var isCompleted = false;
      BeginWrite(registers, ECommunicatorRequestPriority.High, isCommand, feedBack =>
                                                                          {
                                                                            if (feedBack.State == ECommunicatorRequestState.Completed || feedBack.State == ECommunicatorRequestState.Error
                                                                                || feedBack.State == ECommunicatorRequestState.Cancelled)
                                                                            {
                                                                              isCompleted = true;
                                                                            }
                                                                          });

      var stopWatch = Stopwatch.StartNew();
      while (!isCompleted)
      {
        if (stopWatch.Elapsed > TimeSpan.FromSeconds(ReadWriteTimeoutSec))
        {
          return;
        }
      }
    }

    public event EventHandler<CommunicatorConnectionChangedEventArgs> ConnectionChanged;
    public event EventHandler<CommunicatorStateChangedEventArgs> StateMessageChanged;
    public event EventHandler<CommunicatorErrorEventArgs> ErrorEvent;
    public event EventHandler<CommunicationStateEventArgs> CommunicationStateEvent;

    [Localizable(true)]
    public void BeginConnect(Action connectionFinishedCallback)
    {
      // When already connected, the callback runs synchronously on the caller's thread; otherwise
      // it runs on the connection thread.
      if (IsConnected)
      {
        connectionFinishedCallback();
        return;
      }

      // Each call starts a new thread and overwrites connectingThread. Concurrent attempts are
      // serialised by connectionLocker.
      connectingThread = new Thread(() =>
                                             {
                                               lock (connectionLocker)
                                               {
                                                 try
                                                 {
                                                   try
                                                   {
                                                     DoConnection();
                                                     // Setting IsConnected starts the test timer and
                                                     // raises ConnectionChanged before StateMessage
                                                     // changes.
                                                     IsConnected = true;
                                                     StateMessage = Resources.BeginConnectMessage;
                                                   }
                                                   catch (Exception exception)
                                                   {
                                                     // On failure, DoDisconnection releases any partial
                                                     // connection and IsConnected stays false; ErrorEvent
                                                     // carries the exception message.
                                                     DoDisconnection();
                                                     logger.Error(exception);
                                                     OnErrorEvent(Resources.ConnectionError + ". " + exception.Message);
                                                   }
                                                 }
                                                 finally
                                                 {
                                                   // The callback runs after both success and failure.
                                                   // Anything it throws is swallowed so it cannot
                                                   // escape the thread.
                                                   try
                                                   {
                                                     connectionFinishedCallback();
                                                   }
                                                   catch
                                                   {
                                                     // ignored
                                                   }
                                                 }
                                               }
                                             })
      {
        IsBackground = true,
        Name = "Connection thread"
      };
      connectingThread.Start();
    }

    [Localizable(true)]
    public void Disconnect()
    {
      // Clearing this first stops the timer, raises ConnectionChanged, and makes HandleQueue
      // cancel a running task before its next operation.
      IsConnected = false;
      // Queued tasks are dropped as Cancelled, so their callbacks see a final state.
      CommunicatorQueueTask droppedTask;
      // Each Cancelled assignment reaches that task's callback, so a Read or Write waiting on it
      // stops.
      while ((droppedTask = synchPriorityTaskQueue.Dequeue()) != null)
        droppedTask.StateInfo.State = ECommunicatorRequestState.Cancelled;
      if (connectingThread != null && connectingThread.IsAlive)
      {
        try
        {
          // Exceptions from Abort are ignored so that disconnection continues.
          connectingThread.Abort();
        }
        catch
        {
          // ignored
        }
      }
      try
      {
        // StateMessage is set in finally, so it changes even if DoDisconnection throws; the
        // exception still reaches the caller.
        DoDisconnection();
      }
      finally
      {
        StateMessage = Resources.InterruptedConnection;
      }
    }

    protected abstract void DoConnection();
    protected abstract void DoDisconnection();
    protected abstract void DoTestConnection();
    /// <summary>
    /// Fills requestResult from the raw reply. A fresh ParseResult starts as IsSuccess, the enum's
    /// first value, so a parser that sets no state counts as success.
    /// </summary>
    protected abstract void ParseResponseData(byte[] response, byte[] request, ParseResult requestResult);
    /// <summary>
    /// Returns the raw reply. HandleRepeatRequest catches anything thrown here and counts it as a
    /// failed attempt.
    /// </summary>
    protected abstract byte[] ExecuteSimpleRequest(ICommunicatorRequest request);

    protected ParseResult ExecuteRequestWithRepeat(ICommunicatorRequest request)
    {
      if (request == null) throw new ArgumentNullException(nameof(request));

      // Also covers subclasses that call this method themselves while the queue thread is sending.
      lock (executeRequestLocker)
      {
        // Resets the counter so every request gets the full MaxCountRepeatRequest attempts.
        currentRequestNum = 0;
        ParseResult feedBack = new ParseResult();
        HandleRepeatRequest(request, feedBack);
        feedBack.IsTestRequest = request.IsTestRequest;
        // Raised once per request, carrying the data of the last attempt only.
        LogCommunicationStatus(feedBack);
        // Success is logged at Debug and a final failure at Error.
        switch (feedBack.State)
        {
          case ParseResult.EParseResultState.IsSuccess:
            logger.Debug(feedBack.ToString());
            break;
          case ParseResult.EParseResultState.IsErrorAndRequiredRepeat:
            logger.Error(feedBack.ToString());
            break;
        }
        return feedBack;
      }
    }

    [Localizable(true)]
    public CommunicatorRequestCallback BeginRead(IEnumerable<IRegister> registers, ECommunicatorRequestPriority priority, Action<CommunicatorRequestCallback> readCallbackAction = null)
    {
      // The same object becomes the task's StateInfo, so the queue thread's updates reach the
      // caller through it.
      CommunicatorRequestCallback feedBack = new CommunicatorRequestCallback(ECommunicatorRequestType.Read);

      if (readCallbackAction != null)
      {
        // Subscribed before any state is set, so even the immediate Error below reaches the
        // callback.
        feedBack.PropertyChanged += (s, e) => readCallbackAction(feedBack);
      }

      // When not connected, the request fails synchronously with Error and nothing is enqueued.
      if (!IsConnected)
      {
        feedBack.ErrorMessage = Resources.BeginReadError;
        lock (connectionLocker)
        {
          logger.Error(Resources.BeginReadError);
        }
        feedBack.State = ECommunicatorRequestState.Error;
        return feedBack;
      }

      // Splitting runs on the caller's thread, so splitter exceptions surface to the caller.
      var operations = CreateOperations(registers, ECommunicatorRequestType.Read);

      synchPriorityTaskQueue.Enqueue(new CommunicatorQueueTask(operations, feedBack, priority));
      eventWaitHandle.Set();

      return feedBack;
    }

    private IEnumerable<CommunicatorQueueTaskOperationData> CreateOperations(IEnumerable<IRegister> registers, ECommunicatorRequestType requestType)
    {
      List<CommunicatorQueueTaskOperationData> operations = new List<CommunicatorQueueTaskOperationData>();

      List<IRegister> registerList = registers.ToList();

      // VirtualRO registers still go to the splitter and take part in transfers, but they get no
      // tracker, so nothing is ever copied into them.
      var allRequiredRegsiters = registerList.FindAll(x => x.AccessMode != ERegisterAccessMode.VirtualRO);

      List<RegistersGroup> registerGroups;
      List<RegisterInfo> forSplit =
          registerList.Select(
              register =>
              new RegisterInfo(register.Address, register.Size, register.Content)).ToList();

      switch (requestType)
      {
        case ECommunicatorRequestType.Read:
          registerGroups = RegistersSplitter.SplitRegisters(forSplit, MaxReadWriteByteLength, false);
          break;
        case ECommunicatorRequestType.Write:
          registerGroups = RegistersSplitter.SplitRegisters(forSplit, MaxReadWriteByteLength, false);
          break;
        case ECommunicatorRequestType.Command:
          registerGroups = RegistersSplitter.SplitRegisters(forSplit, MaxReadWriteByteLength, false);
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(requestType), requestType, null);
      }

      // One tracker per register across all groups. A register split into three parts appears in
      // three groups with the same tracker, whose ActionsAmount is 3.
      var uniqueCompletedActionsInfos = new List<RegisterCompletedActionsInfo>();
      foreach (var registerGroup in registerGroups)
      {
        var completedActionInfos = new List<RegisterCompletedActionsInfo>();
        foreach (var registerInfo in registerGroup.RegisterInfos)
        {
          // Matches on both address and size. Every register object that matches gets its own
          // tracker.
          var registersForSearch = allRequiredRegsiters.FindAll(x => x.Address == registerInfo.Address && x.Size == registerInfo.Size);
          foreach (var register in registersForSearch)
          {
            var localCompletedActionsInfo = uniqueCompletedActionsInfos.Find(x => x.Register == register);

            if (localCompletedActionsInfo == null)
            {
              RegisterCompletedActionsInfo newCompletedActionInfo = new RegisterCompletedActionsInfo(register, registerInfo.AmountSplitParts);
              completedActionInfos.Add(newCompletedActionInfo);
              uniqueCompletedActionsInfos.Add(newCompletedActionInfo);
            }
            else
            {
              // Stops the same tracker from being added twice to one group, so PerformAction runs
              // once per group per register.
              if (!completedActionInfos.Contains(localCompletedActionsInfo))
              {
                completedActionInfos.Add(localCompletedActionsInfo);
              }
            }
          }
        }

        ICommunicatorRequest request;
        switch (requestType)
        {
          case ECommunicatorRequestType.Read:
            request = GetReadRequest(registerGroup.Address, registerGroup.Size);
            break;
          case ECommunicatorRequestType.Write:
            request = GetWriteRequest(registerGroup.Address, registerGroup.Content, false);
            break;
          case ECommunicatorRequestType.Command:
            request = GetWriteRequest(registerGroup.Address, registerGroup.Content, true);
            break;
          default:
            throw new ArgumentOutOfRangeException(nameof(requestType), requestType, null);
        }

        // The group start address is later passed to CopyToContent to position the read bytes
        // within the register.
        operations.Add(new CommunicatorQueueTaskOperationData(request, completedActionInfos, registerGroup.Address));
      }

      return operations;
    }

    protected abstract ICommunicatorRequest GetReadRequest(int address, int size);
    protected abstract ICommunicatorRequest GetWriteRequest(int address, byte[] writeData, bool isCommand);

    [Localizable(true)]
    public CommunicatorRequestCallback BeginWrite(IEnumerable<IRegister> registers, ECommunicatorRequestPriority priority, bool isCommand = false, Action<CommunicatorRequestCallback> writeStateChanged = null)
    {
      // A command uses the same write requests, except that GetWriteRequest receives isCommand
      // true; the rest matches BeginRead.
      ECommunicatorRequestType requestType =
          isCommand ? ECommunicatorRequestType.Command : ECommunicatorRequestType.Write;

      CommunicatorRequestCallback feedBack = new CommunicatorRequestCallback(requestType);

      if (writeStateChanged != null)
      {
        feedBack.PropertyChanged += (s, e) => writeStateChanged(feedBack);
      }

      if (!IsConnected)
      {
        feedBack.ErrorMessage = Resources.BeginWriteError;
        lock (connectionLocker)
        {
          logger.Error(Resources.BeginWriteError);
        }
        feedBack.State = ECommunicatorRequestState.Error;
        return feedBack;
      }

      var operations = CreateOperations(registers, requestType);

      synchPriorityTaskQueue.Enqueue(new CommunicatorQueueTask(operations, feedBack, priority));
      eventWaitHandle.Set();

      return feedBack;
    }

    #endregion

    #region Event's invokes
    /// <summary>
    /// Reports the request bytes, the reply bytes and the success of the final attempt.
    /// </summary>
    protected void OnCommunicationStateEvent(ParseResult parseResult)
    {
       CommunicationStateEvent?.Invoke(this,
                                 new CommunicationStateEventArgs(parseResult.RequestData,
                                                                 parseResult.ResponseData,
                                                                 parseResult.IsSuccess,
                                                                 parseResult.IsTestRequest));
    }

    protected void OnConnectionChanged(bool isConnect)
    {
      ConnectionChanged?.Invoke(this, new CommunicatorConnectionChangedEventArgs(isConnect));
    }

    protected void OnStateMessageChanged(string stateMessage)
    {
      StateMessageChanged?.Invoke(this, new CommunicatorStateChangedEventArgs(stateMessage));
    }

    protected void OnErrorEvent(string errorMessage)
    {
      ErrorEvent?.Invoke(this, new CommunicatorErrorEventArgs(errorMessage));
    }

    /// <summary>
    /// Only raises CommunicationStateEvent; it writes nothing to the logger.
    /// </summary>
    private void LogCommunicationStatus(ParseResult requestResult)
    {
      OnCommunicationStateEvent(requestResult);
    }
    #endregion

    private void HandleQueue()
    {
      // Each pass drains the queue and then blocks. Dispose clears the flag and sets the handle,
      // so the thread exits after its current pass.
      while (isHandleQueue)
      {
        try
        {
          while (synchPriorityTaskQueue.Count > 0)
          {
            CommunicatorQueueTask task = synchPriorityTaskQueue.Dequeue();

            int operationsCompletedCount = 0;
            // Counting enumerates Operations, which CreateOperations builds as a list.
            var operationsCount = task.Operations.Count();

            bool isError = false;
            var errorMessageBuilder = new StringBuilder();
            foreach (var operation in task.Operations)
            {
              // Checked before each operation. Cancellation or disconnection skips the remaining
              // operations, while those already done keep their effects on the registers.
              if (task.StateInfo.IsCancellationRequest || !IsConnected)
              {
                task.StateInfo.State = ECommunicatorRequestState.Cancelled;
                break;
              }

              var feedback = ExecuteRequestWithRepeat(operation.Request);
              if (feedback.IsSuccess)
              {
                // Only successful groups count, so a register with a failed part never reaches
                // IsAllActionsCompleted and never gets its final copy.
                foreach (RegisterCompletedActionsInfo completedActionInfo in operation.RegisterCompletedActionsInfos)
                {
                  completedActionInfo.PerformAction();

                  // Non-null ReadData marks a read reply. Partial parts are copied with false as
                  // the last argument.
                  if (feedback.ReadData != null)
                  {    
                    // Если действия данного регистра завершены, то можно выполнять COPY.
                    // Например - если в один регистры состоит из 3-х групп, то после выполнения второй группы, копировать данные не стоит, т.к. 
                    // не акутально, заменятся позже после выполнения 3 группы.
                    bool isAllActionsCompleted = completedActionInfo.IsAllActionsCompleted;

                    completedActionInfo.Register.CopyToContent(operation.DataAddress, feedback.ReadData, isAllActionsCompleted);
                  }
                  else
                  {
                    // Write and command tasks carry no read bytes, so no per-group copy happens;
                    // only the register's last successful part triggers the call.
                    if (completedActionInfo.IsAllActionsCompleted)
                    {
                      // Если не READ, то копируем весь регистр.
                      completedActionInfo.Register.CopyToContent(completedActionInfo.Register.Address, completedActionInfo.Register.Content, true);
                    }
                  }
                }
              }
              else
              {
                // Adds the result text (message plus hex request and reply) to the task's combined
                // error. Later operations still run.
                errorMessageBuilder.Append(feedback);
                errorMessageBuilder.AppendLine();
                isError = true;
              }

              // Removes duplicate registers for this operation's report.
              var registers = new List<IRegister>();
              var operationRegisters = operation.RegisterCompletedActionsInfos.Select(x => x.Register);
              foreach (var register in operationRegisters)
              {
                if (!registers.Contains(register))
                {
                  registers.Add(register);
                }
              }

              // Empty when the group held only VirtualRO registers; no report is made then.
              if (registers.Count > 0)
              {
                var registersOperationInfo = new RegistersOperationInfo()
                                             {
                                               Registers = registers,
                                               IsSuccess = feedback.IsSuccess,
                                               Message = feedback.ErrorMessage
                                             };

                task.StateInfo.CurrentFinishedRegistersOperationsInfo = registersOperationInfo;
              }

              // Progress is rounded up after each operation. With four operations it reports 25,
              // 50, 75 and 100; with three, the first two report 34 and 67.
              task.StateInfo.PercentageProgress =
                  (int)Math.Ceiling(100.0 / operationsCount * ++operationsCompletedCount);
            }

            // A task cut short by a cancel or a disconnect stays Cancelled; a cancel asked for after
            // the last operation still wins over Error or Completed.
            if (task.StateInfo.State == ECommunicatorRequestState.Cancelled)
              continue;
            if (task.StateInfo.IsCancellationRequest)
            {
              task.StateInfo.State = ECommunicatorRequestState.Cancelled;
              continue;
            }

            // An error in any operation makes the whole task Error, even though successful groups
            // were already copied into their registers.
            if (isError)
            {
              // ErrorMessage is set before State, so a callback reacting to the final state
              // already sees the message.
              task.StateInfo.ErrorMessage = errorMessageBuilder.ToString();
              task.StateInfo.State = ECommunicatorRequestState.Error;
              continue;
            }

            task.StateInfo.State = ECommunicatorRequestState.Completed;
          }
        }
        catch (Exception exception)
        {
          logger.Error(exception);
        }

        // Blocks until the next Begin call or Dispose sets the handle.
        eventWaitHandle.WaitOne();
      }
    }

    /// <summary>
    /// The same ParseResult is reused across attempts, and each attempt overwrites its fields.
    /// </summary>
    private void HandleRepeatRequest(ICommunicatorRequest request, ParseResult feedBack)
    {
      while (true)
      {
        byte[] responseData = null;
        try
        {
          // If this throws, responseData stays null, so ResponseData is null for that attempt.
          responseData = ExecuteSimpleRequest(request);
          ParseResponseData(responseData, request.Data, feedBack);
        }
        catch (Exception exception)
        {
          // A transport that throws, e.g. on a lost port, fails the attempt as a bad reply does,
          // so the task still gets its final state.
          feedBack.ErrorMessage = exception.Message;
          feedBack.State = ParseResult.EParseResultState.IsErrorAndRequiredRepeat;
        }
        feedBack.RequestData = request.Data;
        feedBack.ResponseData = responseData;
        // Counts sends, not retries. With the default of 5 the loop returns after the fifth
        // failure, with State still IsErrorAndRequiredRepeat.
        currentRequestNum++;

        // The enum has only two values, so any other state here means success.
        if (feedBack.State != ParseResult.EParseResultState.IsErrorAndRequiredRepeat)
        {
          return;
        }

        if (currentRequestNum >= MaxCountRepeatRequest)
        {
          return;
        }
      }
    }



    #endregion

    #region Accessors
    public string StateMessage
    {
      get { return stateMessage; }
      // Raises StateMessageChanged on every set, even when the value is unchanged.
      protected set
      {
        stateMessage = value;
        OnStateMessageChanged(stateMessage);
      }
    }

    public bool IsConnected
    {
      get { return isConnected; }
      private set
      {
        var lastValue = isConnected;
        isConnected = value;

        // When the value is unchanged, neither the timer nor the event is touched, so repeated
        // Disconnect calls raise ConnectionChanged only once.
        if (lastValue == isConnected)
          return;

        if (isConnected)
        {
          TimerIsEnable = true;
          // Due time 0 runs the first test immediately after connecting.
          testConnectionTimer.Change(0, TestConnectionPeriodMs);
        }
        else
        {
          TimerIsEnable = false;
          testConnectionTimer.Change(Timeout.Infinite, Timeout.Infinite);

        }


        OnConnectionChanged(isConnected);
      }
    }

    #endregion

    public void Dispose()
    {
      // Disconnecting first marks queued tasks Cancelled. Clearing the flag and setting the handle
      // then wakes the queue thread so it can exit.
      if (IsConnected)
      {
        Disconnect();
      }
      isHandleQueue = false;
      eventWaitHandle.Set();
    }

    public abstract string Name { get; }
  }
}
