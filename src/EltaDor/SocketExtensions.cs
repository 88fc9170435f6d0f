/*
 * Extension methods start a receive or send on a socket using the SocketAsyncEventArgs held by a
 * SocketAwaitable. Each call resets the awaitable, starts the operation and returns the same
 * awaitable so that the caller can await it.
 */
using System.Net.Sockets;

namespace EltaDor
{
    /// <summary>
    /// Awaitable socket receive and send
    /// </summary>
    public static class SocketExtensions
    {
        public static SocketAwaitable ReceiveAsync(this Socket socket, SocketAwaitable awaitable)
        {
            // Reset is called before the operation starts, so that each receive or send begins
            // from a fresh state.
            awaitable.Reset();
            // Socket.ReceiveAsync returns false when it finished synchronously, and in that case
            // the Completed event is not raised, so completion is recorded here instead.
            if (!socket.ReceiveAsync(awaitable.m_eventArgs))
            {
                awaitable.m_wasCompleted = true;
            }
            return awaitable;
        }

        public static SocketAwaitable SendAsync(this Socket socket, SocketAwaitable awaitable)
        {
            awaitable.Reset();
            // The same synchronous-completion rule applies to Socket.SendAsync.
            if (!socket.SendAsync(awaitable.m_eventArgs))
            {
                awaitable.m_wasCompleted = true;
            }
            return awaitable;
        }
    }
}
