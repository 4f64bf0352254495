#pragma warning disable 1591

namespace WFICALib
{

    /// <summary>
    /// The keyboard handlers receive two plain integers, keyId and modifierState, which the sink
    /// helper passes on without decoding them.
    /// </summary>
    public delegate void _IKeyboardEvents_OnKeyDownEventHandler(int keyId, int modifierState);
    public delegate void _IKeyboardEvents_OnKeyUpEventHandler(int keyId, int modifierState);
    /// <summary>
    /// The ten window-event delegates match the ten forwarding methods of the window sink helper
    /// one to one: four take no arguments, three take one string and three take two integers.
    /// </summary>
    public delegate void _IWindowEvents_OnDestroyEventHandler();
    public delegate void _IWindowEvents_OnLargeIconChangeEventHandler(string strPathLarge);
    public delegate void _IWindowEvents_OnSmallIconChangeEventHandler(string strPathSmall);
    public delegate void _IWindowEvents_OnStyleChangeEventHandler(int style, int extendedStyle);
    public delegate void _IWindowEvents_OnCaptionChangeEventHandler(string strCaption);
    public delegate void _IWindowEvents_OnMinimizeEventHandler();
    public delegate void _IWindowEvents_OnDeactivateEventHandler();
    public delegate void _IWindowEvents_OnActivateEventHandler();
    /// <summary>
    /// OnSize and OnMove have the same shape, two ints, but are distinct delegate types, so a
    /// delegate built for one cannot be handed to the other's add method as it is.
    /// </summary>
    public delegate void _IWindowEvents_OnSizeEventHandler(int w, int h);
    public delegate void _IWindowEvents_OnMoveEventHandler(int x, int y);

    /// <summary>
    /// With ClassInterfaceType.None, no class interface is generated for this type, so COM callers
    /// reach it only through the interfaces it implements.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class _IKeyboardEvents_SinkHelper
    {

        /// <summary>
        /// This is the cookie from Advise, kept so that the matching remove can pass it to
        /// Unadvise.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// An add method sets just one of these two fields on the helper it creates, so the other
        /// stays null and that callback is ignored for this helper.
        /// </summary>
        public _IKeyboardEvents_OnKeyDownEventHandler m_OnKeyDownDelegate;
        public _IKeyboardEvents_OnKeyUpEventHandler m_OnKeyUpDelegate;

        /// <summary>
        /// Arguments are forwarded to the handler unchanged.
        /// </summary>
        public void OnKeyDown(int keyId, int modifierState)
        {
            // The component may call OnKeyDown on every advised helper, including helpers created
            // for key-up. The null check turns those calls into no-ops, so a key-down handler
            // added once runs once per event rather than once per helper.
            if ((m_OnKeyDownDelegate != null))
            {
                m_OnKeyDownDelegate(keyId, modifierState);
                return;
            }
        }

        /// <summary>
        /// This mirrors OnKeyDown for the key-up field. An exception thrown by the handler is not
        /// caught here and propagates out of this method to whoever invoked it.
        /// </summary>
        public void OnKeyUp(int keyId, int modifierState)
        {
            if ((m_OnKeyUpDelegate != null))
            {
                m_OnKeyUpDelegate(keyId, modifierState);
                return;
            }
        }

        /// <summary>
        /// The constructor is internal, so sink helpers are created only inside this assembly, by
        /// the event providers.
        /// </summary>
        internal _IKeyboardEvents_SinkHelper()
        {
            // These assignments repeat the field defaults. The cookie stays 0 until the provider
            // copies in the value that Advise returns.
            m_dwCookie = 0;
            m_OnKeyDownDelegate = null;
            m_OnKeyUpDelegate = null;
        }
    }

    internal sealed partial class _IKeyboardEvents_EventProvider : System.IDisposable
    {

        /// <summary>
        /// The container is kept for the provider's whole lifetime because Init can run again after
        /// the last handler has been removed and the connection point released.
        /// </summary>
        private System.Runtime.InteropServices.UCOMIConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// This holds the sink helpers currently advised, in the order they were added. Removal
        /// scans it front to back, so when two helpers hold equal delegates the older one is taken
        /// first.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// A non-null value means a connection is open. Every add method tests it to decide whether
        /// Init must run, and the last-sink branch of each remove method clears it.
        /// </summary>
        private System.Runtime.InteropServices.UCOMIConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Init is called only from an add method, under the lock, and only while the connection
        /// point is null.
        /// </summary>
        private void Init()
        {
            // If FindConnectionPoint throws, the field is left null and no list is created, so the
            // next add runs Init again.
            System.Runtime.InteropServices.UCOMIConnectionPoint tempConnectionPoint = null;
            System.Guid IID_Event;
            // These sixteen bytes form the IID of the event interface whose connection point is
            // requested. They must match the interface the component fires events on, or the
            // lookup finds no connection point.
            IID_Event = new System.Guid(new byte[] {
									223,
									97,
									89,
									138,
									78,
									49,
									124,
									75,
									181,
									127,
									170,
									243,
									94,
									163,
									48,
									121});
            // FindConnectionPoint asks the container for the connection point of that IID. The
            // container is whatever object was passed to the constructor.
            m_ConnectionPointContainer.FindConnectionPoint(ref IID_Event, out tempConnectionPoint);
            // From here on the connection point is non-null, so later adds skip Init until a
            // remove releases it.
            m_ConnectionPoint = tempConnectionPoint;
            // A new list is created here, so the list exists exactly while a connection point is
            // held.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// This subscribes one handler. Example: with no handlers yet, the first call runs Init,
        /// advises a new helper and leaves the list with one helper; a second call with a different
        /// handler skips Init and leaves two helpers with two cookies.
        /// </summary>
        public void add_OnKeyDown(_IKeyboardEvents_OnKeyDownEventHandler handler)
        {
            // The provider locks on itself so that adds and removes run one at a time. This keeps
            // the lazy Init, the list and the last-sink cleanup consistent with each other.
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                // Every subscription gets its own sink helper and its own Advise call, so the
                // component holds one connection per handler. Adding the same handler twice
                // creates two helpers with two cookies, and it is invoked twice per event.
                _IKeyboardEvents_SinkHelper sinkHelper = new _IKeyboardEvents_SinkHelper();
                int cookie = 0;
                // Advise must succeed before the helper is recorded. If it throws, nothing is
                // added to the list and the lock is still released by the finally block.
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                // The cookie is stored on the helper itself, so removal needs no separate map from
                // handler to cookie.
                sinkHelper.m_dwCookie = cookie;
                // The delegate is stored only after Advise returns. An event the component raises
                // in that short window reaches a helper whose delegate is still null, and the
                // helper's null check drops it.
                sinkHelper.m_OnKeyDownDelegate = handler;
                // Adding to the list is the last step, so a helper is in the list only once it
                // holds a cookie and a delegate.
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Example: with helpers [A with key-down h1, B with key-up h2], removing h1 reads a count
        /// of 2, matches A at position 0, removes it and unadvises A's cookie; the count was 2, not
        /// 1, so the connection stays open for B.
        /// </summary>
        public void remove_OnKeyDown(_IKeyboardEvents_OnKeyDownEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                // A null list means nothing is subscribed, so the count is 0, the loop is skipped
                // and the method returns without touching the connection point, which is also null
                // then.
                int eventSinkCount = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                int pos = 0;
                // No match leaves the list and the connection unchanged, so removing a handler
                // that was never added has no effect.
                while ((pos < eventSinkCount))
                {
                    // Helpers for both key events share this list, so the test below looks only at
                    // the key-down field and passes over key-up helpers, whose key-down field is
                    // null.
                    _IKeyboardEvents_SinkHelper sinkHelper = ((_IKeyboardEvents_SinkHelper)(m_aEventSinkHelpers[pos]));
                    // Delegate Equals compares target and method, so a new delegate built from the
                    // same method on the same object matches. Only the first matching helper is
                    // removed, so a handler added twice must be removed twice.
                    if (((sinkHelper.m_OnKeyDownDelegate != null) 
                                && (sinkHelper.m_OnKeyDownDelegate.Equals(handler) == true)))
                    {
                        // The helper leaves the list before Unadvise is called with its stored
                        // cookie. The cookie is the value Advise returned for this helper.
                        m_aEventSinkHelpers.RemoveAt(pos);
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        // eventSinkCount was read before RemoveAt, so a value of 1 means the list
                        // has just become empty. Only then is the connection point released and
                        // the state reset.
                        if ((eventSinkCount == 1))
                        {
                            // ReleaseComObject drops this wrapper's reference to the connection
                            // point. The container field is kept, so Init can look the connection
                            // point up again later.
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            // Clearing both fields returns the provider to its unsubscribed state.
                            // The next add sees a null connection point and calls Init again,
                            // which finds a fresh connection point and creates a new list.
                            m_aEventSinkHelpers = null;
                        }
                        // The loop stops after one match because the list and the bound no longer
                        // agree. eventSinkCount is stale after RemoveAt, and the list may have
                        // been cleared.
                        break;
                    }
                    // The position advances only on a miss; on a hit the loop has already broken
                    // out.
                    pos = (pos + 1);
                }
                return;
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// This follows the same pattern as add_OnKeyDown: lazy Init, one helper per handler, and a
        /// delegate set after Advise.
        /// </summary>
        public void add_OnKeyUp(_IKeyboardEvents_OnKeyUpEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IKeyboardEvents_SinkHelper sinkHelper = new _IKeyboardEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                // Only the key-up field is set, so this helper ignores OnKeyDown calls and
                // remove_OnKeyDown never matches it.
                sinkHelper.m_OnKeyUpDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// This follows the same rules as remove_OnKeyDown: the first match is removed, and the
        /// connection point is released when the last sink goes.
        /// </summary>
        public void remove_OnKeyUp(_IKeyboardEvents_OnKeyUpEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                int eventSinkCount = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                int pos = 0;
                while ((pos < eventSinkCount))
                {
                    _IKeyboardEvents_SinkHelper sinkHelper = ((_IKeyboardEvents_SinkHelper)(m_aEventSinkHelpers[pos]));
                    // Example: with helpers [A with key-down h1, B with key-up h2], removing h2
                    // fails at position 0 because A's key-up field is null, matches B at position
                    // 1, removes and unadvises it, and keeps the connection for A because the
                    // count read was 2.
                    if (((sinkHelper.m_OnKeyUpDelegate != null) 
                                && (sinkHelper.m_OnKeyUpDelegate.Equals(handler) == true)))
                    {
                        m_aEventSinkHelpers.RemoveAt(pos);
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        if ((eventSinkCount == 1))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                    pos = (pos + 1);
                }
                return;
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// The container is cast when the provider is built, and the cast fails if the object does
        /// not support the connection point container interface. No connection is made until the
        /// first handler is added.
        /// </summary>
        public _IKeyboardEvents_EventProvider(object container)
        {
            // Nothing else is set here, so both the list and the connection point start null.
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.UCOMIConnectionPointContainer)(container));
        }

        /// <summary>
        /// The finalizer walks the list in order and unadvises each recorded cookie, then releases
        /// the connection point once. It takes the same lock as the add and remove methods, and its
        /// empty catch keeps any exception from leaving the finalizer.
        /// </summary>
        ~_IKeyboardEvents_EventProvider()
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                // A null connection point means no connection is open, so there is nothing to
                // unadvise or release.
                if ((m_ConnectionPoint != null))
                {
                    // The list is read without a null check because Init creates it right after
                    // setting the connection point, and the remove methods clear both together.
                    int eventSinkCount = m_aEventSinkHelpers.Count;
                    int pos = 0;
                    while ((pos < eventSinkCount))
                    {
                        _IKeyboardEvents_SinkHelper sinkHelper = ((_IKeyboardEvents_SinkHelper)(m_aEventSinkHelpers[pos]));
                        // Each helper's own cookie is passed, the value Advise returned for that
                        // helper.
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        pos = (pos + 1);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Dispose calls Finalize through reflection and then suppresses finalization, so that
        /// finalizer work does not run a second time during garbage collection.
        /// </summary>
        public void Dispose()
        {
            // GetMethod with Instance and NonPublic finds the protected Finalize that the
            // destructor above defines, so Dispose runs the same unadvise-and-release steps.
            GetType().GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Like the keyboard helper, this class exposes no class interface to COM. It holds one
    /// delegate field per window event, and each forwarding method below calls its own field when
    /// it is set.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class _IWindowEvents_SinkHelper
    {

        /// <summary>
        /// This is the cookie Advise returned for this helper; the remove methods and the finalizer
        /// pass it to Unadvise.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// There are ten delegate fields, one per window event. An add method sets exactly one of
        /// them on the helper it creates, so a given helper forwards just one kind of window event.
        /// </summary>
        public _IWindowEvents_OnDestroyEventHandler m_OnDestroyDelegate;
        public _IWindowEvents_OnLargeIconChangeEventHandler m_OnLargeIconChangeDelegate;
        public _IWindowEvents_OnSmallIconChangeEventHandler m_OnSmallIconChangeDelegate;
        public _IWindowEvents_OnStyleChangeEventHandler m_OnStyleChangeDelegate;
        public _IWindowEvents_OnCaptionChangeEventHandler m_OnCaptionChangeDelegate;
        public _IWindowEvents_OnMinimizeEventHandler m_OnMinimizeDelegate;
        public _IWindowEvents_OnDeactivateEventHandler m_OnDeactivateDelegate;
        public _IWindowEvents_OnActivateEventHandler m_OnActivateDelegate;
        public _IWindowEvents_OnSizeEventHandler m_OnSizeDelegate;
        public _IWindowEvents_OnMoveEventHandler m_OnMoveDelegate;

        /// <summary>
        /// The component may call OnDestroy on every advised window helper. Only helpers created by
        /// add_OnDestroy have this field set, so the others do nothing here.
        /// </summary>
        public void OnDestroy()
        {
            if ((m_OnDestroyDelegate != null))
            {
                m_OnDestroyDelegate();
                return;
            }
        }

        /// <summary>
        /// The icon path string is forwarded exactly as the component supplies it.
        /// </summary>
        public void OnLargeIconChange(string strPathLarge)
        {
            if ((m_OnLargeIconChangeDelegate != null))
            {
                m_OnLargeIconChangeDelegate(strPathLarge);
                return;
            }
        }

        /// <summary>
        /// This follows the large-icon method, forwarding the small icon path string.
        /// </summary>
        public void OnSmallIconChange(string strPathSmall)
        {
            if ((m_OnSmallIconChangeDelegate != null))
            {
                m_OnSmallIconChangeDelegate(strPathSmall);
                return;
            }
        }

        /// <summary>
        /// The style and extended style values are passed through without interpretation.
        /// </summary>
        public void OnStyleChange(int style, int extendedStyle)
        {
            if ((m_OnStyleChangeDelegate != null))
            {
                m_OnStyleChangeDelegate(style, extendedStyle);
                return;
            }
        }

        /// <summary>
        /// The caption goes to the handler as received. A null string is passed on as null, since
        /// only the delegate is checked.
        /// </summary>
        public void OnCaptionChange(string strCaption)
        {
            if ((m_OnCaptionChangeDelegate != null))
            {
                m_OnCaptionChangeDelegate(strCaption);
                return;
            }
        }

        /// <summary>
        /// OnMinimize, OnDeactivate and OnActivate take no arguments and, like OnDestroy, run their
        /// handler only when this helper was created for that event.
        /// </summary>
        public void OnMinimize()
        {
            if ((m_OnMinimizeDelegate != null))
            {
                m_OnMinimizeDelegate();
                return;
            }
        }

        public void OnDeactivate()
        {
            if ((m_OnDeactivateDelegate != null))
            {
                m_OnDeactivateDelegate();
                return;
            }
        }

        public void OnActivate()
        {
            if ((m_OnActivateDelegate != null))
            {
                m_OnActivateDelegate();
                return;
            }
        }

        /// <summary>
        /// The width and height are forwarded unchanged.
        /// </summary>
        public void OnSize(int w, int h)
        {
            if ((m_OnSizeDelegate != null))
            {
                m_OnSizeDelegate(w, h);
                return;
            }
        }

        /// <summary>
        /// The x and y coordinates are forwarded unchanged.
        /// </summary>
        public void OnMove(int x, int y)
        {
            if ((m_OnMoveDelegate != null))
            {
                m_OnMoveDelegate(x, y);
                return;
            }
        }

        /// <summary>
        /// The internal constructor keeps creation inside this assembly and the test assembly it
        /// names as a friend. Every delegate starts null and the cookie starts at 0 until the
        /// provider fills them in.
        /// </summary>
        internal _IWindowEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnDestroyDelegate = null;
            m_OnLargeIconChangeDelegate = null;
            m_OnSmallIconChangeDelegate = null;
            m_OnStyleChangeDelegate = null;
            m_OnCaptionChangeDelegate = null;
            m_OnMinimizeDelegate = null;
            m_OnDeactivateDelegate = null;
            m_OnActivateDelegate = null;
            m_OnSizeDelegate = null;
            m_OnMoveDelegate = null;
        }
    }

    internal sealed partial class _IWindowEvents_EventProvider : System.IDisposable
    {

        /// <summary>
        /// The container given to the constructor is kept so that Init can ask it again for a
        /// connection point after the last window handler is gone.
        /// </summary>
        private System.Runtime.InteropServices.UCOMIConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// One list holds helpers for all ten window events. Removal scans it front to back and
        /// takes the first helper whose field for that event equals the handler.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// This is non-null while at least one window helper is advised, and each add method tests
        /// it before calling Init.
        /// </summary>
        private System.Runtime.InteropServices.UCOMIConnectionPoint m_ConnectionPoint;

        private void Init()
        {
            // If FindConnectionPoint throws, neither field is set, so the provider stays
            // unsubscribed and the next add tries again.
            System.Runtime.InteropServices.UCOMIConnectionPoint tempConnectionPoint = null;
            System.Guid IID_Event;
            // These bytes form the IID of the window event interface and must match the interface
            // the component fires events on.
            IID_Event = new System.Guid(new byte[] {
									109,
									62,
									129,
									73,
									255,
									23,
									161,
									65,
									154,
									123,
									149,
									195,
									213,
									180,
									65,
									133});
            m_ConnectionPointContainer.FindConnectionPoint(ref IID_Event, out tempConnectionPoint);
            // The connection point is stored first and then the list is created; the add methods
            // depend on both being set once Init returns.
            m_ConnectionPoint = tempConnectionPoint;
            // Helpers for all ten window events share this list. The last-sink check in each
            // remove method counts helpers of every event kind, not only its own.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Each add for a window event creates a new helper, advises it, and then sets only that
        /// event's delegate.
        /// </summary>
        public void add_OnDestroy(_IWindowEvents_OnDestroyEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IWindowEvents_SinkHelper sinkHelper = new _IWindowEvents_SinkHelper();
                int cookie = 0;
                // Advise hands the helper to the component and returns the cookie that
                // remove_OnDestroy later passes to Unadvise.
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                // Only the destroy field is set, so this helper answers OnDestroy and ignores the
                // other nine window callbacks.
                sinkHelper.m_OnDestroyDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// The connection point is released only when the removed helper was the last one of any
        /// event kind. Removing the last OnDestroy handler keeps the connection alive while other
        /// window handlers remain.
        /// </summary>
        public void remove_OnDestroy(_IWindowEvents_OnDestroyEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                // A null list means no window helpers at all: the loop runs zero times and the
                // connection point, also null, is never touched.
                int eventSinkCount = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                int pos = 0;
                while ((pos < eventSinkCount))
                {
                    _IWindowEvents_SinkHelper sinkHelper = ((_IWindowEvents_SinkHelper)(m_aEventSinkHelpers[pos]));
                    // A helper created for another window event has a null destroy field and fails
                    // this test, so the scan moves past it.
                    if (((sinkHelper.m_OnDestroyDelegate != null) 
                                && (sinkHelper.m_OnDestroyDelegate.Equals(handler) == true)))
                    {
                        m_aEventSinkHelpers.RemoveAt(pos);
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        // The count was taken before RemoveAt, so a value of 1 means no helpers of
                        // any kind are left.
                        if ((eventSinkCount == 1))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                    pos = (pos + 1);
                }
                return;
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// This takes the same steps as add_OnDestroy but stores the handler in the large-icon
        /// field, so the new helper forwards only OnLargeIconChange calls.
        /// </summary>
        public void add_OnLargeIconChange(_IWindowEvents_OnLargeIconChangeEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IWindowEvents_SinkHelper sinkHelper = new _IWindowEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnLargeIconChangeDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Example: with helpers [A for destroy, B for large icon holding h, C for move], removing
        /// h reads a count of 3, skips A, matches B at position 1, unadvises B's cookie and keeps
        /// the connection because the count was not 1. Removing h a second time finds no match and
        /// returns.
        /// </summary>
        public void remove_OnLargeIconChange(_IWindowEvents_OnLargeIconChangeEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                int eventSinkCount = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                int pos = 0;
                while ((pos < eventSinkCount))
                {
                    _IWindowEvents_SinkHelper sinkHelper = ((_IWindowEvents_SinkHelper)(m_aEventSinkHelpers[pos]));
                    if (((sinkHelper.m_OnLargeIconChangeDelegate != null) 
                                && (sinkHelper.m_OnLargeIconChangeDelegate.Equals(handler) == true)))
                    {
                        m_aEventSinkHelpers.RemoveAt(pos);
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        if ((eventSinkCount == 1))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                    pos = (pos + 1);
                }
                return;
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// This is the small-icon subscription, with the same steps as the other adds and the
        /// handler kept in the small-icon field.
        /// </summary>
        public void add_OnSmallIconChange(_IWindowEvents_OnSmallIconChangeEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IWindowEvents_SinkHelper sinkHelper = new _IWindowEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnSmallIconChangeDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Matching checks only the small-icon field, so a helper for another window event is never
        /// removed here, even if its handler wraps the same method.
        /// </summary>
        public void remove_OnSmallIconChange(_IWindowEvents_OnSmallIconChangeEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                int eventSinkCount = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                int pos = 0;
                while ((pos < eventSinkCount))
                {
                    _IWindowEvents_SinkHelper sinkHelper = ((_IWindowEvents_SinkHelper)(m_aEventSinkHelpers[pos]));
                    if (((sinkHelper.m_OnSmallIconChangeDelegate != null) 
                                && (sinkHelper.m_OnSmallIconChangeDelegate.Equals(handler) == true)))
                    {
                        m_aEventSinkHelpers.RemoveAt(pos);
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        if ((eventSinkCount == 1))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                    pos = (pos + 1);
                }
                return;
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Example: if this is the first window subscription, the null connection point triggers
        /// Init, which creates the shared list, and the new helper becomes its entry at position 0.
        /// </summary>
        public void add_OnStyleChange(_IWindowEvents_OnStyleChangeEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IWindowEvents_SinkHelper sinkHelper = new _IWindowEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnStyleChangeDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Example: when a single style helper is the only entry in the list, the count read is 1,
        /// so after it is removed and unadvised the connection point is released and both fields go
        /// back to null.
        /// </summary>
        public void remove_OnStyleChange(_IWindowEvents_OnStyleChangeEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                int eventSinkCount = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                int pos = 0;
                while ((pos < eventSinkCount))
                {
                    _IWindowEvents_SinkHelper sinkHelper = ((_IWindowEvents_SinkHelper)(m_aEventSinkHelpers[pos]));
                    if (((sinkHelper.m_OnStyleChangeDelegate != null) 
                                && (sinkHelper.m_OnStyleChangeDelegate.Equals(handler) == true)))
                    {
                        m_aEventSinkHelpers.RemoveAt(pos);
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        if ((eventSinkCount == 1))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                    pos = (pos + 1);
                }
                return;
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// This is the caption subscription; the handler later receives whatever caption string the
        /// component passes to the helper.
        /// </summary>
        public void add_OnCaptionChange(_IWindowEvents_OnCaptionChangeEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IWindowEvents_SinkHelper sinkHelper = new _IWindowEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnCaptionChangeDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// This removes the first caption helper whose delegate equals the handler. Helpers added
        /// later for the same handler stay advised and keep receiving caption changes.
        /// </summary>
        public void remove_OnCaptionChange(_IWindowEvents_OnCaptionChangeEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                int eventSinkCount = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                int pos = 0;
                while ((pos < eventSinkCount))
                {
                    _IWindowEvents_SinkHelper sinkHelper = ((_IWindowEvents_SinkHelper)(m_aEventSinkHelpers[pos]));
                    if (((sinkHelper.m_OnCaptionChangeDelegate != null) 
                                && (sinkHelper.m_OnCaptionChangeDelegate.Equals(handler) == true)))
                    {
                        m_aEventSinkHelpers.RemoveAt(pos);
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        if ((eventSinkCount == 1))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                    pos = (pos + 1);
                }
                return;
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// This is the minimize subscription; the handler is stored in the minimize field of a
        /// fresh helper.
        /// </summary>
        public void add_OnMinimize(_IWindowEvents_OnMinimizeEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IWindowEvents_SinkHelper sinkHelper = new _IWindowEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnMinimizeDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Example: with minimize handlers h1 then h2 in the list, removing h2 passes over h1 at
        /// position 0 and takes the helper at position 1, leaving h1 advised.
        /// </summary>
        public void remove_OnMinimize(_IWindowEvents_OnMinimizeEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                int eventSinkCount = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                int pos = 0;
                while ((pos < eventSinkCount))
                {
                    _IWindowEvents_SinkHelper sinkHelper = ((_IWindowEvents_SinkHelper)(m_aEventSinkHelpers[pos]));
                    if (((sinkHelper.m_OnMinimizeDelegate != null) 
                                && (sinkHelper.m_OnMinimizeDelegate.Equals(handler) == true)))
                    {
                        m_aEventSinkHelpers.RemoveAt(pos);
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        if ((eventSinkCount == 1))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                    pos = (pos + 1);
                }
                return;
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// This is the deactivate subscription, following the same lazy Init, Advise,
        /// store-delegate and record order as the other adds.
        /// </summary>
        public void add_OnDeactivate(_IWindowEvents_OnDeactivateEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IWindowEvents_SinkHelper sinkHelper = new _IWindowEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnDeactivateDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// This is first-match removal on the deactivate field. The connection point is released
        /// only if the list held exactly this one helper before removal.
        /// </summary>
        public void remove_OnDeactivate(_IWindowEvents_OnDeactivateEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                int eventSinkCount = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                int pos = 0;
                while ((pos < eventSinkCount))
                {
                    _IWindowEvents_SinkHelper sinkHelper = ((_IWindowEvents_SinkHelper)(m_aEventSinkHelpers[pos]));
                    if (((sinkHelper.m_OnDeactivateDelegate != null) 
                                && (sinkHelper.m_OnDeactivateDelegate.Equals(handler) == true)))
                    {
                        m_aEventSinkHelpers.RemoveAt(pos);
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        if ((eventSinkCount == 1))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                    pos = (pos + 1);
                }
                return;
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// This is the activate subscription; the handler lands in the activate field, and the
        /// helper ignores every other window callback.
        /// </summary>
        public void add_OnActivate(_IWindowEvents_OnActivateEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IWindowEvents_SinkHelper sinkHelper = new _IWindowEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnActivateDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Example: with an activate helper and a deactivate helper in the list, removing the
        /// activate handler reads a count of 2, so the connection stays open for the deactivate
        /// helper.
        /// </summary>
        public void remove_OnActivate(_IWindowEvents_OnActivateEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                int eventSinkCount = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                int pos = 0;
                while ((pos < eventSinkCount))
                {
                    _IWindowEvents_SinkHelper sinkHelper = ((_IWindowEvents_SinkHelper)(m_aEventSinkHelpers[pos]));
                    if (((sinkHelper.m_OnActivateDelegate != null) 
                                && (sinkHelper.m_OnActivateDelegate.Equals(handler) == true)))
                    {
                        m_aEventSinkHelpers.RemoveAt(pos);
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        if ((eventSinkCount == 1))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                    pos = (pos + 1);
                }
                return;
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// This is the size subscription; the handler later receives the width and height exactly
        /// as the component passes them.
        /// </summary>
        public void add_OnSize(_IWindowEvents_OnSizeEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IWindowEvents_SinkHelper sinkHelper = new _IWindowEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnSizeDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// This removes the first helper whose size field equals the handler. Removing a handler
        /// that was never added leaves the list and the connection as they were.
        /// </summary>
        public void remove_OnSize(_IWindowEvents_OnSizeEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                int eventSinkCount = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                int pos = 0;
                while ((pos < eventSinkCount))
                {
                    _IWindowEvents_SinkHelper sinkHelper = ((_IWindowEvents_SinkHelper)(m_aEventSinkHelpers[pos]));
                    if (((sinkHelper.m_OnSizeDelegate != null) 
                                && (sinkHelper.m_OnSizeDelegate.Equals(handler) == true)))
                    {
                        m_aEventSinkHelpers.RemoveAt(pos);
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        if ((eventSinkCount == 1))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                    pos = (pos + 1);
                }
                return;
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// This is the move subscription; the handler later receives the x and y values exactly as
        /// the component passes them.
        /// </summary>
        public void add_OnMove(_IWindowEvents_OnMoveEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                _IWindowEvents_SinkHelper sinkHelper = new _IWindowEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnMoveDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Example: with a single move helper as the list's last remaining entry, the count read is
        /// 1, so removing it also releases the connection point and the next window add runs Init
        /// again.
        /// </summary>
        public void remove_OnMove(_IWindowEvents_OnMoveEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                int eventSinkCount = ((m_aEventSinkHelpers == null) ? 0 : m_aEventSinkHelpers.Count);
                int pos = 0;
                while ((pos < eventSinkCount))
                {
                    _IWindowEvents_SinkHelper sinkHelper = ((_IWindowEvents_SinkHelper)(m_aEventSinkHelpers[pos]));
                    if (((sinkHelper.m_OnMoveDelegate != null) 
                                && (sinkHelper.m_OnMoveDelegate.Equals(handler) == true)))
                    {
                        m_aEventSinkHelpers.RemoveAt(pos);
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        if ((eventSinkCount == 1))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                    pos = (pos + 1);
                }
                return;
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// The container cast happens here, and the connection point lookup waits for the first
        /// add.
        /// </summary>
        public _IWindowEvents_EventProvider(object container)
        {
            // Nothing else is set here, so both the list and the connection point start null until
            // the first window add.
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.UCOMIConnectionPointContainer)(container));
        }

        /// <summary>
        /// The finalizer unadvises every window helper still in the list, whatever its event kind,
        /// then releases the connection point. The empty catch keeps any exception from leaving the
        /// finalizer, and the lock matches the add and remove methods.
        /// </summary>
        ~_IWindowEvents_EventProvider()
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint != null))
                {
                    // The list is non-null here because Init sets it right after the connection
                    // point, and the remove methods clear both together.
                    int eventSinkCount = m_aEventSinkHelpers.Count;
                    int pos = 0;
                    while ((pos < eventSinkCount))
                    {
                        _IWindowEvents_SinkHelper sinkHelper = ((_IWindowEvents_SinkHelper)(m_aEventSinkHelpers[pos]));
                        // Each helper's stored cookie is passed, so the component drops exactly
                        // the connections these helpers were given.
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        pos = (pos + 1);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Finalize runs here through reflection, and SuppressFinalize keeps it from running again
        /// later.
        /// </summary>
        public void Dispose()
        {
            // Reflection reaches the non-public Finalize that the destructor defines, so Dispose
            // shares the finalizer's unadvise-and-release steps.
            GetType().GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }
}
#pragma warning restore 1591
