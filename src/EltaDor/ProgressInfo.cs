/*
 * An immutable progress update made of a message and a percentage.
 */
namespace EltaDor
{
    /// <summary>
    /// Progress message with its percentage
    /// </summary>
    public class ProgressInfo
    {
        public string Message { get; private set; }

        /// <summary>
        /// The percentage is stored exactly as passed, with no range check or clamping.
        /// </summary>
        public double ProgressPercent { get; private set; }

        public ProgressInfo(string message, double progressPercent)
        {
            Message = message;
            ProgressPercent = progressPercent;
        }
    }
}
