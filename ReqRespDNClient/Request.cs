/*
 * Provides an HTTP client configured through static fields that sends numbered requests and named
 * API calls to a host. It also installs process-wide crash handlers, keeps a size-capped text log,
 * and reads the registry for installed .NET Framework versions and enabled SChannel protocols.
 * Callers set the host, port, log path and session IDs before sending. Each send fixes the TLS
 * protocol set once, builds a fresh HttpWebRequest, copies cookies from and back to one shared
 * container, and may retry once. SendRequest parses an "RC:<code>\n<data>" reply, polls
 * long-running results by their async ID, and captures the login session ID; send failures are
 * logged through RecordErrMsg, which serializes writers with a lock.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Collections;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;


namespace ReqRespDNClient
{
  public class Request
  {

    /// <summary>
    /// Result codes from the host and from the client itself. SendRequest treats any value with the
    /// high bit set (0x80000000 and above) as a failure, and S_SUCCESS as the only plain success.
    /// </summary>
    public enum rrCode : uint
    {
      S_SUCCESS = 0x00000000,
      E_UNKNOWN = 0xffffffff,
      E_BAD_REQUEST = 0x80000001,
      E_UNKNOWN_REQUESTID = 0x80000002,
      E_BAD_OR_MISSING_PARAMS = 0x80000003,
      E_UNINITIALIZED = 0x80000004,
      E_CANT_CONTACT_HOST = 0x80000005,
      E_MALFORMED_DATA = 0x80000006,
      E_REQUEST_FAILED = 0x80000007,
      E_SERVER_EXCEPTION = 0x80000008,
      E_TIMEOUT = 0x80000009,
      E_TEXT_CONVERSION_ERROR = 0x8000000a,
      E_BAD_SECURITY = 0x8000000b,
      E_COMPRESSION_FAILURE = 0x8000000c,
      E_NO_SESSION = 0x8000000d,
      E_LONG_RUNNING_TXN = 0x8000000e,
      E_CANT_CONVERT_TO_UNICODE = 0x8000000f,
      E_INVALID_SESSIONID = 0x80000010,
      E_SATELLITE_NOT_CONNECTED = 0x80000011,
      E_DISCONNECTED_FROM_THREAD = 0x80000012,
      E_SATELLITES_NOT_SUPPORTED = 0x80000013,
      E_REQRESP_FORM_HEADER = 0x80000014,
      E_WRONG_APP = 0x80000015,
      E_BAD_REQ_DATA = 0x80000016,
      E_SLAVE_NOT_MONITORING = 0x80000017
    };

    /// <summary>
    /// Shared by both crash handlers, so only the first unhandled exception in the process is
    /// written to the log; later ones go straight to process exit.
    /// </summary>
    private static bool bFirstException = true;

    /// <summary>
    /// Must run before any form or control is created, since SetUnhandledExceptionMode is rejected
    /// by WinForms once windows exist. After this, UI-thread exceptions reach
    /// ThreadExceptionHandler and all other unhandled exceptions reach
    /// CurrentDomain_UnhandledException.
    /// </summary>
    public static void EnableExceptionHandling()
    {
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

      Application.ThreadException += new ThreadExceptionEventHandler(ThreadExceptionHandler);
      Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
    }

    private static void ThreadExceptionHandler(object sender, ThreadExceptionEventArgs t)
    {
      // Logging is attempted once. Exit code 4 still ends the process on every call, so the
      // application never continues after a UI-thread exception.
      if (true == bFirstException)
      {
        bFirstException = false;
        // Any exception thrown while formatting or logging is swallowed so that the Exit call
        // below is still reached.
        try
        {
          String str = t.ToString();
          str += "    ";
          if (null != t.Exception)
          {
            str += t.Exception.ToString();
          }
          else
          {
            str += "Null exception";
          }
          RecordErrMsg("ThreadExceptionHandler", str);
        }
        catch (Exception)
        {
          ;
        }
      }
      System.Environment.Exit(4);
    }
    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      // Same pattern as the UI-thread handler, but exits with code 5, so the two crash paths can
      // be told apart by exit code.
      if (true == bFirstException)
      {
        bFirstException = false;
        try
        {
          String str = e.ToString();
          str += "    ";
          if (null != e.ExceptionObject)
          {
            str += e.ExceptionObject.ToString();
          }
          else
          {
            str += "Null exception";
          }
          RecordErrMsg("CurrentDomain_UnhandledException", str);
        }
        catch (Exception)
        {
          ;
        }
      }
      System.Environment.Exit(5);
    }


    /// <summary>
    /// Cookie jar shared by every Request instance and every thread. Each send copies matching
    /// cookies from it into a private per-request container and merges response cookies back,
    /// locking on this object both times.
    /// </summary>
    static private CookieContainer cookieContainer = new CookieContainer();

    /// <summary>
    /// When null or empty, RecordErrMsg writes only to the console and skips the file.
    /// </summary>
    public static string sLogFilePath = null;
    /// <summary>
    /// Size in bytes at which RecordErrMsg trims the log file; a quarter of this value is cut from
    /// the front.
    /// </summary>
    public static int sMaxLogFileSize = 20000000;
    /// <summary>
    /// Combined with sPort as "{host}:{port}" to build the request URL, so any scheme must be part
    /// of this string.
    /// </summary>
    public static string sHostServer = "127.0.0.1";
    public static UInt16 sPort = 0;
    /// <summary>
    /// When non-null, this server replaces sHostServer for SendExternalAPIRequest only. The
    /// alternate port does the same when it is non-zero.
    /// </summary>
    public static string sAlternateAPIHostServer = null;
    public static UInt16 sAlternateAPIHostPort = 0;

    /// <summary>
    /// Serializes RecordErrMsg callers so log trimming and appending from different threads do not
    /// interleave.
    /// </summary>
    static private Object logWriteLockObj = new Object();


    // Request IDs.
    private const int RID_PING_HOST = 6;
    /// <summary>
    /// A successful reply to this request has its &lt;SID&gt; value stored as appSessionID, which
    /// later requests send as a header.
    /// </summary>
    private const int RID_CLIENT_LOGIN = 30;
    /// <summary>
    /// This request and the ping request use a 5-second timeout instead of 30 seconds.
    /// </summary>
    private const int RID_SECURE_PING_HOST = 32;
    private const int RID_DATA_EXCHANGE_PUT = 34;
    private const int RID_DATA_EXCHANGE_GET = 35;
    /// <summary>
    /// Sent repeatedly while the host answers E_LONG_RUNNING_TXN. A reply to this ID that is still
    /// long-running returns to the polling caller instead of starting a nested poll.
    /// </summary>
    private const int RID_GET_LONG_RUNNING_TXN_RESULT = 40;

    private const int RID_GET_MONITOR_STATUS = 202;
    private const int RID_SEND_DEVICE_PROPS = 232;

    private const int RID_PS_GETSTATID = 248;
    private const int RID_PS_RECORDSTAT = 249;
    private const int RID_PS_GETSCRIPTDATA = 250;
    private const int RID_PS_STORESCRIPTDATA = 251;
    private const int RID_SEND_EMAIL = 252;

    private const int RID_GET_CUSTOM_PROP = 278;
    private const int RID_SIMPLE_GET_PROP_FOR_SERVER = 318;
    private const int RID_SET_CUSTOM_PROP = 325;

    private const int RID_TO_LOG = 350;
    private const int RID_RUN_ACTION = 383;
    private const int RID_SET_MONITOR_STATUS = 412;


    /// <summary>
    /// Per-instance choice of body encoding for SendRequest: UTF-8 when true, UTF-16 little-endian
    /// (UnicodeEncoding) when false.
    /// </summary>
    public bool bForceUTF8 = false;


    /// <summary>
    /// Guards the two session IDs and the one-time security-protocol setup.
    /// </summary>
    static private Object globalsLockObj = new Object();

    /// <summary>
    /// Sent as the APP_SESSIONID header by SendRequest, and also set from a successful client-login
    /// reply.
    /// </summary>
    static private String appSessionID = null;
    /// <summary>
    /// Sent as the APP_SESSIONID header by SendExternalAPIRequest. When it is empty, the call
    /// proceeds without the header and only logs the omission.
    /// </summary>
    static private String apiSessionID = null;

    static private bool bSecurityProtocolSet = false;


    /// <summary>
    /// Carries QuickSendRequest's arguments to a worker thread, because ThreadStart takes no
    /// parameters.
    /// </summary>
    private class SendParams
    {
      public Request pThis;
      public uint requestID;
      public String xmlPayload;
      public bool bRetryOnError;
      public String caller;

      /// <summary>
      /// The reply data and code are written to locals and discarded; failures only reach the log.
      /// </summary>
      public void DoSend()
      {
        String returnedData = "";
        rrCode retCode = rrCode.E_UNKNOWN;
        pThis.SendRequest(
            requestID, xmlPayload, ref returnedData, ref retCode,
            bRetryOnError, caller);
      }
    };


    public Request()
    {
      return;
    }

    public static void SetSessionID(string sessID)
    {
      lock (globalsLockObj)
      {
        appSessionID = sessID;
      }
    }
    public static void SetAPISessionID(string sessID)
    {
      lock (globalsLockObj)
      {
        apiSessionID = sessID;
      }
    }

    /// <summary>
    /// Double-checked initialization: the unlocked flag test skips the lock on later calls, and the
    /// test inside the lock stops two first callers from both running the probe.
    /// </summary>
    private void SetSupportedSecurityProtocol()
    {
      if (bSecurityProtocolSet)
      {
        return;
      }
      lock (globalsLockObj)
      {
        if (bSecurityProtocolSet)
        {
          return;
        }

        // protocolAdjustment is the first case index included in a pass. Each
        // NotSupportedException raises it by one, dropping the newest protocol left in the mask.
        // Example: if Tls13 is refused, the second pass sets Tls12|Tls11|Tls|Ssl3.
        int tryProtocol = 0;
        int protocolAdjustment = 0;
        String protocolsTryed = "";
        for (; ; )
        {
          try
          {
            SecurityProtocolType spType = SecurityProtocolType.SystemDefault;
            // Resets to SystemDefault first, so the property holds an accepted value whenever a
            // later assignment throws.
            ServicePointManager.SecurityProtocol = spType;
            protocolsTryed = "";

            int protocolParam = 0;
            tryProtocol = protocolAdjustment;
            // ORs every protocol from index tryProtocol through 4 into one mask; indexes 5 to 19
            // fall to default and add nothing.
            while (tryProtocol < 20)
            {
              switch (tryProtocol)
              {
              case 0:
                protocolsTryed += "TLS1.3 ";
                protocolParam |= (int)SecurityProtocolType.Tls13;
                break;
              case 1:
                protocolsTryed += "TLS1.2 ";
                protocolParam |= (int)SecurityProtocolType.Tls12;
                break;
              case 2:
                protocolsTryed += "TLS1.1 ";
                protocolParam |= (int)SecurityProtocolType.Tls11;
                break;
              case 3:
                protocolsTryed += "TLS1.0 ";
                protocolParam |= (int)SecurityProtocolType.Tls;
                break;
              case 4:
                protocolsTryed += "SSL3 ";
                protocolParam |= (int)SecurityProtocolType.Ssl3;
                break;

              default:
                break;
              }

              ++tryProtocol;
            }
            // Once protocolAdjustment reaches 5, the mask is 0, which equals SystemDefault. That
            // value was already accepted above, so the loop ends there at the latest.
            ServicePointManager.SecurityProtocol = (SecurityProtocolType)protocolParam;

            break;
          }
          catch (NotSupportedException e)
          {
            RecordErrMsg("SetSupportedSecurityProtocol", String.Format("Exception trying to set protocol at i={0}, {1}.   Msg={2}", tryProtocol, protocolsTryed, e.Message));
            protocolAdjustment = protocolAdjustment + 1;
          }
        }
        bSecurityProtocolSet = true;
        RecordErrMsg("SetSupportedSecurityProtocol", String.Format("Settled at i={0}, {1}.", protocolAdjustment, protocolsTryed));

      }
    }


    /// <summary>
    /// Issues a GET of "{host}:{port}?API={apiFunction}&amp;{parameters}" and returns the UTF-8
    /// body in returnedData. Returns true only when a response was read; HTTP errors surface as
    /// exceptions from GetResponse and are logged.
    /// </summary>
    public bool SendExternalAPIRequest(
        string apiFunction,
        string parameters,
        ref string returnedData,
        bool bRetryOnError,
        string caller)
    {
      SetSupportedSecurityProtocol();

      // Each alternate setting is used only when present: a non-null host and a non-zero port.
      // Otherwise the shared SendRequest setting applies.
      string sHostServerParam = sAlternateAPIHostServer;
      if (null == sHostServerParam)
      {
        sHostServerParam = sHostServer;
      }
      UInt16 sPortParam = sAlternateAPIHostPort;
      if (0 == sPortParam)
      {
        sPortParam = sPort;
      }
      // A host shorter than two characters counts as unset, and the call fails without any network
      // activity.
      if ((null == sHostServerParam) || (sHostServerParam.Length < 2))
      {
        RecordErrMsg(String.Format("SendExternalAPIRequest[{0}]", caller), "Host not set");
        return false;
      }
      if ((0 == sPortParam) || (sPortParam > 65535))
      {
        RecordErrMsg(String.Format("SendExternalAPIRequest[{0}]", caller), "Port not set");
        return false;
      }
      if (null == parameters)
      {
        parameters = "";
      }

      // These ServicePointManager settings are process-wide, so they also affect every other
      // HttpWebRequest made in the process.
      ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
      ServicePointManager.Expect100Continue = false;
      ServicePointManager.UseNagleAlgorithm = false;

      bool bSucceeded = false;
      int sendTryCount = 0;
      do
      {
        if (0 != sendTryCount)
        {
          RecordErrMsg(String.Format("SendExternalAPIRequest[{0}]", caller), "Retrying previous failed call");
        }

        try
        {
          // Send a simple request and listen for a result.
          string URL = String.Format("{0}:{1}?API={2}",
              sHostServerParam, sPortParam,
              apiFunction);
          if ((null != parameters)
           && (0 != parameters.Length))
          {
            // Example: apiFunction "Status" with parameters "a=1" gives "...?API=Status&a=1".
            // Parameters that already begin with '&' are appended unchanged.
            if ('&' != parameters[0])
            {
              URL += '&';
            }
            URL += parameters;
          }

          Uri uri = new Uri(URL);
          HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(URL);
          // A fresh container per request lets the shared jar stay locked only for the copy rather
          // than for the whole network call.
          httpReq.CookieContainer = new CookieContainer();
          lock (cookieContainer)
          {
            CookieCollection cookies = cookieContainer.GetCookies(uri);
            httpReq.CookieContainer.Add(cookies);
          }

          String processName = Process.GetCurrentProcess().ProcessName;
          httpReq.UserAgent = String.Format("Mozilla/4.0 (compatible; MSIE+9.0; PA_ReqRespDN-{0})", processName);
          httpReq.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
          // The connection closes after each call, so every attempt opens a new TCP/TLS connection
          // with the 30-second timeout below.
          httpReq.KeepAlive = false;
          httpReq.Method = "GET";
          httpReq.Timeout = 30 * 1000;

          if ((null != apiSessionID)
              && (apiSessionID.Length != 0))
          {
            httpReq.Headers.Add(String.Format("APP_SESSIONID:{0}", apiSessionID));
          }
          else
          {
            RecordErrMsg(String.Format("SendExternalAPIRequest[{0}]", caller), "No sessionID to send");
          }

          using (WebResponse response = httpReq.GetResponse())
          {
            StreamReader sr = new StreamReader(response.GetResponseStream(),
                new UTF8Encoding());
            returnedData = sr.ReadToEnd();
            bSucceeded = true;
            response.Close();
          }
          // Merges cookies set by the response back into the shared jar, keeping session cookies
          // across calls and instances.
          lock (cookieContainer)
          {
            CookieCollection cookies = httpReq.CookieContainer.GetCookies(uri);
            cookieContainer.Add(cookies);
          }
        }
        catch (Exception e)
        {
          StringBuilder buf = new StringBuilder();
          buf.AppendFormat("Exception: Msg={0}, Source={1}, Stack={2}, Host={3}:{4}",
              e.Message, e.Source, e.StackTrace, sHostServerParam, sPortParam.ToString());
          RecordErrMsg(String.Format("SendExternalAPIRequest[{0}]", caller), buf.ToString());
        }

        // Unlike SendRequest, this loop also stops on success, giving at most two attempts when
        // bRetryOnError is true.
        if (!bRetryOnError || bSucceeded)
        {
          break;
        }
        ++sendTryCount;
      } while (2 > sendTryCount);

      return bSucceeded;
    }


    /// <summary>
    /// Fire-and-forget: SendRequest runs on a new thread and this method returns immediately, so
    /// the caller gets neither the result nor the reply data.
    /// </summary>
    public void QuickSendRequest(uint requestID, string xmlPayload, bool bRetryOnError,
        string caller)
    {
      SetSupportedSecurityProtocol();

      SendParams pParam = new SendParams();
      pParam.pThis = this;
      pParam.requestID = requestID;
      pParam.xmlPayload = xmlPayload;
      pParam.bRetryOnError = bRetryOnError;
      pParam.caller = caller;

      Thread sendThread = new Thread(new ThreadStart(pParam.DoSend));
      sendThread.Start();
    }

    /// <summary>
    /// Sends requestID to "{host}:{port}/SIMPLEREQUEST?RID=n", as a GET when the payload is empty
    /// and as a POST otherwise. Expects an "RC:&lt;decimal code&gt;\n&lt;data&gt;" reply; on true,
    /// retCode holds a non-error code and returnedData holds the text after the first newline.
    /// </summary>
    public bool SendRequest(uint requestID, string xmlPayload, ref string returnedData,
        ref rrCode retCode, bool bRetryOnError,
        string caller)
    {
      SetSupportedSecurityProtocol();
      // Starts as E_UNKNOWN so every early return and every exception path reports a failure code.
      retCode = rrCode.E_UNKNOWN;

      if ((null == sHostServer) || (sHostServer.Length < 2))
      {
        RecordErrMsg(String.Format("SendRequest[{0}:{1}]", caller, requestID), "Host not set");
        return false;
      }
      if ((0 == sPort) || (sPort > 65535))
      {
        RecordErrMsg(String.Format("SendRequest[{0}:{1}]", caller, requestID), "Port not set");
        return false;
      }
      if (null == xmlPayload)
      {
        xmlPayload = "";
      }
      // A request ID of 0 is refused, because the host needs a real RID in the query string.
      if (0 == requestID)
      {
        RecordErrMsg(String.Format("SendRequest[{0}:{1}]", caller, requestID), "RID not set");
        return false;
      }
      ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
      ServicePointManager.Expect100Continue = false;
      ServicePointManager.UseNagleAlgorithm = false;
      int sendTryCount = 0;
      do
      {
        if (0 != sendTryCount)
        {
          RecordErrMsg(String.Format("SendRequest[{0}:{1}]", caller, requestID), "Retrying previous failed call");
        }

        try
        {
          // Send a simple request and listen for a result.
          string URL = String.Format("{0}:{1}/SIMPLEREQUEST?RID={2}", sHostServer, sPort, requestID);
          Uri uri = new Uri(URL);
          HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(URL);
          httpReq.CookieContainer = new CookieContainer();
          lock (cookieContainer)
          {
            CookieCollection cookies = cookieContainer.GetCookies(uri);
            httpReq.CookieContainer.Add(cookies);
          }

          String processName = Process.GetCurrentProcess().ProcessName;
          httpReq.UserAgent = String.Format("Mozilla/4.0 (compatible; MSIE+9.0; PA_ReqRespDN-{0})", processName);
          httpReq.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
          httpReq.KeepAlive = false;
          httpReq.Method = "GET";
          httpReq.Timeout = 30 * 1000;
          if ((RID_PING_HOST == requestID)
              || (RID_SECURE_PING_HOST == requestID))
          {
            httpReq.Timeout = 5 * 1000;
          }

          // The encoding chosen here must match what the host expects for this request. The reply
          // is always read as UTF-8, whichever encoding the body used.
          byte[] textBytes = null;
          if (bForceUTF8)
          {
            textBytes = new UTF8Encoding().GetBytes(xmlPayload);
          }
          else
          {
            textBytes = new UnicodeEncoding().GetBytes(xmlPayload);
          }

          // An empty payload encodes to zero bytes, so the request stays a GET with no body or
          // content type.
          if (0 != textBytes.Length)
          {
            httpReq.Method = "POST";
            httpReq.ContentType = "application/octet-stream";
            httpReq.ContentLength = textBytes.Length;
          }

          if ((null != appSessionID)
              && (appSessionID.Length != 0))
          {
            httpReq.Headers.Add(String.Format("APP_SESSIONID:{0}", appSessionID));
          }

          // The body is written only after all headers are set, because headers cannot change once
          // the request stream is open.
          if (0 != textBytes.Length)
          {
            using (Stream reqStream = httpReq.GetRequestStream())
            {
              reqStream.Write(textBytes, 0, textBytes.Length);
              reqStream.Close();
            }
          }

          String dataIn;
          using (WebResponse response = httpReq.GetResponse())
          {
            StreamReader sr = new StreamReader(response.GetResponseStream(),
                new UTF8Encoding());

            dataIn = sr.ReadToEnd();
            response.Close();
          }

          lock (cookieContainer)
          {
            CookieCollection cookies = httpReq.CookieContainer.GetCookies(uri);
            cookieContainer.Add(cookies);
          }
          // Example: "RC:0\n<SID>ab</SID>" gives sRC "0", retCode S_SUCCESS and returnedData
          // "<SID>ab</SID>". A reply with no newline makes brk -1, so Substring throws and the
          // parse catch below logs the reply.
          if (dataIn.IndexOf("RC:") == 0)
          {
            int brk = dataIn.IndexOf("\n");
            string sRC = dataIn.Substring(3, brk - 3);
            try
            {
              retCode = (rrCode)Convert.ToUInt32(sRC);
              returnedData = dataIn.Substring(brk + 1, dataIn.Length - (brk + 1));
              // The requested operation is going to be processed asynchronously
              // so we're expected to call the hub back with the async req id
              // to get the actual result data.
              // We wait for the requested operation to finish, then we return
              // its resulting data in the returnedData param.
              if (rrCode.E_LONG_RUNNING_TXN == retCode)
              {
                // check requestID to prevent infinite recursion from weird server bugs.
                if (RID_GET_LONG_RUNNING_TXN_RESULT == requestID)
                {
                  return true;
                }
                bool bExceptionalExit = false;
                do
                {
                  int ofsSTag = returnedData.IndexOf("<ASYNCREQID>");
                  int ofsETag = returnedData.IndexOf("</ASYNCREQID>");
                  if ((-1 == ofsSTag) || (-1 == ofsETag))
                  {
                    bExceptionalExit = true;
                    break;
                  }
                  // 12 is the length of "<ASYNCREQID>", so the substring is the text between the
                  // tags.
                  ofsSTag += 12;
                  string asyncReqID = returnedData.Substring(ofsSTag, ofsETag - ofsSTag);
                  string payload = String.Format("<ASYNCREQID>{0}</ASYNCREQID>", asyncReqID);

                  SendRequest(RID_GET_LONG_RUNNING_TXN_RESULT,
                      payload, ref returnedData, ref retCode, true,
                      caller);
                } while (rrCode.E_LONG_RUNNING_TXN == retCode);
                // On this exit, retCode is still E_LONG_RUNNING_TXN, which has the high bit set,
                // so the check below also logs and returns false.
                if (bExceptionalExit)
                {
                  RecordErrMsg(String.Format("SendRequest[{0}:{1}]", caller, requestID), String.Format("Got E_LONG_RUNNING_TXN but missing ASYNCREQID"));
                }
              }

              // Error codes return false at once without a retry. Only exceptions and unrecognized
              // replies reach the retry step at the bottom of the loop.
              if ((uint)retCode >= 0x80000000)
              {
                RecordErrMsg(String.Format("SendRequest[{0}:{1}]", caller, requestID), String.Format("HTTPRequest failed with code {2}.  Payload=[{0}].  RetData=[{1}].  Host={3}:{4}", xmlPayload, returnedData, retCode, sHostServer, sPort.ToString()));
                return false;
              }
              else if ((rrCode.S_SUCCESS == retCode) && (RID_CLIENT_LOGIN == requestID))
              {
                int ofsSTag = returnedData.IndexOf("<SID>");
                int ofsETag = returnedData.IndexOf("</SID>");
                if ((-1 != ofsSTag) && (-1 != ofsETag))
                {
                  // 5 is the length of "<SID>". A login reply without both tags leaves
                  // appSessionID unchanged but still returns true.
                  ofsSTag += 5;
                  appSessionID = returnedData.Substring(ofsSTag, ofsETag - ofsSTag);
                }
              }
              return true;
            }
            catch (Exception e)
            {
              // After a parse failure, control falls through to the retry check, so with
              // bRetryOnError the whole request is sent again.
              RecordErrMsg(String.Format("SendRequest[{0}:{1}]", caller, requestID), String.Format("Exception parsing result from web: Msg={0}, Source={1}, Stack={2}.  rcVal={3}, Data={4}", e.Message, e.Source, e.StackTrace, sRC, dataIn));
            }
          }
          else
          {
            RecordErrMsg(String.Format("SendRequest[{0}:{1}] - data = {2}", caller, requestID,
                dataIn), "unrecognized response -- no RC:");
            // Callers that ignore the false result see this marker text instead of the host's
            // data.
            returnedData = "Error - Unrecognized Response";
          }
        }
        catch (Exception e)
        {
          StringBuilder buf = new StringBuilder();
          buf.AppendFormat("Exception: Msg={0}, Source={1}, Stack={2}, Host={3}:{4}",
              e.Message, e.Source, e.StackTrace, sHostServer, sPort.ToString());
          RecordErrMsg(String.Format("SendRequest[{0}:{1}]", caller, requestID), buf.ToString());
        }

        if (!bRetryOnError)
        {
          break;
        }
        ++sendTryCount;
      } while (2 > sendTryCount);

      return false;
    }

    public static bool IsIPv4Orv6Address(string hostNameOrIPAddress)
    {
      hostNameOrIPAddress = hostNameOrIPAddress.Trim();
      int colon1 = hostNameOrIPAddress.IndexOf(':');
      if ((-1 != colon1) && (-1 != hostNameOrIPAddress.IndexOf(':', colon1 + 1)))
      {
        // if it's got two colons, it's probably a v6 address.
        // No v6 parsing is being done however.
        return true;
      }

      string ipDigits = "0123456789";

      int dotCount = 0;
      for (int x = 0; x < hostNameOrIPAddress.Length; x++)
      {
        if (-1 == ipDigits.IndexOf(hostNameOrIPAddress[x]))
        {
          if ('.' == hostNameOrIPAddress[x])
          {
            dotCount++;
          }
          else
          {
            return false;
          }
        }
      }
      if (3 != dotCount)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Installed process-wide by both send methods. A certificate is accepted only when the
    /// platform reports no policy errors; any error is logged and the connection is refused.
    /// </summary>
    public static bool ValidateServerCertificate(
        object sender,
        X509Certificate certificate,
        X509Chain chain,
        SslPolicyErrors sslPolicyErrors)
    {
      if (sslPolicyErrors == SslPolicyErrors.None)
      {
        return true;
      }


      RecordErrMsg("Certificate error", String.Format("{0}", sslPolicyErrors));

      // Do not allow this client to communicate with unauthenticated servers.
      return false;
    }

    /// <summary>
    /// Writes to sLogFilePath plus "_final.txt", without taking the log lock and without size
    /// trimming. A null sLogFilePath concatenates as empty, which gives a relative "_final.txt".
    /// </summary>
    public static void RecordErrMsgFinal(string caller, string msg)
    {
      try
      {
        Process process = Process.GetCurrentProcess();
        string fullName = process.MainModule.FileName;
        string[] parts = fullName.Split('\\');
        // Takes the text after the last backslash of the main module path, so the line shows the
        // executable's file name with its extension.
        string fileName = parts[parts.Length - 1];
        int threadID = Thread.CurrentThread.ManagedThreadId;

        DateTime dt = DateTime.Now;
        // Produces a line such as "03-07-2024, 09:05:02.045, TID:00012, PID:04321, name, caller:
        // msg", with month first and zero-padded fields.
        String dateStr = String.Format("{0}-{1}-{2}, {3}:{4}:{5}.{6}, TID:{7}, PID:{8}, {9}, {10}: {11}",
                                dt.Month.ToString("D2"),
                                dt.Day.ToString("D2"),
                                dt.Year.ToString("D4"),
                                dt.Hour.ToString("D2"),
                                dt.Minute.ToString("D2"),
                                dt.Second.ToString("D2"),
                                dt.Millisecond.ToString("D3"),
                                threadID.ToString("D5"),
                                process.Id.ToString("D5"),
                                fileName,
                                caller,
                                msg);

        using (StreamWriter sw = File.AppendText(sLogFilePath + "_final.txt"))
        {
          sw.WriteLine(dateStr);

          sw.Flush();
        }
        return;
      }
      catch (Exception)
      {
        // There's nothing we can do if we can't record errors.
      }
    }

    /// <summary>
    /// Always echoes msg to the console. The file append needs a non-empty path, a non-null msg and
    /// a non-null caller.
    /// </summary>
    public static void RecordErrMsg(string caller, string msg)
    {
      lock (logWriteLockObj)
      {
        try
        {
          Console.WriteLine(msg);
        }
        catch (Exception)
        {
          ;
        }
        if ((null != sLogFilePath) && (null != msg) && (null != caller) && (0 != sLogFilePath.Length))
        {
          try
          {
            char[] charsToTrim = { '\"' };
            // Surrounding double quotes are stripped and written back to the shared field, so a
            // quoted path from a command line or config also works for later calls.
            sLogFilePath = sLogFilePath.Trim(charsToTrim);
            FileInfo finfo = new FileInfo(sLogFilePath);
            // For a log that does not exist yet, FileInfo.Length throws FileNotFoundException. The
            // catch below swallows it, and the append step then creates the file.
            if (finfo.Length > sMaxLogFileSize)
            {
              // Example with the default cap: a 20,000,001-byte log drops its first 5,000,000
              // bytes and keeps the remaining 15,000,001. The cut may fall in the middle of a
              // line.
              int woff = sMaxLogFileSize / 4;
              try
              {
                using (FileStream fstrmOut = File.Open(sLogFilePath + ".tmp", FileMode.Create))
                {
                  using (FileStream fstrmIn = File.Open(sLogFilePath, FileMode.Open))
                  {
                    fstrmIn.Position = woff;
                    // The copy streams in 1,000,000-byte chunks, so the whole log is never held in
                    // memory.
                    Byte[] buf = new Byte[1 * 1000 * 1000];
                    while (true)
                    {
                      int dataRead = fstrmIn.Read(buf, 0, buf.Length);
                      if (0 == dataRead)
                      {
                        break;
                      }
                      fstrmOut.Write(buf, 0, dataRead);
                    }
                  }
                }
              }
              catch (Exception)
              {
                // The log is left as it is when it could not be copied.
                throw;
              }
              // The original is deleted only after the copy completed. A failed copy is rethrown
              // to the outer catch, which skips these steps.
              finfo.Delete();
              finfo = new FileInfo(sLogFilePath + ".tmp");
              finfo.MoveTo(sLogFilePath);
            }
          }
          catch (Exception)
          {
            // There's nothing we can do if we can't record errors.
          }
          try
          {
            Process process = Process.GetCurrentProcess();
            String processName = process.ProcessName;

            int threadID = Thread.CurrentThread.ManagedThreadId;

            DateTime dt = DateTime.Now;
            String dateStr = String.Format("{0}-{1}-{2}, {3}:{4}:{5}.{6}, TID:{7}, PID:{8}, {9}, {10}: {11}",
                                        dt.Month.ToString("D2"),
                                        dt.Day.ToString("D2"),
                                        dt.Year.ToString("D4"),
                                        dt.Hour.ToString("D2"),
                                        dt.Minute.ToString("D2"),
                                        dt.Second.ToString("D2"),
                                        dt.Millisecond.ToString("D3"),
                                        threadID.ToString("D5"),
                                        process.Id.ToString("D5"),
                                        processName,
                                        caller,
                                        msg);

            // Appending runs even when trimming failed, so the message is still recorded in the
            // untrimmed file.
            using (StreamWriter sw = File.AppendText(sLogFilePath))
            {
              sw.WriteLine(dateStr);

              sw.Flush();
            }
            return;
          }
          catch (Exception)
          {
            // There's nothing we can do if we can't record errors.
          }
        }
      }
    }

    /// <summary>
    /// Lists 4.5-and-later entries first, then the older versions found under the other NDP
    /// subkeys.
    /// </summary>
    public static List<string> GetInstalledDotNetVersions()
    {
      List<string> returnVals = Get45PlusFromRegistry();
      List<string> returnVals2 = Get1To45VersionFromRegistry();

      foreach (string s in returnVals2)
      {
        returnVals.Add(s);
      }

      return returnVals;
    }

    /// <summary>
    /// Ignores empty or whitespace-only versions. Example: version "2.0.50727.4927" with spLevel
    /// "2" adds "2.0.50727.4927 Service Pack 2".
    /// </summary>
    private static void AddVersionToList(ref List<string> retVal, string version, string spLevel = "")
    {
      version = version.Trim();
      if (string.IsNullOrEmpty(version))
      {
        return;
      }

      string addon = "";
      if (!string.IsNullOrEmpty(spLevel))
      {
        addon = " Service Pack " + spLevel;
      }

      retVal.Add(string.Format("{0}{1}", version, addon));
    }

    /// <summary>
    /// Reports protocol subkeys under the SCHANNEL Protocols key whose Client\Enabled value is
    /// non-zero. Protocols with no Client key or no Enabled value are left out, as are protocols
    /// whose lookup throws.
    /// </summary>
    public static List<string> GetSChannelSupportedProtocols()
    {
      List<string> returnVals = new List<string>();
      using (RegistryKey baseKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols"))
      {
        foreach (string protocolName in baseKey.GetSubKeyNames())
        {
          try
          {
            RegistryKey protocol = baseKey.OpenSubKey(protocolName);
            if (null != protocol)
            {
              RegistryKey client = protocol.OpenSubKey("Client");
              if (null != client)
              {
                object val = client.GetValue("Enabled");
                // Convert.ToInt32 accepts the DWORD value and numeric strings alike; any other
                // value throws, and that protocol is skipped by the catch below.
                if ((null != val) && (0 != System.Convert.ToInt32(val)))
                {
                  returnVals.Add(protocolName);
                }
              }
            }
          }
          catch (Exception)
          {
            ;
          }
        }
      }

      return returnVals;
    }

    private static List<string> Get1To45VersionFromRegistry()
    {
      List<string> returnVals = new List<string>();
      using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
      {
        foreach (string versionKeyName in ndpKey.GetSubKeyNames())
        {
          // "v4" is left to Get45PlusFromRegistry, which reads its Full subkey.
          if (versionKeyName == "v4")
          {
            // skip .Net 4.0/4.5
            continue;
          }
          if (versionKeyName.StartsWith("v"))
          {
            RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
            string name = (string)versionKey.GetValue("Version", "");
            string sp = versionKey.GetValue("SP", "").ToString();
            string install = versionKey.GetValue("Install", "").ToString();
            // An entry with a Version but no Install value is listed as is. One with Install "1"
            // is listed only when it also has an SP value.
            if (string.IsNullOrEmpty(install)) //no install info, must be later
            {
              AddVersionToList(ref returnVals, name);
            }
            else if (!string.IsNullOrEmpty(sp) && install == "1")
            {
              AddVersionToList(ref returnVals, name, sp);
            }
            // With no Version on the version key itself, its subkeys are examined with the same
            // rules. Those also accept Install "1" without an SP.
            if (string.IsNullOrEmpty(name))
            {
              foreach (string subKeyName in versionKey.GetSubKeyNames())
              {
                RegistryKey subKey = versionKey.OpenSubKey(subKeyName);
                name = (string)subKey.GetValue("Version", "");
                if (!string.IsNullOrEmpty(name))
                {
                  // The parent's SP value is replaced only when the subkey has a Version;
                  // otherwise it carries over into the Install test below.
                  sp = subKey.GetValue("SP", "").ToString();
                }
                install = subKey.GetValue("Install", "").ToString();
                if (string.IsNullOrEmpty(install)) //no install info, must be later
                {
                  AddVersionToList(ref returnVals, name);
                }
                else if (!string.IsNullOrEmpty(sp) && install == "1")
                {
                  AddVersionToList(ref returnVals, name, sp);
                }
                else if (install == "1")
                {
                  AddVersionToList(ref returnVals, name);
                }
                subKey.Close();
              }
            }
            versionKey.Close();
          }
        }
      }
      return returnVals;
    }

    /// <summary>
    /// Prefers the literal Version value under v4\Full. Without one, it maps the Release DWORD to a
    /// version name, and no entry is added when the key is missing.
    /// </summary>
    private static List<string> Get45PlusFromRegistry()
    {
      string CheckFor45PlusVersion(int releaseKey)
      {
        // Thresholds run from newest to oldest, so the first match is the highest version whose
        // minimum the value reaches. Example: 461814 fails 533320, 528040 and 461308 is never
        // reached because 461808 matches first, giving "4.7.2".
        if (releaseKey >= 533320)
        {
          return "4.8.1";
        }
        if (releaseKey >= 528040)
        {
          return "4.8";
        }
        if (releaseKey >= 461808)
        {
          return "4.7.2";
        }
        if (releaseKey >= 461308)
        {
          return "4.7.1";
        }
        if (releaseKey >= 460798)
        {
          return "4.7";
        }
        if (releaseKey >= 394802)
        {
          return "4.6.2";
        }
        if (releaseKey >= 394254)
        {
          return "4.6.1";
        }
        if (releaseKey >= 393295)
        {
          return "4.6";
        }
        if (releaseKey >= 379893)
        {
          return "4.5.2";
        }
        if (releaseKey >= 378675)
        {
          return "4.5.1";
        }
        if (releaseKey >= 378389)
        {
          return "4.5";
        }
        // A Release value below every threshold yields "", which AddVersionToList discards.
        return "";
      }
      List<string> returnVals = new List<string>();

      using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
      {
        if (null == ndpKey)
        {
          return returnVals;
        }
        if (ndpKey.GetValue("Version") != null)
        {
          AddVersionToList(ref returnVals, ndpKey.GetValue("Version").ToString());
        }
        else if (null != ndpKey && ndpKey.GetValue("Release") != null)
        {
          AddVersionToList(ref returnVals, CheckFor45PlusVersion((int)ndpKey.GetValue("Release")));
        }
      }

      return returnVals;
    }
  };
}
