/*
 * Declares, for .NET, the COM side of a client control: a dispatch event interface whose methods
 * are matched by dispatch ID, enums whose numbers cross COM as plain ints, and delegate types for
 * further events. Those further events reach .NET through sink helper objects. An event provider,
 * built from a connection-point container, looks up one connection point on the first
 * subscription, advises a new sink for each added handler, and keeps each sink with its cookie in
 * a list. The COM object then calls the sink, which forwards to its one stored delegate. Removing
 * a handler unadvises its sink by cookie; removing the last one releases the connection point, so
 * the next add starts again from the lookup.
 */
namespace WFICALib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Because the interface is dispatch-only, incoming events arrive through IDispatch::Invoke and
    /// are routed by the DispId on each method, not by declaration order. Renumbering or reordering
    /// an ID sends that event to a different method or to none.
    /// </summary>
    [
        ComImport,
        Guid("238F6F82-B8B4-11CF-8771-00A024541EE3"),
        InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
        TypeLibType(TypeLibTypeFlags.FDispatchable)
    ]
    public interface _IICAClientEvents
    {
        /// <summary>
        /// -609 lies in the reserved negative range used for standard dispatch IDs, apart from the
        /// 2 to 38 sequence below. This is the only member marked PreserveSig, so its native
        /// signature is used exactly as declared, with no HRESULT mapped to an exception.
        /// </summary>
        [DispId(-609)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnReadyStateChange([In] int lReadyState);
        /// <summary>
        /// The button and key values arrive as raw ints. Nothing here converts them to the
        /// MouseButton or KeyModifier enums, so a handler must interpret the bits itself.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnClick([In] int MouseButton, [In] int PosX, [In] int PosY, [In] int KeyMask);
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnConnect();
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnConnectFailed();
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnLogon();
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnLogonFailed();
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnDisconnect();
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnPublishedApp();
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnPublishedAppFailed();
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnICAFile();
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnICAFileFailed();
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnInitializing();
        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnConnecting();
        [DispId(14)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnInitialProp();
        [DispId(15)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnDisconnectFailed();
        [DispId(16)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnLogoffFailed();
        /// <summary>
        /// The channel name arrives as a COM BSTR and is marshaled into a managed string for the
        /// call.
        /// </summary>
        [DispId(17)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnChannelDataReceived([In, MarshalAs(UnmanagedType.BStr)] string ChannelName);
        /// <summary>
        /// WndType and the sizes are passed through as plain ints, with no range checks on this
        /// side.
        /// </summary>
        [DispId(18)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnWindowSized([In] int WndType, [In] int Width, [In] int Height);
        [DispId(19)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnWindowMoved([In] int WndType, [In] int XPos, [In] int YPos);
        [DispId(20)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnWindowCreated([In] int WndType, [In] int XPos, [In] int YPos, [In] int Width, [In] int Height);
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnWindowDestroyed([In] int WndType);
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnWindowDocked();
        [DispId(23)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnWindowUndocked();
        [DispId(24)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnWindowMinimized();
        [DispId(25)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnWindowMaximized();
        [DispId(26)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnWindowRestored();
        [DispId(27)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnWindowFullscreened();
        [DispId(28)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnWindowHidden([In] int WndType);
        [DispId(29)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnWindowDisplayed([In] int WndType);
        [DispId(30)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnWindowCloseRequest();
        /// <summary>
        /// The hCommand value is a plain int handed over by the COM side. This code gives it no
        /// meaning beyond that value.
        /// </summary>
        [DispId(31)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnDisconnectSessions([In] int hCommand);
        [DispId(32)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnDisconnectSessionsFailed([In] int hCommand);
        [DispId(33)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnLogoffSessions([In] int hCommand);
        [DispId(34)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnLogoffSessionsFailed([In] int hCommand);
        /// <summary>
        /// Both session values are plain ints passed as received. The old and new handles are not
        /// compared or checked here.
        /// </summary>
        [DispId(35)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnSessionSwitch([In] int hOldSession, [In] int hNewSession);
        [DispId(36)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnSessionEventPending([In] int hSession, [In] int EventNum);
        [DispId(37)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnSessionAttach([In] int hSession);
        [DispId(38)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnSessionDetach([In] int hSession);
    }

    /// <summary>
    /// The values are powers of two (1, 2, 4, 8), so each depth occupies its own bit. The Guid
    /// gives the enum a fixed identity when described in a type library.
    /// </summary>
    [
        Guid("33AEC7E5-6EE6-41BF-9368-65126FAC8418")
    ]
    public enum ICAColorDepth
    {
        Color16 = 1,
        Color256 = 2,
        Color16Bit = 4,
        Color24Bit = 8
    }

    /// <summary>
    /// These values run in the same order as the event interface's methods from OnConnect to
    /// OnWindowDisplayed, but each is two lower than the matching DispId. For example, EventConnect
    /// is 1 while OnConnect is dispatch ID 3, and EventWindowDisplayed is 27 while
    /// OnWindowDisplayed is 29. Do not use one number in place of the other.
    /// </summary>
    [
        Guid("33AEC7E3-6EE6-41BF-9368-65126FAC8418")
    ]
    public enum ICAEvent
    {
        EventNone = 0,
        EventConnect = 1,
        EventConnectFail = 2,
        EventLogin = 3,
        EventLoginFail = 4,
        EventDisconnect = 5,
        EventRunPubishedApp = 6,
        EventRunPubishedAppFail = 7,
        EventIcaFilePresent = 8,
        EventLoadIcaFileFailed = 9,
        EventInitializing = 10,
        EventConnecting = 11,
        EventInitialProp = 12,
        EventDisconnectFailed = 13,
        EventLogoffFailed = 14,
        EventChannelDataReceived = 15,
        EventWindowSized = 16,
        EventWindowMoved = 17,
        EventWindowCreated = 18,
        EventWindowDestroyed = 19,
        EventWindowDocked = 20,
        EventWindowUndocked = 21,
        EventWindowMinimized = 22,
        EventWindowMaximized = 23,
        EventWindowRestored = 24,
        EventWindowFullscreened = 25,
        EventWindowHidden = 26,
        EventWindowDisplayed = 27
    }

    [
        Guid("33AEC7E7-6EE6-41BF-9368-65126FAC8418")
    ]
    public enum ICAScalingMode
    {
        /// <summary>
        /// Zero is the disabled mode, so a default-initialized field of this type means no scaling.
        /// </summary>
        ScalingModeDisabled = 0,
        ScalingModePercent = 1,
        ScalingModeSize = 2,
        ScalingModeAutoSize = 3
    }

    [
        Guid("33AEC7E2-6EE6-41BF-9368-65126FAC8418")
    ]
    public enum ICASessionCounter
    {
        /// <summary>
        /// Consecutive values from 0 to 8, so a counter can double as an index into a nine-slot
        /// array.
        /// </summary>
        SessionIncomingBytes = 0,
        SessionOutgoingBytes = 1,
        SessionIncomingFrames = 2,
        SessionOutgoingFrames = 3,
        SessionIncomingErrors = 4,
        SessionOutgoingErrors = 5,
        SessionLastLatency = 6,
        SessionAverageLatency = 7,
        SessionLatencyDeviation = 8
    }

    [
        Guid("33AEC7E4-6EE6-41BF-9368-65126FAC8418")
    ]
    public enum ICASessionEndAction
    {
        /// <summary>
        /// Zero is the default action, which is what an uninitialized field of this type holds.
        /// </summary>
        SessionEndDefault = 0,
        SessionEndRestart = 1
    }

    [
        Guid("33AEC7E1-6EE6-41BF-9368-65126FAC8418")
    ]
    public enum ICASessionString
    {
        /// <summary>
        /// Values 0 to 2 select which session string is meant. A default field of this type selects
        /// SessionServer.
        /// </summary>
        SessionServer = 0,
        SessionUsername = 1,
        SessionDomain = 2
    }

    [
        Guid("33AEC7E6-6EE6-41BF-9368-65126FAC8418")
    ]
    public enum ICASoundQuality
    {
        /// <summary>
        /// This is the only negative member, so the three real qualities run 0 to 2 in order and
        /// None sorts below them.
        /// </summary>
        SoundQualityNone = -1,
        SoundQualityHigh = 0,
        SoundQualityMedium = 1,
        SoundQualityLow = 2
    }

    [
        Guid("33AEC7E9-6EE6-41BF-9368-65126FAC8418")
    ]
    public enum ICAVCDataType
    {
        /// <summary>
        /// No values are written, so C# numbers these 0, 1 and 2 in declaration order. Inserting or
        /// reordering members changes the number sent across COM.
        /// </summary>
        DataTypeString,
        DataTypeBinaryString,
        DataTypeBinary
    }

    [
        Guid("33AEC7E8-6EE6-41BF-9368-65126FAC8418")
    ]
    public enum ICAWindowType
    {
        /// <summary>
        /// Zero is the client-object window type, so a default-valued int matches that member
        /// rather than meaning none.
        /// </summary>
        WindowTypeICAClientObject = 0,
        WindowTypeControl = 1,
        WindowTypeClient = 2,
        WindowTypeContainer = 3
    }

    [
        Guid("33AEC7EC-6EE6-41BF-9368-65126FAC8418")
    ]
    public enum KeyModifier
    {
        /// <summary>
        /// Each modifier is its own bit, so modifiers combine with OR. For example, Shift with Alt
        /// is 1 | 4 = 5. The enum has no Flags attribute, so ToString on 5 prints "5" rather than
        /// the two names.
        /// </summary>
        KeyModifierShift = 1,
        KeyModifierControl = 2,
        KeyModifierAlt = 4,
        KeyModifierExtended = 8
    }

    [
        Guid("33AEC7EB-6EE6-41BF-9368-65126FAC8418")
    ]
    public enum MouseButton
    {
        /// <summary>
        /// Buttons are separate bits, so left and right pressed together give 1 | 2 = 3.
        /// </summary>
        MouseButtonLeft = 1,
        MouseButtonRight = 2,
        MouseButtonMiddle = 4
    }

    [
        Guid("33AEC7EA-6EE6-41BF-9368-65126FAC8418")
    ]
    public enum OutputMode
    {
        OutputModeNonHeadless = 0,
        OutputModeNormal = 1,
        OutputModeRenderless = 2,
        OutputModeWindowless = 3
    }

    [
        Guid("33AEC7EE-6EE6-41BF-9368-65126FAC8418")
    ]
    public enum WindowExStyle
    {
        /// <summary>
        /// These values are the Win32 extended window style bits.
        /// </summary>
        WindowsExStyleDLGMODALFRAME = 1,
        WindowsExStyleNOPARENTNOTIFY = 4,
        WindowsExStyleTOPMOST = 8,
        WindowsExStyleACCEPTFILES = 16,
        WindowsExStyleTRANSPARENT = 32,
        WindowsExStyleMDICHILD = 64,
        WindowsExStyleTOOLWINDOW = 128,
        WindowsExStyleWINDOWEDGE = 256,
        WindowsExStyleCLIENTEDGE = 512,
        WindowsExStyleCONTEXTHELP = 1024,
        WindowsExStyleRIGHT = 4096,
        /// <summary>
        /// LEFT, LTRREADING and RIGHTSCROLLBAR are all 0, meaning only that the matching bit is
        /// clear. They cannot be tested with a bitwise AND, and the enum returns only one name for
        /// the value 0.
        /// </summary>
        WindowsExStyleLEFT = 0,
        WindowsExStyleRTLREADING = 8192,
        WindowsExStyleLTRREADING = 0,
        WindowsExStyleLEFTSCROLLBAR = 16384,
        WindowsExStyleRIGHTSCROLLBAR = 0,
        WindowsExStyleCONTROLPARENT = 65536,
        WindowsExStyleSTATICEDGE = 131072,
        WindowsExStyleAPPWINDOW = 262144,
        /// <summary>
        /// This combined style is 768 = 256 | 512, which is WINDOWEDGE plus CLIENTEDGE.
        /// </summary>
        WindowsExStyleOVERLAPPEDWINDOW = 768,
        /// <summary>
        /// This combined style is 392 = 256 | 128 | 8, which is WINDOWEDGE plus TOOLWINDOW plus
        /// TOPMOST.
        /// </summary>
        WindowsExStylePALETTEWINDOW = 392
    }

    [
        Guid("33AEC7ED-6EE6-41BF-9368-65126FAC8418")
    ]
    public enum WindowStyle
    {
        /// <summary>
        /// These are the Win32 window style bits held in a signed int. OVERLAPPED is 0 and so sets
        /// no bit.
        /// </summary>
        WindowStyleOVERLAPPED = 0,
        /// <summary>
        /// The top bit, 0x80000000, does not fit in an int as a positive literal, so it is written
        /// as int.MinValue. Anything reading it as a signed number sees a negative value.
        /// </summary>
        WindowStylePOPUP = -2147483648,
        WindowStyleCHILD = 1073741824,
        WindowStyleMINIMIZE = 536870912,
        WindowStyleVISIBLE = 0x10000000,
        WindowStyleDISABLED = 0x8000000,
        WindowStyleCLIPSIBLINGS = 0x4000000,
        WindowStyleCLIPCHILDREN = 0x2000000,
        WindowStyleMAXIMIZE = 0x1000000,
        /// <summary>
        /// CAPTION is 0xc00000, which is BORDER 0x800000 OR DLGFRAME 0x400000. Testing for CAPTION
        /// therefore needs both bits to match, not just a non-zero AND.
        /// </summary>
        WindowStyleCAPTION = 0xc00000,
        WindowStyleBORDER = 0x800000,
        WindowStyleDLGFRAME = 0x400000,
        WindowStyleVSCROLL = 0x200000,
        WindowStyleHSCROLL = 0x100000,
        WindowStyleSYSMENU = 0x80000,
        WindowStyleTHICKFRAME = 0x40000,
        WindowStyleGROUP = 0x20000,
        WindowStyleTABSTOP = 0x10000,
        /// <summary>
        /// MINIMIZEBOX shares 0x20000 with GROUP, and MAXIMIZEBOX below shares 0x10000 with
        /// TABSTOP. The bit alone cannot tell which name was meant.
        /// </summary>
        WindowStyleMINIMIZEBOX = 0x20000,
        WindowStyleMAXIMIZEBOX = 0x10000
    }

    /// <summary>
    /// The window object that the session events pass. None of its members is called here.
    /// </summary>
    public interface window
    {
    }

    /// <summary>
    /// Each delegate's parameters match the sink helper method that invokes it, so a signature
    /// change here must be made in the sink as well.
    /// </summary>
    public delegate void _IScreenShotEvents_OnUpdateEventHandler(string data);
    public delegate void _ISessionEvents_OnWindowForegroundEventHandler(int windowId);
    public delegate void _ISessionEvents_OnPingAckEventHandler(string pingInfo, int roundTripTime);
    public delegate void _ISessionEvents_OnWindowDestroyEventHandler(window destroyedWindow);
    public delegate void _ISessionEvents_OnWindowCreateEventHandler(window createdWindow);
    public delegate void _IMouseEvents_OnDoubleClickEventHandler();
    /// <summary>
    /// Button and modifier values reach these handlers as plain ints, exactly as the sink receives
    /// them.
    /// </summary>
    public delegate void _IMouseEvents_OnMouseUpEventHandler(int button, int modifiers, int x, int y);
    public delegate void _IMouseEvents_OnMouseDownEventHandler(int button, int modifiers, int x, int y);
    public delegate void _IMouseEvents_OnMoveEventHandler(int button, int modifiers, int x, int y);

    [ClassInterface(ClassInterfaceType.None)]
    public sealed partial class _IScreenShotEvents_SinkHelper
    {
        /// <summary>
        /// This is the cookie returned by Advise, which is needed to Unadvise this sink later. It
        /// stays 0 until the provider sets it. The sink is exposed to COM with no generated class
        /// interface, so only its public methods are seen there.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// This holds the one handler this sink forwards to. When it is null, incoming updates are
        /// dropped.
        /// </summary>
        public _IScreenShotEvents_OnUpdateEventHandler m_OnUpdateDelegate;

        /// <summary>
        /// The COM object calls this through the connection point. The null check means a sink
        /// whose delegate was never set, or not yet set, ignores the call instead of throwing.
        /// </summary>
        public void OnUpdate(string data)
        {
            if (this.m_OnUpdateDelegate != null)
            {
                this.m_OnUpdateDelegate(data);
            }
        }

        /// <summary>
        /// The constructor is internal, so sinks are created only inside this assembly, which in
        /// practice means by the event provider.
        /// </summary>
        internal _IScreenShotEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnUpdateDelegate = null;
        }
    }
    internal sealed partial class _IScreenShotEvents_EventProvider : System.IDisposable
    {
        /// <summary>
        /// This is set once in the constructor and used only by Init to find the connection point.
        /// </summary>
        private UCOMIConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// The list holds one sink per successful add. It is null before the first Init and again
        /// after the last sink is removed.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// This field also serves as the initialized flag. When it is null, the next add runs Init
        /// before advising.
        /// </summary>
        private UCOMIConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Runs under the provider's lock, and only when no connection point is held. It replaces
        /// the sink list with a new empty one, so running it while sinks were advised would lose
        /// track of their cookies.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.UCOMIConnectionPoint tp;
            System.Guid g;
            // These 16 bytes are the event interface ID in Guid byte-array layout. They must match
            // what the COM object exposes, or the lookup finds no connection point.
            g = new System.Guid(new byte[] {0xe9, 0x16, 0x5a, 0x78, 0x42, 0x4e, 0x87, 0x4c, 0x84, 0xad, 0xbf, 0xb4, 0xa6, 0x05, 0x70, 0xa3});
            this.m_ConnectionPointContainer.FindConnectionPoint(ref g, out tp);
            this.m_ConnectionPoint = tp;
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Each call creates its own sink and its own Advise. Adding the same handler twice
        /// therefore gives two sinks, and the handler runs twice per event.
        /// </summary>
        public void add_OnUpdate(_IScreenShotEvents_OnUpdateEventHandler eh)
        {
            // Locking on the provider serializes add, remove and the finalizer, so the list and
            // the connection point are never changed concurrently.
            System.Threading.Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IScreenShotEvents_SinkHelper eventSink = new _IScreenShotEvents_SinkHelper();
                int cookie;
                // Advise comes before the delegate is stored. An update arriving in that gap finds
                // a null delegate and is skipped. If Advise throws, the sink is never added to the
                // list.
                m_ConnectionPoint.Advise(eventSink, out cookie);
                eventSink.m_dwCookie = cookie;
                eventSink.m_OnUpdateDelegate = eh;
                m_aEventSinkHelpers.Add(eventSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Scans the list from the front and removes only the first sink whose delegate equals the
        /// handler. A handler added twice needs two removes, and a handler that was never added
        /// changes nothing.
        /// </summary>
        public void remove_OnUpdate(_IScreenShotEvents_OnUpdateEventHandler eh)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                // If the list is null, which happens before any add or after the last removal,
                // count is 0 and the loop is skipped.
                int count = (this.m_aEventSinkHelpers == null) ? 0 : this.m_aEventSinkHelpers.Count;
                int index = 0;
                if (0 < count)
                {
                    do
                    {
                        _IScreenShotEvents_SinkHelper eventSink = (_IScreenShotEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                        if ((eventSink.m_OnUpdateDelegate != null) && eventSink.m_OnUpdateDelegate.Equals(eh))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(eventSink.m_dwCookie);
                            // Count is the list size before RemoveAt, so a value of 1 or less
                            // means the list is now empty. The point is then released and both
                            // fields are cleared, so the next add looks the point up again.
                            if (count <= 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                        index++;
                    }
                    while (index < count);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException if the object does not implement the
        /// connection-point container interface. Nothing is looked up until the first add.
        /// </summary>
        public _IScreenShotEvents_EventProvider(object objectWithPoints) : base()
        {
            m_ConnectionPointContainer = (UCOMIConnectionPointContainer) objectWithPoints;
        }
        /// <summary>
        /// Runs only if a connection point is held. It unadvises every remaining sink by cookie and
        /// then releases the point. Any exception is caught and discarded, so cleanup does not
        /// throw from the finalizer thread. The fields are left as they are.
        /// </summary>
        ~_IScreenShotEvents_EventProvider()
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _IScreenShotEvents_SinkHelper eventSink = (_IScreenShotEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                            m_ConnectionPoint.Unadvise(eventSink.m_dwCookie);
                            index++;
                        }
                        while (index < count);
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
        /// Finds the non-public Finalize method by reflection and invokes it, running the same
        /// cleanup as the finalizer. SuppressFinalize then stops the runtime from running that
        /// cleanup a second time.
        /// </summary>
        public void Dispose()
        {
            GetType().GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }

    [ClassInterface(ClassInterfaceType.None)]
    public sealed partial class _ISessionEvents_SinkHelper
    {
        /// <summary>
        /// This is the cookie from Advise for this sink. A session sink has four delegate slots,
        /// but each add fills exactly one of them.
        /// </summary>
        public int m_dwCookie;
        public _ISessionEvents_OnWindowForegroundEventHandler m_OnWindowForegroundDelegate;
        public _ISessionEvents_OnPingAckEventHandler m_OnPingAckDelegate;
        public _ISessionEvents_OnWindowDestroyEventHandler m_OnWindowDestroyDelegate;
        public _ISessionEvents_OnWindowCreateEventHandler m_OnWindowCreateDelegate;

        /// <summary>
        /// Each of the four methods forwards only when its own delegate is set. A sink advised for
        /// one event therefore ignores calls for the other three.
        /// </summary>
        public void OnWindowForeground(int windowId)
        {
            if (this.m_OnWindowForegroundDelegate != null)
            {
                this.m_OnWindowForegroundDelegate(windowId);
            }
        }

        public void OnPingAck(string pingInfo, int roundTripTime)
        {
            if (this.m_OnPingAckDelegate != null)
            {
                this.m_OnPingAckDelegate(pingInfo, roundTripTime);
            }
        }

        /// <summary>
        /// The window argument is passed through unchanged, and none of its members is used here.
        /// </summary>
        public void OnWindowDestroy(window destroyedWindow)
        {
            if (this.m_OnWindowDestroyDelegate != null)
            {
                this.m_OnWindowDestroyDelegate(destroyedWindow);
            }
        }

        public void OnWindowCreate(window createdWindow)
        {
            if (this.m_OnWindowCreateDelegate != null)
            {
                this.m_OnWindowCreateDelegate(createdWindow);
            }
        }

        internal _ISessionEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnWindowForegroundDelegate = null;
            this.m_OnPingAckDelegate = null;
            this.m_OnWindowDestroyDelegate = null;
            this.m_OnWindowCreateDelegate = null;
        }
    }
    internal sealed partial class _ISessionEvents_EventProvider : System.IDisposable
    {
        /// <summary>
        /// All four session events share this one container, connection point and sink list.
        /// </summary>
        private UCOMIConnectionPointContainer m_ConnectionPointContainer;
        private System.Collections.ArrayList m_aEventSinkHelpers;
        private UCOMIConnectionPoint m_ConnectionPoint;

        private void Init()
        {
            System.Runtime.InteropServices.UCOMIConnectionPoint tp;
            System.Guid g;
            // These 16 bytes are the session event interface ID in Guid byte-array layout. The
            // value must match exactly for FindConnectionPoint to succeed.
            g = new System.Guid(new byte[] {0xdb, 0x31, 0xfd, 0x24, 0x60, 0x35, 120, 0x4c, 0x89, 80, 0x30, 240, 0x33, 0x52, 0xd8, 48});
            this.m_ConnectionPointContainer.FindConnectionPoint(ref g, out tp);
            this.m_ConnectionPoint = tp;
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Follows the same pattern as the screenshot add. It initializes on first use, advises a
        /// new sink, records the cookie, stores only the foreground delegate and keeps the sink.
        /// </summary>
        public void add_OnWindowForeground(_ISessionEvents_OnWindowForegroundEventHandler eh)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _ISessionEvents_SinkHelper eventSink = new _ISessionEvents_SinkHelper();
                int cookie;
                m_ConnectionPoint.Advise(eventSink, out cookie);
                eventSink.m_dwCookie = cookie;
                eventSink.m_OnWindowForegroundDelegate = eh;
                m_aEventSinkHelpers.Add(eventSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Only sinks whose foreground slot equals the handler can match, so sinks advised for the
        /// other session events are never removed here.
        /// </summary>
        public void remove_OnWindowForeground(_ISessionEvents_OnWindowForegroundEventHandler eh)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                int count = (this.m_aEventSinkHelpers == null) ? 0 : this.m_aEventSinkHelpers.Count;
                int index = 0;
                if (0 < count)
                {
                    do
                    {
                        _ISessionEvents_SinkHelper eventSink = (_ISessionEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                        if ((eventSink.m_OnWindowForegroundDelegate != null) && eventSink.m_OnWindowForegroundDelegate.Equals(eh))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(eventSink.m_dwCookie);
                            // The list is shared by all four events, so this branch runs only when
                            // no sink of any kind remains. Removing the last foreground handler
                            // while ping sinks exist keeps the point alive.
                            if (count <= 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                        index++;
                    }
                    while (index < count);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Each ping handler gets its own advised sink with only the ping slot filled.
        /// </summary>
        public void add_OnPingAck(_ISessionEvents_OnPingAckEventHandler eh)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _ISessionEvents_SinkHelper eventSink = new _ISessionEvents_SinkHelper();
                int cookie;
                m_ConnectionPoint.Advise(eventSink, out cookie);
                eventSink.m_dwCookie = cookie;
                eventSink.m_OnPingAckDelegate = eh;
                m_aEventSinkHelpers.Add(eventSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Matches on the ping slot alone and removes the first equal sink. Absent handlers leave
        /// everything unchanged.
        /// </summary>
        public void remove_OnPingAck(_ISessionEvents_OnPingAckEventHandler eh)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                int count = (this.m_aEventSinkHelpers == null) ? 0 : this.m_aEventSinkHelpers.Count;
                int index = 0;
                if (0 < count)
                {
                    do
                    {
                        _ISessionEvents_SinkHelper eventSink = (_ISessionEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                        if ((eventSink.m_OnPingAckDelegate != null) && eventSink.m_OnPingAckDelegate.Equals(eh))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(eventSink.m_dwCookie);
                            if (count <= 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                        index++;
                    }
                    while (index < count);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Each destroy handler gets its own advised sink with only the destroy slot filled.
        /// </summary>
        public void add_OnWindowDestroy(_ISessionEvents_OnWindowDestroyEventHandler eh)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _ISessionEvents_SinkHelper eventSink = new _ISessionEvents_SinkHelper();
                int cookie;
                m_ConnectionPoint.Advise(eventSink, out cookie);
                eventSink.m_dwCookie = cookie;
                eventSink.m_OnWindowDestroyDelegate = eh;
                m_aEventSinkHelpers.Add(eventSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Matches on the destroy slot alone and removes the first equal sink, unadvising it by its
        /// cookie.
        /// </summary>
        public void remove_OnWindowDestroy(_ISessionEvents_OnWindowDestroyEventHandler eh)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                int count = (this.m_aEventSinkHelpers == null) ? 0 : this.m_aEventSinkHelpers.Count;
                int index = 0;
                if (0 < count)
                {
                    do
                    {
                        _ISessionEvents_SinkHelper eventSink = (_ISessionEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                        if ((eventSink.m_OnWindowDestroyDelegate != null) && eventSink.m_OnWindowDestroyDelegate.Equals(eh))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(eventSink.m_dwCookie);
                            if (count <= 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                        index++;
                    }
                    while (index < count);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Each create handler gets its own advised sink with only the create slot filled.
        /// </summary>
        public void add_OnWindowCreate(_ISessionEvents_OnWindowCreateEventHandler eh)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _ISessionEvents_SinkHelper eventSink = new _ISessionEvents_SinkHelper();
                int cookie;
                m_ConnectionPoint.Advise(eventSink, out cookie);
                eventSink.m_dwCookie = cookie;
                eventSink.m_OnWindowCreateDelegate = eh;
                m_aEventSinkHelpers.Add(eventSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Matches on the create slot alone and removes the first equal sink. The shared point is
        /// released only when the list becomes empty.
        /// </summary>
        public void remove_OnWindowCreate(_ISessionEvents_OnWindowCreateEventHandler eh)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                int count = (this.m_aEventSinkHelpers == null) ? 0 : this.m_aEventSinkHelpers.Count;
                int index = 0;
                if (0 < count)
                {
                    do
                    {
                        _ISessionEvents_SinkHelper eventSink = (_ISessionEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                        if ((eventSink.m_OnWindowCreateDelegate != null) && eventSink.m_OnWindowCreateDelegate.Equals(eh))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(eventSink.m_dwCookie);
                            if (count <= 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                        index++;
                    }
                    while (index < count);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// The explicit cast throws if the object is not a connection-point container. The lookup
        /// waits for the first add.
        /// </summary>
        public _ISessionEvents_EventProvider(object objectWithPoints) : base()
        {
            m_ConnectionPointContainer = (UCOMIConnectionPointContainer) objectWithPoints;
        }
        /// <summary>
        /// Unadvises every remaining sink, whichever event it was added for, then releases the
        /// shared point. Exceptions are swallowed.
        /// </summary>
        ~_ISessionEvents_EventProvider()
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int index = 0;
                    if (0 < count)
                    {
                        do
                        {
                            _ISessionEvents_SinkHelper eventSink = (_ISessionEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                            m_ConnectionPoint.Unadvise(eventSink.m_dwCookie);
                            index++;
                        }
                        while (index < count);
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
        /// Runs the finalizer's cleanup through reflection and then suppresses finalization, so the
        /// cleanup runs once.
        /// </summary>
        public void Dispose()
        {
            GetType().GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }

    [ClassInterface(ClassInterfaceType.None)]
    public sealed partial class _IMouseEvents_SinkHelper
    {
        /// <summary>
        /// This is the cookie for this mouse sink. Each of the four delegate slots below is
        /// forwarded to only when it is set.
        /// </summary>
        public int m_dwCookie;
        public _IMouseEvents_OnDoubleClickEventHandler m_OnDoubleClickDelegate;
        public _IMouseEvents_OnMouseUpEventHandler m_OnMouseUpDelegate;
        public _IMouseEvents_OnMouseDownEventHandler m_OnMouseDownDelegate;
        public _IMouseEvents_OnMoveEventHandler m_OnMoveDelegate;

        public void OnDoubleClick()
        {
            if (this.m_OnDoubleClickDelegate != null)
            {
                this.m_OnDoubleClickDelegate();
            }
        }

        /// <summary>
        /// Button, modifiers and coordinates are forwarded in the same order they arrive, with no
        /// conversion.
        /// </summary>
        public void OnMouseUp(int button, int modifiers, int x, int y)
        {
            if (this.m_OnMouseUpDelegate != null)
            {
                this.m_OnMouseUpDelegate(button, modifiers, x, y);
            }
        }

        public void OnMouseDown(int button, int modifiers, int x, int y)
        {
            if (this.m_OnMouseDownDelegate != null)
            {
                this.m_OnMouseDownDelegate(button, modifiers, x, y);
            }
        }

        public void OnMove(int button, int modifiers, int x, int y)
        {
            if (this.m_OnMoveDelegate != null)
            {
                this.m_OnMoveDelegate(button, modifiers, x, y);
            }
        }

        /// <summary>
        /// The internal constructor explicitly clears the cookie and all four slots, so a new sink
        /// forwards nothing until a delegate is assigned.
        /// </summary>
        internal _IMouseEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnDoubleClickDelegate = null;
            this.m_OnMouseUpDelegate = null;
            this.m_OnMouseDownDelegate = null;
            this.m_OnMoveDelegate = null;
        }
    }
}
