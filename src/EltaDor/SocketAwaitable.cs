/*
 * Awaitable over one reusable SocketAsyncEventArgs, for the SocketExtensions calls. The Completed
 * event of the event args runs the stored continuation; when the operation finished synchronously,
 * SocketExtensions sets m_wasCompleted and the await does not suspend. The continuation goes back
 * to the SynchronizationContext of the awaiting code (the WPF dispatcher), as a Task await would.
 * GetResult throws a SocketException when the operation failed.
 */
using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace EltaDor
{
    public sealed class SocketAwaitable : INotifyCompletion
    {
        private static readonly Action SENTINEL = () => { };

        internal bool m_wasCompleted;
        internal Action m_continuation;
        internal SocketAsyncEventArgs m_eventArgs;

        public SocketAwaitable(SocketAsyncEventArgs eventArgs)
        {
            m_eventArgs = eventArgs ?? throw new ArgumentNullException(nameof(eventArgs));
            eventArgs.Completed += delegate
            {
                // Whoever comes second, this event or OnCompleted, runs the continuation.
                var prev = m_continuation ?? Interlocked.CompareExchange(ref m_continuation, SENTINEL, null);
                if (prev != null) prev();
            };
        }

        internal void Reset()
        {
            m_wasCompleted = false;
            m_continuation = null;
        }

        public SocketAwaitable GetAwaiter() { return this; }

        public bool IsCompleted { get { return m_wasCompleted; } }

        public void OnCompleted(Action continuation)
        {
            var context = SynchronizationContext.Current;
            Action run = context == null ? continuation : () => context.Post(_ => continuation(), null);
            if (m_continuation == SENTINEL || Interlocked.CompareExchange(ref m_continuation, run, null) == SENTINEL)
            {
                if (context == null) Task.Run(continuation); else run();
            }
        }

        public void GetResult()
        {
            if (m_eventArgs.SocketError != SocketError.Success)
                throw new SocketException((int)m_eventArgs.SocketError);
        }
    }
}
