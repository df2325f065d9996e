/*
 * Runs register reads and writes against a device through one background queue thread. BeginRead
 * and BeginWrite split the registers into request packets with CreateOperations, enqueue a task
 * and signal an auto-reset event. HandleQueue drains the queue, sends each packet with retries
 * through the derived transport methods, copies replies into the registers and updates the task's
 * callback object. Read and Write wrap these calls and spin until a final state or a 15 second
 * limit. The IsConnected setter starts and stops a probe timer that disconnects on the first
 * failed check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using ModuleConfigurator.Communicators.CommunicatorBase.Properties;
using ModuleConfigurator.Interfaces.Communicators;
using ModuleConfigurator.Interfaces.Configurations;
using ModuleConfigurator.Splitter;
using NLog;

namespace ModuleConfigurator.Communicators.CommunicatorBase
{
    public abstract class CommunicatorBase : ICommunicator, IDisposable
    {
        public static int AddressMultiplicator = 2;
        /// <summary>
        /// Held by the connecting thread for the whole connect attempt. BeginRead and BeginWrite
        /// take it only around their not-connected log call, so that call waits while an attempt is
        /// running.
        /// </summary>
        private readonly object connectionLocker = new object();
        /// <summary>
        /// Auto-reset: a Set made while the queue thread is draining leaves the event signalled, so
        /// its next WaitOne returns at once and the queue is checked again. Several such Sets
        /// collapse into one.
        /// </summary>
        private readonly EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Serializes ExecuteRequestWithRepeat so the shared attempt counter belongs to one request
        /// at a time.
        /// </summary>
        private readonly object executeRequestLocker = new object();
        private readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly SynchPriorityQueue<CommunicatorQueueTask> synchPriorityTaskQueue = new SynchPriorityQueue<CommunicatorQueueTask>();
        /// <summary>
        /// Taken only by Read, so only one Read waits at a time.
        /// </summary>
        private readonly object syncReadWriteLocker = new object();
        private readonly object testConnectionLocker = new object();
        /// <summary>
        /// Created stopped; only the IsConnected setter starts and stops it.
        /// </summary>
        private readonly Timer testConnectionTimer;
        private Thread connectingThread;
        /// <summary>
        /// Attempt counter for the request in progress. ExecuteRequestWithRepeat resets it and
        /// HandleRepeatRequest advances it.
        /// </summary>
        private int currentRequestNum;
        /// <summary>
        /// Cleared by Dispose on another thread; volatile so the queue loop sees the change once it
        /// is woken.
        /// </summary>
        private volatile bool isHandleQueue = true;
        private bool isConnected;
        private string stateMessage;

        [Localizable(true)]
        protected CommunicatorBase()
        {
            // Runs on a thread-pool thread each period. testConnectionLocker keeps probes from
            // overlapping when one outlasts the period. The TimerIsEnable check drops callbacks
            // that still fire after the timer was stopped.
            testConnectionTimer = new Timer(_ =>
                                            {
                                                // Проверка подключения
                                                lock (testConnectionLocker)
                                                {
                                                    if (TimerIsEnable == false)
                                                        return;

                                                    try
                                                    {
                                                        // A probe while disconnected is handled like a
                                                        // failed probe, through the catch below.
                                                        if (IsConnected == false)
                                                            throw new InvalidOperationException(
                                                                Resources.ConnectedExceptionMessage);
                                                        DoTestConnection();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Disabling before Disconnect makes callbacks
                                                        // waiting on the lock return at once instead of
                                                        // probing again.
                                                        TimerIsEnable = false;
                                                        testConnectionTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                                                        logger.Error(ex);
                                                        Disconnect();
                                                    }
                                                }
                                            }, null, Timeout.Infinite, Timeout.Infinite);


            // The queue thread lives until Dispose. As a background thread it does not keep the
            // process alive.
            new Thread(HandleQueue) {IsBackground = true}.Start();
        }

        public bool TimerIsEnable { get; set; }

        /// <summary>
        /// Upper bound on attempts per request in HandleRepeatRequest. The do-while always makes at
        /// least one attempt, even if an override returns zero.
        /// </summary>
        protected virtual int MaxCountRepeatRequest
        {
            get { return 5; }
        }

        /// <summary>
        /// After this many seconds Read and Write return even if the task has not finished; the
        /// queued task itself keeps running.
        /// </summary>
        private const double ReadWriteTimeoutSec = 15;

        /// <summary>
        /// Blocking read: queues the registers at High priority and busy-waits until the callback
        /// reports success, error or cancel, or until ReadWriteTimeoutSec passes. Results reach the
        /// caller through the registers' CopyToContent, not through a return value.
        /// </summary>
        public void Read(IEnumerable<IRegister> registers)
        {
            lock (syncReadWriteLocker)
            {
                var isCompleted = false;
                BeginRead(registers, ECommunicatorRequestPriority.High,
                    feedBack =>
                    {
                        // Notifications in any other state are ignored; only the three final
                        // states end the wait.
                        if (feedBack.State != ECommunicatorRequestState.CompletedWithSuccess 
                            && feedBack.State != ECommunicatorRequestState.CompleteWithError
                            && feedBack.State != ECommunicatorRequestState.Canceled)
                            return;
                        isCompleted = true;
                    });

                var sw = Stopwatch.StartNew();
                // Spins on the calling thread without sleeping, checking the flag set by the
                // callback.
                while (!isCompleted && sw.Elapsed <= TimeSpan.FromSeconds(ReadWriteTimeoutSec))
                {
                }
            }
        }

        /// <summary>
        /// Same blocking pattern as Read, but at Low priority and without the Read lock, so several
        /// threads can wait on writes at once.
        /// </summary>
        public void Write(IEnumerable<IRegister> registers, bool isCommand = false)
        {
            var isCompleted = false;
            BeginWrite(registers, ECommunicatorRequestPriority.Low, isCommand,
                feedBack =>
                    {
                        if (feedBack.State != ECommunicatorRequestState.CompletedWithSuccess &&  feedBack.State != ECommunicatorRequestState.CompleteWithError
                            && feedBack.State != ECommunicatorRequestState.Canceled)
                            return;
                        isCompleted = true;
                    });
            var sw = Stopwatch.StartNew();
            while (!isCompleted && sw.Elapsed <= TimeSpan.FromSeconds(ReadWriteTimeoutSec))
            {
            }
        }

        public event EventHandler<CommunicatorConnectionChangedEventArgs> ConnectionChanged;
        public event EventHandler<CommunicatorStateChangedEventArgs> StateMessageChanged;
        public event EventHandler<CommunicatorErrorEventArgs> ErrorEvent;
        public event EventHandler<CommunicationStateEventArgs> CommunicationStateEvent;

        /// <summary>
        /// Sends one request with retries and returns the result of the last attempt.
        /// CommunicationStateEvent is raised once per call, not once per attempt. Inside the queue
        /// this runs on the queue thread, so it waits for any other caller holding the lock.
        /// </summary>
        protected ParseResult ExecuteRequestWithRepeat(ICommunicatorRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            lock (executeRequestLocker)
            {
                // Reset under the lock so every request starts counting attempts from zero.
                currentRequestNum = 0;
                var feedback = new ParseResult();

                HandleRepeatRequest(request, feedback);

                // Copied after the attempts so the event and log show whether this was a
                // connection probe.
                feedback.IsTestRequest = request.IsTestRequest;
                LogCommunicationStatus(feedback);

                // Successes are logged at Debug; failures are logged at Error only after all
                // retries are used up.
                switch (feedback.State)
                {
                    case ParseResult.EParseResultState.IsSuccess:
                        logger.Debug(feedback.ToString());
                        break;
                    case ParseResult.EParseResultState.IsErrorAndRequiredRepeat:
                        logger.Error(feedback.ToString());
                        break;
                }

                return feedback;
            }
        }

        private void LogCommunicationStatus(ParseResult requestResult)
        {
            OnCommunicationStateEvent(requestResult);
        }

        /// <summary>
        /// Body of the queue thread: drains every queued task and runs its packets in order, then
        /// sleeps on the event until BeginRead, BeginWrite or Dispose signals it. An exception
        /// escaping a task is logged and the loop goes on to the wait, leaving that task's state as
        /// it was.
        /// </summary>
        private void HandleQueue()
        {
            while (isHandleQueue)
            {
                try
                {
                    // Count is rechecked after each task, so tasks queued while one runs are
                    // picked up before the thread waits.
                    while (synchPriorityTaskQueue.Count > 0)
                    {
                        var currentTask = synchPriorityTaskQueue.Dequeue();

                        var currentExecutedRequestNum = 0;
                        // Operations is enumerated here to count and below to run;
                        // CreateOperations returns a list, so both passes see the same packets.
                        // With zero packets nothing runs and the task ends as CompletedWithSuccess
                        // unless a cancel was requested.
                        var requestsCount = currentTask.Operations.Count();

                        var hasError = false;
                        var errorMessageBuilder = new StringBuilder();

                        foreach (var packet in currentTask.Operations)
                        {
                            // Checked before each packet, so a cancel or disconnect stops the task
                            // between packets and never interrupts a packet already sent.
                            if (currentTask.StateInfo.IsCancellationRequest || !IsConnected)
                            {
                                currentTask.StateInfo.State = ECommunicatorRequestState.Canceled;
                                break;
                            }

                            ParseResult requestResult = ExecuteRequestWithRepeat(packet.Request);
                            if (requestResult.IsSuccess)
                            {
                                // Each register counts one more finished part before its data is
                                // copied, so IsAllActionsCompleted is true exactly on the packet
                                // carrying its last part.
                                foreach (RegisterCompletedActionsInfo registerCompletedActionsInfo in packet.RegisterCompletedActionsInfos)
                                {
                                    registerCompletedActionsInfo.PerformAction();
                                    // Read reply: the group's bytes and start address go to every
                                    // register in the packet, with the flag marking its last part.
                                    // For writes (no ReadData), a register's own content is copied
                                    // back into itself once, when its last part has succeeded.
                                    if (requestResult.ReadData != null)
                                    {
                                        registerCompletedActionsInfo.Register.CopyToContent(packet.DataAddress,
                                            requestResult.ReadData, registerCompletedActionsInfo.IsAllActionsCompleted);
                                    }
                                    else if (
                                        registerCompletedActionsInfo.IsAllActionsCompleted)
                                        registerCompletedActionsInfo.Register.CopyToContent(registerCompletedActionsInfo.Register.Address, registerCompletedActionsInfo.Register.Content, true);
                               }
                            }
                            else
                            {
                                // A failed packet does not advance its registers' part counts, so
                                // a register with a failed part never reaches all-completed in
                                // this task. Later packets still run.
                                errorMessageBuilder.Append(requestResult);
                                errorMessageBuilder.AppendLine();
                                hasError = true;
                            }

                            // Distinct registers of this packet, reported to the callback object
                            // whether the packet succeeded or failed.
                            var registers = new List<IRegister>();
                            foreach (
                                var register in
                                    packet.RegisterCompletedActionsInfos.Select(x => x.Register)
                                        .Where(register => !registers.Contains(register)))
                                registers.Add(register);

                            if (registers.Count > 0)
                            {
                                var registersOperation = new RegistersOperationInfo
                                {
                                    Registers = registers,
                                    IsSuccess = requestResult.IsSuccess,
                                    Message = requestResult.ErrorMessage
                                };
                                currentTask.StateInfo.CurrentFinishedRegistersOperationsInfo = registersOperation;
                            }


                            // Progress after each packet, rounded up. With 3 packets: 100/3*1 =
                            // 33.3 gives 34, then 66.7 gives 67, then 100. Failed packets advance
                            // it too.
                            currentTask.StateInfo.PercentageProgress =
                                (int) Math.Ceiling(100.0/requestsCount*++currentExecutedRequestNum);
                        }

                        // A task cut short by a cancel or a disconnect stays Canceled; a cancel set
                        // after the last packet still wins over errors or success.
                        if (currentTask.StateInfo.State == ECommunicatorRequestState.Canceled)
                            continue;
                        if (currentTask.StateInfo.IsCancellationRequest)
                            currentTask.StateInfo.State = ECommunicatorRequestState.Canceled;
                        else if (hasError)
                        {
                            // Text of every failed packet, one per line, in packet order.
                            currentTask.StateInfo.ErrorMessage = errorMessageBuilder.ToString();
                            currentTask.StateInfo.State = ECommunicatorRequestState.CompleteWithError;
                            }
                        else
                            currentTask.StateInfo.State = ECommunicatorRequestState.CompletedWithSuccess;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
                // Sleeps until the next Set. A Set that arrived during the drain makes this return
                // at once.
                eventWaitHandle.WaitOne();
            }
        }

        /// <summary>
        /// Runs attempts on the same ParseResult until the state is not IsErrorAndRequiredRepeat or
        /// the count reaches MaxCountRepeatRequest. With the default 5, failures on attempts 1 to 4
        /// and success on attempt 5 return success. A fifth failure stops with currentRequestNum 5
        /// and the error state. Request and response bytes are overwritten each time, so the result
        /// holds the last attempt's.
        /// </summary>
        private void HandleRepeatRequest(ICommunicatorRequest request, ParseResult feedBack)
        {
            do
            {
                // Stays null when the send throws, so ResponseData is null for that attempt.
                byte[] response = null;
                try
                {
                    response = ExecuteSimpleRequest(request);
                    ParseResponseData(response, request.Data, feedBack);
                }
                catch (Exception ex)
                {
                    // A transport that throws, e.g. on a lost port, fails the attempt as a bad
                    // reply does, so the task still gets its final state.
                    feedBack.ErrorMessage = ex.Message;
                    feedBack.State = ParseResult.EParseResultState.IsErrorAndRequiredRepeat;
                }
                feedBack.RequestData = request.Data;
                feedBack.ResponseData = response;
                currentRequestNum++;
            } while (feedBack.State == ParseResult.EParseResultState.IsErrorAndRequiredRepeat &&
                     currentRequestNum < MaxCountRepeatRequest);
        }

        #region on events

        /// <summary>
        /// Reports only the last attempt of a request and runs on the thread that called
        /// ExecuteRequestWithRepeat.
        /// </summary>
        protected void OnCommunicationStateEvent(ParseResult parseResult)
        {
            CommunicationStateEvent?.Invoke(this, 
                new CommunicationStateEventArgs(parseResult.RequestData, 
                parseResult.ResponseData, parseResult.IsSuccess, 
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

        #endregion

        #region properties

        /// <summary>
        /// Largest byte length of one packet; CreateOperations passes it to the splitter when
        /// grouping registers.
        /// </summary>
        public abstract int MaxReadWriteByteLength { get; set; }

        /// <summary>
        /// Static, so it applies to every communicator. It is read only when a connection is made,
        /// so a change takes effect at the next connect. Zero or less leaves the probe timer off.
        /// </summary>
        public static int TestConnectionPeriodMs { get; set; } = 2000;

        public string StateMessage
        {
            get { return stateMessage; }
            // Raises StateMessageChanged on every set, even when the text is unchanged.
            protected set
            {
                stateMessage = value;
                OnStateMessageChanged(stateMessage);
            }
        }

        /// <summary>
        ///     Подключен ли контроллер
        /// </summary>
        public bool IsConnected
        {
            get { return isConnected; }
            private set
            {
                // Acts only on a real change, so repeated Disconnect calls neither restart the
                // timer nor raise ConnectionChanged again.
                if (value == isConnected)
                    return;
                isConnected = value;
                if (isConnected)
                {
                    if (TestConnectionPeriodMs > 0)
                    {
                        TimerIsEnable = true;
                        // Due time 0 runs the first probe right away, then every
                        // TestConnectionPeriodMs.
                        testConnectionTimer.Change(0, TestConnectionPeriodMs);
                    }
                    else
                    {
                        TimerIsEnable = false;
                        testConnectionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                }
                else
                {
                    TimerIsEnable = false;
                    testConnectionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                // Raised after the timer is updated, on whichever thread changed the state: the
                // connecting thread, the probe thread or the caller of Disconnect.
                OnConnectionChanged(isConnected);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        ///     Начать подключение
        /// </summary>
        [Localizable(true)]
        public void BeginConnect(Action connectionFinishedCallback)
        {
            // The callback must not be null. It is invoked here on the caller's thread when
            // already connected. Otherwise it runs on the connection thread after the attempt,
            // whether or not the attempt succeeded.
            if (IsConnected)
            {
                connectionFinishedCallback.Invoke();
                return;
            }

            // Background thread, so an attempt blocked in DoConnection does not keep the process
            // alive; Disconnect aborts it if it is still running.
            connectingThread = new Thread(() =>
                                          {
                                              lock (connectionLocker)
                                              {
                                                  try
                                                  {
                                                      DoConnection();
                                                      // Set only after DoConnection returns; this starts
                                                      // the probe timer and raises ConnectionChanged.
                                                      IsConnected = true;
                                                      StateMessage = Resources.BeginConnectMessage;
                                                  }
                                                  catch (Exception ex)
                                                  {
                                                      // A failed attempt is undone with DoDisconnection.
                                                      // IsConnected stays false, and the failure is
                                                      // reported only through the log and ErrorEvent.
                                                      DoDisconnection();
                                                      logger.Error(ex);
                                                      OnErrorEvent(Resources.ConnectionError + ". " + ex.Message);
                                                  }
                                                  finally
                                                  {
                                                      // Exceptions from the callback are swallowed so they
                                                      // cannot end the connection thread.
                                                      try
                                                      {
                                                          connectionFinishedCallback.Invoke();
                                                      }
                                                      catch
                                                      {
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

        /// <summary>
        ///     Отключится
        /// </summary>
        [Localizable(true)]
        public void Disconnect()
        {
            // Cleared first, so the probe timer stops and the queue thread cancels its current
            // task before its next packet.
            IsConnected = false;
            // Pending tasks are dropped as Canceled, so their callbacks see a final state.
            CommunicatorQueueTask droppedTask;
            while ((droppedTask = synchPriorityTaskQueue.Dequeue()) != null)
                droppedTask.StateInfo.State = ECommunicatorRequestState.Canceled;
            // An attempt still in progress is aborted; any error from the abort is ignored.
            if (connectingThread != null && connectingThread.IsAlive)
            {
                try
                {
                    connectingThread.Abort();
                }
                catch
                {
                }
            }
            // StateMessage is set even if DoDisconnection throws; the exception still propagates
            // to the caller.
            try
            {
                DoDisconnection();
            }
            finally
            {
                StateMessage = Resources.InterruptedConnection;
            }
        }

        /// <summary>
        ///     Начать производить операцию чтения
        /// </summary>
        /// <param name="registers">Регистры для чтения</param>
        /// <param name="priority">Приоритет выполнения запроса</param>
        /// <param name="readCallbackAction">Методы, для выполнения после чтения</param>
        [Localizable(true)]
        public CommunicatorRequestCallback BeginRead(IEnumerable<IRegister> registers,
            ECommunicatorRequestPriority priority, Action<CommunicatorRequestCallback> readCallbackAction = null)
        {
            // Returns the callback object at once; its State changes later on the queue thread.
            // When not connected, nothing is queued and the object comes back already in
            // CompleteWithError.
            var feedBack = new CommunicatorRequestCallback(ECommunicatorRequestType.OnRead);
            if (readCallbackAction != null)
                feedBack.PropertyChanged += (s, e) => readCallbackAction(feedBack);

            if (IsConnected == false)
            {
                feedBack.ErrorMessage = Resources.BeginReadError;
                lock (connectionLocker)
                {
                    logger.Error(Resources.BeginReadError);
                }
                feedBack.State = ECommunicatorRequestState.CompleteWithError;
                return feedBack;
            }

            IEnumerable<CommunicatorQueueTaskOperationData> packets = CreateOperations(registers,
                ECommunicatorRequestType.OnRead);

            // Enqueued before the Set, so the woken thread finds the task.
            synchPriorityTaskQueue.Enqueue(new CommunicatorQueueTask(packets, feedBack,
                priority));
            eventWaitHandle.Set();
            return feedBack;
        }

        /// <summary>
        ///     Начать производить операцию записи
        /// </summary>
        /// <param name="registers">Данные для записи</param>
        /// <param name="priority">Приоритет выполнения запроса</param>
        /// <param name="isCommand">Записывать команду (0x06) или данные (0x10)</param>
        /// <param name="writeStateChanged">Обработчик для обработки состояния отправки запроса</param>
        [Localizable(true)]
        public CommunicatorRequestCallback BeginWrite(IEnumerable<IRegister> registers,
            ECommunicatorRequestPriority priority, 
            bool isCommand = false,
            Action<CommunicatorRequestCallback> writeStateChanged = null)
        {
            var requestType = isCommand ? ECommunicatorRequestType.OnWriteCommand : ECommunicatorRequestType.OnWrite;

            var feedBack = new CommunicatorRequestCallback(requestType);
            if (writeStateChanged != null)
                feedBack.PropertyChanged += (s, e) => writeStateChanged(feedBack);

            if (IsConnected == false)
            {
                feedBack.ErrorMessage = Resources.BeginWriteError;
                lock (connectionLocker)
                {
                    logger.Error(Resources.BeginWriteError);
                }
                feedBack.State = ECommunicatorRequestState.CompleteWithError;
                return feedBack;
            }

            IEnumerable<CommunicatorQueueTaskOperationData> packets = CreateOperations(registers, requestType);

            synchPriorityTaskQueue.Enqueue(new CommunicatorQueueTask(packets, feedBack,
                priority));
            eventWaitHandle.Set();
            return feedBack;
        }

        /// <summary>
        /// Splits the registers into groups no larger than MaxReadWriteByteLength and builds one
        /// request per group. Each request gets a completion entry for every filtered register
        /// found in its group. One entry is shared by all groups holding parts of the same
        /// register, so its part count is reached only after every part succeeds.
        /// </summary>
        private IEnumerable<CommunicatorQueueTaskOperationData> CreateOperations(IEnumerable<IRegister> registers,
            ECommunicatorRequestType requestType)
        {
            var registerList = registers.ToList();
            List<IRegister> checkedRegisters;
            var packets = new List<CommunicatorQueueTaskOperationData>();

            switch (requestType)
            {
                case ECommunicatorRequestType.OnRead:
                    // Reads keep readable registers; both write kinds keep writable ones.
                    checkedRegisters =
                        registerList
                            .FindAll(
                                x =>
                                    x.AccessMode == ERegisterAccessMode.ReadOnly ||
                                    x.AccessMode == ERegisterAccessMode.ReadWrite);
                    break;
                case ECommunicatorRequestType.OnWriteCommand:
                    checkedRegisters =
                        registerList
                            .FindAll(
                                x =>
                                    x.AccessMode == ERegisterAccessMode.WriteOnly ||
                                    x.AccessMode == ERegisterAccessMode.ReadWrite);
                    break;
                case ECommunicatorRequestType.OnWrite:
                    checkedRegisters =
                        registerList
                            .FindAll(
                                x =>
                                    x.AccessMode == ERegisterAccessMode.WriteOnly ||
                                    x.AccessMode == ERegisterAccessMode.ReadWrite);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(requestType), requestType, null);
            }

            // Nothing is allowed for this operation: an empty list, which the queue loop finishes
            // at once as success.
            if (checkedRegisters.Count == 0)
                return packets;

            // The split uses every passed register, not only the filtered ones, so a group's range
            // can cover registers that get no completion entry and are not copied to.
            var registersInfo =
                registerList.Select(
                    register => new RegisterInfo(register.Address, register.Size, register.Content, register.AccessMode))
                    .ToList();

            var registerGroups = RegistersSplitter.SplitRegisters(registersInfo, MaxReadWriteByteLength, false);
            List<RegisterCompletedActionsInfo> allRegisterCompletedActions = new List<RegisterCompletedActionsInfo>();

            foreach (RegistersGroup registersGroup in registerGroups)
            {
                List<RegisterCompletedActionsInfo> registerCompletedActionsInfos = new List<RegisterCompletedActionsInfo>();
                foreach (var registerInfo in registersGroup.RegisterInfos)
                {
                    // Matched by address and size, so two registers with the same address and size
                    // both take part in this group.
                    foreach (var register in checkedRegisters.FindAll(x => x.Address == registerInfo.Address && x.Size == registerInfo.Size))
                    {
                        var registerCompletedActionsInfo =
                            allRegisterCompletedActions.Find(x => x.Register == register);
                        if (registerCompletedActionsInfo == null)
                        {
                            // AmountSplitParts from the splitter becomes the number of successful
                            // packets this register needs.
                            registerCompletedActionsInfo = new RegisterCompletedActionsInfo(register, registerInfo.AmountSplitParts);
                            registerCompletedActionsInfos.Add(registerCompletedActionsInfo);
                            allRegisterCompletedActions.Add(registerCompletedActionsInfo);
                        }
                        else
                        {
                            // Keeps one entry from being added twice when a register appears in
                            // several RegisterInfos of the same group.
                            if (!registerCompletedActionsInfos.Contains(registerCompletedActionsInfo))
                                registerCompletedActionsInfos.Add(registerCompletedActionsInfo);
                        }
                    }
                }

                ICommunicatorRequest request;
                switch (requestType)
                {
                    case ECommunicatorRequestType.OnRead:
                        // Reads ask for the group's address and size; writes send the group's
                        // combined content.
                        request = GetReadRequest(registersGroup.Address, registersGroup.Size);
                        break;
                    case ECommunicatorRequestType.OnWrite:
                        request = GetWriteRequest(registersGroup.Address, registersGroup.Content, false);
                        break;
                    case ECommunicatorRequestType.OnWriteCommand:
                        request = GetWriteRequest(registersGroup.Address, registersGroup.Content, true);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(requestType), requestType, null);
                }

                // DataAddress is the group start, which is passed with the read bytes to
                // CopyToContent.
                packets.Add(
                    new CommunicatorQueueTaskOperationData(request, registerCompletedActionsInfos,
                        registersGroup.Address));
            }
            return packets;
        }

        /// <summary>
        ///     Освобождение ресурсов
        /// </summary>
        public void Dispose()
        {
            // Disconnects first so pending tasks end as Canceled. It then clears the loop flag and
            // sets the event; without that Set the queue thread would stay blocked in WaitOne and
            // never see the flag.
            if (IsConnected)
                Disconnect();
            isHandleQueue = false;
            eventWaitHandle.Set();
        }

        #endregion

        #region abstract

        /// <summary>
        ///     Методы с процессом подключения и отключения определенного контроллера
        /// </summary>
        protected abstract void DoConnection();
        /// <summary>
        /// Called after a failed DoConnection as well as by Disconnect, so it runs on links that
        /// were never fully opened.
        /// </summary>
        protected abstract void DoDisconnection();
        /// <summary>
        /// Called by the probe timer; an exception from it, or the link being down, disconnects the
        /// communicator.
        /// </summary>
        protected abstract void DoTestConnection();
        /// <summary>
        /// Must set requestResult.State. A new result starts as IsSuccess, and on a retry it still
        /// holds the previous attempt's state. IsErrorAndRequiredRepeat triggers another attempt,
        /// and a non-null ReadData is copied into the registers.
        /// </summary>
        protected abstract void ParseResponseData(byte[] response, byte[] request, ParseResult requestResult);
        /// <summary>
        /// Any exception thrown here counts as a failed attempt and is retried.
        /// </summary>
        protected abstract byte[] ExecuteSimpleRequest(ICommunicatorRequest request);
        /// <summary>
        /// Called once per register group by CreateOperations when a task is queued, not when it
        /// runs.
        /// </summary>
        protected abstract ICommunicatorRequest GetReadRequest(int address, int size);
        /// <summary>
        /// isCommand is true when BeginWrite was called with isCommand set.
        /// </summary>
        protected abstract ICommunicatorRequest GetWriteRequest(int address, byte[] writeData, bool isCommand);
        public abstract string Name { get; }

        #endregion
    }
}
