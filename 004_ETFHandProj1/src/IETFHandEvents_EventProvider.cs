/*
 * Maps managed add and remove calls for each event onto COM connection-point subscriptions of one
 * source object. Init looks up the connection point lazily on the first add. Every add then
 * advises a new sink helper that carries that one handler, stores the returned cookie in the sink
 * and keeps the sink in a shared list. Each remove finds the first sink whose delegate of the
 * matching kind equals the handler and unadvises it by its cookie. When that sink was the last
 * one, the remove also releases the connection point and clears both fields, so the next add
 * starts over. Every method that touches this shared state locks on the provider instance.
 */
namespace ETFHandProj1
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections;
    using System.Threading;
    using System.Runtime.InteropServices.ComTypes;
    
    internal sealed class IETFHandEvents_EventProvider : IETFHandEvents_Event, IDisposable
    {
        /// <summary>
        /// Set only by the constructor and never cleared. Every Init call queries it again, so it
        /// must stay usable for the provider's whole life.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds one sink helper per live subscription, in the order they were added. It is null
        /// before the first add and after the last remove, and the remove methods treat null as
        /// nothing subscribed.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// In normal flow this is null exactly when the list is null. A non-null value means the
        /// point is held and at least one sink is advised on it.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;
        
        public IETFHandEvents_EventProvider(Object container)
        {
            // The cast throws InvalidCastException at construction if the object does not expose
            // IConnectionPointContainer, so a wrong container fails here and not on the first
            // subscription.
            m_ConnectionPointContainer = (IConnectionPointContainer)container;
        }
        
        /// <summary>
        /// Must run under the lock and only while m_ConnectionPoint is null. It replaces the sink
        /// list with an empty one, so calling it while sinks are registered would lose their
        /// cookies.
        /// </summary>
        private void Init()
        {
            IConnectionPoint pCP = null;
            // These 16 bytes form the interface ID that FindConnectionPoint needs. The
            // Guid(byte[]) constructor accepts only an array of exactly 16 bytes.
            Guid eventsGuid = new Guid(new Byte[] {0x9f, 0x1d, 0xd2, 0x79, 0x25, 0xda, 0xe3, 0x43, 0x8c, 0x3b, 0xb4, 0xfa, 0x78, 0xf9, 0xdb, 0x02});
            // The ComTypes method reports failure as an exception. In that case m_ConnectionPoint
            // stays null, so the next add tries Init again.
            m_ConnectionPointContainer.FindConnectionPoint(ref eventsGuid, out pCP);
            m_ConnectionPoint = pCP;
            // The list is created only after a successful lookup, so a failed lookup leaves no
            // empty list behind.
            m_aEventSinkHelpers = new ArrayList();
        }
        public void add_OnActivate(IETFHandEvents_OnActivateEventHandler handler)
        {
            IETFHandEvents_SinkHelper sinkHelper;
            int cookie;
            // Monitor.Enter(object, ref bool) sets lockTaken only once the lock is held. The
            // finally block therefore exits only a lock that was actually acquired, even if Enter
            // is interrupted.
            bool lockTaken = false;

            try
            {
                // Locking on this serializes every add and remove on this provider. Init then runs
                // at most once per subscription cycle, and the list and the connection point
                // change together.
                Monitor.Enter(this, ref lockTaken);

                // The first subscription of any kind connects here, and so does the first
                // subscription after the last remove released the point.
                if (m_ConnectionPoint == null)
                    Init();

                // Each subscription gets its own sink, even for a handler added before. Adding one
                // handler twice yields two sinks and two cookies, and a single remove takes away
                // only one of them.
                sinkHelper = new IETFHandEvents_SinkHelper();
                // Advise hands the sink to the COM source and returns its cookie. If Advise
                // throws, the sink is never stored, the finally block releases the lock and the
                // list is unchanged.
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                // The cookie is kept on the sink itself, because Unadvise later needs this exact
                // value to disconnect this sink and no other.
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnActivateDelegate = handler;
                // Remove searches only this list, so a sink that is not stored here could never be
                // unadvised.
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Does nothing when no sinks exist or no sink holds an equal OnActivate handler, so
        /// removing an unknown handler is silent.
        /// </summary>
        public void remove_OnActivate(IETFHandEvents_OnActivateEventHandler handler)
        {
            IETFHandEvents_SinkHelper sinkHelper;
            int i, count;
            bool lockTaken = false;

            try
            {
                Monitor.Enter(this, ref lockTaken);

                if (m_aEventSinkHelpers != null)
                {
                    // count is the size before removal, and the last-sink check below relies on
                    // that.
                    count = m_aEventSinkHelpers.Count;
                    for (i = 0; i < count; i++)
                    {
                        sinkHelper = (IETFHandEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // Sinks created for other events have a null OnActivate delegate and are
                        // skipped. Delegate Equals compares target and method, so a new delegate
                        // for the same method on the same object still matches.
                        if (null != sinkHelper.m_OnActivateDelegate && sinkHelper.m_OnActivateDelegate.Equals(handler))
                        {
                            // Removing inside the loop works only because the break right after it
                            // stops iteration before the indices shift.
                            m_aEventSinkHelpers.RemoveAt(i);
                            // Unadvising by the stored cookie disconnects only this sink and
                            // leaves the other subscriptions on the shared point advised.
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // count was read before RemoveAt, so 1 means the list is now empty.
                            // For example, with an OnActivate sink and an OnPaint sink, removing
                            // OnActivate sees count 2 and keeps the point; removing OnPaint
                            // afterwards sees count 1 and releases it.
                            if (count == 1)
                            {
                                // Releases the wrapper reference obtained in Init. The fields are
                                // nulled right after, so no later call uses the released point.
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                // Nulling the list too keeps both fields in step. The next add's
                                // null check then triggers a fresh Init with a new list.
                                m_aEventSinkHelpers = null;
                            }
                            // Only the first matching sink is removed per call.
                            break;
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Same sequence as add_OnActivate, but the handler goes into the sink's click slot.
        /// Subscribers of different events share one connection point and one list.
        /// </summary>
        public void add_OnClick(IETFHandEvents_OnClickEventHandler handler)
        {
            IETFHandEvents_SinkHelper sinkHelper;
            int cookie;
            bool lockTaken = false;

            try
            {
                Monitor.Enter(this, ref lockTaken);

                // A click subscription alone is enough to set up the connection point.
                if (m_ConnectionPoint == null)
                    Init();

                sinkHelper = new IETFHandEvents_SinkHelper();
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnClickDelegate = handler;
                // The sink is stored only after Advise succeeded and its cookie and handler are
                // set.
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Matches only sinks whose click delegate is set. The last-sink release below counts sinks
        /// of every event kind, not only click sinks.
        /// </summary>
        public void remove_OnClick(IETFHandEvents_OnClickEventHandler handler)
        {
            IETFHandEvents_SinkHelper sinkHelper;
            int i, count;
            bool lockTaken = false;

            try
            {
                Monitor.Enter(this, ref lockTaken);

                if (m_aEventSinkHelpers != null)
                {
                    count = m_aEventSinkHelpers.Count;
                    for (i = 0; i < count; i++)
                    {
                        sinkHelper = (IETFHandEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // The null test comes first so that sinks for other events never reach
                        // Equals.
                        if (null != sinkHelper.m_OnClickDelegate && sinkHelper.m_OnClickDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // The release happens only when this click sink was the only remaining
                            // sink of any kind.
                            if (count == 1)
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
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes a create handler through the same lazy-connect, advise-and-store sequence as
        /// the other add methods.
        /// </summary>
        public void add_OnCreate(IETFHandEvents_OnCreateEventHandler handler)
        {
            IETFHandEvents_SinkHelper sinkHelper;
            int cookie;
            bool lockTaken = false;

            try
            {
                Monitor.Enter(this, ref lockTaken);

                if (m_ConnectionPoint == null)
                    Init();

                sinkHelper = new IETFHandEvents_SinkHelper();
                // The cookie returned here is the only handle this provider keeps for the
                // subscription.
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnCreateDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Removes one create subscription. If the handler was added twice, a second call is needed
        /// to drop the other sink.
        /// </summary>
        public void remove_OnCreate(IETFHandEvents_OnCreateEventHandler handler)
        {
            IETFHandEvents_SinkHelper sinkHelper;
            int i, count;
            bool lockTaken = false;

            try
            {
                Monitor.Enter(this, ref lockTaken);

                if (m_aEventSinkHelpers != null)
                {
                    count = m_aEventSinkHelpers.Count;
                    for (i = 0; i < count; i++)
                    {
                        sinkHelper = (IETFHandEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if (null != sinkHelper.m_OnCreateDelegate && sinkHelper.m_OnCreateDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // Reaching an empty list releases the point even though subscriptions
                            // might be added again later; a later add simply repeats Init.
                            if (count == 1)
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
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes a double-click handler. It is kept separate from the click slot, so removing
        /// a click handler never touches a double-click sink.
        /// </summary>
        public void add_OnDblClick(IETFHandEvents_OnDblClickEventHandler handler)
        {
            IETFHandEvents_SinkHelper sinkHelper;
            int cookie;
            bool lockTaken = false;

            try
            {
                Monitor.Enter(this, ref lockTaken);

                if (m_ConnectionPoint == null)
                    Init();

                sinkHelper = new IETFHandEvents_SinkHelper();
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnDblClickDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Searches only double-click slots. A handler added through add_OnClick is not found here
        /// even if it is the same delegate.
        /// </summary>
        public void remove_OnDblClick(IETFHandEvents_OnDblClickEventHandler handler)
        {
            IETFHandEvents_SinkHelper sinkHelper;
            int i, count;
            bool lockTaken = false;

            try
            {
                Monitor.Enter(this, ref lockTaken);

                if (m_aEventSinkHelpers != null)
                {
                    count = m_aEventSinkHelpers.Count;
                    for (i = 0; i < count; i++)
                    {
                        sinkHelper = (IETFHandEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if (null != sinkHelper.m_OnDblClickDelegate && sinkHelper.m_OnDblClickDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            // Unadvise runs after the sink has left the list. If Unadvise throws,
                            // the sink is gone from the list while the lock is still released by
                            // finally.
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1)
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
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes a destroy handler through the same locked lazy-connect sequence as the other
        /// add methods.
        /// </summary>
        public void add_OnDestroy(IETFHandEvents_OnDestroyEventHandler handler)
        {
            IETFHandEvents_SinkHelper sinkHelper;
            int cookie;
            bool lockTaken = false;

            try
            {
                Monitor.Enter(this, ref lockTaken);

                if (m_ConnectionPoint == null)
                    Init();

                sinkHelper = new IETFHandEvents_SinkHelper();
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnDestroyDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Does nothing if the sink list is null, for example after every subscription has already
        /// been removed.
        /// </summary>
        public void remove_OnDestroy(IETFHandEvents_OnDestroyEventHandler handler)
        {
            IETFHandEvents_SinkHelper sinkHelper;
            int i, count;
            bool lockTaken = false;

            try
            {
                Monitor.Enter(this, ref lockTaken);

                if (m_aEventSinkHelpers != null)
                {
                    count = m_aEventSinkHelpers.Count;
                    for (i = 0; i < count; i++)
                    {
                        sinkHelper = (IETFHandEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if (null != sinkHelper.m_OnDestroyDelegate && sinkHelper.m_OnDestroyDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1)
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
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes a deactivate handler. Like every add, it allocates a separate sink and a
        /// separate cookie.
        /// </summary>
        public void add_OnDeactivate(IETFHandEvents_OnDeactivateEventHandler handler)
        {
            IETFHandEvents_SinkHelper sinkHelper;
            int cookie;
            bool lockTaken = false;

            try
            {
                Monitor.Enter(this, ref lockTaken);

                if (m_ConnectionPoint == null)
                    Init();

                sinkHelper = new IETFHandEvents_SinkHelper();
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnDeactivateDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Removes the first sink whose deactivate delegate equals the handler, scanning from the
        /// oldest subscription.
        /// </summary>
        public void remove_OnDeactivate(IETFHandEvents_OnDeactivateEventHandler handler)
        {
            IETFHandEvents_SinkHelper sinkHelper;
            int i, count;
            bool lockTaken = false;

            try
            {
                Monitor.Enter(this, ref lockTaken);

                if (m_aEventSinkHelpers != null)
                {
                    count = m_aEventSinkHelpers.Count;
                    for (i = 0; i < count; i++)
                    {
                        sinkHelper = (IETFHandEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if (null != sinkHelper.m_OnDeactivateDelegate && sinkHelper.m_OnDeactivateDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1)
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
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes a key-press handler. The same locked path applies, so concurrent adds from
        /// several threads each get their own sink.
        /// </summary>
        public void add_OnKeyPress(IETFHandEvents_OnKeyPressEventHandler handler)
        {
            IETFHandEvents_SinkHelper sinkHelper;
            int cookie;
            bool lockTaken = false;

            try
            {
                Monitor.Enter(this, ref lockTaken);

                if (m_ConnectionPoint == null)
                    Init();

                sinkHelper = new IETFHandEvents_SinkHelper();
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnKeyPressDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Drops one key-press subscription. If none matches, the loop runs to count and the method
        /// returns with no change.
        /// </summary>
        public void remove_OnKeyPress(IETFHandEvents_OnKeyPressEventHandler handler)
        {
            IETFHandEvents_SinkHelper sinkHelper;
            int i, count;
            bool lockTaken = false;

            try
            {
                Monitor.Enter(this, ref lockTaken);

                if (m_aEventSinkHelpers != null)
                {
                    count = m_aEventSinkHelpers.Count;
                    for (i = 0; i < count; i++)
                    {
                        sinkHelper = (IETFHandEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if (null != sinkHelper.m_OnKeyPressDelegate && sinkHelper.m_OnKeyPressDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1)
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
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes a paint handler through the same shared connection point as the other event
        /// kinds.
        /// </summary>
        public void add_OnPaint(IETFHandEvents_OnPaintEventHandler handler)
        {
            IETFHandEvents_SinkHelper sinkHelper;
            int cookie;
            bool lockTaken = false;

            try
            {
                Monitor.Enter(this, ref lockTaken);

                if (m_ConnectionPoint == null)
                    Init();

                sinkHelper = new IETFHandEvents_SinkHelper();
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnPaintDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Removes one paint subscription and releases the connection point if no sink of any kind
        /// is left.
        /// </summary>
        public void remove_OnPaint(IETFHandEvents_OnPaintEventHandler handler)
        {
            IETFHandEvents_SinkHelper sinkHelper;
            int i, count;
            bool lockTaken = false;

            try
            {
                Monitor.Enter(this, ref lockTaken);

                if (m_aEventSinkHelpers != null)
                {
                    count = m_aEventSinkHelpers.Count;
                    for (i = 0; i < count; i++)
                    {
                        sinkHelper = (IETFHandEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if (null != sinkHelper.m_OnPaintDelegate && sinkHelper.m_OnPaintDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1)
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
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes a text-output handler, which is stored in the sink's OnOutText slot.
        /// </summary>
        public void add_OnOutText(IETFHandEvents_OnOutTextEventHandler handler)
        {
            IETFHandEvents_SinkHelper sinkHelper;
            int cookie;
            bool lockTaken = false;

            try
            {
                Monitor.Enter(this, ref lockTaken);

                if (m_ConnectionPoint == null)
                    Init();

                sinkHelper = new IETFHandEvents_SinkHelper();
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_OnOutTextDelegate = handler;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Removes one text-output subscription with the same first-match, unadvise-by-cookie and
        /// last-sink release rules as the other remove methods.
        /// </summary>
        public void remove_OnOutText(IETFHandEvents_OnOutTextEventHandler handler)
        {
            IETFHandEvents_SinkHelper sinkHelper;
            int i, count;
            bool lockTaken = false;

            try
            {
                Monitor.Enter(this, ref lockTaken);

                if (m_aEventSinkHelpers != null)
                {
                    count = m_aEventSinkHelpers.Count;
                    for (i = 0; i < count; i++)
                    {
                        sinkHelper = (IETFHandEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if (null != sinkHelper.m_OnOutTextDelegate && sinkHelper.m_OnOutTextDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            if (count == 1)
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
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }
        event IETFHandEvents_OnActivateEventHandler IETFHandEvents_Event.OnActivate
        {
            add { add_OnActivate(value); }
            remove { remove_OnActivate(value); }
        }

        event IETFHandEvents_OnClickEventHandler IETFHandEvents_Event.OnClick
        {
            add { add_OnClick(value); }
            remove { remove_OnClick(value); }
        }

        event IETFHandEvents_OnCreateEventHandler IETFHandEvents_Event.OnCreate
        {
            add { add_OnCreate(value); }
            remove { remove_OnCreate(value); }
        }

        event IETFHandEvents_OnDblClickEventHandler IETFHandEvents_Event.OnDblClick
        {
            add { add_OnDblClick(value); }
            remove { remove_OnDblClick(value); }
        }

        event IETFHandEvents_OnDestroyEventHandler IETFHandEvents_Event.OnDestroy
        {
            add { add_OnDestroy(value); }
            remove { remove_OnDestroy(value); }
        }

        event IETFHandEvents_OnDeactivateEventHandler IETFHandEvents_Event.OnDeactivate
        {
            add { add_OnDeactivate(value); }
            remove { remove_OnDeactivate(value); }
        }

        event IETFHandEvents_OnKeyPressEventHandler IETFHandEvents_Event.OnKeyPress
        {
            add { add_OnKeyPress(value); }
            remove { remove_OnKeyPress(value); }
        }

        event IETFHandEvents_OnPaintEventHandler IETFHandEvents_Event.OnPaint
        {
            add { add_OnPaint(value); }
            remove { remove_OnPaint(value); }
        }

        event IETFHandEvents_OnOutTextEventHandler IETFHandEvents_Event.OnOutText
        {
            add { add_OnOutText(value); }
            remove { remove_OnOutText(value); }
        }

        /// <summary>
        /// Runs the cleanup directly on the calling thread. GC.SuppressFinalize then stops the
        /// runtime from running the finalizer again for this object, so that cleanup runs only once.
        /// </summary>
        public void Dispose()
        {
            Cleanup();
            GC.SuppressFinalize(this);
        }

        ~IETFHandEvents_EventProvider()
        {
            Cleanup();
        }

        /// <summary>
        /// Unadvises every sink still held and releases the connection point.
        /// </summary>
        private void Cleanup()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                if (m_ConnectionPoint != null)
                {
                    foreach (IETFHandEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                    {
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }
    }
}
