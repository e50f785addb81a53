/*
 * Serves one XML document over HTTP, built at each request from the current shared data. The
 * constructor registers the prefixes and starts listening. Run stores the data and returns at
 * once, handling requests one at a time on a thread-pool thread until Stop closes the listener.
 * SetDatabaseResponse swaps the data served from the next request on, and with forceTime it
 * anchors a clock to the data's own date-time. CurrentTime then advances from that anchor with the
 * computer's clock.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using Bravetec.Commons.Reporting;

namespace Bravetec.PriveBex.Engine
{
    class WebServer : OperationInProgress
    {
        private SharedDatabase databaseResponse;
        /// <summary>
        /// Computer time at which the clock was last anchored.
        /// </summary>
        private DateTime databaseSetTime;
        /// <summary>
        /// Date-time read from the data at that anchoring.
        /// </summary>
        private DateTime setDatabaseTime;

        private bool forceComputerDateTime;

        public SharedDatabase DatabaseResponse { get { return databaseResponse; } }

        public bool ForceComputerDateTime
        {
            get
            {
                return this.forceComputerDateTime;
            }
            set
            {
                this.forceComputerDateTime = value;
            }
        }
        public DateTime CurrentTime
        {
            get
            {
                if (forceComputerDateTime) return DateTime.Now;
                // Anchored at data time 08:00:00 when the computer read 14:30:00, a request at
                // 14:30:45 gets 08:00:45.
                return setDatabaseTime.AddSeconds((DateTime.Now - databaseSetTime).TotalSeconds);
            }
        }

        private readonly HttpListener httpListener = new HttpListener();

        public WebServer(string[] prefixes)
        {
            if (!HttpListener.IsSupported)
                throw new NotSupportedException("Needs Windows XP SP2, Server 2003 or later.");

            if (prefixes == null || prefixes.Length == 0)
                throw new ArgumentException("prefixes");

            foreach (string s in prefixes)
                httpListener.Prefixes.Add(s);

            httpListener.Start();
        }

        public void SetDatabaseResponse(SharedDatabase value, bool forceTime)
        {
            this.databaseResponse = value;
            // Without forceTime only the data changes, and the clock keeps running from its
            // earlier anchor.
            if (forceTime == true)
            {
                this.databaseSetTime = DateTime.Now;
                this.setDatabaseTime = this.databaseResponse.GetDateTimeField();
            }
        }


        public void Run(SharedDatabase sharedDatabase)
        {
            this.databaseResponse = sharedDatabase;
            ThreadPool.QueueUserWorkItem((o) =>
            {
                this.sendInProgressInformationMessage("Webserver running...");
                try
                {
                    while (httpListener.IsListening)
                    {
                        // Blocks until a request arrives; once Stop closes the listener this
                        // throws, the outer catch ends the loop and the stopped message is sent.
                        HttpListenerContext context = httpListener.GetContext();

                        sendInProgressInfoInMessage(context.Request.RemoteEndPoint.Address + ":" + context.Request.HttpMethod + " " + context.Request.RawUrl);

                        try
                        {
                            if (context.Request.RawUrl != "/SAE/donnees.xml")
                            {
                                sendInProgressWarningMessage("Bad URL requested");

                                context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                                sendInProgressInfoOutMessage("Status " + context.Response.StatusCode);
                            }
                            else
                            {
                                // Unless computer time is forced, the date-time field is
                                // overwritten with the running clock before the data is
                                // serialized.
                                if (!forceComputerDateTime) databaseResponse.SetDateTimeField(this.CurrentTime);

                                string responseString = databaseResponse.ToXml(forceComputerDateTime);


                                System.Text.Encoding defaultEncoding = System.Text.Encoding.UTF8;
                                byte[] buffer = defaultEncoding.GetBytes(responseString);

                                // Content length counts UTF-8 bytes, not characters.
                                context.Response.ContentLength64 = buffer.Length;
                                context.Response.ContentType = "Text/Xml";
                                context.Response.OutputStream.Write(buffer, 0, buffer.Length);

                                sendInProgressInfoOutMessage("XML of [" + buffer.Length + "] bytes");
                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            // Closing the output stream finishes each response, including 404s and
                            // requests whose handling threw.
                            context.Response.OutputStream.Close();
                        }
                    }
                }
                catch
                {
                }
                sendInProgressInformationMessage("Webserver stopped");
            });
        }

        public void Stop()
        {
            sendInProgressInformationMessage("Webserver stopping...");
            // Stopping and closing the listener is what ends the request loop started by Run.
            httpListener.Stop();
            httpListener.Close();
        }
    }
}
