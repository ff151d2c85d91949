// Stand-in for the ETFHand ActiveX control (the vendor's ActiveForm that ETFHandProj1 wraps), which
// can't be had here and runs only on Windows. It answers the wrapper's IETFHand calls and records
// them, keeps the sinks the wrapper advises on its IETFHandEvents connection point, and raises the
// control's events to them. Events() binds them the way the COM runtime does for an ETFHand object:
// through the provider that IETFHandEvents_Event names.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using ETFHandProj1;

namespace ETFHandStandIn
{
    public class ETFHandControl : IETFHand, IConnectionPointContainer, IConnectionPoint
    {
        private readonly Dictionary<int, IETFHandEvents> sinks = new Dictionary<int, IETFHandEvents>();
        private int lastCookie;
        private stdole.IFontDisp font;

        /// <summary>Every call the wrapper made on the control, in order.</summary>
        public readonly List<string> Calls = new List<string>();

        public int SinkCount { get { return sinks.Count; } }

        /// <summary>The control's events as the host sees them on an ETFHand object.</summary>
        public IETFHandEvents_Event Events()
        {
            var attr = (ComEventInterfaceAttribute)typeof(IETFHandEvents_Event).GetCustomAttributes(typeof(ComEventInterfaceAttribute), false)[0];
            return (IETFHandEvents_Event)Activator.CreateInstance(attr.EventProvider, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { this }, null);
        }

        public stdole.IFontDisp get_Font()
        {
            Calls.Add("get_Font");
            return font;
        }

        public void let_Font(stdole.IFontDisp Value)
        {
            Calls.Add("let_Font");
            font = Value;
        }

        public void set_Font(ref stdole.IFontDisp Value)
        {
            Calls.Add("set_Font");
            font = Value;
        }

        public void Click() { Raise(s => s.OnClick()); }
        public void OutText() { Raise(s => s.OnOutText()); }

        /// <summary>A key press goes through every sink, each may change the key; the last value comes back.</summary>
        public short KeyPress(short key)
        {
            Raise(s => s.OnKeyPress(ref key));
            return key;
        }

        private void Raise(Action<IETFHandEvents> fire)
        {
            foreach (IETFHandEvents sink in new List<IETFHandEvents>(sinks.Values))
                fire(sink);
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(IETFHandEvents).GUID)
                throw new COMException("no connection point for " + riid, unchecked((int)0x80040200)); // CONNECT_E_NOCONNECTION
            ppCP = this;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotSupportedException();
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            pIID = typeof(IETFHandEvents).GUID;
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            ppCPC = this;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            pdwCookie = ++lastCookie;
            sinks.Add(pdwCookie, (IETFHandEvents)pUnkSink);
            Calls.Add("Advise");
        }

        public void Unadvise(int dwCookie)
        {
            sinks.Remove(dwCookie);
            Calls.Add("Unadvise");
        }

        public void EnumConnections(out IEnumConnections ppEnum)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>The font the host hands the control (on Windows an OLE StdFont).</summary>
    public class FontDisp : stdole.IFontDisp
    {
        public string Name { get; set; }
        public decimal Size { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public bool Strikethrough { get; set; }
        public short Weight { get; set; }
        public short Charset { get; set; }
    }
}
