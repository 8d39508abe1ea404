/*
 * Sends HTTP requests on two background threads and hands the responses back to the main thread.
 * Primary requests wait in m_requestsToSend until Update, on the main thread, passes them to the
 * primary worker, capped by m_maxRequestsInFlight. The worker sends each request with retries and
 * queues the response in m_openRequests_threaded, and the next Update runs its callbacks there.
 * Secondary requests go into a synchronized queue that a second worker drains when Update wakes
 * it. m_threadLock guards the shared lists and the in-flight count, while m_timeoutLock guards the
 * wait flag and start time that Update uses to detect a stalled request.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class ServerTransportUniweb : IServerTransport {
  // we have to maintain two request lists so that the main packets don't get blocked
  // -behind the analytic event packets
  private List<OpenRequest> m_openRequests_threaded;
  /// <summary>
  /// Main-thread queue of primary requests not yet given to the worker; GetQueueSize and
  /// GetWallTimeBehind read only this queue.
  /// </summary>
  private Queue<OpenRequest> m_requestsToSend;
  /// <summary>
  /// Hand-off from Update to the primary worker; both sides use it under m_threadLock.
  /// </summary>
  private Queue<OpenRequest> m_sentRequestQueue_threaded;
  /// <summary>
  /// Enqueuing callers and the secondary worker share it without m_threadLock, relying on the
  /// synchronized wrapper.
  /// </summary>
  private readonly Queue m_secondaryCommunicationsQueue = Queue.Synchronized(new Queue()); // this is for the analytics requests
  // the requests that have finished communicating with the server but need to be put
  // --through the javascript pathway on the main thread to process "uniweb-callbacks"
  private Queue<OpenRequest> m_requestsForMainThread_threaded;

  private Thread m_processThread;
  private Thread m_secondaryCommunicationThread;
  
  // HTTP object for primary communication thread
  private HTTP.Request primaryHttp;

  // HTTP object for thread that is sending analytics data
  private HTTP.Request secondaryHttp;
  
  // state vars for the primary communication thread
  private int m_primaryRequestsInFlight_threaded;
  /// <summary>
  /// With a cap of 1, Update gives the worker a new primary request only after the previous one has
  /// been released.
  /// </summary>
  private int m_maxRequestsInFlight = 1;

  private object m_threadLock;
  private object m_timeoutLock;
  /// <summary>
  /// Set by the primary worker when a send starts and cleared once its response is handled; Update
  /// combines it with the start time below to detect a timeout.
  /// </summary>
  private bool m_waitingOnServerMessageThreaded;
  private DateTime m_openRequestInFlightStartTimeThreaded;

  //analytics
  private ManualResetEvent m_threadWorkSignal;
  /// <summary>
  /// Update sets this whenever the secondary queue is not empty.
  /// </summary>
  private ManualResetEvent m_secondaryCommunicationThreadWorkSignal;
  
  // Timeout vars
  private DateTime m_lastUpdate;
  /// <summary>
  /// Latest request handed to the primary worker; its path goes into the timeout report.
  /// </summary>
  private OpenRequest m_lastReq;
  
  // Thread abortion check vars
  private volatile int m_currentThreadId;
  
  /// <summary>
  /// Either worker writes this, so it holds whichever send finished last.
  /// </summary>
  private int m_lastResponseTimeMilliseconds;
  /// <summary>
  /// A ThreadStatic field gets no per-thread initializer, so SendToServerThreaded sets it to zero
  /// at the start of each send.
  /// </summary>
  [ThreadStatic]
  private static int m_numRetries;

  /// <summary>
  /// One request as it travels from an enqueue call to a worker and back to Update: target, verb
  /// type, payload, callbacks and credentials.
  /// </summary>
  private class OpenRequest {
    /// <summary>
    /// In Main.getUnwarpedTime units; GetWallTimeBehind measures age from it.
    /// </summary>
    public double timeCreated;
    public Uri uri;
    public DataTransferCallback callback;
    public ServerTransportData data;
    public Action serverConfirmationCallback;
    public RequestType requestType;
    /// <summary>
    /// When the URL is not absolute, s3 picks m_helper.s3URL as the base instead of baseURL.
    /// </summary>
    public bool s3;
    public bool isAbsolute;
    public bool usesCredentials;
    public bool isSecondaryMsg;
    public string username;
    public string password;
    public string serverAuthDir;

    public OpenRequest() {
      isSecondaryMsg = false;
    }
  }

  private ServerTransportHelper m_helper;
  
  public bool isTimedOut;

  /// <summary>
  /// Must run before Update or any enqueue call: it builds the helper, queues, locks and events,
  /// then starts both workers. It returns true in every case.
  /// </summary>
  public bool InitTransport(ServerInitValues initValues, Action<TimeoutRequestModel> OnTimeout) {
    m_helper = new ServerTransportHelper(initValues, OnTimeout);
    
    m_openRequests_threaded = new List<OpenRequest>();
    m_requestsToSend = new Queue<OpenRequest>();
    m_sentRequestQueue_threaded = new Queue<OpenRequest>();
    m_requestsForMainThread_threaded = new Queue<OpenRequest>();
    primaryHttp = new HTTP.Request();
    secondaryHttp = new HTTP.Request();
    m_primaryRequestsInFlight_threaded = 0;
    m_threadLock = new object();
    m_timeoutLock = new object();

    m_threadWorkSignal = new ManualResetEvent(false);
    m_secondaryCommunicationThreadWorkSignal = new ManualResetEvent(false);

    m_processThread = new Thread(ThreadWorkerThreaded);
    // The id is stored before Start, so the worker's first check against m_currentThreadId passes.
    m_currentThreadId = m_processThread.ManagedThreadId;
    
    m_processThread.Start();

    m_secondaryCommunicationThread = new Thread(AnalyticsWorkerThread);
    m_secondaryCommunicationThread.Start();

    m_lastUpdate = DateTime.Now;

    return true;
  }
  
  public int GetLastResponseTimeMilliseconds()
  {
    return m_lastResponseTimeMilliseconds;
  }

  public void CloseTransport() {
    // Requests still queued stay in place; neither worker sends anything after this.
    m_processThread.Abort();
    m_secondaryCommunicationThread.Abort();
  }
  
  public void Reset() {
    // The workers touch these under m_threadLock, so they are cleared under it too.
    lock( m_threadLock ) {
      m_openRequests_threaded.Clear();
      m_requestsToSend.Clear();
      m_sentRequestQueue_threaded.Clear();
      m_requestsForMainThread_threaded.Clear();
      m_primaryRequestsInFlight_threaded = 0;
    }
    m_lastUpdate = DateTime.Now;
    isTimedOut = false;
    m_helper.Reset();
    m_waitingOnServerMessageThreaded = false;
    
    // Any running primary worker now sees an id that is not its own and returns at its next check.
    m_currentThreadId = -1;

    // Set wakes an old worker blocked in WaitOne so that it can notice the id change before this
    // event is closed and replaced.
    m_threadWorkSignal.Set();
    m_threadWorkSignal.Close();

    m_threadWorkSignal = new ManualResetEvent(false);
    // The new worker gets a connection of its own, as the old one may still be sending on its own.
    primaryHttp = new HTTP.Request();
    m_processThread = new Thread(ThreadWorkerThreaded);

    // Only the new worker's id is current now, so only it passes the checks in
    // ThreadWorkerThreaded and SendToServerThreaded.
    m_currentThreadId = m_processThread.ManagedThreadId;
    m_processThread.Start();

    // The secondary worker keeps running and is not replaced, and any requests left in its queue
    // are kept.
    m_secondaryCommunicationThreadWorkSignal.Reset();
  }

  private static int curPush;
  private static int curFrame;

  /// <summary>
  /// Main-thread pump called once per frame. After a timeout or during maintenance it does nothing.
  /// Otherwise it checks for a stalled primary request, runs the callbacks of finished requests,
  /// wakes the secondary worker, and hands queued primary requests to the primary worker.
  /// </summary>
  public void Update() {
    if(isTimedOut) {
      return;
    }
    
    if(m_helper.serverMaintenance) {
      return;
    }

    curFrame++;
    
    bool timeoutException = false;
    int checkDeltaTimeSeconds = 0;

    lock( m_timeoutLock ) {
      DateTime now = DateTime.Now;
      if( m_waitingOnServerMessageThreaded ) {
        
        // Whole seconds in total, so gaps of a minute or more count in full.
        int lastUpdateDeltaTime = (int)now.Subtract( m_lastUpdate ).TotalSeconds;
        
        // Time the main thread did not update is not charged to the request. For example, if a
        // request started 40 s ago and the last Update ran 30 s ago, 40 - 30 = 10 s is compared
        // with the limit.
        checkDeltaTimeSeconds = (int)now.Subtract( m_openRequestInFlightStartTimeThreaded ).TotalSeconds - lastUpdateDeltaTime;
        
        if ( checkDeltaTimeSeconds  > GlobalVars.ServerTimeoutTimeSeconds ) {
          timeoutException = true;
        }
      }
      // Refreshed on every call, so the next delta covers only the gap since this frame.
      m_lastUpdate = now;
    }

    // there was an error in the state of the server update loop!!
    if( timeoutException ) {
      // From here on every Update returns at once until Reset, so finished responses wait
      // unprocessed.
      isTimedOut = true;
      m_helper.OnTimeout(TimeoutRequestModel.Get(m_lastReq.uri.AbsolutePath, checkDeltaTimeSeconds, m_requestsToSend.Count));
    }

    // block the thread from tampering anything while the update runs

    lock( m_threadLock ) {
      // Runs every callback on the main thread. When the helper reports maintenance, the callbacks
      // are skipped, but a primary request still gives up its in-flight slot.
      foreach( OpenRequest req in m_openRequests_threaded )
      {
        // Only the first 1024 characters of a response are logged.
        int printMsgLen = Math.Min(req.data.StringData.Length, 1024);
        DBG.Log(string.Format(
          "[frame {0}] Request return ({1}): {2}", curFrame, req.data.URL, req.data.StringData.Substring(0, printMsgLen)), 
          DBG.LogSeverity.INFO, DBG.Category.Server);
        if(!m_helper.CheckForServerMaintenanceAndDecompressData(req.data)) {
          req.callback(req.data);
          
          if(req.serverConfirmationCallback != null) {
            req.serverConfirmationCallback();
          }
        }
        if(!req.isSecondaryMsg ) {
          m_primaryRequestsInFlight_threaded--;
        }
      }
      // Workers add to this list only under the same lock, so nothing arrives between the loop and
      // the clear.
      m_openRequests_threaded.Clear();

      //if there is something in the analytics queue, start the other thread!!
      if(m_secondaryCommunicationsQueue.Count > 0)
      {
        PushJobToSecondaryCommunicationThread();
      }
      else if (curFrame % 100 == 0) {
        // With no secondary work pending, queued analytics events are dispatched every 100th
        // frame.
        Analytics.Platform.DispatchAnalyticsEvents (-1);
      }

      // Multiform requests sent back by the worker go first. Both kinds wait while the in-flight
      // cap is reached or a persistence error is set.
      while( ( m_requestsToSend.Count > 0 || m_requestsForMainThread_threaded.Count > 0 ) && m_primaryRequestsInFlight_threaded < m_maxRequestsInFlight && GlobalVars.inPersistenceError == false ) {
        if( m_requestsForMainThread_threaded.Count > 0 ) {
          OpenRequest newRequest = m_requestsForMainThread_threaded.Dequeue();
          // This runs on the main thread and takes no in-flight slot, because the worker already
          // released it.
          SendToServerUnThreaded( newRequest );
        } else {
          OpenRequest newRequest = m_requestsToSend.Dequeue();
          // In the editor, a URL that contains none of these substrings is logged and dropped
          // without using a slot.
          if(UnityEngine.Application.isEditor && 
              !newRequest.data.URL.Contains("api") &&
              !newRequest.data.URL.Contains("chat") &&
              !newRequest.data.URL.Contains("v1") &&
              !newRequest.data.URL.Contains("v3") &&
              !newRequest.data.URL.Contains("amazon"))
          {
            DBG.Log("Skipping bad server call:" + newRequest.data.URL, DBG.LogSeverity.INFO, DBG.Category.System);
            continue;
          }
          PushJobToWorkerThread(newRequest);
          m_lastReq = newRequest;
          // The slot is released in Update after the callbacks run, or by the worker for
          // callback-less or multiform requests.
          m_primaryRequestsInFlight_threaded++;
        }
      }
    }
  }

  /// <summary>
  /// It only queues the request like EnqueueRequest and does not wait for a response.
  /// </summary>
  public void SyncRequest(ServerTransportData data, ServerCallbacks callback)
  {
    this.EnqueueRequest(data, callback);
  }

  public void EnqueueRequest( ServerTransportData data, ServerCallbacks confirmationCallback ) {
    EnqueueRequest( data, confirmationCallback, false, false );
  }
  
  /// <summary>
  /// POST sent by the secondary worker to data.URL unchanged, with credentials always copied from
  /// data. ExtraData must be a string or null, or the cast throws.
  /// </summary>
  public void SplunkLog(ServerTransportData data, ServerCallbacks callback) {
    OpenRequest analyticsRequest = new OpenRequest {
      requestType = RequestType.POST,
      data = data,
      isAbsolute = true,
      usesCredentials = data.UsesCredentials,
      username = data.Username,
      password = data.Password,
      serverAuthDir = (string)data.ExtraData,
      callback = callback.dataReturnedCallback,
      serverConfirmationCallback = null,
      isSecondaryMsg = true
    };
    
    m_secondaryCommunicationsQueue.Enqueue(analyticsRequest);
  }

  /// <summary>
  /// GET sent by the secondary worker to baseURL plus data.URL, without credentials.
  /// </summary>
  public void SendAnalyticsRequest(ServerTransportData data, ServerCallbacks callback)
  {
    OpenRequest analyticsRequest = new OpenRequest
    {
      requestType = RequestType.GET,
      data = data,
      callback = callback.dataReturnedCallback,
      serverConfirmationCallback = null,
      isSecondaryMsg = true
    };
    
    m_secondaryCommunicationsQueue.Enqueue(analyticsRequest);
  }

  public void SetDataReceivedCallback( ServerCallbacks callback ) {
  }
  
  /// <summary>
  /// Update calls this inside m_threadLock, which keeps the Set in step with the worker's Reset
  /// under the same lock.
  /// </summary>
  private void PushJobToWorkerThread( OpenRequest req ) {
    m_sentRequestQueue_threaded.Enqueue( req );
    m_threadWorkSignal.Set();
    int currentQueueCount = m_sentRequestQueue_threaded.Count;
    // Logs an error once 10 or more requests are waiting.
    if(currentQueueCount >= 10)
    {
      DBG.Log(string.Format("Queueing network request with {0} requests currently waiting in the queue!", currentQueueCount), DBG.LogSeverity.ERROR);
    }
  }

  private void PushJobToSecondaryCommunicationThread()
  {
    m_secondaryCommunicationThreadWorkSignal.Set();
  }
  public void EnqueueRequestAbsolute( ServerTransportData data, ServerCallbacks confirmationCallback ) {
    EnqueueRequestAbsolute(data, confirmationCallback, false);
  }

  private void EnqueueRequestAbsolute( ServerTransportData data, ServerCallbacks confirmationCallback, bool multiform ) {
    EnqueueRequest( data, confirmationCallback, multiform, true );

  }

  /// <summary>
  /// Shared builder for POST and multiform requests; data.IsSecondaryCommunication decides which
  /// worker will send it.
  /// </summary>
  private void EnqueueRequest( ServerTransportData data, ServerCallbacks confirmationCallback, bool multiform, bool absolute ) {
    OpenRequest newRequest = new OpenRequest();

    newRequest.timeCreated = Main.getUnwarpedTime();
    
    newRequest.callback = confirmationCallback.dataReturnedCallback;
    newRequest.serverConfirmationCallback = confirmationCallback.serverNotificationCallback;
    newRequest.isAbsolute = absolute;
    // Credentials are copied only when data asks for them, and ExtraData is cast to the auth
    // directory string.
    if(data.UsesCredentials) {
      newRequest.usesCredentials = true;
      newRequest.username = data.Username;
      newRequest.password = data.Password;
      newRequest.serverAuthDir = (string)data.ExtraData;
    }
    newRequest.isSecondaryMsg = data.IsSecondaryCommunication;
    newRequest.data = data;
    if ( multiform == false ) {
      newRequest.requestType = RequestType.POST;
    } else {
      newRequest.requestType = RequestType.MULTIFORMPOST;
    }

    if( newRequest.isSecondaryMsg == false ) {
      m_requestsToSend.Enqueue( newRequest );
    } else {
      m_secondaryCommunicationsQueue.Enqueue(newRequest);
    }
  }

  public int GetQueueSize() {
    return m_requestsToSend.Count;
  }

  /// <summary>
  /// Age of the oldest waiting primary request, in getUnwarpedTime units. For example, requests
  /// created at 10 and 12 with now at 15 give 5. The result is 0 when the queue is empty.
  /// </summary>
  public float GetWallTimeBehind() {
    double now = Main.getUnwarpedTime();

    double maxBehind = 0;

    foreach (OpenRequest req in m_requestsToSend) {
      double time = now - req.timeCreated;
      if (time > maxBehind) {
        maxBehind = time;
      }
    }
    return (float)maxBehind;
  }

  public float GetCPUTimeBehind() {
    return this.GetWallTimeBehind();
  }
  
  public float GetSyncDelta() {
    return this.GetWallTimeBehind();
  }  

  /// <summary>
  /// Queued as a GET; the worker uses data.HTTPVerb instead when it is set.
  /// </summary>
  public void SendRequest(ServerTransportData data, ServerCallbacks callback, bool s3 = false, bool absolute = false) {
    OpenRequest newRequest       = new OpenRequest();
    newRequest.timeCreated       = Main.getUnwarpedTime();
    newRequest.requestType       = RequestType.GET;
    newRequest.callback          = callback.dataReturnedCallback;
    newRequest.serverConfirmationCallback = callback.serverNotificationCallback;
    newRequest.data              = data;
    newRequest.s3                = s3;
    newRequest.isAbsolute        = absolute;
    if(data.UsesCredentials) {
      newRequest.usesCredentials = true;
      newRequest.username = data.Username;
      newRequest.password = data.Password;
      newRequest.serverAuthDir = (string)data.ExtraData;
    }
    newRequest.isSecondaryMsg    = data.IsSecondaryCommunication;
    
    if(newRequest.isSecondaryMsg == false) {
      m_requestsToSend.Enqueue( newRequest );
    } else {
      m_secondaryCommunicationsQueue.Enqueue(newRequest);
    }
  }

  public void SendAbsoluteRequest(ServerTransportData data, ServerCallbacks callbacks) {
    SendRequest(data, callbacks, false, true);
  }
  
  // If we handle through Unity
  private void SendToServerUnThreaded( OpenRequest request ) {
    bool tryAgain = false;
    int  tryCount  = 0;
    do {
      try {
        // this is done for a potential multiform data submission
        // it would be better if this abstraction could handle the multiform
        // data like the tcp layer does
        if( request.requestType == RequestType.MULTIFORMPOST ) {
          var form = new WWWForm();
          form.AddField( "data", request.data.StringData );
          form.AddBinaryData( "bdata", request.data.ByteData );

          WWW www = new WWW((request.s3 ? m_helper.s3URL : m_helper.baseURL) + request.data.URL, form);

          while( !www.isDone ) {
            System.Threading.Thread.Sleep( 5 );
          }
          
          DBG.Log("multiform resp: " + www.text);
        }
        
        tryAgain = false;
      } catch(Exception e) {
        Debug.LogError(e.Message);
        tryAgain = true;
        tryCount++;
      }
    } while(tryAgain == true && tryCount < 10);
  }
  
  /// <summary>
  /// Runs on a worker thread. It builds the send on the shared http object, waits for it, retries
  /// on an exception or a 401, and passes any other response to RequestCallbackThreaded. A primary
  /// send also starts the timeout clock.
  /// </summary>
  private void SendToServerThreaded(HTTP.Request http, OpenRequest request, bool analytics) {
    if(request.isSecondaryMsg == false) {
      lock( m_timeoutLock ) {        
        m_openRequestInFlightStartTimeThreaded = DateTime.Now;
        m_waitingOnServerMessageThreaded = true;
      }
    }
    
    bool tryAgain               = false;
    // Each worker thread keeps its own count, which RequestCallbackThreaded reads on the same
    // thread.
    m_numRetries                = 0;
    string retryLog = string.Empty;
    do {
      try {
        string reqURL;
        // An absolute URL is used unchanged, an s3 request goes under s3URL, and all others go
        // under baseURL.
        if (request.isAbsolute) {
          reqURL = request.data.URL;
        } else if (request.s3) {
          reqURL    = m_helper.s3URL + request.data.URL;
        } else {
          reqURL    = m_helper.baseURL + request.data.URL;
        }

        // Multiform Post requires using the same thread as the uniweb callback
        // I am still keeping the code for submitting as its own request type because I don't know
        // -how to build this out
        if( request.requestType == RequestType.MULTIFORMPOST ) {
          // queue the http request is the way unity would process it
          lock( m_threadLock ) {
            m_requestsForMainThread_threaded.Enqueue( request );
            // Releasing the slot lets Update's loop pick the request up from
            // m_requestsForMainThread_threaded.
            m_primaryRequestsInFlight_threaded--;
          }
        } else {
          string msgToSend;

          msgToSend = reqURL;
          // A URL containing this substring is sent as given, without the base prefix.
          if (request.data.URL.Contains("omniata")) {
            msgToSend = request.data.URL;
          }
          
          string verb = "GET";

          bool hasVerb = !string.IsNullOrEmpty(request.data.HTTPVerb);

          if (hasVerb) {
            verb = request.data.HTTPVerb;
          }

          // For a POST with StringData the method is always "POST", and verb reaches only the auth
          // header.
          if (request.requestType == RequestType.POST)
          {
            if (!hasVerb) {
              verb = "POST";
            }

            if (request.data.StringData != null) {
              byte[] bytes;
              // Produces the body bytes and may rewrite the URL that is sent.
              m_helper.PrepareDataToSend(request.data, msgToSend, out bytes, out msgToSend);
              http.method = "POST";
              http.uri = new Uri(msgToSend);
              http.Bytes  = bytes;
              http.headers.Set("Content-Type", "application/x-www-form-urlencoded");
            } else {
              http.method = verb;
              http.uri = new Uri(msgToSend);
              http.Bytes  = null;
              // The http object is reused across sends, so a Content-Type left from an earlier
              // POST is removed.
              http.headers.Pop("Content-Type");
            }
          } else {
            http.method = verb;
            http.uri = new Uri(msgToSend);
            http.Bytes  = null;
            http.headers.Pop("Content-Type");
          }
          
          request.uri = http.uri;
          // A stopwatch per send, as the two workers may send at once.
          Stopwatch sw = Stopwatch.StartNew();
          // Cleared on every attempt so that one request's Authorization header never carries over
          // to the next.
          http.headers.Pop("Authorization");
          if(request.usesCredentials) {
            m_helper.authHelper.TryFillAuthHeader(request.username, request.password, request.serverAuthDir, verb, http);
          }

          http.SendThreadSafe();

          while( !http.isDone ) {
            System.Threading.Thread.Sleep( 25 );
          }

          // A primary worker replaced by Reset returns here without delivering the response or
          // retrying.
          if(!analytics &&  Thread.CurrentThread.ManagedThreadId != m_currentThreadId ) {
            Debug.Log("********** Cancelling Thread " + Thread.CurrentThread.ManagedThreadId);
            return;
          }
          
          m_lastResponseTimeMilliseconds = (int)sw.ElapsedMilliseconds;

          // The error is logged through the main thread, and continue jumps to the loop condition,
          // so it counts as a retry.
          if ( http.exception != null ) {
            MainThreadQueue.Enqueue(() => {
              DBG.Log("Uniweb Exception: " + http.exception.Message, DBG.LogSeverity.ERROR, DBG.Category.Server);
            });
            
            tryAgain    = true;
            m_numRetries++;
            retryLog = retryLog + "uniweb_exception: " + http.exception.Message + ", ";
            continue;
          }
          if (http.response.status == 401) {
            Debug.Log("attempting to authenticate for user " + request.username);
            // The helper builds an auth header from the 401 response, and the next attempt adds it
            // through TryFillAuthHeader.
            m_helper.authHelper.GenerateAuthHeader(request.username, http.response);
            retryLog += "http_unauth_code, ";
            tryAgain    = true;
            m_numRetries++;
            continue;
          }

          RequestCallbackThreaded( http, request );
        }

        tryAgain = false;
      } catch( Exception e ) {
        Debug.LogError( e.Message );
        retryLog = retryLog + "loop_exception: " + e.Message + ", ";
        tryAgain    = true;
        m_numRetries++;
      }
    } while( tryAgain == true && m_numRetries < 6 );

    // Reached only when the retries ran out. The wait flag stays set, so Update's timeout check
    // can report a primary request that failed this way.
    if(tryAgain && m_numRetries > 1) {
      MainThreadQueue.Enqueue(() => {
        Util.ShowNetworkErrorPopup("SendToServerThreaded", retryLog);
      });
    }
  }
  
  public void ClearAuthCache() {
    m_helper.authHelper.ClearCache();
  }
  public string GetErrorLog() {
    return string.Empty;
  }

  public string GetErrorType() {
    return string.Empty;
  }

  public bool IsExperiencingNetworkIssues() {
    return false;
  }

  public double GetMedianLatency() {
    return 0.0;
  }

  /// <summary>
  /// Called on the worker after an HTTP exchange. A request with no callback releases the wait flag
  /// and its in-flight slot here. A request with a callback gets a fresh result object and is
  /// queued for Update, which releases the slot after running the callbacks.
  /// </summary>
  private void RequestCallbackThreaded( HTTP.Request http, OpenRequest req ) {
    // if we are not waiting for a response, set the flag to false to prevent a halt in the queue
    if( req.isSecondaryMsg == false && req.callback == null ) {
      lock( m_timeoutLock ) {
        m_waitingOnServerMessageThreaded = false;
      }
    }

    if (m_numRetries > 1) {
      DBG.Log("retryLog\" numRetriesForSuccess=\"" + m_numRetries, DBG.LogSeverity.WARN);
    }

    if ( req.callback != null ) {
      // Create the data transfer object to sent back
      ServerTransportData thisObj = new ServerTransportData();
      thisObj.URL = req.data.URL;
      
      HTTP.Response res = http.response;
      if ( res.Text != null ) {
        thisObj.StringData = res.Text;
      }
      
      if (req.isSecondaryMsg == false) {
        lock( m_timeoutLock ) {
          m_waitingOnServerMessageThreaded = false;
        }
      }
      
      // Only 200 and 204 count as success; any other status, such as 500, is reported as NOTFOUND.
      if ( res.status == 200 || res.status == 204 ) {
        thisObj.ByteData = null; // no binary data over http req
        thisObj.Success = true;
        if (res.status == 204) {
          thisObj.RetCode = ServerTransportData.ReturnCode.NOCONTENT;
        } else {
          thisObj.RetCode = ServerTransportData.ReturnCode.OK;
        }
      } else {
        thisObj.Success = false;
        thisObj.RetCode = ServerTransportData.ReturnCode.NOTFOUND;
      }

      // ExtraData is carried over because req.data is replaced with the response object.
      object extraData = req.data.ExtraData;
      req.data = thisObj;
      req.data.ExtraData = extraData;
      lock( m_threadLock ) {
        m_openRequests_threaded.Add( req );
      }
    } else {
      // decrement inflight msg count
      if( req.isSecondaryMsg == false ) {
        lock( m_threadLock ) {
          m_primaryRequestsInFlight_threaded--;
        }
      }
    }
  }

  /// <summary>
  /// Primary worker loop. It exits during maintenance or once its id is no longer current, and it
  /// sends one request per pass. When the queue is empty it resets the signal under m_threadLock,
  /// so a Set from Update, made under the same lock, is not lost.
  /// </summary>
  private void ThreadWorkerThreaded()
  {
    while(true)
    {
      if (m_helper.serverMaintenance)
        return;

      if(Thread.CurrentThread.ManagedThreadId != m_currentThreadId)
      {
        Debug.Log("********** Killed Thread " + Thread.CurrentThread.ManagedThreadId);
        return;
      }

      OpenRequest request = null;
      lock( m_threadLock ) {
        if( m_sentRequestQueue_threaded.Count > 0 ) {
          request = m_sentRequestQueue_threaded.Dequeue();
        } else {
          m_threadWorkSignal.Reset();
        }
      }
      // During a persistence error, a request taken from the queue is dropped without being sent.
      if( request != null && GlobalVars.inPersistenceError == false ) {
        if( request.data.HasSessionParams ) {
          // Requests with session params get the current unwarped time appended just before they
          // are sent.
          request.data.URL += string.Format( "&device_time={0}", Main.getUnwarpedTime() );
        }
        SendToServerThreaded( primaryHttp, request, false );
      } else {
        m_threadWorkSignal.Reset();
      }
      
      // gate check for abortion with the right thread id
      if(Thread.CurrentThread.ManagedThreadId != m_currentThreadId)
      {
        Debug.Log("********** Killed Thread " + Thread.CurrentThread.ManagedThreadId);
        return;
      }

      // Blocks until Update pushes more work or Reset wakes the worker so that it can exit.
      m_threadWorkSignal.WaitOne();
    }
  }

  /// <summary>
  /// Secondary worker loop. It sends at most one request per wake on secondaryHttp and skips the
  /// thread-id check, so it ends only through CloseTransport. Update signals it on each frame while
  /// its queue is not empty.
  /// </summary>
  private void AnalyticsWorkerThread()
  {
    while(true)
    {
      if(m_secondaryCommunicationsQueue.Count > 0)
      {
        OpenRequest request = m_secondaryCommunicationsQueue.Dequeue() as OpenRequest;
        if(request != null)
        {
          SendToServerThreaded(secondaryHttp, request, true);
        }
      }
      
      m_secondaryCommunicationThreadWorkSignal.Reset();
      m_secondaryCommunicationThreadWorkSignal.WaitOne();
    }
  }
}
