/*
 * Connects a COM object's outgoing event interface to .NET delegates. Each add_ method subscribes
 * one handler by advising a fresh sink helper on a connection point. Each remove_ method finds
 * that helper, unadvises it by its cookie and drops it from the list. The connection point is
 * looked up lazily on the first add, from the container given to the constructor, and the helper
 * list is created at the same moment. All event kinds share that one connection point and one
 * list, so a remove call releases the connection point only when it takes away the last
 * subscription of any kind; a later add starts over through Init. Dispose and the finalizer run
 * the same teardown for whatever is still subscribed.
 */
namespace DalreLia
{
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System;

    /// <summary>
    /// The provider implements the event interface's add/remove pairs itself. It guards every add
    /// and remove with a lock on the instance, so concurrent subscribers cannot interleave between
    /// Advise and the list update, or between the list scan and Unadvise. State lives in three
    /// fields: the container, which is fixed, and the connection point and helper list, which the
    /// code sets and clears together.
    /// </summary>
    internal sealed class IDalreLiaorEvents_EventProvider : DalreLia.IDalreLiaorEvents_Event, System.IDisposable
    {
        /// <summary>
        /// Set once by the constructor and kept for the provider's whole life. Init can then ask it
        /// again for the connection point after a final remove or Dispose has released the previous
        /// one.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds one SinkHelper per successful add, in the order added, each with its Advise cookie
        /// and the single delegate field that its add method filled. Every event kind shares this
        /// list. It is null before the first add, and null again after the last remove or Release.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null until the first add. While non-null it is the live subscription point on which
        /// sinks are advised. Every add checks it to decide whether Init must run first, and it is
        /// released and nulled together with the helper list.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Called only from the add methods, under the lock, whenever no connection point is held.
        /// It asks the container for the connection point of one outgoing interface, identified by
        /// the GUID below, and starts an empty helper list. The connection point is only ever
        /// cleared together with the list, so replacing the list here does not drop a live
        /// subscription.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp = null;
            // This interface identifier is passed to FindConnectionPoint and must match an
            // outgoing interface the COM object exposes. If it does not, the lookup's failure
            // surfaces as an exception from the add call that triggered Init. The provider is then
            // left with no connection point, and the next add tries again.
            System.Guid tmp0_4 = new System.Guid(new byte[] { 19, 155, 98, 118, 102, 135, 238, 74, 157, 200, 133, 189, 68, 207, 164, 88 });
            // The GUID goes by ref because the interop signature of FindConnectionPoint declares
            // its riid parameter that way.
            m_ConnectionPointContainer.FindConnectionPoint(ref tmp0_4, out tmp);
            m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint)tmp;
            // The list is created only after the lookup has returned, so a lookup that throws
            // leaves both fields as they were.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        /// <summary>
        /// Each add makes its own sink and its own Advise call, so N handlers mean N separate COM
        /// subscriptions, each with its own cookie. Adding the same delegate twice therefore gives
        /// two helpers and two cookies, and it takes two remove calls to undo both.
        /// </summary>
        public void add_OnActivate(IDalreLiaorEvents_OnActivateEventHandler h)
        {
            try
            {
                // Locking on this serializes all add and remove calls of every event kind, because
                // they all share the connection point and the list. The finally block releases the
                // lock even when Init or Advise throws.
                System.Threading.Monitor.Enter(this);
                {
                    // This branch covers the first subscription, or the first one after the last
                    // was removed. The connection point and list are created here before Advise
                    // uses them.
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    // The helper is the object handed to the COM source as the sink. It is built
                    // empty and receives its cookie and delegate only after Advise has returned.
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    // Advise registers the helper with the source and returns the cookie that
                    // names this subscription. If Advise throws, the helper never reaches the
                    // list, so the list still matches the set of advised sinks.
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    // The cookie has to be kept on the helper because Unadvise, in the remove
                    // methods and in Release, needs it to end exactly this subscription.
                    tmp.m_dwCookie = tmp0;
                    // Only this event's delegate field is set. That is what lets the remove scan
                    // tell helpers of different events apart in the shared list.
                    tmp.m_OnActivateDelegate = h;
                    // Appending keeps the list in subscription order, so the remove scan meets the
                    // earliest matching entry first.
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes one subscription for h. It scans the shared list from the start, takes the first
        /// helper whose delegate for this event equals h, removes that entry, unadvises its cookie
        /// and stops. Delegate Equals compares target and method, so a new delegate made from the
        /// same method on the same instance matches the one added. A handler that was never added
        /// matches nothing, and the call returns with no change.
        /// </summary>
        public void remove_OnActivate(IDalreLiaorEvents_OnActivateEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                // The list is null before any add and after the final remove or Release. In that
                // case there is nothing to remove and the call does nothing.
                if (m_aEventSinkHelpers != null)
                {
                    // The count is read once, before the loop. It counts subscriptions of every
                    // kind, not only this event's, and it is used again below to decide whether
                    // this removal is the last one.
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    // Guards the do-while, which would otherwise index into an empty list. An
                    // existing but empty list can occur when Init succeeded but the first Advise
                    // threw.
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            // Helpers for other events have a null field here and are skipped, so
                            // only subscriptions of this kind can match. Example: with the list
                            // [OnClick helper, OnActivate helper for h], index 0 has a null
                            // OnActivate field and is passed over, and index 1 matches.
                            if (tmp1.m_OnActivateDelegate != null && tmp1.m_OnActivateDelegate.Equals(h))
                            {
                                // Removing at the current index is sound because the loop breaks
                                // right after and never goes on over the shifted indices.
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                // Ends the COM subscription named by the cookie stored at add
                                // time.
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                // tmp still holds the count from before the removal, so tmp > 1
                                // means at least one other subscription, of any event, remains and
                                // the connection point must stay. Example: a count of 3 before
                                // removal leaves 2 sinks advised, so the loop stops here.
                                if (tmp > 1)
                                    break;
                                // Reached only when the removed helper was the sole entry, with a
                                // count of 1. The wrapper for the connection point is released and
                                // both fields are nulled, so the next add runs Init again and
                                // Release later finds nothing to do.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Follows the same template as the other adders. It sets only the OnClick field, so its
        /// helper can be matched only by remove_OnClick or swept up by Release.
        /// </summary>
        public void add_OnClick(IDalreLiaorEvents_OnClickEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    // After a final remove has released the connection point, this check makes a
                    // later subscription work again instead of calling Advise on null.
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnClickDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// With the same handler added twice, the list is [h first, h second]. The first call
        /// matches index 0; the count was 2, so it unadvises the first cookie and keeps the
        /// connection point. A second call finds the remaining helper at index 0 with a count of 1,
        /// unadvises it and also releases the connection point.
        /// </summary>
        public void remove_OnClick(IDalreLiaorEvents_OnClickEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnClickDelegate != null && tmp1.m_OnClickDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                // If an OnClick subscription was the only one left, control falls
                                // past this test to the teardown below. Otherwise the other
                                // helpers and the connection point stay as they are.
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Adding one handler per event kind still gives one list entry each. For example, after
        /// add_OnClick and add_OnCreate the list holds two helpers and the connection point has two
        /// cookies outstanding.
        /// </summary>
        public void add_OnCreate(IDalreLiaorEvents_OnCreateEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnCreateDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// The scan stops at the first match, so duplicates of one handler are removed first-in,
        /// first-out.
        /// </summary>
        public void remove_OnCreate(IDalreLiaorEvents_OnCreateEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnCreateDelegate != null && tmp1.m_OnCreateDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                // If an OnClick helper is still subscribed, the count was 2 and
                                // this break keeps the connection point alive for it.
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Like every adder, it adds one helper per call and never merges with an existing one for
        /// the same delegate.
        /// </summary>
        public void add_OnDblClick(IDalreLiaorEvents_OnDblClickEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    // The zero only satisfies definite assignment for the out argument; the value
                    // written by Advise replaces it.
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnDblClickDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// The non-null test on the stored field means a null h never matches. A helper added with
        /// a null handler therefore stays advised until Release.
        /// </summary>
        public void remove_OnDblClick(IDalreLiaorEvents_OnDblClickEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnDblClickDelegate != null && tmp1.m_OnDblClickDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Exceptions from Init or Advise propagate to the caller. The lock is still released and
        /// the list is unchanged, so a retried add behaves like a first attempt.
        /// </summary>
        public void add_OnDestroy(IDalreLiaorEvents_OnDestroyEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnDestroyDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Matches the first OnDestroy helper whose delegate equals h, by the same scan the other
        /// remove methods use.
        /// </summary>
        public void remove_OnDestroy(IDalreLiaorEvents_OnDestroyEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnDestroyDelegate != null && tmp1.m_OnDestroyDelegate.Equals(h))
                            {
                                // The entry leaves the list before Unadvise runs. If Unadvise
                                // throws, the helper is already gone, so neither a later remove
                                // nor Release will use its cookie again.
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Every adder follows one template, and only the delegate type and helper field differ.
        /// Keeping them in step matters because Release and the last-removal test treat every list
        /// entry alike.
        /// </summary>
        public void add_OnDeactivate(IDalreLiaorEvents_OnDeactivateEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnDeactivateDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Ends one OnDeactivate subscription whose delegate equals h, and leaves the provider
        /// unchanged when none matches.
        /// </summary>
        public void remove_OnDeactivate(IDalreLiaorEvents_OnDeactivateEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnDeactivateDelegate != null && tmp1.m_OnDeactivateDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                // The release and both null assignments happen while the lock is
                                // still held. No add can therefore observe a state where the
                                // connection point is null but the list is not.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// The helper, not the delegate, is what the COM source holds. That is why a new helper is
        /// made per call, even for a delegate already subscribed.
        /// </summary>
        public void add_OnKeyPress(IDalreLiaorEvents_OnKeyPressEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnKeyPressDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes the earliest OnKeyPress helper whose delegate equals h.
        /// </summary>
        public void remove_OnKeyPress(IDalreLiaorEvents_OnKeyPressEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    // Using this pre-removal count as the loop bound works only because the loop
                    // exits as soon as it removes an entry. Without the break it would read past
                    // the shortened list.
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnKeyPressDelegate != null && tmp1.m_OnKeyPressDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Shares the connection point with every other kind; nothing here creates a separate
        /// connection per event.
        /// </summary>
        public void add_OnMouseEnter(IDalreLiaorEvents_OnMouseEnterEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnMouseEnterDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Only one subscription is removed per call, even if several OnMouseEnter helpers hold
        /// equal delegates.
        /// </summary>
        public void remove_OnMouseEnter(IDalreLiaorEvents_OnMouseEnterEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            // Equals on a delegate compares invocation target and method, so a
                            // handler built from the same method on a different instance does not
                            // match the one added.
                            if (tmp1.m_OnMouseEnterDelegate != null && tmp1.m_OnMouseEnterDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes h through its own sink. The list entry made here is the only place its cookie
        /// is kept for a later Unadvise.
        /// </summary>
        public void add_OnMouseLeave(IDalreLiaorEvents_OnMouseLeaveEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnMouseLeaveDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes the first OnMouseLeave helper equal to h, with the same last-subscription
        /// teardown as the other remove methods.
        /// </summary>
        public void remove_OnMouseLeave(IDalreLiaorEvents_OnMouseLeaveEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            // The scan cost grows with the total number of subscriptions across
                            // all events, because helpers of every kind share this one list.
                            if (tmp1.m_OnMouseLeaveDelegate != null && tmp1.m_OnMouseLeaveDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// After add_OnClick(a) and add_OnPaint(b), the list is [a's helper, b's helper] with two
        /// cookies. Both sinks are advised on the connection point found by the first add.
        /// </summary>
        public void add_OnPaint(IDalreLiaorEvents_OnPaintEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnPaintDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Example: with the list [OnClick helper A, OnPaint helper B], remove_OnPaint(B) reads a
        /// count of 2 and skips index 0. It removes index 1, unadvises B's cookie and breaks,
        /// because 2 &gt; 1, leaving A subscribed.
        /// </summary>
        public void remove_OnPaint(IDalreLiaorEvents_OnPaintEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnPaintDelegate != null && tmp1.m_OnPaintDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Init runs under the lock, so two threads making their first add at the same moment still
        /// produce one connection point and one list.
        /// </summary>
        public void add_OnShowCtx(IDalreLiaorEvents_OnShowCtxEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnShowCtxDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        public void remove_OnShowCtx(IDalreLiaorEvents_OnShowCtxEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                // A remove after Dispose finds a null list and does nothing, so unsubscribing
                // after teardown has no effect.
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnShowCtxDelegate != null && tmp1.m_OnShowCtxDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes h like the other adders; it sets only the OnContextHelp field on its own
        /// helper.
        /// </summary>
        public void add_OnContextHelp(IDalreLiaorEvents_OnContextHelpEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    // Advise is called through the interop interface, so a failing result from the
                    // source comes back as an exception from this line.
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnContextHelpDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes the first OnContextHelp helper equal to h and, if it was the only subscription,
        /// releases the connection point.
        /// </summary>
        public void remove_OnContextHelp(IDalreLiaorEvents_OnContextHelpEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnContextHelpDelegate != null && tmp1.m_OnContextHelpDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                // Marshal.ReleaseComObject decrements the wrapper's reference
                                // count. The field is nulled right after, so no later call uses
                                // the released wrapper.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes h through a new helper whose OnSpecialLineColors field holds it.
        /// </summary>
        public void add_OnSpecialLineColors(IDalreLiaorEvents_OnSpecialLineColorsEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    // The delegate object itself is stored. Delegates are immutable, so combining
                    // handlers on the caller's side afterwards does not change this subscription.
                    tmp.m_OnSpecialLineColorsDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Ends the first matching OnSpecialLineColors subscription.
        /// </summary>
        public void remove_OnSpecialLineColors(IDalreLiaorEvents_OnSpecialLineColorsEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            // A multicast delegate matches only a stored delegate with the same
                            // invocation list in the same order.
                            if (tmp1.m_OnSpecialLineColorsDelegate != null && tmp1.m_OnSpecialLineColorsDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Each handler gets a separate sink. Beyond the order of the Advise calls, this code sets
        /// no order in which sinks are called.
        /// </summary>
        public void add_OnEditorKeyDown(IDalreLiaorEvents_OnEditorKeyDownEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnEditorKeyDownDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes the earliest OnEditorKeyDown helper equal to h.
        /// </summary>
        public void remove_OnEditorKeyDown(IDalreLiaorEvents_OnEditorKeyDownEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnEditorKeyDownDelegate != null && tmp1.m_OnEditorKeyDownDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                // When other subscriptions remain, only this cookie is unadvised;
                                // the connection point and the remaining helpers are left as they
                                // are.
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes h by advising a new helper that carries it in its OnEditorKeyPress field.
        /// </summary>
        public void add_OnEditorKeyPress(IDalreLiaorEvents_OnEditorKeyPressEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        // After Dispose, an add reaches this point with a null connection point
                        // and subscribes again through Init, because the container is still held.
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnEditorKeyPressDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Ends one OnEditorKeyPress subscription equal to h.
        /// </summary>
        public void remove_OnEditorKeyPress(IDalreLiaorEvents_OnEditorKeyPressEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                // In the paths shown, the list is set only after a connection point was found and
                // is cleared together with it. So when this test passes, the Unadvise below has a
                // connection point to call.
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnEditorKeyPressDelegate != null && tmp1.m_OnEditorKeyPressDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes h by advising a new helper that carries it in its OnEditorKeyUp field.
        /// </summary>
        public void add_OnEditorKeyUp(IDalreLiaorEvents_OnEditorKeyUpEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    // The cookie is the only link between this helper and its COM subscription,
                    // and it is copied here exactly as Advise returned it.
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnEditorKeyUpDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes the earliest OnEditorKeyUp helper equal to h.
        /// </summary>
        public void remove_OnEditorKeyUp(IDalreLiaorEvents_OnEditorKeyUpEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            // Example: key-up handlers a, b and c are added in that order.
                            // remove_OnEditorKeyUp(b) passes index 0, matches at index 1 with a
                            // count of 3, unadvises b and breaks, leaving [a, c].
                            if (tmp1.m_OnEditorKeyUpDelegate != null && tmp1.m_OnEditorKeyUpDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// h is not checked. Whatever is passed, including null, is advised and stored.
        /// </summary>
        public void add_OnEditorMouseCursor(IDalreLiaorEvents_OnEditorMouseCursorEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnEditorMouseCursorDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes the first OnEditorMouseCursor helper equal to h.
        /// </summary>
        public void remove_OnEditorMouseCursor(IDalreLiaorEvents_OnEditorMouseCursorEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnEditorMouseCursorDelegate != null && tmp1.m_OnEditorMouseCursorDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                // Once the connection point is released, the provider holds no COM
                                // reference but the container until the next add.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes h by advising a new helper that carries it in its OnShowSecondProposal field.
        /// </summary>
        public void add_OnShowSecondProposal(IDalreLiaorEvents_OnShowSecondProposalEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    // This is the field that remove_OnShowSecondProposal compares. An add and its
                    // remove must use the same field, or the subscription can only be ended by
                    // Release.
                    tmp.m_OnShowSecondProposalDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes the first OnShowSecondProposal helper equal to h.
        /// </summary>
        public void remove_OnShowSecondProposal(IDalreLiaorEvents_OnShowSecondProposalEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnShowSecondProposalDelegate != null && tmp1.m_OnShowSecondProposalDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes h by advising a new helper that carries it in its OnSecondParameterToken
        /// field.
        /// </summary>
        public void add_OnSecondParameterToken(IDalreLiaorEvents_OnSecondParameterTokenEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        // Init is the only place the list is created. The Add call below relies on
                        // this branch having run at least once since the last teardown.
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnSecondParameterTokenDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes the first OnSecondParameterToken helper equal to h.
        /// </summary>
        public void remove_OnSecondParameterToken(IDalreLiaorEvents_OnSecondParameterTokenEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    // The count includes helpers of every event. A single parameter-token handler
                    // can therefore see a count above 1 here when other events are subscribed, and
                    // removing it will not release the connection point.
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnSecondParameterTokenDelegate != null && tmp1.m_OnSecondParameterTokenDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes h by advising a new helper that carries it in its OnSecondCompletionExecute
        /// field.
        /// </summary>
        public void add_OnSecondCompletionExecute(IDalreLiaorEvents_OnSecondCompletionExecuteEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    // Between Init and a successful Advise, the list is empty while the connection
                    // point is set. The lock keeps any remove from running in that window.
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnSecondCompletionExecuteDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes the first OnSecondCompletionExecute helper equal to h.
        /// </summary>
        public void remove_OnSecondCompletionExecute(IDalreLiaorEvents_OnSecondCompletionExecuteEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnSecondCompletionExecuteDelegate != null && tmp1.m_OnSecondCompletionExecuteDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                // Releasing here, under the lock, means the next add cannot reuse
                                // the released wrapper: it finds the field null and calls Init.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes h by advising a new helper that carries it in its OnSecondCodeCompletion
        /// field.
        /// </summary>
        public void add_OnSecondCodeCompletion(IDalreLiaorEvents_OnSecondCodeCompletionEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnSecondCodeCompletionDelegate = h;
                    // The list is an untyped ArrayList, so the remove scans and Release cast each
                    // entry back to the helper type. The add methods store nothing but helpers in
                    // it.
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes the first OnSecondCodeCompletion helper equal to h.
        /// </summary>
        public void remove_OnSecondCodeCompletion(IDalreLiaorEvents_OnSecondCodeCompletionEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            // This cast holds because every entry was put in the list by one of
                            // the add methods as a SinkHelper.
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnSecondCodeCompletionDelegate != null && tmp1.m_OnSecondCodeCompletionDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes h by advising a new helper that carries it in its OnSecondClose field.
        /// </summary>
        public void add_OnSecondClose(IDalreLiaorEvents_OnSecondCloseEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnSecondCloseDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes the first OnSecondClose helper equal to h.
        /// </summary>
        public void remove_OnSecondClose(IDalreLiaorEvents_OnSecondCloseEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnSecondCloseDelegate != null && tmp1.m_OnSecondCloseDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                // Unadvise must get the cookie from this very helper; a cookie
                                // from another entry would end the wrong subscription.
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes h by advising a new helper that carries it in its OnSecondProposalChange
        /// field.
        /// </summary>
        public void add_OnSecondProposalChange(IDalreLiaorEvents_OnSecondProposalChangeEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnSecondProposalChangeDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes the first OnSecondProposalChange helper equal to h.
        /// </summary>
        public void remove_OnSecondProposalChange(IDalreLiaorEvents_OnSecondProposalChangeEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnSecondProposalChangeDelegate != null && tmp1.m_OnSecondProposalChangeDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                // The test uses the count taken before RemoveAt: a count of 1
                                // means the list is now empty, and a count of 2 or more means some
                                // helper is still advised.
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes h by advising a new helper that carries it in its OnSecondProposalCancelled
        /// field.
        /// </summary>
        public void add_OnSecondProposalCancelled(IDalreLiaorEvents_OnSecondProposalCancelledEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnSecondProposalCancelledDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes the first OnSecondProposalCancelled helper equal to h, or does nothing when none
        /// is found or no list exists.
        /// </summary>
        public void remove_OnSecondProposalCancelled(IDalreLiaorEvents_OnSecondProposalCancelledEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnSecondProposalCancelledDelegate != null && tmp1.m_OnSecondProposalCancelledDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                // Removing the only remaining helper, of whatever event, takes the
                                // teardown path below.
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes h by advising a new helper that carries it in its OnSecondAfterCodeCompletion
        /// field.
        /// </summary>
        public void add_OnSecondAfterCodeCompletion(IDalreLiaorEvents_OnSecondAfterCodeCompletionEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnSecondAfterCodeCompletionDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes the first OnSecondAfterCodeCompletion helper equal to h.
        /// </summary>
        public void remove_OnSecondAfterCodeCompletion(IDalreLiaorEvents_OnSecondAfterCodeCompletionEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            // A helper created by any other adder has this field null and cannot
                            // match, even if it wraps the same method.
                            if (tmp1.m_OnSecondAfterCodeCompletionDelegate != null && tmp1.m_OnSecondAfterCodeCompletionDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes h by advising a new helper that carries it in its OnPrimeProposalChange
        /// field.
        /// </summary>
        public void add_OnPrimeProposalChange(IDalreLiaorEvents_OnPrimeProposalChangeEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnPrimeProposalChangeDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes the first OnPrimeProposalChange helper equal to h.
        /// </summary>
        public void remove_OnPrimeProposalChange(IDalreLiaorEvents_OnPrimeProposalChangeEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnPrimeProposalChangeDelegate != null && tmp1.m_OnPrimeProposalChangeDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                // Same teardown as the other remove methods: release the
                                // connection point, then null it and the list so the state reads
                                // as never subscribed.
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes h by advising a new helper that carries it in its OnDropFiles field.
        /// </summary>
        public void add_OnDropFiles(IDalreLiaorEvents_OnDropFilesEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnDropFilesDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes the first OnDropFiles helper equal to h.
        /// </summary>
        public void remove_OnDropFiles(IDalreLiaorEvents_OnDropFilesEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnDropFilesDelegate != null && tmp1.m_OnDropFilesDelegate.Equals(h))
                            {
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                // If the list held only this helper, the count was 1 and the
                                // connection point is released; otherwise the loop ends here.
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Subscribes h by advising a new helper that carries it in its OnGutterClick field.
        /// </summary>
        public void add_OnGutterClick(IDalreLiaorEvents_OnGutterClickEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    DalreLia.IDalreLiaorEvents_SinkHelper tmp = new DalreLia.IDalreLiaorEvents_SinkHelper();
                    int tmp0 = 0;
                    m_ConnectionPoint.Advise(tmp, out tmp0);
                    tmp.m_dwCookie = tmp0;
                    tmp.m_OnGutterClickDelegate = h;
                    m_aEventSinkHelpers.Add(tmp);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Removes the first OnGutterClick helper equal to h.
        /// </summary>
        public void remove_OnGutterClick(IDalreLiaorEvents_OnGutterClickEventHandler h)
        {
            try
            {
                System.Threading.Monitor.Enter(this);
                if (m_aEventSinkHelpers != null)
                {
                    int tmp = m_aEventSinkHelpers.Count;
                    int tmp0 = 0;
                    if (0 < tmp)
                    {
                        do
                        {
                            DalreLia.IDalreLiaorEvents_SinkHelper tmp1 = (DalreLia.IDalreLiaorEvents_SinkHelper)m_aEventSinkHelpers[tmp0];
                            if (tmp1.m_OnGutterClickDelegate != null && tmp1.m_OnGutterClickDelegate.Equals(h))
                            {
                                // Taking the entry out before Unadvise keeps the list from ever
                                // holding a cookie that has already been unadvised.
                                m_aEventSinkHelpers.RemoveAt(tmp0);
                                m_ConnectionPoint.Unadvise(tmp1.m_dwCookie);
                                if (tmp > 1)
                                    break;
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            tmp0++;
                        }
                        while (tmp0 < tmp);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Stores the container only. No connection point is found and nothing is advised until the
        /// first add, so building a provider makes no COM call. An argument that does not implement
        /// IConnectionPointContainer makes the cast throw InvalidCastException. A null argument is
        /// stored as is, and the first add then fails when Init calls FindConnectionPoint on it.
        /// </summary>
        public IDalreLiaorEvents_EventProvider(object connectionPointContainer_In)
        {
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)connectionPointContainer_In;
            return;
        }
        /// <summary>
        /// Ends every remaining subscription through Release, then suppresses finalization so
        /// Release does not run again from the finalizer. A second Dispose does nothing, because
        /// Release returns at once when the connection point is null.
        /// </summary>
        public void Dispose()
        {
            Release();
            System.GC.SuppressFinalize(this);
            return;
        }
        /// <summary>
        /// Runs only when Dispose was not called. It does the same teardown, so sinks still advised
        /// are unadvised before the provider is collected.
        /// </summary>
        ~IDalreLiaorEvents_EventProvider()
        {
            Release();
        }
        /// <summary>
        /// Unadvises every sink and releases the connection point, as the last remove does.
        /// </summary>
        private void Release()
        {
            // The null check makes repeated calls do nothing and covers a provider that never had
            // a subscriber.
            if (m_ConnectionPoint == null) return;
            // Unadvises each stored cookie in subscription order; the helpers themselves are left
            // alone and dropped with the list below.
            foreach (DalreLia.IDalreLiaorEvents_SinkHelper tmp in m_aEventSinkHelpers) m_ConnectionPoint.Unadvise(tmp.m_dwCookie);
            // The wrapper is released only after all cookies are gone, the same order the final
            // remove uses.
            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
            m_ConnectionPoint = null;
            m_aEventSinkHelpers = null;
        }
    }
}
