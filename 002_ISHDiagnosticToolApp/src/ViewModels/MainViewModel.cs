/*
 * Builds the main window's data. On construction it reads system and driver details into a
 * DiagnosticModel, picks heciType from the TEE driver device ID, then asks the firmware over SMHI
 * for sensor statistics and keeps only the sensors that the Windows sensor API also lists. The
 * view binds to the model's collections through pass-through properties, so rows added during
 * construction appear as they are added. InitializeTrace is called separately: it reads trace
 * messages over the same transport type into a rolling log of recent lines, kept by the nested
 * TextBoxManager. Two commands export the model to XML and open the trace configuration dialog
 * with the chosen heciType.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using ISHDiagnosticTool.App.Views;
using ISHDiagnosticTool.Common;
using ISHDiagnosticTool.Common.Enums;
using ISHDiagnosticTool.Common.Model;
using ISHDiagnosticTool.Transport.SMHI;
using ISHDiagnosticTool.Transport.SMHI.Enums;
using ISHDiagnosticTool.Transport.SMHI.Model;
using ISHDiagnosticTool.Transport.Trace;
using ISHDiagnosticTool.Transport.Trace.Model;
using Windows7.Sensors;

namespace ISHDiagnosticTool.App.ViewModels
{
    /// <summary>
    /// View model of the MainWindow
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Text of the messages to display
        /// </summary>
        private string traceLogMessage = string.Empty;

        /// <summary>
        /// Keeps the trace log at a fixed number of messages
        /// </summary>
        private TextBoxManager traceLogManager = new TextBoxManager();

        /// <summary>
        /// for property
        /// </summary>
        private ICommand showTraceConfigCommand = null;

        /// <summary>
        /// Set in InitializeSystemInfo from the TEE driver device ID and passed on to the SMHI,
        /// trace and trace-config transports. If the ID starts with neither known prefix, it keeps
        /// the enum's default value.
        /// </summary>
        private HeciType heciType;

        /// <summary>
        /// Holds all report data. It is created in the constructor before either Initialize method
        /// runs, and OnSaveReport serializes it whole.
        /// </summary>
        public DiagnosticModel diagnosticModel;


        /// <summary>
        /// Gets or sets the 'Save' command
        /// </summary>
        public ICommand SaveReportAction { get; set; }

        public ICommand ShowTraceConfig
        {
            get
            {
                // Created on first read and reused afterwards, so every binding gets the same
                // command instance; its can-execute check always returns true.
                if (showTraceConfigCommand == null)
                {
                    showTraceConfigCommand = new ActionCommand(this.OnShowTraceConfig, () => { return true; });
                }

                return showTraceConfigCommand;
            }
        }

        /// <summary>
        /// Gets the System info
        /// </summary>
        public ObservableCollection<SystemInfoModel> SystemInfo
        {
            // Returns the model's own collection, so rows added in InitializeSystemInfo reach the
            // view through that collection's change notifications.
            get { return diagnosticModel.SystemInfo; }
        }


        /// <summary>
        /// Gets the Physical Sensors list
        /// </summary>
        public ObservableCollection<PhysicalSensorModel> PhysicalSensors
        {
            get { return diagnosticModel.PhysicalSensors; }
        }

        /// <summary>
        /// Gets the Virtual Sensors list
        /// </summary>
        public ObservableCollection<VirtualSensorModel> VirtualSensors
        {
            get { return diagnosticModel.VirtualSensors; }
        }

        /// <summary>
        /// Gets the firmware version shown under the tabs
        /// </summary>
        public string FirmwareVersion { get; private set; }



        /// <summary>
        /// Gets or sets the trace log message which displayed in log text box
        /// </summary>
        public string TraceLogMessage
        {
            get
            {
                return this.traceLogMessage;
            }

            set
            {
                this.traceLogMessage = value;
                // Raises the change on every set, even when the text is the same; InitializeTrace
                // sets this after each message or error.
                this.RaisePropertyChanged("TraceLogMessage");
            }
        }

        /// <summary>
        /// Initializes a new instance of the MainViewModel class
        /// </summary>
        public MainViewModel()
        {
            // Runs first, before any system or sensor query.
            NativeWin32.InitLibrary();

            this.SaveReportAction = new ActionCommand(this.OnSaveReport, () => { return true; });

            // Must exist before the two Initialize calls, because both add rows to its
            // collections.
            diagnosticModel = new DiagnosticModel();

            // Order matters: InitializeSystemInfo sets heciType, and InitializeSensors uses it to
            // pick the SMHI transport.
            InitializeSystemInfo();
            InitializeSensors();
        }





        /// <summary>
        /// Get system info
        /// </summary>
        public void InitializeSystemInfo()
        {
            string SystemProductName = SystemInformation.GetSystemProductName();
            string SystemReleaseID = SystemInformation.GetSystemReleaseId();
            string SystemBuildNumber = SystemInformation.GetSystemBuildNumber();

            string teeDriverDeviceId = SystemInformation.GetTeeDriverDeviceId();
            
            // The version getters return a nullable name/value pair, and a null result leaves that
            // row out. This local shadows the FirmwareVersion property, so the property is only
            // set further down through this.
            var FirmwareVersion = SystemInformation.GetIshBusDriverVersion();

            var TeeDriverVersion = SystemInformation.GetTeeDriverVersion();

            var HidPciDriverVersion = SystemInformation.GetHidPciDriverVersion();

            var ISHStatus = SystemInformation.GetISHStatus();

            // Only the prefix is checked, and any other ID leaves heciType unchanged. A null ID
            // would throw a NullReferenceException at this StartsWith call.
            if (teeDriverDeviceId.StartsWith("PCI\\"))
            {
                heciType = HeciType.ISHEthernet;
            }
            else if (teeDriverDeviceId.StartsWith("ROOT\\"))
            {
                heciType = HeciType.ISHBus;
            }

            // These three fixed rows always come first and in this order; the driver rows follow
            // only when their getters return a value.
            this.diagnosticModel.SystemInfo.Add(new SystemInfoModel() { Name = "Platform", Value = SystemProductName });
            this.diagnosticModel.SystemInfo.Add(new SystemInfoModel() { Name = "Release ID", Value = SystemReleaseID });
            this.diagnosticModel.SystemInfo.Add(new SystemInfoModel() { Name = "Build Number", Value = SystemBuildNumber });

            if (FirmwareVersion != null)
            {
                this.diagnosticModel.SystemInfo.Add(new SystemInfoModel() { Name = FirmwareVersion.Value.Key, Value = FirmwareVersion.Value.Value });
                // Also feeds the firmware version shown under the tabs.
                this.FirmwareVersion = FirmwareVersion.Value.Value;
            }

            if (TeeDriverVersion != null)
            {
                this.diagnosticModel.SystemInfo.Add(new SystemInfoModel() { Name = TeeDriverVersion.Value.Key, Value = TeeDriverVersion.Value.Value });
            }

            if (HidPciDriverVersion != null)
            {
                this.diagnosticModel.SystemInfo.Add(new SystemInfoModel() { Name = HidPciDriverVersion.Value.Key, Value = HidPciDriverVersion.Value.Value });
            }
        }

        /// <summary>
        /// Get and process sensors information
        /// </summary>
        public void InitializeSensors()
        {
            Sensor[] AllSensorsList = SensorManager.GetAllSensors();

            //To store the physical(hardware true) sensor informaiton
            Dictionary<String, Sensor> HIDMinidriverSensors = new Dictionary<String, Sensor>();

            foreach (var sensor in AllSensorsList)
            {
                var PropertyStore = sensor.GetProperties(new PropertyKey[] { SensorPropertyKeys.SENSOR_PROPERTY_SERIAL_NUMBER });
                // A VT_ERROR value means the serial-number property could not be read, so that
                // sensor is left out of the lookup.
                if (PropertyStore.GetAt(0).Value.VarType != System.Runtime.InteropServices.VarEnum.VT_ERROR)
                {
                    // The key is the serial number with "LUID:" removed. It must equal
                    // Luid.ToString() from the firmware report for the sensor to be shown.
                    // Dictionary.Add throws on a repeated key, which would end this method.
                    HIDMinidriverSensors.Add(sensor.SensorSerialNumber.Replace("LUID:", ""), sensor);                    
                }
            }

            // Uses the heciType chosen in InitializeSystemInfo and connects before anything is
            // sent.
            var smhiTransport = SmhiTransport.GetInstance(heciType);
            smhiTransport.Connect();
            SmhiHeader header = new SmhiHeader()
            {
                Command = SmhiCommand.GetStatistics
            };
            // Only the header, carrying the GetStatistics command, is sent; the reply is parsed as
            // a full message with a statistics body.
            byte[] buffer = header.Serialize();
            // If the write fails, nothing is read and both sensor lists stay empty.
            if(smhiTransport.Write(buffer))
            {
                byte[] returnBuffer = smhiTransport.Read();
                SmhiMessage<SmhiGetStatisticsResponse> message = new SmhiMessage<SmhiGetStatisticsResponse>();
                message.Deserialize(returnBuffer);

                /// matching known Firmware Luid to Driver luid
                /// only if found, add sensor info into ObservableCollection data source
                foreach (SmhiPhysicalSensorReport singleHwSensorReport in message.Body.Body.PhysicalSensors)
                {
                    // Firmware entries with no matching Windows sensor are skipped. Windows
                    // sensors that the firmware does not report are never shown either.
                    if (HIDMinidriverSensors.ContainsKey(singleHwSensorReport.Luid.ToString()))
                    {
                        this.diagnosticModel.PhysicalSensors.Add(new PhysicalSensorModel()
                        {
                            SensorName = HIDMinidriverSensors[singleHwSensorReport.Luid.ToString()].FriendlyName,
                            SensorType = singleHwSensorReport.Luid.SensorType.ToString(),
                            Manufacturer = HIDMinidriverSensors[singleHwSensorReport.Luid.ToString()].SensorManufacturer,
                            Model = HIDMinidriverSensors[singleHwSensorReport.Luid.ToString()].SensorModel,
                            Luid = singleHwSensorReport.Luid.ToString(),
                            State = HIDMinidriverSensors[singleHwSensorReport.Luid.ToString()].State.ToString(),
                        });
                    }
                }

                foreach (SmhiVirtualSensorReport singleVirtualSensorReport in message.Body.Body.VirtualSensors)
                {
                    // Matching works as for physical sensors, against the same dictionary, so one
                    // sensor can appear in both lists if both reports carry its LUID.
                    if (HIDMinidriverSensors.ContainsKey(singleVirtualSensorReport.Luid.ToString()))
                    {
                        this.diagnosticModel.VirtualSensors.Add(new VirtualSensorModel()
                        {
                            SensorName = HIDMinidriverSensors[singleVirtualSensorReport.Luid.ToString()].FriendlyName,
                            SensorType = singleVirtualSensorReport.Luid.SensorType.ToString(),
                            Manufacturer = HIDMinidriverSensors[singleVirtualSensorReport.Luid.ToString()].SensorManufacturer,
                            Model = HIDMinidriverSensors[singleVirtualSensorReport.Luid.ToString()].SensorModel,
                            Luid = singleVirtualSensorReport.Luid.ToString(),
                            State = HIDMinidriverSensors[singleVirtualSensorReport.Luid.ToString()].State.ToString(),
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Read traces and display
        /// </summary>
        public async Task InitializeTrace()
        {
            // Uses heciType, so this must run after the constructor has called
            // InitializeSystemInfo.
            var traceTransport = TraceCollectTransport.GetInstance(heciType);
            bool connected = traceTransport.Connect();
            TraceCatalogParser.GetInstance();
            int lineNumber = 1;
            // If Connect returns false, the method returns at once and the log stays empty.
            if (connected)
            {
                // Keeps reading for as long as the method runs. A null buffer is skipped and does
                // not advance the line counter.
                while (true)
                {
                    try
                    {
                        byte[] buffer = traceTransport.Read();
                        TraceMessage<TraceLogMessage> traceMessage = new TraceMessage<TraceLogMessage>();
                        if (buffer != null)
                        {
                            traceMessage.Deserialize(buffer);
                            // Turns the raw trace body into text through the catalog parser
                            // instance.
                            string message = TraceCatalogParser.GetInstance().GetMessage(traceMessage.Body.Body);
                            // Each line is numbered from 1; the manager keeps only the latest lines.
                            this.traceLogManager.AddMessage(lineNumber++ + ":" + message);
                            // Pushes the whole retained text to the bound property, which replaces
                            // the text box contents.
                            this.TraceLogMessage = this.traceLogManager.Message;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors go into the same rolling log without a line number, ending in a
                        // newline, and reading then goes on.
                        this.traceLogManager.AddMessage(ex.Message + Environment.NewLine);
                        this.TraceLogMessage = this.traceLogManager.Message;
                    }
                }
            }
        }
        
        /// <summary>
        /// Expor Diagnostic Model data and save to an XML file
        /// </summary>
        public void OnSaveReport()
        {
            // Serializes the whole DiagnosticModel, including system info and both sensor lists.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(DiagnosticModel));

            // The relative path puts the file in the current working directory, and
            // FileMode.Create replaces any earlier report.
            using (FileStream fs = new FileStream(".\\ISHDiagnosticReportData.xml", FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
            {
                xmlSerializer.Serialize(fs, this.diagnosticModel);
            }

            // Shown only after the file stream has been closed by the using block.
            MessageBox.Show("The report has been refreshed.");
        }

        /// <summary>
        /// Show trace config window
        /// </summary>
        private void OnShowTraceConfig()
        {
            TraceConfigWindow traceConfigWindow = new TraceConfigWindow();
            // The dialog's view model gets the same heciType, so it talks over the same transport
            // type; ShowDialog blocks until the window closes.
            traceConfigWindow.DataContext = new TraceConfigViewModel(this.heciType);
            traceConfigWindow.ShowDialog();
        }

        /// <summary>
        /// Help class for smooth display messages in textbox
        /// </summary>
        public class TextBoxManager
        {
            /// <summary>
            /// Fixed length of the textbox, if let it empty, it will use defalut value.
            /// </summary>
            private int fixedLength = 100;

            /// <summary>
            /// Array of message, the count will less than fixed length
            /// </summary>
            private Queue<string> messageArray = new Queue<string>();

            /// <summary>
            /// Display message
            /// </summary>
            private string message = string.Empty;

            /// <summary>
            /// Add new message, when the textbox is full, remove first
            /// </summary>
            /// <param name="newMessage">new message</param>
            public void AddMessage(string newMessage)
            {
                // While fewer than fixedLength entries are held, the new text is simply appended.
                // Otherwise the oldest entry's text is first cut from the front. Example with
                // fixedLength 2: "a" then "bb" give "abb"; adding "c" dequeues "a", cuts one
                // character to get "bb", then appends to give "bbc".
                if (this.messageArray.Count < this.fixedLength)
                {
                    this.messageArray.Enqueue(newMessage);
                    this.message = this.message + newMessage;
                }
                else
                {
                    string firstMessage = this.messageArray.Dequeue();
                    // Trims only when the stored text is at least as long as the dropped entry. A
                    // null entry added nothing to the text, so nothing is cut for it.
                    if (firstMessage != null && this.message.Length >= firstMessage.Length)
                    {
                        this.message = this.message.Remove(0, firstMessage.Length);
                    }

                    this.messageArray.Enqueue(newMessage);
                    this.message = this.message + newMessage;
                }
            }

            /// <summary>
            /// Get or set the fixed length
            /// </summary>
            public int FixedLength
            {
                get
                {
                    return this.fixedLength;
                }

                set
                {
                    // Lowering the limit below the current count does not shrink the queue. Each
                    // later add drops one entry and adds one, so the count stays the same.
                    this.fixedLength = value;
                }
            }

            /// <summary>
            /// Display message
            /// </summary>
            public string Message
            {
                get
                {
                    return this.message;
                }

                set
                {
                    // Replaces the text without touching the queue, so later trims still cut the
                    // lengths of the queued entries from the front of whatever text was set.
                    this.message = value;
                }
            }
        }
    }
}
