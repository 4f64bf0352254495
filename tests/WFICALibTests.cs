using System;
using System.Collections.Generic;
using ICAClient;
using WFICALib;
using Xunit;

namespace Tests
{
    // WFICALib's event providers against the ICA client control's stand-in. A provider's last
    // remove ends in Marshal.ReleaseComObject's exception (the stand-in is no COM object), so each
    // test that removes keeps one other handler on that provider.
    public class WFICALibTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so every test starts with a fresh control and an
        /// empty log.
        /// </summary>
        private readonly ClientControl m_control = new ClientControl();
        private readonly List<string> m_log = new List<string>();

        private void Log(string s)
        {
            m_log.Add(s);
        }

        [Fact]
        public void ScreenShotUpdateReachesItsHandlersUntilRemoved()
        {
            var p = new _IScreenShotEvents_EventProvider(m_control);
            // Two handlers are used so that removing a is not the provider's last remove.
            _IScreenShotEvents_OnUpdateEventHandler a = d => Log("a " + d), b = d => Log("b " + d);
            p.add_OnUpdate(a);
            p.add_OnUpdate(b);
            m_control.Fire("_IScreenShotEvents", "OnUpdate", "x");
            p.remove_OnUpdate(a);
            m_control.Fire("_IScreenShotEvents", "OnUpdate", "y");
            // Handlers run in the order they were added: a before b.
            Assert.Equal(new[] { "a x", "b x", "b y" }, m_log);
        }

        [Fact]
        public void SessionEventsReachOnlyTheirOwnHandlers()
        {
            var p = new _ISessionEvents_EventProvider(m_control);
            _ISessionEvents_OnPingAckEventHandler ping = (info, time) => Log("ping " + info + " " + time);
            p.add_OnPingAck(ping);
            // This handler stays added, so removing ping later is not the last remove.
            p.add_OnWindowCreate(w => Log("create " + w));
            m_control.Fire("_ISessionEvents", "OnPingAck", "p", 12);
            m_control.Fire("_ISessionEvents", "OnWindowCreate", new Window(3));
            // An event with no handler on the provider is dropped without error.
            m_control.Fire("_ISessionEvents", "OnWindowDestroy", new Window(4));
            p.remove_OnPingAck(ping);
            m_control.Fire("_ISessionEvents", "OnPingAck", "q", 1);
            // Window(3) appears in the log through its string form.
            Assert.Equal(new[] { "ping p 12", "create window 3" }, m_log);
        }

        [Fact]
        public void MouseEventsReachOnlyTheirOwnHandlers()
        {
            var p = new _IMouseEvents_EventProvider(m_control);
            _IMouseEvents_OnMoveEventHandler move = (b, m, x, y) => Log("move " + b + m + x + y);
            p.add_OnMove(move);
            p.add_OnDoubleClick(() => Log("double"));
            m_control.Fire("_IMouseEvents", "OnMove", 1, 2, 3, 4);
            // OnMouseUp has no handler here and must reach nobody.
            m_control.Fire("_IMouseEvents", "OnMouseUp", 1, 2, 3, 4);
            p.remove_OnMove(move);
            m_control.Fire("_IMouseEvents", "OnMove", 5, 6, 7, 8);
            m_control.Fire("_IMouseEvents", "OnDoubleClick");
            Assert.Equal(new[] { "move 1234", "double" }, m_log);
        }

        [Fact]
        public void KeyboardEventsReachOnlyTheirOwnHandlers()
        {
            var p = new _IKeyboardEvents_EventProvider(m_control);
            _IKeyboardEvents_OnKeyDownEventHandler down = (k, m) => Log("down " + k + " " + m);
            p.add_OnKeyDown(down);
            p.add_OnKeyUp((k, m) => Log("up " + k + " " + m));
            m_control.Fire("_IKeyboardEvents", "OnKeyDown", 65, 1);
            m_control.Fire("_IKeyboardEvents", "OnKeyUp", 66, 2);
            p.remove_OnKeyDown(down);
            m_control.Fire("_IKeyboardEvents", "OnKeyDown", 67, 0);
            Assert.Equal(new[] { "down 65 1", "up 66 2" }, m_log);
        }

        [Fact]
        public void WindowEventsReachOnlyTheirOwnHandlers()
        {
            var p = new _IWindowEvents_EventProvider(m_control);
            _IWindowEvents_OnSizeEventHandler size = (w, h) => Log("size " + w + "x" + h);
            p.add_OnSize(size);
            p.add_OnCaptionChange(c => Log("caption " + c));
            m_control.Fire("_IWindowEvents", "OnSize", 640, 480);
            m_control.Fire("_IWindowEvents", "OnCaptionChange", "T");
            m_control.Fire("_IWindowEvents", "OnMinimize");
            p.remove_OnSize(size);
            m_control.Fire("_IWindowEvents", "OnSize", 1, 1);
            Assert.Equal(new[] { "size 640x480", "caption T" }, m_log);
        }

        [Fact]
        public void ICAClientEventsReachOnlyTheirOwnHandlers()
        {
            var p = new _IICAClientEvents_EventProvider(m_control);
            _IICAClientEvents_OnClickEventHandler click = (b, x, y, k) => Log("click " + b + x + y + k);
            p.add_OnClick(click);
            p.add_OnChannelDataReceived(d => Log("data " + d));
            m_control.Fire("_IICAClientEvents", "OnClick", 1, 2, 3, 4);
            m_control.Fire("_IICAClientEvents", "OnChannelDataReceived", "ch");
            m_control.Fire("_IICAClientEvents", "OnConnect");
            p.remove_OnClick(click);
            m_control.Fire("_IICAClientEvents", "OnClick", 5, 6, 7, 8);
            Assert.Equal(new[] { "click 1234", "data ch" }, m_log);
        }

        [Fact]
        public void DisposeUnadvisesEveryHandlerLeft()
        {
            var p = new _IICAClientEvents_EventProvider(m_control);
            p.add_OnConnect(() => Log("connect"));
            p.add_OnConnect(() => Log("connect again"));
            p.add_OnLogon(() => Log("logon"));
            // Dispose is called while three handlers are still added, two of them on the same
            // event.
            p.Dispose();
            m_control.Fire("_IICAClientEvents", "OnConnect");
            m_control.Fire("_IICAClientEvents", "OnLogon");
            Assert.Empty(m_log);
        }

        [Fact]
        public void HandlerAddedTwiceIsCalledTwiceAndNeedsTwoRemoves()
        {
            var p = new _IKeyboardEvents_EventProvider(m_control);
            _IKeyboardEvents_OnKeyUpEventHandler up = (k, m) => Log("up " + k);
            // This handler keeps the provider from reaching its last remove.
            p.add_OnKeyDown((k, m) => { });
            p.add_OnKeyUp(up);
            // Each add is a separate subscription, so one Fire calls up twice.
            p.add_OnKeyUp(up);
            m_control.Fire("_IKeyboardEvents", "OnKeyUp", 1, 0);
            // One remove drops only one of the two subscriptions.
            p.remove_OnKeyUp(up);
            m_control.Fire("_IKeyboardEvents", "OnKeyUp", 2, 0);
            // This second remove drops the other one.
            p.remove_OnKeyUp(up);
            m_control.Fire("_IKeyboardEvents", "OnKeyUp", 3, 0);
            Assert.Equal(new[] { "up 1", "up 1", "up 2" }, m_log);
        }

        [Fact]
        public void RemovingAHandlerNeverAddedChangesNothing()
        {
            var p = new _IMouseEvents_EventProvider(m_control);
            p.add_OnMouseDown((b, m, x, y) => Log("down " + x));
            // A different lambda is a different delegate even with the same signature, so nothing
            // matches.
            p.remove_OnMouseDown((b, m, x, y) => Log("other"));
            // OnMouseUp never had a handler, so this remove does nothing.
            p.remove_OnMouseUp((b, m, x, y) => Log("up"));
            m_control.Fire("_IMouseEvents", "OnMouseDown", 1, 0, 9, 9);
            Assert.Equal(new[] { "down 9" }, m_log);
            // Providers that never had a handler have no list yet.
            new _IMouseEvents_EventProvider(m_control).remove_OnDoubleClick(() => { });
            new _IScreenShotEvents_EventProvider(m_control).remove_OnUpdate(d => { });
            new _ISessionEvents_EventProvider(m_control).remove_OnPingAck((i, t) => { });
            new _IKeyboardEvents_EventProvider(m_control).remove_OnKeyDown((k, m) => { });
            new _IWindowEvents_EventProvider(m_control).remove_OnSize((w, h) => { });
            new _IICAClientEvents_EventProvider(m_control).remove_OnConnect(() => { });
        }

        [Fact]
        public void AnEventOfOneInterfaceDoesNotReachAnotherInterfacesHandlerOfTheSameName()
        {
            // Both interfaces have an OnMove. Events are routed by interface name as well as event
            // name.
            new _IMouseEvents_EventProvider(m_control).add_OnMove((b, m, x, y) => Log("mouse"));
            new _IWindowEvents_EventProvider(m_control).add_OnMove((x, y) => Log("window"));
            m_control.Fire("_IWindowEvents", "OnMove", 1, 2);
            Assert.Equal(new[] { "window" }, m_log);
        }

        [Fact]
        public void RemovingTheLastHandlerUnadvisesItBeforeReleasingTheConnectionPoint()
        {
            var p = new _IScreenShotEvents_EventProvider(m_control);
            _IScreenShotEvents_OnUpdateEventHandler a = d => Log(d);
            p.add_OnUpdate(a);
            // The last remove throws from ReleaseComObject. The Fire afterward shows the handler
            // was already unadvised before the throw.
            Assert.Throws<ArgumentException>(() => p.remove_OnUpdate(a));
            m_control.Fire("_IScreenShotEvents", "OnUpdate", "x");
            Assert.Empty(m_log);
        }
    }
}
