/*
 * Declares the managed interop surface for a COM control: a creatable class whose Font property
 * and nine events are carried out by the runtime against the underlying COM object, plus the
 * interfaces, delegates and enums that describe it. Callers create the control through the ETFHand
 * interface, which the CoClass attribute maps to ETFHandClass. They read or assign Font through
 * three accessors that share one dispatch id. Events run the other way: the COM object calls
 * IETFHandEvents by dispatch id, and IETFHandEvents_SinkHelper implements that interface and
 * forwards each call to the delegate stored for that event. Subscribing through
 * IETFHandEvents_Event is routed by the runtime to the provider type named in that interface's
 * attribute.
 */
#pragma warning disable 1591

namespace ETFHandProj1
{
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    
    /// <summary>
    /// Implements the event interface as an object COM can call back into. ClassInterfaceType.None
    /// stops the runtime from generating a class interface, so COM sees only IETFHandEvents, and
    /// the hidden flag keeps the type out of type-library browsing.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class IETFHandEvents_SinkHelper : ETFHandProj1.IETFHandEvents
    {
        
        /// <summary>
        /// There is one public delegate field per event, and each holds the handler that the
        /// matching method below invokes. Null means no listener, and that event is dropped.
        /// </summary>
        public ETFHandProj1.IETFHandEvents_OnActivateEventHandler m_OnActivateDelegate;
        
        public ETFHandProj1.IETFHandEvents_OnClickEventHandler m_OnClickDelegate;
        
        public ETFHandProj1.IETFHandEvents_OnCreateEventHandler m_OnCreateDelegate;
        
        public ETFHandProj1.IETFHandEvents_OnDblClickEventHandler m_OnDblClickDelegate;
        
        public ETFHandProj1.IETFHandEvents_OnDestroyEventHandler m_OnDestroyDelegate;
        
        public ETFHandProj1.IETFHandEvents_OnDeactivateEventHandler m_OnDeactivateDelegate;
        
        public ETFHandProj1.IETFHandEvents_OnKeyPressEventHandler m_OnKeyPressDelegate;
        
        public ETFHandProj1.IETFHandEvents_OnPaintEventHandler m_OnPaintDelegate;

        public ETFHandProj1.IETFHandEvents_OnOutTextEventHandler m_OnOutTextDelegate;

        /// <summary>
        /// Connection cookie. The constructor sets it to 0 and nothing in this class reads it, so
        /// its value is up to whatever code connects this sink to the control.
        /// </summary>
        public int m_dwCookie;
        
        /// <summary>
        /// Internal, so only code in this assembly can create a sink. It starts with no handlers,
        /// so every incoming event is ignored until a delegate field is assigned.
        /// </summary>
        internal IETFHandEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnActivateDelegate = null;
            this.m_OnClickDelegate = null;
            this.m_OnCreateDelegate = null;
            this.m_OnDblClickDelegate = null;
            this.m_OnDestroyDelegate = null;
            this.m_OnDeactivateDelegate = null;
            this.m_OnKeyPressDelegate = null;
            this.m_OnPaintDelegate = null;
            this.m_OnOutTextDelegate = null;
        }
        
        /// <summary>
        /// Each forwarding method follows this shape: it checks the stored delegate and calls it
        /// only when set. An event raised with no handler therefore returns with no effect instead
        /// of throwing NullReferenceException.
        /// </summary>
        public void OnActivate()
        {
            if ((this.m_OnActivateDelegate != null))
            {
                this.m_OnActivateDelegate();
            }
        }
        
        public void OnClick()
        {
            if ((this.m_OnClickDelegate != null))
            {
                this.m_OnClickDelegate();
            }
        }
        
        public void OnCreate()
        {
            if ((this.m_OnCreateDelegate != null))
            {
                this.m_OnCreateDelegate();
            }
        }
        
        public void OnDblClick()
        {
            if ((this.m_OnDblClickDelegate != null))
            {
                this.m_OnDblClickDelegate();
            }
        }
        
        public void OnDestroy()
        {
            if ((this.m_OnDestroyDelegate != null))
            {
                this.m_OnDestroyDelegate();
            }
        }
        
        public void OnDeactivate()
        {
            if ((this.m_OnDeactivateDelegate != null))
            {
                this.m_OnDeactivateDelegate();
            }
        }
        
        /// <summary>
        /// The key code travels by reference end to end. If a handler sets a to, say, 0, that value
        /// is written back through the ref parameter to the caller, and the In/Out marshaling on
        /// the event interface carries it back to the control.
        /// </summary>
        public void OnKeyPress(ref short a)
        {
            if ((this.m_OnKeyPressDelegate != null))
            {
                this.m_OnKeyPressDelegate(ref a);
            }
        }
        
        public void OnPaint()
        {
            if ((this.m_OnPaintDelegate != null))
            {
                this.m_OnPaintDelegate();
            }
        }
        
        public void OnOutText()
        {
            if ((this.m_OnOutTextDelegate != null))
            {
                this.m_OnOutTextDelegate();
            }
        }
    }

    /// <summary>
    /// ComImport with this Guid makes the runtime create the COM object registered under that class
    /// id when this type is instantiated. No bodies are written here; the runtime supplies every
    /// member by calling into that object.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("49C402B4-DEDD-4DB5-87FE-589BCF9B06ED")]
    [System.Runtime.InteropServices.ComSourceInterfacesAttribute("ETFHandProj1.IETFHandEvents\0\0")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(38)))]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(((short)(0)))]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public class ETFHandClass : ETFHandProj1.IETFHand, ETFHandProj1.ETFHand, ETFHandProj1.IETFHandEvents_Event
    {

        /// <summary>
        /// Font get, let and set all use dispatch id -512, so COM treats them as one property. get
        /// reads it, let assigns the font by value, and set assigns it by reference.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-512)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [return: System.Runtime.InteropServices.ComAliasNameAttribute("stdole.IFontDisp")]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern stdole.IFontDisp get_Font();
        
        [System.Runtime.InteropServices.DispIdAttribute(-512)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void let_Font([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.ComAliasNameAttribute("stdole.IFontDisp")] stdole.IFontDisp Value);
        
        /// <summary>
        /// Takes the font by ref but marshals it only In, so the reference is passed to the control
        /// and nothing is copied back into the caller's variable.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-512)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void set_Font([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.ComAliasNameAttribute("stdole.IFontDisp")] ref stdole.IFontDisp Value);

        /// <summary>
        /// Extern events: adding or removing a handler is done by the runtime through the event
        /// provider named on IETFHandEvents_Event, not by code in this class.
        /// </summary>
        public virtual extern event ETFHandProj1.IETFHandEvents_OnActivateEventHandler OnActivate;

        public virtual extern event ETFHandProj1.IETFHandEvents_OnClickEventHandler OnClick;

        public virtual extern event ETFHandProj1.IETFHandEvents_OnCreateEventHandler OnCreate;

        public virtual extern event ETFHandProj1.IETFHandEvents_OnDblClickEventHandler OnDblClick;

        public virtual extern event ETFHandProj1.IETFHandEvents_OnDestroyEventHandler OnDestroy;

        public virtual extern event ETFHandProj1.IETFHandEvents_OnDeactivateEventHandler OnDeactivate;

        public virtual extern event ETFHandProj1.IETFHandEvents_OnKeyPressEventHandler OnKeyPress;

        public virtual extern event ETFHandProj1.IETFHandEvents_OnPaintEventHandler OnPaint;

        public virtual extern event ETFHandProj1.IETFHandEvents_OnOutTextEventHandler OnOutText;
    }

    /// <summary>
    /// The control's property interface. It is declared with the same Guid as ETFHand, so both
    /// names refer to one COM interface.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("B5EDF7F2-922A-44A9-875E-C70C8137AEB8")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4160)))]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IETFHand
    {

        [System.Runtime.InteropServices.DispIdAttribute(-512)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [return: System.Runtime.InteropServices.ComAliasNameAttribute("stdole.IFontDisp")]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        stdole.IFontDisp get_Font();
        
        [System.Runtime.InteropServices.DispIdAttribute(-512)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void let_Font([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.ComAliasNameAttribute("stdole.IFontDisp")] stdole.IFontDisp Value);
        
        [System.Runtime.InteropServices.DispIdAttribute(-512)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void set_Font([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.ComAliasNameAttribute("stdole.IFontDisp")] ref stdole.IFontDisp Value);
    }
    
    /// <summary>
    /// Joins the property interface with the event interface and tags the result with CoClass. This
    /// lets callers write new ETFHand(), which the compiler turns into creating ETFHandClass.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("B5EDF7F2-922A-44A9-875E-C70C8137AEB8")]
    [System.Runtime.InteropServices.CoClassAttribute(typeof(ETFHandProj1.ETFHandClass))]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface ETFHand : ETFHandProj1.IETFHand, ETFHandProj1.IETFHandEvents_Event
    {
    }

    /// <summary>
    /// ComEventInterface ties these .NET events to the COM source interface and to the provider
    /// type that subscribes and unsubscribes with the control. ComVisible(false) keeps this
    /// managed-only interface out of COM.
    /// </summary>
    [System.Runtime.InteropServices.ComEventInterfaceAttribute(typeof(ETFHandProj1.IETFHandEvents), typeof(ETFHandProj1.IETFHandEvents_EventProvider))]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(16)))]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface IETFHandEvents_Event
    {
        event ETFHandProj1.IETFHandEvents_OnActivateEventHandler OnActivate;
        event ETFHandProj1.IETFHandEvents_OnClickEventHandler OnClick;
        event ETFHandProj1.IETFHandEvents_OnCreateEventHandler OnCreate;
        event ETFHandProj1.IETFHandEvents_OnDblClickEventHandler OnDblClick;
        event ETFHandProj1.IETFHandEvents_OnDestroyEventHandler OnDestroy;
        event ETFHandProj1.IETFHandEvents_OnDeactivateEventHandler OnDeactivate;
        /// <summary>
        /// The only event that carries data: handlers receive the key by reference and may change
        /// it before it goes back.
        /// </summary>
        event ETFHandProj1.IETFHandEvents_OnKeyPressEventHandler OnKeyPress;
        event ETFHandProj1.IETFHandEvents_OnPaintEventHandler OnPaint;
        event ETFHandProj1.IETFHandEvents_OnOutTextEventHandler OnOutText;
    }

    /// <summary>
    /// These enums travel to and from COM as plain int values, so each member's number must equal
    /// the value the control expects. Renumbering a member changes what the control receives.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("2265C153-DC52-40BE-835D-E0C8CE9B1044")]
    public enum TxMouseButton : int {
        
        mbLeft = 0,
        
        mbRight = 1,
        
        mbMiddle = 2,
    }
    
    [System.Runtime.InteropServices.GuidAttribute("7F44D622-2A40-4434-B7FC-5C5BEBF2EC19")]
    public enum TxActiveFormBorderStyle : int {
        
        afbNone = 0,
        
        afbSingle = 1,
        
        afbSunken = 2,
        
        afbRaised = 3,
    }
    
    [System.Runtime.InteropServices.GuidAttribute("69DF914B-A7CB-4F04-8B9E-B72CA4410497")]
    public enum TxPrintScale : int {
        
        poNone = 0,
        
        poProportional = 1,
        
        poPrintToFit = 2,
    }
    
    /// <summary>
    /// Calls arrive through IDispatch::Invoke and are matched by the DispId on each method, not by
    /// declaration order. The ids 201 to 209 must therefore stay as the control defines them.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("79D21D9F-DA25-43E3-8C3B-B4FA78F9DB02")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4096)))]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IETFHandEvents
    {

        [System.Runtime.InteropServices.DispIdAttribute(201)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void OnActivate();

        [System.Runtime.InteropServices.DispIdAttribute(202)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void OnClick();

        [System.Runtime.InteropServices.DispIdAttribute(203)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void OnCreate();

        [System.Runtime.InteropServices.DispIdAttribute(204)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void OnDblClick();

        [System.Runtime.InteropServices.DispIdAttribute(205)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void OnDestroy();

        [System.Runtime.InteropServices.DispIdAttribute(206)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void OnDeactivate();

        /// <summary>
        /// Key is marked In and Out, so a value changed by the handler is sent back to the control
        /// when the call returns.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(207)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void OnKeyPress([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref short Key);

        [System.Runtime.InteropServices.DispIdAttribute(208)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [PreserveSig()]
        void OnPaint();

        [System.Runtime.InteropServices.DispIdAttribute(209)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void OnOutText();
    }
    
    /// <summary>
    /// One handler delegate per event, each matching its event method's signature.
    /// ComVisible(false) keeps them out of COM, since they are used only on the managed side.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IETFHandEvents_OnActivateEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IETFHandEvents_OnClickEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IETFHandEvents_OnCreateEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IETFHandEvents_OnDblClickEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IETFHandEvents_OnDestroyEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IETFHandEvents_OnDeactivateEventHandler();
    
    /// <summary>
    /// The ref short mirrors the event method, so an assignment to Key in a handler flows back
    /// through the sink to the control.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IETFHandEvents_OnKeyPressEventHandler([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref short Key);
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IETFHandEvents_OnPaintEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IETFHandEvents_OnOutTextEventHandler();
}
#pragma warning restore 1591
