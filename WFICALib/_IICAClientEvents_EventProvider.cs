using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace WFICALib
{
	/// <summary>
	/// Bridges the control's COM event interface to .NET delegates. Every subscribed handler gets
	/// its own sink helper and its own Advise cookie. The connection point is looked up on the
	/// first subscription and released when the last helper is removed.
	/// </summary>
	internal sealed class _IICAClientEvents_EventProvider : IDisposable
	{
		/// <summary>
		/// Set once by the constructor and never cleared. Init reads it again each time the
		/// connection point has been dropped.
		/// </summary>
		private UCOMIConnectionPointContainer m_ConnectionPointContainer;
		/// <summary>
		/// Holds helpers for all event kinds in one list, in subscription order. It is null until
		/// the first add and becomes null again after the last remove; m_ConnectionPoint is
		/// non-null exactly when this is.
		/// </summary>
		private System.Collections.ArrayList m_aEventSinkHelpers;
		/// <summary>
		/// Null means nothing is subscribed. Each add method tests this field to decide whether
		/// Init must run first.
		/// </summary>
		private UCOMIConnectionPoint m_ConnectionPoint;
		
		/// <summary>
		/// Looks up the control's connection point for _IICAClientEvents on first use, and creates the
		/// helper list with it.
		/// </summary>
		private void Init() 
		{
			UCOMIConnectionPoint aCP;
			// The event interface IID, given in Guid's byte-array layout. Changing any byte makes
			// FindConnectionPoint look up a different interface.
			Guid aEventIID = new Guid(new byte[] { 130, 111, 143, 35, 180, 184, 207, 17, 135, 113, 0, 160, 36, 84, 30, 227 });
			// FindConnectionPoint is declared without PreserveSig, so a failing HRESULT arrives as
			// an exception. Both fields then keep their null values, and the next add tries again.
			m_ConnectionPointContainer.FindConnectionPoint(ref aEventIID, out aCP);
			m_ConnectionPoint = aCP;
			// A new list is made on each Init. The previous one was dropped together with the
			// released connection point.
			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}
		
		/// <summary>
		/// Every call does its own Advise. Adding the same delegate twice yields two cookies and
		/// two callbacks, and it must be removed twice. lock(this) serializes this with removes,
		/// Dispose and the finalizer.
		/// </summary>
		public void add_OnSessionDetach(_IICAClientEvents_OnSessionDetachEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					// After the last remove the connection point is null, so a later subscription
					// looks it up again here.
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				// The helper enters the list only after Advise returns. If Advise throws, the list
				// gains no entry without a cookie.
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				// The cookie is the only key Unadvise accepts, so it has to live on the helper
				// that was advised.
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnSessionDetachDelegate = d;
				// The list position has nothing to do with the event kind. Removes scan every
				// helper and test only their own delegate field.
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes just the first helper whose OnSessionDetach delegate equals d. Delegate.Equals
		/// compares target and method, so a new delegate over the same method and target still
		/// matches. It does nothing if no helper matches or if nothing is subscribed.
		/// </summary>
		public void remove_OnSessionDetach(_IICAClientEvents_OnSessionDetachEventHandler d)
		{
			lock(this)
			{
				// A null list means no subscription is live, so the count is 0 and the loop never
				// runs.
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					// Helpers made for other events leave this field null, so the null test keeps
					// them from matching.
					if(aSinkHelper.m_OnSessionDetachDelegate != null && aSinkHelper.m_OnSessionDetachDelegate.Equals(d))
					{
						// The helper leaves the list before Unadvise. If Unadvise throws, the
						// helper is already gone and the connection point is still held.
						m_aEventSinkHelpers.RemoveAt(i);
						m_ConnectionPoint.Unadvise(aSinkHelper.m_dwCookie);
						// The count was read before RemoveAt, so a value of 1 or less means the
						// list is now empty. Example: a count of 1 leaves 0 helpers and the point
						// is released; a count of 3 leaves 2 and it is kept.
						if(aSinkHelperCount <= 1)
						{
							// Nulling both fields returns the provider to its starting state, so
							// the next add calls Init again.
							Marshal.ReleaseComObject(m_ConnectionPoint);
							m_ConnectionPoint = null;
							m_aEventSinkHelpers = null;
						}
						// The loop must stop here: RemoveAt has shifted the later indices and made
						// the captured count stale.
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Separate Advise per call, with the same rules as add_OnSessionDetach.
		/// </summary>
		public void add_OnSessionAttach(_IICAClientEvents_OnSessionAttachEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnSessionAttachDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes only the first helper whose OnSessionAttach delegate equals d, and releases the
		/// point once the list is empty.
		/// </summary>
		public void remove_OnSessionAttach(_IICAClientEvents_OnSessionAttachEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnSessionAttachDelegate != null && aSinkHelper.m_OnSessionAttachDelegate.Equals(d))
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
		/// Separate Advise per call. A duplicate d is advised twice.
		/// </summary>
		public void add_OnSessionEventPending(_IICAClientEvents_OnSessionEventPendingEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnSessionEventPendingDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnSessionEventPending helper. With no match or no list, it does
		/// nothing.
		/// </summary>
		public void remove_OnSessionEventPending(_IICAClientEvents_OnSessionEventPendingEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnSessionEventPendingDelegate != null && aSinkHelper.m_OnSessionEventPendingDelegate.Equals(d))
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
		/// Separate Advise and cookie per call, as add_OnSessionDetach does.
		/// </summary>
		public void add_OnSessionSwitch(_IICAClientEvents_OnSessionSwitchEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnSessionSwitchDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnSessionSwitch helper and releases the point when it was the last.
		/// </summary>
		public void remove_OnSessionSwitch(_IICAClientEvents_OnSessionSwitchEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnSessionSwitchDelegate != null && aSinkHelper.m_OnSessionSwitchDelegate.Equals(d))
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
		/// Separate Advise per call. Init runs only while no point is held.
		/// </summary>
		public void add_OnLogoffSessionsFailed(_IICAClientEvents_OnLogoffSessionsFailedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnLogoffSessionsFailedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnLogoffSessionsFailed helper. Other helpers keep their cookies.
		/// </summary>
		public void remove_OnLogoffSessionsFailed(_IICAClientEvents_OnLogoffSessionsFailedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnLogoffSessionsFailedDelegate != null && aSinkHelper.m_OnLogoffSessionsFailedDelegate.Equals(d))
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
		/// Separate Advise per call. A duplicate d is advised twice.
		/// </summary>
		public void add_OnLogoffSessions(_IICAClientEvents_OnLogoffSessionsEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnLogoffSessionsDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnLogoffSessions helper. The last removal releases the point.
		/// </summary>
		public void remove_OnLogoffSessions(_IICAClientEvents_OnLogoffSessionsEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnLogoffSessionsDelegate != null && aSinkHelper.m_OnLogoffSessionsDelegate.Equals(d))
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
		/// Separate Advise and cookie per call.
		/// </summary>
		public void add_OnDisconnectSessionsFailed(_IICAClientEvents_OnDisconnectSessionsFailedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnDisconnectSessionsFailedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnDisconnectSessionsFailed helper. With no match, it does nothing.
		/// </summary>
		public void remove_OnDisconnectSessionsFailed(_IICAClientEvents_OnDisconnectSessionsFailedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnDisconnectSessionsFailedDelegate != null && aSinkHelper.m_OnDisconnectSessionsFailedDelegate.Equals(d))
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
		/// Separate Advise per call, as add_OnSessionDetach does.
		/// </summary>
		public void add_OnDisconnectSessions(_IICAClientEvents_OnDisconnectSessionsEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnDisconnectSessionsDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnDisconnectSessions helper and releases the point when the list
		/// empties.
		/// </summary>
		public void remove_OnDisconnectSessions(_IICAClientEvents_OnDisconnectSessionsEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnDisconnectSessionsDelegate != null && aSinkHelper.m_OnDisconnectSessionsDelegate.Equals(d))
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
		/// Separate Advise per call. A duplicate d is advised twice.
		/// </summary>
		public void add_OnWindowCloseRequest(_IICAClientEvents_OnWindowCloseRequestEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnWindowCloseRequestDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnWindowCloseRequest helper. With no list, it does nothing.
		/// </summary>
		public void remove_OnWindowCloseRequest(_IICAClientEvents_OnWindowCloseRequestEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnWindowCloseRequestDelegate != null && aSinkHelper.m_OnWindowCloseRequestDelegate.Equals(d))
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
		/// Separate Advise and cookie per call.
		/// </summary>
		public void add_OnWindowDisplayed(_IICAClientEvents_OnWindowDisplayedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnWindowDisplayedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnWindowDisplayed helper. The last removal releases the point.
		/// </summary>
		public void remove_OnWindowDisplayed(_IICAClientEvents_OnWindowDisplayedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnWindowDisplayedDelegate != null && aSinkHelper.m_OnWindowDisplayedDelegate.Equals(d))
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
		/// Separate Advise per call. Init runs only while no point is held.
		/// </summary>
		public void add_OnWindowHidden(_IICAClientEvents_OnWindowHiddenEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnWindowHiddenDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnWindowHidden helper and leaves the other helpers advised.
		/// </summary>
		public void remove_OnWindowHidden(_IICAClientEvents_OnWindowHiddenEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnWindowHiddenDelegate != null && aSinkHelper.m_OnWindowHiddenDelegate.Equals(d))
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
		/// Separate Advise per call, as add_OnSessionDetach does.
		/// </summary>
		public void add_OnWindowFullscreened(_IICAClientEvents_OnWindowFullscreenedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnWindowFullscreenedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnWindowFullscreened helper. With no match, it does nothing.
		/// </summary>
		public void remove_OnWindowFullscreened(_IICAClientEvents_OnWindowFullscreenedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnWindowFullscreenedDelegate != null && aSinkHelper.m_OnWindowFullscreenedDelegate.Equals(d))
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
		/// Separate Advise and cookie per call.
		/// </summary>
		public void add_OnWindowRestored(_IICAClientEvents_OnWindowRestoredEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnWindowRestoredDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnWindowRestored helper and releases the point when it was the
		/// last.
		/// </summary>
		public void remove_OnWindowRestored(_IICAClientEvents_OnWindowRestoredEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnWindowRestoredDelegate != null && aSinkHelper.m_OnWindowRestoredDelegate.Equals(d))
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
		/// Separate Advise per call. A duplicate d is advised twice.
		/// </summary>
		public void add_OnWindowMaximized(_IICAClientEvents_OnWindowMaximizedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnWindowMaximizedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnWindowMaximized helper. With no list, it does nothing.
		/// </summary>
		public void remove_OnWindowMaximized(_IICAClientEvents_OnWindowMaximizedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnWindowMaximizedDelegate != null && aSinkHelper.m_OnWindowMaximizedDelegate.Equals(d))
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
		/// Separate Advise per call.
		/// </summary>
		public void add_OnWindowMinimized(_IICAClientEvents_OnWindowMinimizedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnWindowMinimizedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnWindowMinimized helper. The last removal releases the point.
		/// </summary>
		public void remove_OnWindowMinimized(_IICAClientEvents_OnWindowMinimizedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnWindowMinimizedDelegate != null && aSinkHelper.m_OnWindowMinimizedDelegate.Equals(d))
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
		/// Separate Advise and cookie per call.
		/// </summary>
		public void add_OnWindowUndocked(_IICAClientEvents_OnWindowUndockedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnWindowUndockedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnWindowUndocked helper and leaves the other helpers advised.
		/// </summary>
		public void remove_OnWindowUndocked(_IICAClientEvents_OnWindowUndockedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnWindowUndockedDelegate != null && aSinkHelper.m_OnWindowUndockedDelegate.Equals(d))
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
		/// Separate Advise per call. Init runs only while no point is held.
		/// </summary>
		public void add_OnWindowDocked(_IICAClientEvents_OnWindowDockedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnWindowDockedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnWindowDocked helper. With no match, it does nothing.
		/// </summary>
		public void remove_OnWindowDocked(_IICAClientEvents_OnWindowDockedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnWindowDockedDelegate != null && aSinkHelper.m_OnWindowDockedDelegate.Equals(d))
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
		/// Separate Advise per call, as add_OnSessionDetach does.
		/// </summary>
		public void add_OnWindowDestroyed(_IICAClientEvents_OnWindowDestroyedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnWindowDestroyedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnWindowDestroyed helper and releases the point when the list
		/// empties.
		/// </summary>
		public void remove_OnWindowDestroyed(_IICAClientEvents_OnWindowDestroyedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnWindowDestroyedDelegate != null && aSinkHelper.m_OnWindowDestroyedDelegate.Equals(d))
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
		/// Separate Advise per call. A duplicate d is advised twice.
		/// </summary>
		public void add_OnWindowCreated(_IICAClientEvents_OnWindowCreatedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnWindowCreatedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnWindowCreated helper. With no list, it does nothing.
		/// </summary>
		public void remove_OnWindowCreated(_IICAClientEvents_OnWindowCreatedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnWindowCreatedDelegate != null && aSinkHelper.m_OnWindowCreatedDelegate.Equals(d))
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
		/// Separate Advise and cookie per call.
		/// </summary>
		public void add_OnWindowMoved(_IICAClientEvents_OnWindowMovedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnWindowMovedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnWindowMoved helper. The last removal releases the point.
		/// </summary>
		public void remove_OnWindowMoved(_IICAClientEvents_OnWindowMovedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnWindowMovedDelegate != null && aSinkHelper.m_OnWindowMovedDelegate.Equals(d))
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
		/// Separate Advise per call.
		/// </summary>
		public void add_OnWindowSized(_IICAClientEvents_OnWindowSizedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnWindowSizedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnWindowSized helper and leaves the other helpers advised.
		/// </summary>
		public void remove_OnWindowSized(_IICAClientEvents_OnWindowSizedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnWindowSizedDelegate != null && aSinkHelper.m_OnWindowSizedDelegate.Equals(d))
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
		/// Separate Advise per call. Init runs only while no point is held.
		/// </summary>
		public void add_OnChannelDataReceived(_IICAClientEvents_OnChannelDataReceivedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnChannelDataReceivedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnChannelDataReceived helper. With no match, it does nothing.
		/// </summary>
		public void remove_OnChannelDataReceived(_IICAClientEvents_OnChannelDataReceivedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnChannelDataReceivedDelegate != null && aSinkHelper.m_OnChannelDataReceivedDelegate.Equals(d))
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
		/// Separate Advise and cookie per call.
		/// </summary>
		public void add_OnLogoffFailed(_IICAClientEvents_OnLogoffFailedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnLogoffFailedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnLogoffFailed helper and releases the point when it was the last.
		/// </summary>
		public void remove_OnLogoffFailed(_IICAClientEvents_OnLogoffFailedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnLogoffFailedDelegate != null && aSinkHelper.m_OnLogoffFailedDelegate.Equals(d))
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
		/// Separate Advise per call. A duplicate d is advised twice.
		/// </summary>
		public void add_OnDisconnectFailed(_IICAClientEvents_OnDisconnectFailedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnDisconnectFailedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnDisconnectFailed helper. With no list, it does nothing.
		/// </summary>
		public void remove_OnDisconnectFailed(_IICAClientEvents_OnDisconnectFailedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnDisconnectFailedDelegate != null && aSinkHelper.m_OnDisconnectFailedDelegate.Equals(d))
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
		/// Separate Advise per call, as add_OnSessionDetach does.
		/// </summary>
		public void add_OnInitialProp(_IICAClientEvents_OnInitialPropEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnInitialPropDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnInitialProp helper. The last removal releases the point.
		/// </summary>
		public void remove_OnInitialProp(_IICAClientEvents_OnInitialPropEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnInitialPropDelegate != null && aSinkHelper.m_OnInitialPropDelegate.Equals(d))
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
		/// Separate Advise and cookie per call.
		/// </summary>
		public void add_OnConnecting(_IICAClientEvents_OnConnectingEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnConnectingDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnConnecting helper and leaves the other helpers advised.
		/// </summary>
		public void remove_OnConnecting(_IICAClientEvents_OnConnectingEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnConnectingDelegate != null && aSinkHelper.m_OnConnectingDelegate.Equals(d))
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
		/// Separate Advise per call.
		/// </summary>
		public void add_OnInitializing(_IICAClientEvents_OnInitializingEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnInitializingDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnInitializing helper. With no match, it does nothing.
		/// </summary>
		public void remove_OnInitializing(_IICAClientEvents_OnInitializingEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnInitializingDelegate != null && aSinkHelper.m_OnInitializingDelegate.Equals(d))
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
		/// Separate Advise per call. Init runs only while no point is held.
		/// </summary>
		public void add_OnICAFileFailed(_IICAClientEvents_OnICAFileFailedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnICAFileFailedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnICAFileFailed helper and releases the point when the list
		/// empties.
		/// </summary>
		public void remove_OnICAFileFailed(_IICAClientEvents_OnICAFileFailedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnICAFileFailedDelegate != null && aSinkHelper.m_OnICAFileFailedDelegate.Equals(d))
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
		/// Separate Advise and cookie per call.
		/// </summary>
		public void add_OnICAFile(_IICAClientEvents_OnICAFileEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnICAFileDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnICAFile helper. With no list, it does nothing.
		/// </summary>
		public void remove_OnICAFile(_IICAClientEvents_OnICAFileEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnICAFileDelegate != null && aSinkHelper.m_OnICAFileDelegate.Equals(d))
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
		/// Separate Advise per call. A duplicate d is advised twice.
		/// </summary>
		public void add_OnPublishedAppFailed(_IICAClientEvents_OnPublishedAppFailedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnPublishedAppFailedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnPublishedAppFailed helper. The last removal releases the point.
		/// </summary>
		public void remove_OnPublishedAppFailed(_IICAClientEvents_OnPublishedAppFailedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnPublishedAppFailedDelegate != null && aSinkHelper.m_OnPublishedAppFailedDelegate.Equals(d))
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
		/// Separate Advise per call.
		/// </summary>
		public void add_OnPublishedApp(_IICAClientEvents_OnPublishedAppEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnPublishedAppDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnPublishedApp helper and leaves the other helpers advised.
		/// </summary>
		public void remove_OnPublishedApp(_IICAClientEvents_OnPublishedAppEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnPublishedAppDelegate != null && aSinkHelper.m_OnPublishedAppDelegate.Equals(d))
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
		/// Separate Advise and cookie per call.
		/// </summary>
		public void add_OnDisconnect(_IICAClientEvents_OnDisconnectEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnDisconnectDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnDisconnect helper. With no match, it does nothing.
		/// </summary>
		public void remove_OnDisconnect(_IICAClientEvents_OnDisconnectEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnDisconnectDelegate != null && aSinkHelper.m_OnDisconnectDelegate.Equals(d))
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
		/// Separate Advise per call, as add_OnSessionDetach does.
		/// </summary>
		public void add_OnLogonFailed(_IICAClientEvents_OnLogonFailedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnLogonFailedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnLogonFailed helper and releases the point when it was the last.
		/// </summary>
		public void remove_OnLogonFailed(_IICAClientEvents_OnLogonFailedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnLogonFailedDelegate != null && aSinkHelper.m_OnLogonFailedDelegate.Equals(d))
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
		/// Separate Advise per call. A duplicate d is advised twice.
		/// </summary>
		public void add_OnLogon(_IICAClientEvents_OnLogonEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnLogonDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnLogon helper. With no list, it does nothing.
		/// </summary>
		public void remove_OnLogon(_IICAClientEvents_OnLogonEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnLogonDelegate != null && aSinkHelper.m_OnLogonDelegate.Equals(d))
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
		/// Separate Advise and cookie per call.
		/// </summary>
		public void add_OnConnectFailed(_IICAClientEvents_OnConnectFailedEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnConnectFailedDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnConnectFailed helper. The last removal releases the point.
		/// </summary>
		public void remove_OnConnectFailed(_IICAClientEvents_OnConnectFailedEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnConnectFailedDelegate != null && aSinkHelper.m_OnConnectFailedDelegate.Equals(d))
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
		/// Separate Advise per call. Init runs only while no point is held.
		/// </summary>
		public void add_OnConnect(_IICAClientEvents_OnConnectEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnConnectDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnConnect helper and leaves the other helpers advised.
		/// </summary>
		public void remove_OnConnect(_IICAClientEvents_OnConnectEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnConnectDelegate != null && aSinkHelper.m_OnConnectDelegate.Equals(d))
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
		/// Separate Advise per call.
		/// </summary>
		public void add_OnClick(_IICAClientEvents_OnClickEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnClickDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnClick helper. With no match, it does nothing.
		/// </summary>
		public void remove_OnClick(_IICAClientEvents_OnClickEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnClickDelegate != null && aSinkHelper.m_OnClickDelegate.Equals(d))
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
		/// Separate Advise and cookie per call.
		/// </summary>
		public void add_OnReadyStateChange(_IICAClientEvents_OnReadyStateChangeEventHandler d)
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
				{
					Init();
				}
			
				_IICAClientEvents_SinkHelper aSinkHelper = new _IICAClientEvents_SinkHelper();
				int aCookie = 0;
			
				m_ConnectionPoint.Advise(aSinkHelper, out aCookie);
				aSinkHelper.m_dwCookie = aCookie;
				aSinkHelper.m_OnReadyStateChangeDelegate = d;
				m_aEventSinkHelpers.Add(aSinkHelper);
			}
		}
		
		/// <summary>
		/// Removes one matching OnReadyStateChange helper and releases the point when the list
		/// empties.
		/// </summary>
		public void remove_OnReadyStateChange(_IICAClientEvents_OnReadyStateChangeEventHandler d)
		{
			lock(this)
			{
				int aSinkHelperCount = m_aEventSinkHelpers == null ? 0 : m_aEventSinkHelpers.Count;
			
				for(int i=0;i<aSinkHelperCount;++i)
				{
					_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
					
					if(aSinkHelper.m_OnReadyStateChangeDelegate != null && aSinkHelper.m_OnReadyStateChangeDelegate.Equals(d))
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
		/// Only the container is kept here. No connection point is looked up until the first add.
		/// </summary>
		public _IICAClientEvents_EventProvider(object reference)
		{
			// Casting a COM object to this interface queries for it, so an object that lacks it
			// throws InvalidCastException here rather than at the first subscription.
			m_ConnectionPointContainer = (UCOMIConnectionPointContainer)reference;
		}
		
		/// <summary>
		/// Unadvises every helper still in the list and releases the connection point. Errors are
		/// swallowed, as a finalizer must not throw.
		/// </summary>
		~_IICAClientEvents_EventProvider()
		{
			// The lock keeps Dispose from running while an add or remove on another thread is
			// changing the fields.
			lock(this)
			{
				try
				{
					// A null point means nothing is subscribed, so there is nothing to unadvise or
					// release.
					if(m_ConnectionPoint != null)
					{
						// The list is non-null whenever the point is, because Init sets both and
						// the last remove clears both.
						int aSinkHelperCount = m_aEventSinkHelpers.Count;
						for(int i=0;i<aSinkHelperCount;++i)
						{
							_IICAClientEvents_SinkHelper aSinkHelper = (_IICAClientEvents_SinkHelper)m_aEventSinkHelpers[i];
							m_ConnectionPoint.Unadvise(aSinkHelper.m_dwCookie);
						}
						// The fields are not nulled here. The finalizer does not run a second time
						// after Dispose only because of the SuppressFinalize call that follows.
						Marshal.ReleaseComObject(m_ConnectionPoint);
					}
				}
				catch(Exception)
				{
				}
			}
		}
		
		public void Dispose() 
		{	
			// C# cannot call a destructor directly, so the Finalize override is reached through
			// reflection to share its cleanup.
			GetType().GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
			// Suppressing finalization after the cleanup keeps the finalizer thread from
			// unadvising and releasing a second time.
			GC.SuppressFinalize(this);
		}
	}
}
