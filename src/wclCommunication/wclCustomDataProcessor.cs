/*
 * Derived classes supply Free, ProcessData and WriteData; Write calls WriteData in a loop until
 * every byte is sent or a nonzero code comes back, and disposal calls Free once, through Dispose
 * or the finalizer.
 */
using System;

namespace wclCommunication
{
    public abstract class wclCustomDataProcessor : IDisposable
    {
        private bool FDisposed;

        protected abstract void Free();
        protected abstract void ProcessData(Byte[] Data);
        protected abstract Int32 WriteData(Byte[] Data, out UInt32 Written);

        private void Dispose(Boolean Disposing)
        {
            // The flag makes Free run at most once, even when Dispose is called repeatedly.
            if (FDisposed)
                return;

            Free();

            FDisposed = true;
        }

        internal void ProcessDataInt(Byte[] Data)
        {
            ProcessData(Data);
        }

        protected Int32 Write(Byte[] Data)
        {
            // Null or empty input returns 65536 without calling WriteData.
            if ((Data == null) || (Data.Length == 0))
                return 65536;

            UInt32 n = 0;
            Int32 iRes = 0;

            while ((n < ((UInt32)Data.Length)) && (iRes == 0))
            {
                UInt32 c;
                // Each pass hands WriteData only the unsent tail: with 10 bytes and 4 already
                // written, the next call gets 6.
                Byte[] Buffer = new Byte[((UInt32)Data.Length) - n];
                Array.Copy(Data, (Int32)n, Buffer, 0, ((Int32)Data.Length) - ((Int32)n));
                iRes = WriteData(Buffer, out c);

                if (iRes == 0)
                    n += c;
            }

            return iRes;
        }

        public wclCustomDataProcessor()
        {
            FDisposed = false;
        }

        ~wclCustomDataProcessor()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
