/*
 * Holds a response text and a finished flag that are fixed once constructed.
 */
namespace EltaDor
{
    /// <summary>
    /// Result of an NTRIP request
    /// </summary>
    public class NtripRequestResult
    {
        /// <summary>
        /// The setters are private, so only the constructor assigns these values.
        /// </summary>
        public string Response { get; private set; }

        public bool Finished { get; private set; }

        public NtripRequestResult(string response, bool finished)
        {
            Response = response;
            Finished = finished;
        }
    }
}
