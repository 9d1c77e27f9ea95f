using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ServiceModel;
using System.ServiceModel.Description;
using InventoryPlusPlugIn;
using System.Configuration;
using RestaurantOrderingService.Data;
using System.Diagnostics;
using System.Threading.Tasks;

namespace RestaurantOrdering
{
    [Export(typeof(IVisualPlugin))]
    public class RestaurantOrderingService : INotifyPropertyChanged, IVisualPlugin, IDisposable
    {
        private string _Name;
        private string _Connection;
        /// <summary>
        /// This is static, so every instance of the plugin shares one host. Dispose on any instance
        /// closes it for all of them.
        /// </summary>
        public static ServiceHost InventoryPlusServer;
        private string _ImagePath;
        private object _param;
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                }
            }
        }
        public string Connection
        { 
            get { return _Connection; }
            set {
                if(_Connection != value)
                {
                    _Connection = value;
                    // Setting the connection pushes it into the shared DBHelper singleton. Only a
                    // changed value is forwarded, so assigning the same string again does nothing.
                    DBHelper.Instance._ConnectionString = value;
                    DBHelper.Instance.EstimationTrigerParentMethodhandler = (sender, e) => RaisePluginEvent?.Invoke(sender, e);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public string ImagePath { get { return _ImagePath; } set { if (_ImagePath != value) { _ImagePath = value; } } }
        public byte[] image { get { return null; } }
        public List<PluginType> Extention
        {
            get
            {
                // A new list is returned on every read, so changes a caller makes to it are not
                // kept.
                return new List<PluginType>() { PluginType.RestaurantBooking };
            }
        }
        public dynamic param { get { return _param; } set { _param = value; } }
        public int Permission
        {
            get
            {
                return 3;
            }
        }

        public Process orderSystemProcess { get; set; }
        public RestaurantOrderingService()
        {
            Name = "Restaurant";
            try
            {
                System.Configuration.Configuration systemConfig = ConfigurationManager.OpenExeConfiguration(this.GetType().Assembly.Location);
                param = new System.Dynamic.ExpandoObject();

                param.Port = GetAppSetting(systemConfig, "Port");
                param.AppLocation = GetAppSetting(systemConfig, "AppLocationPath");

                // Normalizes a configured folder into the full path of the executable. For
                // example, "C:\Apps" and "C:\Apps\" both become "C:\Apps\RestaurantOrdering.exe".
                // An empty value is left empty, and ActivateService then falls back to a path
                // beside the entry assembly.
                if (!string.IsNullOrWhiteSpace(param.AppLocation) && !( param.AppLocation.EndsWith(@"\RestaurantOrdering.exe")))
                {
                    if (param.AppLocation.EndsWith(@"\"))
                    {
                        param.AppLocation = param.AppLocation+@"RestaurantOrdering.exe";
                    }
                    else
                    {
                        param.AppLocation = param.AppLocation + @"\RestaurantOrdering.exe";
                    }
                }

                // The host, the companion start and the file checks run on a background task, so
                // the constructor returns before the service is listening. Failures inside that
                // task are logged there and never reach the caller. The task has a thread of its
                // own: Mono's WCF leaves a transaction scope on the thread that opens the host,
                // which would break later database calls on a shared pool thread.
                Task task = new Task((obj) => ActivateService(param),"StartBackgroundTasks", TaskCreationOptions.LongRunning);
                task.Start();                
                // This wires DBHelper notifications to this plugin's RaisePluginEvent, read when
                // each one is raised, so handlers the host adds later receive it too. The
                // Connection setter repeats it, so the last instance to set either one receives
                // the events.
                DBHelper.Instance.EstimationTrigerParentMethodhandler = (sender, e) => RaisePluginEvent?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                string sSource = "InventoryPlus";
                string sName = this.Name;
                string sMessage = ex.Message;
                // Creating an event source needs administrative rights. Without them, this line
                // throws from inside the catch block and the exception escapes.
                if (!EventLog.SourceExists(sSource))
                {
                    EventLog.CreateEventSource(sSource, sName);
                }
                EventLog.WriteEntry(sSource, sMessage);
                // Each failure is written twice: once as the default entry type, and once as a
                // warning with event id 234.
                EventLog.WriteEntry(sSource, sMessage, EventLogEntryType.Warning, 234);
            }
        }

        public void ActivateService(dynamic param)
        {
            try
            {
                Uri BaseUri = new Uri("http://localhost:" + param.Port + @"/Booking");
                BasicHttpBinding BaseHttp = new BasicHttpBinding()
                {
                    Name = "BindingName",
                    MaxBufferSize = Int32.MaxValue,
                    MaxReceivedMessageSize = Int32.MaxValue
                };

                // Create the ServiceHost.  
                InventoryPlusServer = new ServiceHost(typeof(RestaurantService));

                // Create the restaurant service endpoint.  
                InventoryPlusServer.AddServiceEndpoint(
                  typeof(IRestaurantService),
                  BaseHttp,
                  BaseUri);

                // Publish metadata over HTTP GET at the base address.  
                ServiceMetadataBehavior SMbehavior = new ServiceMetadataBehavior();
                SMbehavior.HttpGetEnabled = true;
                SMbehavior.HttpGetUrl = BaseUri;
                // Set through reflection: Mono's MetadataExporter has no settable PolicyVersion, and
                // a direct call would fail this whole method before it runs.
                typeof(MetadataExporter).GetProperty("PolicyVersion")?.GetSetMethod()?.Invoke(SMbehavior.MetadataExporter, new object[] { PolicyVersion.Policy15 });
                InventoryPlusServer.Description.Behaviors.Add(SMbehavior);

                // Run the service.  
                InventoryPlusServer.Open();

                // This fallback only applies when no path was configured. It points to a
                // "RestaurantOrdering" subfolder of the host executable's folder.
                if (string.IsNullOrWhiteSpace(param.AppLocation))
                {
                    param.AppLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location)+ @"\RestaurantOrdering\RestaurantOrdering.exe";
                }                

                if (!string.IsNullOrWhiteSpace(param.AppLocation) && System.IO.File.Exists(param.AppLocation))
                {
                    ProcessStartInfo proc = new ProcessStartInfo();
                    proc.FileName = param.AppLocation;
                    // Output and error are redirected and drained, unread, once the process has
                    // started, so the child never blocks on a full pipe.
                    proc.RedirectStandardOutput = true;
                    proc.RedirectStandardError = true;
                    // UseShellExecute must be false for the output to be redirected.
                    // CreateNoWindow keeps the companion program invisible.
                    proc.UseShellExecute = false;
                    proc.CreateNoWindow = true;
                    proc.WindowStyle = ProcessWindowStyle.Hidden;                      
                    orderSystemProcess = Process.Start(proc);
                    orderSystemProcess.BeginOutputReadLine();
                    orderSystemProcess.BeginErrorReadLine();
                }
                else
                {
                    throw new Exception("Restaurant Ordering app doesnot exists at specified location : " + Convert.ToString(param.AppLocation));
                }
            }
            catch (Exception ex)
            {
                string sSource = "InventoryPlus";
                string sName = this.Name;
                string sMessage = ex.Message;
                if (!EventLog.SourceExists(sSource))
                {
                    EventLog.CreateEventSource(sSource, sName);
                }
                EventLog.WriteEntry(sSource, sMessage);
                EventLog.WriteEntry(sSource, sMessage, EventLogEntryType.Warning, 234);
            }
        }

        public void Proc() { }

        public object GetView()
        {
            return new global::RestaurantOrderingService.View.KitchenDashboard() { DataContext = this};
        }
        public object GetView(object paramIn)
        {
            throw new NotImplementedException();
        }
        public string GetSafeFilename(string filename)
        {
            // Replaces every character that is invalid in a file name with "_". For example, "a:b"
            // becomes "a_b". A null filename throws.
            return string.Join("_", filename.Split(System.IO.Path.GetInvalidFileNameChars()));
        }
        public void Func(dynamic parm)
        {
            try
            {
                
            }
            catch (Exception ex)
            {
                string sSource = "InventoryPlus";
                string sName = this.Name;
                string sMessage = ex.Message;
                if (!EventLog.SourceExists(sSource))
                {
                    EventLog.CreateEventSource(sSource, sName);
                }
                EventLog.WriteEntry(sSource, sMessage);
                EventLog.WriteEntry(sSource, sMessage, EventLogEntryType.Warning, 234);
            }
        }

        /// <summary>
        /// Returns an empty string when the key is missing or its value is empty, never null, so
        /// callers only need to test for empty or whitespace.
        /// </summary>
        private string GetAppSetting(System.Configuration.Configuration config, string key)
        {
            KeyValueConfigurationElement element = config.AppSettings.Settings[key];
            if (element != null)
            {
                string value = element.Value;
                if (!string.IsNullOrEmpty(value))
                    return value;
            }
            return string.Empty;
        }

        public event EventHandler<PluginEventArgs> RaisePluginEvent;

        /// <summary>
        /// Closes the host before killing the companion process; a host that fails to close, such
        /// as a faulted one, is aborted instead. All exceptions are swallowed, including Kill on a
        /// process that has already exited.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (InventoryPlusServer != null)
                {
                    try { InventoryPlusServer.Close(); }
                    catch { InventoryPlusServer.Abort(); }
                }
                InventoryPlusServer = null;
                if (orderSystemProcess != null)
                {
                    orderSystemProcess.Kill();
                }
            }
            catch
            {
            }
        }
    }
}
