/*
 * Listens on a local HTTP endpoint and turns each request body into one of two events, answering
 * or dropping a call. The constructor picks the port, registers the prefix and starts the
 * listener, so Run only has to accept requests. Each request is parsed by CheckAndGetOperation on
 * its own pool thread, and its response is closed whether or not parsing succeeded.
 */
using System;
using System.Net;
using System.Threading;
using System.IO;

namespace ACEConnectorForSkype
{
    public class ACEConnectorHttpListener
    {
        public event EventHandler AutoAnswerCallEvent;
        public event EventHandler DropCallEvent;

        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Filled from the assembly version in the constructor and passed to the log format calls.
        /// </summary>
        private string version = "";

        public ACEConnectorHttpListener()
        {
            RegistryHandler regHandler = new RegistryHandler(true);
			string port = regHandler.ACEConnectorForSkypePort;
			// An empty registry value falls back to the default port.
			if (port == string.Empty)
			{
				port = "9454";
			}
			version = this.GetType().Assembly.GetName().Version.ToString();
            // When unsupported, the listener is never started, so Run's loop sees IsListening as
            // false and exits at once.
            if (!HttpListener.IsSupported)
            {
				Log.WriteToLog("ACEConnectorHttpListener", "ACEConnectorHttpListener", "Windows XP SP2 or Server 2003 is required to use the HttpListener class", LogLevel.Error);
                return;
            }
            // URI prefixes are required,
            // for example "http://localhost:8080/ACEConnectorForSkype/".
           
            _listener.Prefixes.Add("http://localhost:" + port + "/ACEConnectorForSkype/");
			_listener.Start();
        }

        public void Run()
        {
            ThreadPool.QueueUserWorkItem((o) =>
            {
                try
                {
                   
                    // GetContext blocks until a request arrives and runs before the inner work
                    // item is queued. After Stop, the loop ends, through the outer catch if
                    // GetContext throws.
                    while (_listener.IsListening)
                    {
                        ThreadPool.QueueUserWorkItem((c) =>
                        {
                            try
                            {
								Log.WriteToLog("ACEConnectorHttpListener", "Run", "Incomming http request", LogLevel.None);
                                var ctx = c as HttpListenerContext;
                                string requestBody;
                                using (StreamReader reader = new StreamReader(ctx.Request.InputStream))
                                {
                                    requestBody = reader.ReadToEnd();
                                }
                                // An invalid body throws inside CheckAndGetOperation, so neither
                                // event is raised for it. Any valid result other than "answer" is
                                // "drop".
                                if (CheckAndGetOperation(new string[] { requestBody }) == "answer")
                                {
                                    // Copying the delegate first keeps a concurrent unsubscribe
                                    // from nulling it between the check and the call.
                                    EventHandler handler = AutoAnswerCallEvent;
                                    if (handler != null) handler(this, EventArgs.Empty);
                                }
                                else
                                { 
                                    EventHandler handler = DropCallEvent;
                                    if (handler != null) handler(this, EventArgs.Empty);
                                }
                            }
                            catch (Exception e)
                            {
								Log.WriteToLog("ACEConnectorHttpListener", "Run", string.Format("Could not handle http post ACEConnectorHttpListener\r\nWith error: {2}", version, Log.CurrentLogLevel().ToString(), e.Message), LogLevel.Error);
                            }
                            finally
                            {
                                // The caller gets its answer once the request is handled.
                                (c as HttpListenerContext).Response.Close();
                            }
                            
                        }, _listener.GetContext());
                    }
                }
                
                catch (Exception e)
                {
					Log.WriteToLog("ACEConnectorHttpListener", "Run", string.Format("Could not run ACEConnectorHttpListener\r\nWith error: {2}", version, Log.CurrentLogLevel().ToString(), e.Message), LogLevel.Error);
                }
            });
        }

        public void Stop()
        {
            _listener.Stop();
            _listener.Close();
        }

       string CheckAndGetOperation(string[] args)
       {
           // The command is the text after the first colon. With no colon, IndexOf gives -1, so
           // the whole body is used. For "x:op=answer;1" the parts are "op=answer" and "1", and
           // "answer" is returned.
           string commands = args[0].Substring(args[0].IndexOf(":")+1);
           string[] commandParts = commands.Split(';');
           string op = commandParts[0];
          
            string[] nameAndValue = op.Split('=');

            // Exactly two semicolon parts are required, so "op=drop;" passes with an empty second
            // part but "op=drop" alone throws.
            if (commandParts.Length != 2 || nameAndValue.Length != 2 || nameAndValue[0] != "op" || (nameAndValue[1] != "answer" && nameAndValue[1] != "drop"))
                throw new Exception("Illegal argument!! command: " + op);
            return nameAndValue[1];
        }    
    }
}
