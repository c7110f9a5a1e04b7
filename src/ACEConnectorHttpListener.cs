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

        private string version = "";

        public ACEConnectorHttpListener()
        {
            RegistryHandler regHandler = new RegistryHandler(true);
			string port = regHandler.ACEConnectorForSkypePort;
			if (port == string.Empty)
			{
				port = "9454";
			}
			version = this.GetType().Assembly.GetName().Version.ToString();
            if (!HttpListener.IsSupported)
            {
				Log.WriteToLog("ACEConnectorHttpListener", "ACEConnectorHttpListener", string.Format("Windows XP SP2 or Server 2003 is required to use the HttpListener class"), LogLevel.Error);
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
                   
                    while (_listener.IsListening)
                    {
                        ThreadPool.QueueUserWorkItem((c) =>
                        {
                            try
                            {
								Log.WriteToLog("ACEConnectorHttpListener", "Run", string.Format("Incomming http request"), LogLevel.None);
                                var ctx = c as HttpListenerContext;
                                string result = "";
                                using (StreamReader reader = new StreamReader(ctx.Request.InputStream))
                                {
                                    result = reader.ReadToEnd();
                                }
                                if (CheckAndGetOparation(new string[] { result }) == "answer")
                                {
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
					Log.WriteToLog("ACEConnectorHttpListener", "Run", string.Format("Could not run ACEConnectorHttpListener\r\nWith error: " + e.Message, version, Log.CurrentLogLevel().ToString()), LogLevel.Error);
                }
            });
        }

        public void Stop()
        {
            _listener.Stop();
            _listener.Close();
        }

       string CheckAndGetOparation(string[] args)
       {
           string commands = args[0].Substring(args[0].IndexOf(":")+1);
           string[] comm = commands.Split(';');
           string op = comm[0];
          
            string[] temp = op.Split('=');

            if (comm.Length != 2 || temp.Length != 2 || temp[0] != "op" || (temp[1] != "answer" && temp[1] != "drop"))
                throw new Exception("Illegal argument!! command: " + op);
            return temp[1];
        }    
    }
}
