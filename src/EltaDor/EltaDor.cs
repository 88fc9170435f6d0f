/*
 * Two WPF view-model classes each run their work from a DispatcherTimer and publish text to
 * bindings through PropertyChanged. RefreshingGui keeps the latest live position and copies it
 * into a frozen set on request. Once a second it rebuilds a status line from the frozen values
 * and, when projected coordinates exist, adds the horizontal distance from the frozen point to the
 * live one. RefreshingNtripClient sends a request with Basic authorization over TCP, then loops on
 * asynchronous receives. It collects the bytes for callers to poll, can also write them to a dated
 * binary log, and can send a GGA sentence at intervals. Its timer tick restarts the receive loop
 * after a zero-byte read, and the loop's catch reconnects when the socket has dropped. The host,
 * address, port, mount point and credentials must be set before NtripConnect is called.
 */
namespace EltaDor
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows.Media;
    using System.Net.NetworkInformation;

    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Holds the live and frozen positions and builds the text that compares them.
    /// </summary>
    public class RefreshingGui : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with an empty delegate, so the invocation list is never null even when no view
        /// has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        private readonly System.Windows.Threading.DispatcherTimer dt;
        /// <summary>
        /// Counts timer ticks and wraps back to zero at uint.MaxValue, so the modulo checks in
        /// DtTick keep working.
        /// </summary>
        private uint actualDispatcherTimerTicks;
        private bool dttck;

        private bool isPointSurveyStarted;
        private bool isOffsetActive = false;
        private double actualOffsetZ;
        private string actualSurveyPointValuesText = string.Empty;
        private double actualLon;
        private double actualLat;
        private double actualAlt;
        private double actualProjX;
        private double actualProjY;
        private double actualProjZ;
        /// <summary>
        /// Seconds since the last freeze. It goes up once every ten ticks, which is one second only
        /// with the default 100 ms interval.
        /// </summary>
        private uint secondsSinceLastFrozing;
        private double frozenLon;
        private double frozenLat;
        private double frozenAlt;
        /// <summary>
        /// Set by the latest live update. It decides whether the projected line and the distance
        /// appear in the text.
        /// </summary>
        private bool isProj;
        private double frozenProjX;
        private double frozenProjY;
        private double frozenProjZ;
        private SolidColorBrush actualForegroundBrush = Brushes.Blue;
        private readonly SolidColorBrush normalForegroundBrush = Brushes.Black;
        private readonly SolidColorBrush confirmationForegroundBrush = Brushes.YellowGreen;
        private readonly SolidColorBrush warningForegroundBrush = Brushes.OrangeRed;

        private readonly CultureInfo cultureInfoDe = CultureInfo.CreateSpecificCulture("de-DE");
        private readonly CultureInfo cultureInfoEn = CultureInfo.CreateSpecificCulture("en-US");

        /// <summary>
        /// The default interval of 100 ms makes ten ticks equal one second.
        /// </summary>
        public RefreshingGui()
            : this(100)
        {
        }

        /// <summary>
        /// The timer starts inside the constructor, so ticks begin as soon as the object exists, on
        /// the dispatcher of the thread that created it.
        /// </summary>
        public RefreshingGui(double refreshInterval)
        {
            dt = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(refreshInterval)
            };

            dt.Tick += DtTick;
            dt.Start();
        }

        private void DtTick(object sender, EventArgs e)
        {
            actualDispatcherTimerTicks++;
            // When the counter reaches uint.MaxValue it is reset to 0. Because 0 % 10 == 0, that
            // tick also counts as a second.
            if (actualDispatcherTimerTicks.Equals(uint.MaxValue))
            {
                actualDispatcherTimerTicks = 0;
            }

            // Runs only while a survey is started: every tenth tick adds a second and rebuilds the
            // text, so the distance follows the live position once per second.
            if (isPointSurveyStarted && actualDispatcherTimerTicks % 10 == 0)
            {
                secondsSinceLastFrozing++;
                GenerateaActualSurveyPointValuesText();
            }
        }

        /// <summary>
        /// CallerMemberName supplies the caller's property name, so a setter can call this with no
        /// arguments.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string member = "")
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(member));
            }
        }

        /// <summary>
        /// Bound text. Every assignment raises PropertyChanged, even when the value is unchanged.
        /// </summary>
        public string SurveyPointValuesTextBlockText
        {
            get { return actualSurveyPointValuesText; }

            set
            {
                actualSurveyPointValuesText = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Builds the first line from the seconds count, lon/lat rounded to 8 decimals and altitude
        /// to 2. With projection it adds a second line with X/Y/Z to 2 decimals and the distance to
        /// the live X/Y. ToString uses the current culture, so the decimal separator follows the
        /// thread culture.
        /// </summary>
        public void GenerateaActualSurveyPointValuesText()
        {
            double z = 0;
            double t = 0;
            double d = 0;
            int digits = 0;
            string gpv = string.Empty;

            gpv += secondsSinceLastFrozing.ToString();
            gpv += " s :  [ ";
            digits = 8;
            gpv += "Lon = ";
            gpv += Math.Round(frozenLon, digits).ToString();
            gpv += "°";
            gpv += "  |  Lat = ";
            gpv += Math.Round(frozenLat, digits).ToString();
            gpv += "°";
            gpv += "  |  Alt ";
            // The frozen altitude already has the offset subtracted (see SetFrozenPositionValues);
            // this note only shows which offset was applied.
            if(isOffsetActive)
            {
                gpv += " (incl. Offset " + Math.Round(actualOffsetZ, digits).ToString() + " m)";
            }
            gpv += " = ";
            digits = 2;
            gpv += Math.Round(frozenAlt, digits).ToString() + " m";
            gpv += " ]";

            if(isProj)
            {
                gpv += Environment.NewLine;
                gpv += "[ ";
                digits = 2;
                gpv += "X = ";
                gpv += Math.Round(frozenProjX, digits).ToString() + " m";
                gpv += "  |  Y = ";
                gpv += Math.Round(frozenProjY, digits).ToString() + " m";
                gpv += "  |  Z ";
                if (isOffsetActive)
                {
                    gpv += " (incl. Offset " + Math.Round(actualOffsetZ, digits).ToString() + " m)"; 
                }
                gpv += " = ";
                gpv += Math.Round(frozenProjZ, digits).ToString() + " m";
                gpv += " ]";

                //PythagorasLength
                t = 2;
                // Only X and Y are used, so the distance is horizontal. Example: frozen (100, 200)
                // and live (103, 204) give 9 + 16 = 25, and the square root is 5 m.
                z = Math.Pow(frozenProjX - actualProjX, t);
                t = 2;
                z += Math.Pow(frozenProjY - actualProjY, t);
                d = Math.Sqrt(z);

                // Fewer decimals for larger distances: above 10 m whole metres, from 1 to 10 m one
                // decimal, from 0.1 to 1 m two, below 0.1 m three. Example: 0.0456 shows as 0.046,
                // and exactly 10 still gets one decimal.
                digits = 1;
                if (d > 10)
                {
                    digits = 0;
                }
                else if (d < 0.1)
                {
                    digits = 3;
                }
                else if (d < 1)
                {
                    digits = 2;
                }
                gpv += "  <--->  ";
                gpv += Math.Round(d, digits).ToString() + " m";
            }

            this.SurveyPointValuesTextBlockText = gpv;
        }

        /// <summary>
        /// Stores a live fix that has projected coordinates. It does not rebuild the text; that
        /// happens on the next one-second tick or freeze.
        /// </summary>
        public void SetActualPositionValues(double lon, double lat, double alt, double x, double y, double z)
        {
            actualLon = lon;
            actualLat = lat;
            actualAlt = alt;
            actualProjX = x;
            actualProjY = y;
            actualProjZ = z;
            isProj = true;
        }

        /// <summary>
        /// Live fix without projection. It clears isProj, so the text loses its second line and
        /// distance, but the old projected values stay in their fields.
        /// </summary>
        public void SetActualPositionLonLatAlt(double lon, double lat, double alt)
        {
            actualLon = lon;
            actualLat = lat;
            actualAlt = alt;
            isProj = false;
        }

        /// <summary>
        /// Copies the current live values into the frozen set and resets the seconds count. Call it
        /// after a live position has been set, otherwise zeros are frozen. With the offset active,
        /// offsetZ is subtracted from both heights; example: altitude 120.40 with offset 1.50
        /// stores 118.90.
        /// </summary>
        public void SetFrozenPositionValues(bool offsetActive, double offsetZ)
        {
            this.secondsSinceLastFrozing = 0;
            isOffsetActive = offsetActive;
            actualOffsetZ = offsetZ;
            frozenLon = actualLon;
            frozenLat = actualLat;
            frozenProjX = actualProjX;
            frozenProjY = actualProjY;
            if(isOffsetActive)
            {
                frozenAlt = actualAlt - actualOffsetZ;
                frozenProjZ = actualProjZ - actualOffsetZ;
            }
            else
            {
                frozenAlt = actualAlt;
                frozenProjZ = actualProjZ;
            }
            GenerateaActualSurveyPointValuesText();
        }

        /// <summary>
        /// Only controls the per-second refresh; freezing still updates the text when no survey is
        /// started.
        /// </summary>
        public void EnablePointSurveyStarted()
        {
            isPointSurveyStarted = true;
        }

        public void DisablePointSurveyStarted()
        {
            isPointSurveyStarted = false;
        }
    }

    /// <summary>
    /// Client that connects to a correction caster, counts and buffers the incoming stream, and
    /// reports progress as text.
    /// </summary>
    public class RefreshingNtripClient : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        /// <summary>
        /// When false, the loop still counts and buffers bytes but stops publishing the status
        /// text.
        /// </summary>
        public bool NtripScrollViewerActive = false;

        private readonly System.Windows.Threading.DispatcherTimer dt;
        private uint actualDispatcherTimerTicks;
        private bool dttck;

        private string actualNtripResponse = string.Empty;

        private Socket actualNtripClientSocket;
        private EndPoint actualNtripClientSocketEndPoint;

        private string actualGuiLang = "en";

        private string actualNtripServerHostName = string.Empty;
        private string actualNtripServerIpAddress = string.Empty;
        private string actualNtripServerMountPoint = string.Empty;
        private string actualNtripServerUsername = string.Empty;
        private string actualNtripServerPassword = string.Empty;
        private bool actualNtripClientConnected = false;
        private bool actualNtripClientNeeded = false;
        /// <summary>
        /// Set by the receive loop when a receive returns zero bytes. Together with
        /// actualNtripClientNeeded it makes the tick start a new loop, which sends the request
        /// again.
        /// </summary>
        private bool actualNtripRequestFinished = false;
        private int actualNtripClientSocketAvailable = 0;
        private int actualNtripServerPort = 0;
        /// <summary>
        /// Base64 of "username:password", rebuilt at the start of each receive loop.
        /// </summary>
        private string auth = string.Empty;

        public string PrimaryConnectionName = string.Empty;
        public string SecondaryConnectionName = string.Empty;
        /// <summary>
        /// Set by NtripConnect whenever a secondary name is present. It adds that name to the
        /// status line.
        /// </summary>
        public bool SecondaryConnectionUsed = false;

        private string actualNtripRequest = string.Empty;

        private bool actualNtripSendGgaEnabled;
        /// <summary>
        /// Number of seconds between GGA sends with the default 100 ms tick; zero or less turns the
        /// repeat off.
        /// </summary>
        private int actualNtripSendGgaInterval;
        /// <summary>
        /// Default sentence, sent until SetActualGnssNmeaGgga supplies a newer one.
        /// </summary>
        private string actualGnssNmeaGgga = "$GPGGA,212234.00,5114.1219562,N,01243.4437120,E,1,12,0.9,158.870,M,44.227,M,0.0,*40";
        private string lastSentGgga = string.Empty;

        private byte[] actualNtripRequestBytes;

        /// <summary>
        /// Bytes received since the last GetActualAddedNtripResponseBytes call; the count field
        /// next to it always holds its length.
        /// </summary>
        private byte[] actualAddedNtripResponseBytes = new byte[] { };
        private int actualAddedNtripResponseBytesCount = 0;
        private List<byte[]> actualNtripResponseBytesList = new List<byte[]>();
        private int actualBytesPolledOfNtripResponseBytesList = 0;

        /// <summary>
        /// startDt marks the start of the current receive loop for the average rate; lastDt marks
        /// the previous chunk for the current rate.
        /// </summary>
        private DateTime startDt = DateTime.Now;
        private DateTime lastDt = DateTime.Now;

        private int bytesSent;
        private int bytesRec;

        private readonly CultureInfo cultureInfoDe = CultureInfo.CreateSpecificCulture("de-DE");
        private readonly CultureInfo cultureInfoEn = CultureInfo.CreateSpecificCulture("en-US");

        private BinaryWriter rawInputLogBinaryWriter;

        /// <summary>
        /// Base folder under the user's Documents folder; NtripRawLogEnable sets it again and adds
        /// a date subfolder.
        /// </summary>
        private string rawInputLogFilesDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EltaDor", "Ntrip");
        private string rawInputLogFilePath = string.Empty;
        public bool RawInputLogging = false;

        public RefreshingNtripClient()
            : this(100)
        {
        }

        public RefreshingNtripClient(double refreshInterval)
        {
            dt = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(refreshInterval)
            };

            dt.Tick += DtTick;
            dt.Start();
        }

        /// <summary>
        /// Each tick restarts a finished read loop when a connection is still wanted and sends a
        /// GGA sentence when one is due.
        /// </summary>
        private void DtTick(object sender, EventArgs e)
        {
            actualDispatcherTimerTicks++;
            if (actualDispatcherTimerTicks.Equals(uint.MaxValue))
            {
                actualDispatcherTimerTicks = 0;
            }

            if (dttck)
            {
                dttck = false;
            }
            else
            {
                dttck = true;
            }

            // Clearing the flag before starting the loop stops the next tick from starting a
            // second loop.
            if (actualNtripClientNeeded && actualNtripRequestFinished)
            {
                actualNtripRequestFinished = false;
                // The task is discarded; ReadAsync catches its own exceptions.
                _ = this.ReadAsync(actualNtripClientSocket);
            }

            if (actualNtripSendGgaEnabled && actualNtripSendGgaInterval > 0)
            {
                // Example: interval 5 with 100 ms ticks sends on every 50th tick, about every 5 s.
                if ((actualDispatcherTimerTicks % (10 * actualNtripSendGgaInterval)).Equals(0))
                {
                    SendRepeatedGga();
                }
            }
        }

        protected void RaisePropertyChanged([CallerMemberName] string member = "")
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(member));
            }
        }

        public string ActualNtripResponse
        {
            get { return this.actualNtripResponse; }

            set
            {
                this.actualNtripResponse = value;
                this.RaisePropertyChanged();
            }
        }

        public void SetActualGuiLang(string lang)
        {
            this.actualGuiLang = lang;
        }

        public void SetActualNtripSendGgaEnabled(bool setting)
        {
            this.actualNtripSendGgaEnabled = setting;
        }

        public void SetActualNtripSendGgaInterval(int interval)
        {
            this.actualNtripSendGgaInterval = interval;
        }

        public void SetActualGnssNmeaGgga(string gga)
        {
            this.actualGnssNmeaGgga = gga;
        }

        /// <summary>
        /// Returns the first IPv4 address DNS gives, as text, or an empty string on failure. The
        /// hostname field changes only on success. The address is not stored here; the caller
        /// passes it to SetNtripServerIpAddress.
        /// </summary>
        public string SetNtripServerHostName(string txt)
        {
            string ipaddr = string.Empty;
            try
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(txt);
                // The socket is IPv4 only, so the first IPv4 address is taken.
                var ip = Array.Find(hostEntry.AddressList, a => a.AddressFamily == AddressFamily.InterNetwork);
                if (ip != null)
                {
                    this.actualNtripServerHostName = txt;
                    ipaddr = ip.ToString();
                }
            }
            catch (Exception resolveHostException)
            {
                // A failed lookup becomes the status text, and the method returns the empty
                // string.
                this.ActualNtripResponse = DateTime.Now.ToString("HH:mm:ss") + " >>> DNS resolve for server hostname " + txt + " failed: " + resolveHostException.Message;
            }
            return ipaddr;
        }

        public void SetNtripServerIpAddress(string txt)
        {
            this.actualNtripServerIpAddress = txt;
        }

        public void SetNtripServerPort(int prt)
        {
            this.actualNtripServerPort = prt;
        }

        public void SetNtripServerMountPoint(string txt)
        {
            this.actualNtripServerMountPoint = txt;
        }

        public void SetNtripServerUsername(string txt)
        {
            this.actualNtripServerUsername = txt;
        }

        public void SetNtripServerPassword(string txt)
        {
            this.actualNtripServerPassword = txt;
        }

        /// <summary>
        /// Returns the list itself, not a copy, and records how many chunks were handed out.
        /// ClearActualNtripResponseBytesListPolledPart then removes only those chunks, keeping any
        /// added after the poll.
        /// </summary>
        public List<byte[]> GetActualNtripResponseBytesList()
        {
            this.actualBytesPolledOfNtripResponseBytesList = this.actualNtripResponseBytesList.Count;
            return this.actualNtripResponseBytesList;
        }

        public int ActualNtripResponseBytesListCount()
        {
            return this.actualNtripResponseBytesList.Count;
        }

        /// <summary>
        /// Hands over the collected bytes and empties the buffer, so each byte is returned once.
        /// Example: receives of 300 and 200 bytes give one 500-byte array, and the count goes back
        /// to 0.
        /// </summary>
        public byte[] GetActualAddedNtripResponseBytes()
        {
            byte[] added = new byte[actualAddedNtripResponseBytesCount];
            System.Buffer.BlockCopy(this.actualAddedNtripResponseBytes, 0, added, 0, actualAddedNtripResponseBytesCount);
            this.actualAddedNtripResponseBytes = new byte[] { }; // empty the whole byte[] array
            this.actualAddedNtripResponseBytesCount = 0;
            return added;
        }

        public int ActualAddedNtripResponseBytesCount()
        {
            return actualAddedNtripResponseBytesCount;
        }

        /// <summary>
        /// Removes the prefix counted at the last poll. Calling it again does nothing until the
        /// next poll.
        /// </summary>
        public void ClearActualNtripResponseBytesListPolledPart()
        {
            if (this.actualBytesPolledOfNtripResponseBytesList > 0)
            {
                this.actualNtripResponseBytesList.RemoveRange(0, this.actualBytesPolledOfNtripResponseBytesList);
                this.actualBytesPolledOfNtripResponseBytesList = 0;
            }
        }

        /// <summary>
        /// Builds a fresh socket and endpoint, connects synchronously, then starts the receive
        /// loop, which sends the request. Any exception gives false. The loop's catch also calls
        /// this to reconnect.
        /// </summary>
        public bool NtripConnect()
        {
            bool con = false;
            try
            {
                this.SetNtripClient();

                this.actualNtripClientSocket.Connect(this.actualNtripClientSocketEndPoint);
                // The flags set after this call keep the tick from starting another loop and mark
                // the connection as wanted, so a dropped socket leads to a reconnect.
                _ = this.ReadAsync(actualNtripClientSocket);
                actualNtripRequestFinished = false;
                actualNtripClientNeeded = true;
                if (!string.IsNullOrEmpty(this.SecondaryConnectionName))
                {
                    SecondaryConnectionUsed = true;
                }
                con = true;
            }
            catch
            {
                con = false;
            }
            return con;
        }

        /// <summary>
        /// Clears actualNtripClientNeeded first, so the exception from the pending receive is
        /// reported as a disconnect and does not cause a reconnect. Any exception during closing
        /// gives false.
        /// </summary>
        public bool NtripDisconnect()
        {
            bool dis = false;
            try
            {
                this.actualNtripClientNeeded = false;
                this.actualNtripClientSocket.Shutdown(SocketShutdown.Both);
                this.actualNtripClientSocket.Disconnect(false);
                this.actualNtripClientSocket.Close();
                dis = true;
            }
            catch
            {
                dis = false;
            }
            return dis;
        }

        /// <summary>
        /// Creates Documents/EltaDor/Ntrip/yyyy-MM-dd/EltaDor-Ntrip-date-HH-mm-ss.rcm and opens a
        /// writer on it. Returns false if any step throws, and logging then stays off.
        /// </summary>
        public bool NtripRawLogEnable()
        {
            bool enableSuccess = false;
            try
            {
                // The directory is reset first, so repeated calls do not nest one date folder
                // inside another.
                rawInputLogFilesDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EltaDor", "Ntrip");
                rawInputLogFilePath = string.Empty;

                if (!Directory.Exists(rawInputLogFilesDirectory))
                {
                    Directory.CreateDirectory(rawInputLogFilesDirectory);
                }

                string actualDate;
                string actualTime;
                string newRawInputLogFileName;

                actualDate = DateTime.Today.Date.ToString("yyyy-MM-dd");
                actualTime = DateTime.Now.ToString("HH-mm-ss");
                rawInputLogFilesDirectory = Path.Combine(rawInputLogFilesDirectory, actualDate);
                if (!Directory.Exists(rawInputLogFilesDirectory))
                {
                    Directory.CreateDirectory(rawInputLogFilesDirectory);
                }
                newRawInputLogFileName = "EltaDor-Ntrip-" + actualDate + "-" + actualTime + ".rcm";
                rawInputLogFilePath = Path.Combine(rawInputLogFilesDirectory, newRawInputLogFileName);

                // The writer stays open until NtripRawLogDisable flushes and closes it.
                rawInputLogBinaryWriter = new BinaryWriter(File.OpenWrite(rawInputLogFilePath));

                this.RawInputLogging = true;
                enableSuccess = true;
            }
            catch
            {
                enableSuccess = false;
            }

            return enableSuccess;
        }

        /// <summary>
        /// Writes the raw chunk with no framing. Returns false when logging is off or the write
        /// throws.
        /// </summary>
        public bool AddByteToRawInputLog(byte[] buffer)
        {
            bool addSuccess = false;

            if (!this.RawInputLogging)
                return addSuccess;

            try
            {
                rawInputLogBinaryWriter.Write(buffer);
                addSuccess = true;
            }
            catch
            {
                addSuccess = false;
            }

            return addSuccess;
        }

        /// <summary>
        /// Returns false when logging was already off. Otherwise it flushes and closes the writer
        /// and turns logging off.
        /// </summary>
        public bool NtripRawLogDisable()
        {
            bool disableSuccess = false;

            if (this.RawInputLogging == false)
                return disableSuccess;

            try
            {
                this.rawInputLogBinaryWriter.Flush();
                this.rawInputLogBinaryWriter.Close();
                this.RawInputLogging = false;
                disableSuccess = true;
            }
            catch
            {
                disableSuccess = false;
            }

            return disableSuccess;
        }

        /// <summary>
        /// Sends the request on the socket, then awaits receives until the peer closes or an error
        /// occurs. Each chunk is logged, counted, appended to the polling buffer and summarised in
        /// the status text.
        /// </summary>
        private async Task ReadAsync(Socket s)
        {
            var args = new SocketAsyncEventArgs();
            args.SetBuffer(new byte[4096], 0, 4096);
            var awaitable = new SocketAwaitable(args);

            string kbS = string.Empty;
            // Assigns the field directly, so no change is raised until the first chunk arrives.
            this.actualNtripResponse = string.Empty;

            this.startDt = DateTime.Now;
            this.bytesRec = 0;
            string synopsis = string.Empty;

            try
            {
                string request = DateTime.Now.ToString("HH:mm:ss") + " >>> " + this.actualNtripServerHostName;
                if (this.actualGuiLang.Equals("de"))
                    request += " verbunden";
                else
                    request += " connected";

                // Credentials are read here, so changes made while a loop runs apply at the next
                // connect or restart.
                auth = StringToBase64(this.actualNtripServerUsername + ":" + this.actualNtripServerPassword);

                this.actualNtripRequest = string.Empty;
                this.actualNtripRequest += "GET /" + this.actualNtripServerMountPoint + " HTTP/1.1" + Environment.NewLine;
                this.actualNtripRequest += "Host: " + this.actualNtripServerHostName + Environment.NewLine;
                this.actualNtripRequest += "User-Agent: NTRIP EltaDor/1.1" + Environment.NewLine;
                this.actualNtripRequest += "Authorization: Basic " + auth + "\r\n";
                this.actualNtripRequest += "Accept: */*" + Environment.NewLine;
                // With GGA enabled, the sentence follows the header block after an empty line, in
                // the same send.
                if (this.actualNtripSendGgaEnabled)
                {
                    lastSentGgga = DateTime.Now.ToString("HH:mm:ss") + " >>> " + this.actualGnssNmeaGgga;
                    this.actualNtripRequest += Environment.NewLine + this.actualGnssNmeaGgga + Environment.NewLine;
                }
                else
                {
                    this.actualNtripRequest += Environment.NewLine;
                }

                byte[] byteRequest = Encoding.ASCII.GetBytes(this.actualNtripRequest);
                this.bytesSent = this.actualNtripClientSocket.SendTo(byteRequest, this.actualNtripClientSocketEndPoint);
                this.actualNtripClientConnected = true;

                int receivedBytes;
                byte[] resultBytes;

                while (true)
                {
                    // Each await fills the shared 4096-byte buffer once; a result of zero bytes
                    // means the peer has closed the connection.
                    await s.ReceiveAsync(awaitable);
                    receivedBytes = args.BytesTransferred;
                    if (receivedBytes <= 0)
                    {
                        // Lets the tick start a new loop, which sends the request again.
                        this.actualNtripRequestFinished = true;
                        return;
                    }

                    // The chunk is copied out because the next receive overwrites the shared
                    // buffer.
                    resultBytes = new byte[receivedBytes];
                    System.Buffer.BlockCopy(args.Buffer, 0, resultBytes, 0, receivedBytes);

                    if (this.RawInputLogging)
                        this.AddByteToRawInputLog(resultBytes);

                    this.bytesRec += receivedBytes;
                    this.actualNtripResponseBytesList.Add(resultBytes);

                    // Appends by writing the old bytes and then the new ones into a stream, so the
                    // new array length equals the updated count.
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        memoryStream.Write(this.actualAddedNtripResponseBytes, 0, this.actualAddedNtripResponseBytesCount);
                        memoryStream.Write(resultBytes, 0, receivedBytes);
                        this.actualAddedNtripResponseBytesCount += receivedBytes;
                        this.actualAddedNtripResponseBytes = new byte[this.actualAddedNtripResponseBytesCount];
                        this.actualAddedNtripResponseBytes = memoryStream.ToArray();
                    }

                    synopsis = string.Empty;

                    if (this.actualNtripSendGgaEnabled)
                    {
                        synopsis += lastSentGgga + Environment.NewLine;
                    }

                    synopsis += DateTime.Now.ToString("HH:mm:ss") + " >>> ";

                    // The total shows as whole MB above 10 MiB, one-decimal MB above 1 MiB, whole
                    // kB above 1 KiB, and bytes otherwise. Example: 1,572,864 bytes gives 1.5 MB,
                    // and 15,000,000 gives 14 MB.
                    if (this.bytesRec > 10485760)
                    {
                        kbS = (Math.Round((double)this.bytesRec / 1048576)).ToString() + " MB";
                    }
                    else if (this.bytesRec > 1048576)
                    {
                        // Only this branch fixes the culture to en-US, so it always uses a point
                        // as the decimal separator.
                        kbS = Math.Round((double)this.bytesRec / 1048576, 1).ToString(cultureInfoEn) + " MB";
                    }
                    else if (this.bytesRec > 1024)
                    {
                        kbS = (Math.Round((double)this.bytesRec / 1024)).ToString() + " kB";
                    }
                    else
                    {
                        if (this.actualGuiLang.Equals("de"))
                            kbS = this.bytesRec.ToString() + " Bytes";
                        else
                            kbS = this.bytesRec.ToString() + " bytes";
                    }

                    if (this.actualGuiLang.Equals("de"))
                        synopsis += receivedBytes.ToString() + " Bytes neu (" + kbS + " ges.)";
                    else
                        synopsis += receivedBytes.ToString() + " bytes new (" + kbS + " total)";

                    // The average divides all bytes by the time since startDt; the current rate
                    // divides this chunk by the time since the previous one. Example: 2048 bytes
                    // arriving 0.5 s after the last chunk gives 4 KB/s.
                    var timeSpanAll = DateTime.Now - startDt;
                    var totalSecondsAll = timeSpanAll.TotalSeconds;
                    var avgKBS = (this.bytesRec / totalSecondsAll) / 1024;
                    var timeSpanR = DateTime.Now - lastDt;
                    var totalSecondsR = timeSpanR.TotalSeconds;
                    var actKBS = (receivedBytes / totalSecondsR) / 1024;
                    synopsis += "  |  KB/s: " + Math.Round(actKBS, 2).ToString() + " (avg: " + Math.Round(avgKBS, 2).ToString() + ")";
                    lastDt = DateTime.Now;

                    synopsis += "  |-->" + this.PrimaryConnectionName;
                    if (this.SecondaryConnectionUsed)
                    {
                        synopsis += "  |-->" + this.SecondaryConnectionName;
                    }

                    // Publishes through the property so the bound view updates, showing the
                    // connect line above the latest summary.
                    if (this.NtripScrollViewerActive)
                    {
                        this.ActualNtripResponse = request + Environment.NewLine + synopsis;
                    }
                }
            }
            catch (Exception ex)
            {
                // If the connection is still wanted and the socket reports connected, only the
                // error is shown. If it reports not connected, NtripConnect runs at once and
                // starts a new loop. After NtripDisconnect, a plain disconnect message is shown.
                if (this.actualNtripClientNeeded)
                {
                    if (this.actualNtripClientSocket.Connected)
                    {
                        this.ActualNtripResponse = DateTime.Now.ToString("HH:mm:ss") + " >>> " + ex.Message;
                    }
                    else
                    {
                        this.ActualNtripResponse = DateTime.Now.ToString("HH:mm:ss") + " >>> " + ex.Message + " (Re-Connect)";
                        this.NtripConnect();
                    }
                }
                else if (actualGuiLang.Equals("de"))
                {
                    this.ActualNtripResponse = DateTime.Now.ToString("HH:mm:ss") + " >>> Verbindung zum Ntrip-Server getrennt";
                }
                else
                {
                    this.ActualNtripResponse = DateTime.Now.ToString("HH:mm:ss") + " >>> Ntrip server disconnected";
                }

                this.actualNtripClientConnected = false;
            }
        }

        /// <summary>
        /// Sends only the sentence, without headers, on the open connection, and records it for the
        /// status text. Errors become the status text.
        /// </summary>
        private void SendRepeatedGga()
        {
            try
            {
                if (actualNtripClientNeeded && actualNtripClientSocket.Connected)
                {
                    lastSentGgga = DateTime.Now.ToString("HH:mm:ss") + " >>> " + this.actualGnssNmeaGgga;
                    string newRequest = this.actualGnssNmeaGgga + Environment.NewLine;
                    byte[] byteRequest = Encoding.ASCII.GetBytes(newRequest);
                    this.bytesSent = this.actualNtripClientSocket.SendTo(byteRequest, this.actualNtripClientSocketEndPoint);
                }
            }
            catch (Exception ex)
            {
                this.ActualNtripResponse = DateTime.Now.ToString("HH:mm:ss") + " >>> " + ex.Message;
            }
        }

        /// <summary>
        /// Makes a new TCP socket for every connect. A bad address or port is added to the status
        /// text and clears the endpoint; it does not propagate from here.
        /// </summary>
        private void SetNtripClient()
        {
            try
            {
                this.actualNtripClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint iep = new IPEndPoint(IPAddress.Parse(this.actualNtripServerIpAddress), this.actualNtripServerPort);
                this.actualNtripClientSocketEndPoint = iep;
                this.actualNtripClientSocket.ReceiveTimeout = 1000 * 60; //60 s
            }
            catch (Exception ex)
            {
                this.ActualNtripResponse = this.ActualNtripResponse + Environment.NewLine + ex.Message;
                // No endpoint of an earlier session is kept, so NtripConnect fails.
                this.actualNtripClientSocketEndPoint = null;
            }
        }

        /// <summary>
        /// Non-ASCII characters become '?' before encoding. Example: "ab:cd" encodes to YWI6Y2Q=.
        /// </summary>
        private string StringToBase64(string str)
        {
            var encoding = Encoding.ASCII;
            var bytes = new byte[encoding.GetByteCount(str)];
            bytes = encoding.GetBytes(str);
            return Convert.ToBase64String(bytes, 0, bytes.Length);
        }
    }
}
