/*
 * Makes the Free override run at most once per instance, whether the public Dispose or the
 * finalizer reaches it first, using a disposed flag.
 */
using soldeTix;

namespace soldeTix {
	public abstract class soldeTixGattServerClientConnectionParams : System.IDisposable {
		bool FDisposed;
		void Dispose( bool Disposing ) {
			if ( FDisposed ) {
				return;
			}
			Free();
			FDisposed = true;
		}

		protected virtual void Free() {
		}

		public soldeTixGattServerClientConnectionParams() {
			FDisposed = false;
		}

		~soldeTixGattServerClientConnectionParams() {
			Dispose( false );
		}

		public void Dispose() {
			Dispose( true );
			// Skips the finalizer, since Free has already run.
			System.GC.SuppressFinalize( this );
		}
	}

}
