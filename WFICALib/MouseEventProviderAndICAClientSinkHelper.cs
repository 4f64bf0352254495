/*
 * Connects .NET delegates to COM connection-point events. The mouse event provider wraps an object
 * that must implement UCOMIConnectionPointContainer and looks up one connection point when the
 * first handler is added. For each handler it creates a separate sink helper, advises it on that
 * point, and keeps the helper with its cookie in a list. Removing a handler unadvises the first
 * matching helper, removing the last one releases the point so the next add looks it up again, and
 * the finalizer or Dispose unadvises whatever remains. The second class is a sink implementing
 * _IICAClientEvents that passes each incoming call to the delegate stored in its matching field,
 * if one is set.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace WFICALib
{
	internal sealed partial class _IMouseEvents_EventProvider : IDisposable
	{
		/// <summary>
		/// The COM object given to the constructor, cast once. Init asks it for the connection
		/// point each time the provider goes from no handlers to one.
		/// </summary>
		private UCOMIConnectionPointContainer m_ConnectionPointContainer;
		/// <summary>
		/// Holds one sink helper per added handler, in the order they were added. It is null before
		/// the first add and after the last remove, so readers must test for null.
		/// </summary>
		private System.Collections.ArrayList m_aEventSinkHelpers;
		/// <summary>
		/// Set by Init and cleared when the last helper is removed. The add_ methods treat null as
		/// the signal to call Init before advising.
		/// </summary>
		private UCOMIConnectionPoint m_ConnectionPoint;
		
		/// <summary>
		/// Runs only from the add_ methods, under their lock, and only while m_ConnectionPoint is
		/// null.
		/// </summary>
		private void Init() 
		{
			UCOMIConnectionPoint aCP;
			// The interface id is built from its 16 raw bytes; the container returns the
			// connection point registered for that id.
			Guid aEventIID = new Guid(new byte[] { 19, 54, 1, 36, 81, 255, 80, 75, 152, 50, 55, 250, 86, 21, 148, 237 });
			// A failure here surfaces as an exception before the assignment below, so
			// m_ConnectionPoint stays null and the next add_ tries Init again.
			m_ConnectionPointContainer.FindConnectionPoint(ref aEventIID, out aCP);
			m_ConnectionPoint = aCP;
			// The list is created only after the lookup succeeds, so the list and the connection
			// point become non-null together.
			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}
		
		/// <summary>
		/// Each call is its own subscription: adding the same delegate twice creates two helpers
		/// with two cookies, and each needs its own remove.
		/// </summary>
		public void add_OnDoubleClick(_IMouseEvents_OnDoubleClickEventHandler d)
		{
			lock(this)
			{
				// Lazy set-up: the first handler, or the first one after the list was emptied,
				// performs the lookup.
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IMouseEvents_SinkHelper aSinkHelper = new _IMouseEvents_SinkHelper();
				int aCookie = 0;
			
				// Advise registers the helper as a sink and returns the cookie that Unadvise needs
				// later. If Advise throws, nothing is added to the list.
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				// The cookie is kept on the helper because it is the only handle for ending this
				// one subscription.
				aSinkHelper.m_dwCookie = aCookie;
				// Only this delegate field is set, so remove_OnDoubleClick finds the helper by it
				// and the other remove_ methods skip it.
				aSinkHelper.m_OnDoubleClickDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Searches the helpers in the order they were added and removes only the first whose
		/// double-click delegate equals d. An unknown d, or a null list, changes nothing.
		/// </summary>
		public void remove_OnDoubleClick(_IMouseEvents_OnDoubleClickEventHandler d)
		{
			lock(this)
			{
				// The count is taken before any removal and is not refreshed. The loop breaks
				// right after a RemoveAt, so the stale value is never used as an index.
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IMouseEvents_SinkHelper aSinkHelper = (_IMouseEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					// Delegate equality compares target and method, so a new delegate instance
					// built from the same method and object still matches the stored one.
					if(aSinkHelper.m_OnDoubleClickDelegate != null && aSinkHelper.m_OnDoubleClickDelegate.Equals(d))
					{
						m_aEventSinkHelpers.RemoveAt(i);
						m_ConnectionPoint.Unadvise(aSinkHelper.m_dwCookie);
						// aSinkHelperCount holds the count from before RemoveAt, so <= 1 means the
						// list is now empty. With 3 helpers the count is 3 and the point is kept;
						// with 1 it is 1, the point is released and both fields are cleared, so
						// the next add_ calls Init again.
						if(aSinkHelperCount <= 1)
						{
							// Drops the runtime wrapper's reference to the connection point once
							// no helper is advised on it.
							Marshal.ReleaseComObject(m_ConnectionPoint);
							m_ConnectionPoint = null;
							// While this field is null, a remove_ call made before any add_, or
							// after the last handler is gone, reads a count of 0 and changes
							// nothing.
							m_aEventSinkHelpers = null;
						}
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Same steps as add_OnDoubleClick, but the new helper carries only the mouse-up delegate.
		/// </summary>
		public void add_OnMouseUp(_IMouseEvents_OnMouseUpEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				// A fresh helper per handler, so each one has its own cookie and can be unadvised
				// alone.
				_IMouseEvents_SinkHelper aSinkHelper = new _IMouseEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnMouseUpDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes the first helper whose mouse-up delegate equals d. If nothing matches, the
		/// subscription and the connection point are left as they were.
		/// </summary>
		public void remove_OnMouseUp(_IMouseEvents_OnMouseUpEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IMouseEvents_SinkHelper aSinkHelper = (_IMouseEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					// The null test skips helpers created by the other add_ methods, whose
					// mouse-up field is never set.
					if(aSinkHelper.m_OnMouseUpDelegate != null && aSinkHelper.m_OnMouseUpDelegate.Equals(d))
					{
						m_aEventSinkHelpers.RemoveAt(i);
						m_ConnectionPoint.Unadvise(aSinkHelper.m_dwCookie);
						// True only when the helper just removed was the last one in the list.
						if(aSinkHelperCount <= 1)
						{
							Marshal.ReleaseComObject(m_ConnectionPoint);
							m_ConnectionPoint = null;
							m_aEventSinkHelpers = null;
						}
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Same steps as the other add_ methods, but the helper carries the mouse-down delegate.
		/// </summary>
		public void add_OnMouseDown(_IMouseEvents_OnMouseDownEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IMouseEvents_SinkHelper aSinkHelper = new _IMouseEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnMouseDownDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes the first helper whose mouse-down delegate equals d. A second, equal handler
		/// stays subscribed until it is removed in its own call.
		/// </summary>
		public void remove_OnMouseDown(_IMouseEvents_OnMouseDownEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IMouseEvents_SinkHelper aSinkHelper = (_IMouseEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnMouseDownDelegate != null && aSinkHelper.m_OnMouseDownDelegate.Equals(d))
					{
						m_aEventSinkHelpers.RemoveAt(i);
						// Unadvise runs after the helper has left the list. If Unadvise throws,
						// the helper is already out of the list.
						m_ConnectionPoint.Unadvise(aSinkHelper.m_dwCookie);
						if(aSinkHelperCount <= 1)
						{
							Marshal.ReleaseComObject(m_ConnectionPoint);
							m_ConnectionPoint = null;
							m_aEventSinkHelpers = null;
						}
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Same steps as the other add_ methods, but the helper carries the move delegate.
		/// </summary>
		public void add_OnMove(_IMouseEvents_OnMoveEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IMouseEvents_SinkHelper aSinkHelper = new _IMouseEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnMoveDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes the first helper whose move delegate equals d, releasing the connection point if
		/// that helper was the last one.
		/// </summary>
		public void remove_OnMove(_IMouseEvents_OnMoveEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IMouseEvents_SinkHelper aSinkHelper = (_IMouseEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnMoveDelegate != null && aSinkHelper.m_OnMoveDelegate.Equals(d))
					{
						m_aEventSinkHelpers.RemoveAt(i);
						m_ConnectionPoint.Unadvise(aSinkHelper.m_dwCookie);
						if(aSinkHelperCount <= 1)
						{
							Marshal.ReleaseComObject(m_ConnectionPoint);
							m_ConnectionPoint = null;
							m_aEventSinkHelpers = null;
						}
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Only stores the container, and no COM call happens until the first add_. The cast throws
		/// InvalidCastException if reference does not implement UCOMIConnectionPointContainer.
		/// </summary>
		public _IMouseEvents_EventProvider(object reference)
		{
			m_ConnectionPointContainer = (UCOMIConnectionPointContainer)reference;
		}
		
		/// <summary>
		/// Unadvises every helper still in the list and releases the connection point. Errors are
		/// swallowed, as a finalizer must not throw.
		/// </summary>
		~_IMouseEvents_EventProvider()
		{
			// Takes the same lock as add_ and remove_, so when this is reached from Dispose it
			// waits for any subscription change in progress.
			lock(this)
			{
				try
				{
					// Null means either Init never ran or the last handler was removed, in which
					// case remove_ already unadvised and released everything.
					if(m_ConnectionPoint != null)
					{
						int aSinkHelperCount = m_aEventSinkHelpers.Count;
						// Helpers of every event kind share this list, so each remaining
						// subscription is ended here whichever delegate it carries.
						for(int i=0;i<aSinkHelperCount;++i)
						{
							_IMouseEvents_SinkHelper aSinkHelper = (_IMouseEvents_SinkHelper)m_aEventSinkHelpers[i];
							m_ConnectionPoint.Unadvise(aSinkHelper.m_dwCookie);
						}
						Marshal.ReleaseComObject(m_ConnectionPoint);
					}
				}
				catch(Exception)
				{
				}
			}
		}
		
		/// <summary>
		/// Runs the finalizer's cleanup now by invoking the non-public Finalize method through
		/// reflection, since C# code cannot call a destructor directly.
		/// </summary>
		public void Dispose() 
		{	
			GetType().GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
			// Keeps the garbage collector from running the same cleanup a second time after
			// Dispose has done it.
			GC.SuppressFinalize(this);
		}
	}
	
	/// <summary>
	/// Each delegate below has the same parameters as one _IICAClientEvents method in the sink
	/// helper, so a handler of that type can be stored in the matching field.
	/// </summary>
	public delegate void _IICAClientEvents_OnSessionDetachEventHandler(int wReason);
	public delegate void _IICAClientEvents_OnSessionAttachEventHandler(int hr);
	public delegate void _IICAClientEvents_OnSessionEventPendingEventHandler(int wEventType, int wEventInfo);
	public delegate void _IICAClientEvents_OnSessionSwitchEventHandler(int wSessionStateFrom, int wSessionStateTo);
	public delegate void _IICAClientEvents_OnLogoffSessionsFailedEventHandler(int hr);
	public delegate void _IICAClientEvents_OnLogoffSessionsEventHandler(int hr);
	public delegate void _IICAClientEvents_OnDisconnectSessionsFailedEventHandler(int hr);
	public delegate void _IICAClientEvents_OnDisconnectSessionsEventHandler(int hr);
	public delegate void _IICAClientEvents_OnWindowCloseRequestEventHandler();
	public delegate void _IICAClientEvents_OnWindowDisplayedEventHandler(int hwndWindow);
	public delegate void _IICAClientEvents_OnWindowHiddenEventHandler(int hwndWindow);
	public delegate void _IICAClientEvents_OnWindowFullscreenedEventHandler();
	public delegate void _IICAClientEvents_OnWindowRestoredEventHandler();
	public delegate void _IICAClientEvents_OnWindowMaximizedEventHandler();
	public delegate void _IICAClientEvents_OnWindowMinimizedEventHandler();
	public delegate void _IICAClientEvents_OnWindowUndockedEventHandler();
	public delegate void _IICAClientEvents_OnWindowDockedEventHandler();
	public delegate void _IICAClientEvents_OnWindowDestroyedEventHandler(int window);
	/// <summary>
	/// Carries the window value and two width and height pairs, passed on in the order the sink
	/// receives them.
	/// </summary>
	public delegate void _IICAClientEvents_OnWindowCreatedEventHandler(int window, int width, int height, int serverWidth, int serverHeight);
	public delegate void _IICAClientEvents_OnWindowMovedEventHandler(int window, int x, int y);
	public delegate void _IICAClientEvents_OnWindowSizedEventHandler(int hwndWindow, int width, int height);
	/// <summary>
	/// The only event here whose payload is a string; it reaches the handler exactly as the sink
	/// receives it.
	/// </summary>
	public delegate void _IICAClientEvents_OnChannelDataReceivedEventHandler(string clientData);
	public delegate void _IICAClientEvents_OnLogoffFailedEventHandler();
	public delegate void _IICAClientEvents_OnDisconnectFailedEventHandler();
	public delegate void _IICAClientEvents_OnInitialPropEventHandler();
	public delegate void _IICAClientEvents_OnConnectingEventHandler();
	public delegate void _IICAClientEvents_OnInitializingEventHandler();
	public delegate void _IICAClientEvents_OnICAFileFailedEventHandler();
	public delegate void _IICAClientEvents_OnICAFileEventHandler();
	public delegate void _IICAClientEvents_OnPublishedAppFailedEventHandler();
	public delegate void _IICAClientEvents_OnPublishedAppEventHandler();
	public delegate void _IICAClientEvents_OnDisconnectEventHandler();
	public delegate void _IICAClientEvents_OnLogonFailedEventHandler();
	public delegate void _IICAClientEvents_OnLogonEventHandler();
	public delegate void _IICAClientEvents_OnConnectFailedEventHandler();
	public delegate void _IICAClientEvents_OnConnectEventHandler();
	/// <summary>
	/// Receives four int values that the sink passes through in the order it gets them.
	/// </summary>
	public delegate void _IICAClientEvents_OnClickEventHandler(int x, int y, int w, int h);
	public delegate void _IICAClientEvents_OnReadyStateChangeEventHandler(int ReadyState);
	
	[ClassInterface(ClassInterfaceType.None)]
	public sealed partial class _IICAClientEvents_SinkHelper : _IICAClientEvents
	{	
		/// <summary>
		/// Connection-point cookie, 0 until the code that advises this helper stores the value
		/// Advise returned; Unadvise needs that value.
		/// </summary>
		public int m_dwCookie;
		/// <summary>
		/// One delegate field per event. A field left null makes the helper ignore that event.
		/// </summary>
		public _IICAClientEvents_OnSessionDetachEventHandler m_OnSessionDetachDelegate;
		public _IICAClientEvents_OnSessionAttachEventHandler m_OnSessionAttachDelegate;
		public _IICAClientEvents_OnSessionEventPendingEventHandler m_OnSessionEventPendingDelegate;
		public _IICAClientEvents_OnSessionSwitchEventHandler m_OnSessionSwitchDelegate;
		public _IICAClientEvents_OnLogoffSessionsFailedEventHandler m_OnLogoffSessionsFailedDelegate;
		public _IICAClientEvents_OnLogoffSessionsEventHandler m_OnLogoffSessionsDelegate;
		public _IICAClientEvents_OnDisconnectSessionsFailedEventHandler m_OnDisconnectSessionsFailedDelegate;
		public _IICAClientEvents_OnDisconnectSessionsEventHandler m_OnDisconnectSessionsDelegate;
		public _IICAClientEvents_OnWindowCloseRequestEventHandler m_OnWindowCloseRequestDelegate;
		public _IICAClientEvents_OnWindowDisplayedEventHandler m_OnWindowDisplayedDelegate;
		public _IICAClientEvents_OnWindowHiddenEventHandler m_OnWindowHiddenDelegate;
		public _IICAClientEvents_OnWindowFullscreenedEventHandler m_OnWindowFullscreenedDelegate;
		public _IICAClientEvents_OnWindowRestoredEventHandler m_OnWindowRestoredDelegate;
		public _IICAClientEvents_OnWindowMaximizedEventHandler m_OnWindowMaximizedDelegate;
		public _IICAClientEvents_OnWindowMinimizedEventHandler m_OnWindowMinimizedDelegate;
		public _IICAClientEvents_OnWindowUndockedEventHandler m_OnWindowUndockedDelegate;
		public _IICAClientEvents_OnWindowDockedEventHandler m_OnWindowDockedDelegate;
		public _IICAClientEvents_OnWindowDestroyedEventHandler m_OnWindowDestroyedDelegate;
		public _IICAClientEvents_OnWindowCreatedEventHandler m_OnWindowCreatedDelegate;
		public _IICAClientEvents_OnWindowMovedEventHandler m_OnWindowMovedDelegate;
		public _IICAClientEvents_OnWindowSizedEventHandler m_OnWindowSizedDelegate;
		public _IICAClientEvents_OnChannelDataReceivedEventHandler m_OnChannelDataReceivedDelegate;
		public _IICAClientEvents_OnLogoffFailedEventHandler m_OnLogoffFailedDelegate;
		public _IICAClientEvents_OnDisconnectFailedEventHandler m_OnDisconnectFailedDelegate;
		public _IICAClientEvents_OnInitialPropEventHandler m_OnInitialPropDelegate;
		public _IICAClientEvents_OnConnectingEventHandler m_OnConnectingDelegate;
		public _IICAClientEvents_OnInitializingEventHandler m_OnInitializingDelegate;
		public _IICAClientEvents_OnICAFileFailedEventHandler m_OnICAFileFailedDelegate;
		public _IICAClientEvents_OnICAFileEventHandler m_OnICAFileDelegate;
		public _IICAClientEvents_OnPublishedAppFailedEventHandler m_OnPublishedAppFailedDelegate;
		public _IICAClientEvents_OnPublishedAppEventHandler m_OnPublishedAppDelegate;
		public _IICAClientEvents_OnDisconnectEventHandler m_OnDisconnectDelegate;
		public _IICAClientEvents_OnLogonFailedEventHandler m_OnLogonFailedDelegate;
		public _IICAClientEvents_OnLogonEventHandler m_OnLogonDelegate;
		public _IICAClientEvents_OnConnectFailedEventHandler m_OnConnectFailedDelegate;
		public _IICAClientEvents_OnConnectEventHandler m_OnConnectDelegate;
		public _IICAClientEvents_OnClickEventHandler m_OnClickDelegate;
		public _IICAClientEvents_OnReadyStateChangeEventHandler m_OnReadyStateChangeDelegate;
		
		/// <summary>
		/// Each On method is called through the _IICAClientEvents interface and forwards its
		/// arguments unchanged to the matching delegate, or returns doing nothing when that field
		/// is null.
		/// </summary>
		public void OnSessionDetach(int wReason)
		{
			if (m_OnSessionDetachDelegate != null)
				m_OnSessionDetachDelegate(wReason);
		}
		
		public void OnSessionAttach(int hr)
		{
			if (m_OnSessionAttachDelegate != null)
				m_OnSessionAttachDelegate(hr);
		}
		
		public void OnSessionEventPending(int wEventType, int wEventInfo)
		{
			if (m_OnSessionEventPendingDelegate != null)
				m_OnSessionEventPendingDelegate(wEventType, wEventInfo);
		}
		
		/// <summary>
		/// Both state values go to the handler in the same order, from first and to second.
		/// </summary>
		public void OnSessionSwitch(int wSessionStateFrom, int wSessionStateTo)
		{
			if (m_OnSessionSwitchDelegate != null)
				m_OnSessionSwitchDelegate(wSessionStateFrom, wSessionStateTo);
		}
		
		public void OnLogoffSessionsFailed(int hr)
		{
			if (m_OnLogoffSessionsFailedDelegate != null)
				m_OnLogoffSessionsFailedDelegate(hr);
		}
		
		public void OnLogoffSessions(int hr)
		{
			if (m_OnLogoffSessionsDelegate != null)
				m_OnLogoffSessionsDelegate(hr);
		}
		
		public void OnDisconnectSessionsFailed(int hr)
		{
			if (m_OnDisconnectSessionsFailedDelegate != null)
				m_OnDisconnectSessionsFailedDelegate(hr);
		}
		
		public void OnDisconnectSessions(int hr)
		{
			if (m_OnDisconnectSessionsDelegate != null)
				m_OnDisconnectSessionsDelegate(hr);
		}
		
		public void OnWindowCloseRequest()
		{
			if (m_OnWindowCloseRequestDelegate != null)
				m_OnWindowCloseRequestDelegate();
		}
		
		public void OnWindowDisplayed(int hwndWindow)
		{
			if (m_OnWindowDisplayedDelegate != null)
				m_OnWindowDisplayedDelegate(hwndWindow);
		}
		
		public void OnWindowHidden(int hwndWindow)
		{
			if (m_OnWindowHiddenDelegate != null)
				m_OnWindowHiddenDelegate(hwndWindow);
		}
		
		public void OnWindowFullscreened()
		{
			if (m_OnWindowFullscreenedDelegate != null)
				m_OnWindowFullscreenedDelegate();
		}
		
		public void OnWindowRestored()
		{
			if (m_OnWindowRestoredDelegate != null)
				m_OnWindowRestoredDelegate();
		}
		
		public void OnWindowMaximized()
		{
			if (m_OnWindowMaximizedDelegate != null)
				m_OnWindowMaximizedDelegate();
		}
		
		public void OnWindowMinimized()
		{
			if (m_OnWindowMinimizedDelegate != null)
				m_OnWindowMinimizedDelegate();
		}
		
		public void OnWindowUndocked()
		{
			if (m_OnWindowUndockedDelegate != null)
				m_OnWindowUndockedDelegate();
		}
		
		public void OnWindowDocked()
		{
			if (m_OnWindowDockedDelegate != null)
				m_OnWindowDockedDelegate();
		}
		
		public void OnWindowDestroyed(int window)
		{
			if (m_OnWindowDestroyedDelegate != null)
				m_OnWindowDestroyedDelegate(window);
		}
		
		/// <summary>
		/// All five arguments are forwarded in the order the interface method receives them.
		/// </summary>
		public void OnWindowCreated(int window, int width, int height, int serverWidth, int serverHeight)
		{
			if (m_OnWindowCreatedDelegate != null)
				m_OnWindowCreatedDelegate(window, width, height, serverWidth, serverHeight);
		}
		
		public void OnWindowMoved(int window, int x, int y)
		{
			if (m_OnWindowMovedDelegate != null)
				m_OnWindowMovedDelegate(window, x, y);
		}
		
		public void OnWindowSized(int hwndWindow, int width, int height)
		{
			if (m_OnWindowSizedDelegate != null)
				m_OnWindowSizedDelegate(hwndWindow, width, height);
		}
		
		/// <summary>
		/// The string is forwarded as is, including null if that is what the caller sends.
		/// </summary>
		public void OnChannelDataReceived(string clientData)
		{
			if (m_OnChannelDataReceivedDelegate != null)
				m_OnChannelDataReceivedDelegate(clientData);
		}
		
		public void OnLogoffFailed()
		{
			if (m_OnLogoffFailedDelegate != null)
				m_OnLogoffFailedDelegate();
		}
		
		public void OnDisconnectFailed()
		{
			if (m_OnDisconnectFailedDelegate != null)
				m_OnDisconnectFailedDelegate();
		}
		
		public void OnInitialProp()
		{
			if (m_OnInitialPropDelegate != null)
				m_OnInitialPropDelegate();
		}
		
		public void OnConnecting()
		{
			if (m_OnConnectingDelegate != null)
				m_OnConnectingDelegate();
		}
		
		public void OnInitializing()
		{
			if (m_OnInitializingDelegate != null)
				m_OnInitializingDelegate();
		}
		
		public void OnICAFileFailed()
		{
			if (m_OnICAFileFailedDelegate != null)
				m_OnICAFileFailedDelegate();
		}
		
		public void OnICAFile()
		{
			if (m_OnICAFileDelegate != null)
				m_OnICAFileDelegate();
		}
		
		public void OnPublishedAppFailed()
		{
			if (m_OnPublishedAppFailedDelegate != null)
				m_OnPublishedAppFailedDelegate();
		}
		
		public void OnPublishedApp()
		{
			if (m_OnPublishedAppDelegate != null)
				m_OnPublishedAppDelegate();
		}
		
		public void OnDisconnect()
		{
			if (m_OnDisconnectDelegate != null)
				m_OnDisconnectDelegate();
		}
		
		public void OnLogonFailed()
		{
			if (m_OnLogonFailedDelegate != null)
				m_OnLogonFailedDelegate();
		}
		
		public void OnLogon()
		{
			if (m_OnLogonDelegate != null)
				m_OnLogonDelegate();
		}
		
		public void OnConnectFailed()
		{
			if (m_OnConnectFailedDelegate != null)
				m_OnConnectFailedDelegate();
		}
		
		public void OnConnect()
		{
			if (m_OnConnectDelegate != null)
				m_OnConnectDelegate();
		}
		
		/// <summary>
		/// Forwards the four values in their received order.
		/// </summary>
		public void OnClick(int x, int y, int w, int h)
		{
			if (m_OnClickDelegate != null)
				m_OnClickDelegate(x, y, w, h);
		}
		
		/// <summary>
		/// Forwards the new ready-state value unchanged.
		/// </summary>
		public void OnReadyStateChange(int ReadyState)
		{
			if (m_OnReadyStateChangeDelegate != null)
				m_OnReadyStateChangeDelegate(ReadyState);
		}

		/// <summary>
		/// Internal, so only code in this assembly creates helpers. A new helper forwards nothing
		/// until a caller sets a delegate field and stores its cookie.
		/// </summary>
		internal _IICAClientEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_OnSessionDetachDelegate = null;
			m_OnSessionAttachDelegate = null;
			m_OnSessionEventPendingDelegate = null;
			m_OnSessionSwitchDelegate = null;
			m_OnLogoffSessionsFailedDelegate = null;
			m_OnLogoffSessionsDelegate = null;
			m_OnDisconnectSessionsFailedDelegate = null;
			m_OnDisconnectSessionsDelegate = null;
			m_OnWindowCloseRequestDelegate = null;
			m_OnWindowDisplayedDelegate = null;
			m_OnWindowHiddenDelegate = null;
			m_OnWindowFullscreenedDelegate = null;
			m_OnWindowRestoredDelegate = null;
			m_OnWindowMaximizedDelegate = null;
			m_OnWindowMinimizedDelegate = null;
			m_OnWindowUndockedDelegate = null;
			m_OnWindowDockedDelegate = null;
			m_OnWindowDestroyedDelegate = null;
			m_OnWindowCreatedDelegate = null;
			m_OnWindowMovedDelegate = null;
			m_OnWindowSizedDelegate = null;
			m_OnChannelDataReceivedDelegate = null;
			m_OnLogoffFailedDelegate = null;
			m_OnDisconnectFailedDelegate = null;
			m_OnInitialPropDelegate = null;
			m_OnConnectingDelegate = null;
			m_OnInitializingDelegate = null;
			m_OnICAFileFailedDelegate = null;
			m_OnICAFileDelegate = null;
			m_OnPublishedAppFailedDelegate = null;
			m_OnPublishedAppDelegate = null;
			m_OnDisconnectDelegate = null;
			m_OnLogonFailedDelegate = null;
			m_OnLogonDelegate = null;
			m_OnConnectFailedDelegate = null;
			m_OnConnectDelegate = null;
			m_OnClickDelegate = null;
			m_OnReadyStateChangeDelegate = null;
		}
	}
}
