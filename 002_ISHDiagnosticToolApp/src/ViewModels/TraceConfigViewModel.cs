/*
 * Lets the user view and edit the trace configuration of the device reached over the given HECI
 * type, through WPF bindings and two commands. The view model holds the last configuration message
 * read from the device, and nearly every property reads or writes a field of that message
 * directly; the flag properties set or clear one bit each. A background load runs at construction,
 * and the load command repeats it: a Get header is written, the reply is deserialized into a new
 * message, the component tree is rebuilt from an XML resource, and every binding is told to
 * refresh. Saving wraps the current config body in a Set request, optionally marked not to persist
 * to flash, and reports the outcome in a message box. Both paths use the transport returned by
 * TraceConfigTransport.GetInstance for the stored HECI type.
 */
namespace ISHDiagnosticTool.App.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Input;
    using System.Xml;
    using ISHDiagnosticTool.Common;
    using ISHDiagnosticTool.Common.Enums;
    using ISHDiagnosticTool.Transport;
    using ISHDiagnosticTool.Transport.Trace;
    using ISHDiagnosticTool.Transport.Trace.Enum;
    using ISHDiagnosticTool.Transport.Trace.Model;

    /// <summary>
    /// Trace config view model.
    /// </summary>
    public class TraceConfigViewModel : BaseViewModel
    {
        #region members
        /// <summary>
        /// Heci type
        /// </summary>
        private HeciType heciType;

        /// <summary>
        /// TraceComponents
        /// </summary>
        private ObservableCollection<TraceConfigComponentViewModel> traceComponents;

        /// <summary>
        /// The load config action.
        /// </summary>
        private ICommand loadConfigAction;

        /// <summary>
        /// The save config action.
        /// </summary>
        private ICommand saveConfigAction;

        /// <summary>
        /// not save to flash when it's true.
        /// </summary>
        private bool notSaveToFlash;
        #endregion members

        #region commands
        /// <summary>
        /// Gets the load config action.
        /// </summary>
        /// <value>
        /// The load config action.
        /// </value>
        public ICommand LoadConfigAction
        {
            get
            {
                // The command is created on the first read and cached, so bindings that read the
                // property again get the same instance. Its can-execute delegate always returns
                // true, so loading is never disabled.
                return this.loadConfigAction ??
                    (this.loadConfigAction = new ActionCommand(this.OnLoadConfig, () => true));
            }
        }

        /// <summary>
        /// Gets the save config action.
        /// </summary>
        /// <value>
        /// The save config action.
        /// </value>
        public ICommand SaveConfigAction
        {
            get
            {
                // Built lazily and cached like the load command. The save can always be executed,
                // even before any config has been read, in which case the default-constructed
                // message is sent.
                return this.saveConfigAction ??
                    (this.saveConfigAction = new ActionCommand(this.OnSaveConfig, () => true));
            }
        }
        #endregion commands

        /// <summary>
        /// Gets a value TraceComponents
        /// </summary>
        public ObservableCollection<TraceConfigComponentViewModel> TraceComponents
        {
            get
            {
                return this.traceComponents;
            }

            set
            {
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether TraceOverHostIsChecked
        /// </summary>
        public bool TraceOverHostIsChecked
        {
            get
            {
                // Reads through to the config message that the last successful load stored; before
                // that, the default message built by the field initializer is used.
                return this.traceConfig.Body.Body.TraceInterface.HasFlag(TraceInterface.Host);
            }

            set
            {
                if (value)
                {
                    // Only the Host bit changes; other interface bits are kept. For example, with
                    // Host and I2C set, unchecking this box leaves only I2C.
                    this.traceConfig.Body.Body.TraceInterface |= TraceInterface.Host;
                }
                else
                {
                    this.traceConfig.Body.Body.TraceInterface &= ~TraceInterface.Host;
                }

                this.RaisePropertyChanged("TraceOverHostIsChecked");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether TraceOverLpkIsChecked
        /// </summary>
        public bool TraceOverLpkIsChecked
        {
            get
            {
                return this.traceConfig.Body.Body.TraceInterface.HasFlag(TraceInterface.IMR);
            }

            set
            {
                if (value)
                {
                    // Same bit pattern as the host flag, but on the IMR bit. Unlike LowestPriority
                    // or BufferSize, it raises PropertyChanged, so views showing the flag stay in
                    // sync.
                    this.traceConfig.Body.Body.TraceInterface |= TraceInterface.IMR;
                }
                else
                {
                    this.traceConfig.Body.Body.TraceInterface &= ~TraceInterface.IMR;
                }

                this.RaisePropertyChanged("TraceOverLpkIsChecked");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether TraceOverIoBusIsChecked
        /// </summary>
        public bool TraceOverIoBusIsChecked
        {
            get
            {
                return this.traceConfig.Body.Body.TraceInterface.HasFlag(TraceInterface.I2C);
            }

            set
            {
                if (value)
                {
                    // Sets or clears only the I2C bit of the interface mask.
                    this.traceConfig.Body.Body.TraceInterface |= TraceInterface.I2C;
                }
                else
                {
                    this.traceConfig.Body.Body.TraceInterface &= ~TraceInterface.I2C;
                }

                this.RaisePropertyChanged("TraceOverIoBusIsChecked");
            }
        }

        /// <summary>
        /// Gets or sets a value LowestPriority
        /// </summary>
        public TracePriority LowestPriority
        {
            get
            {
                return this.traceConfig.Body.Body.LowestPriority;
            }

            set
            {
                this.traceConfig.Body.Body.LowestPriority = value;
            }
        }

        /// <summary>
        /// Gets or sets a value BusInstance
        /// </summary>
        public int BusInstance
        {
            get
            {
                return this.traceConfig.Body.Body.I2cBus;
            }

            set
            {
                this.traceConfig.Body.Body.I2cBus = value;
            }
        }

        /// <summary>
        /// Gets or sets a value BusAddress
        /// </summary>
        public string BusAddress
        {
            get
            {
                // Formatted as uppercase hex with no prefix or padding, so an address of 26 shows
                // as "1A".
                return this.traceConfig.Body.Body.I2cAddress.ToString("X");
            }

            set
            {
                // An empty text box means address 0. Without this check, Convert.ToInt32 would
                // throw on the empty string.
                if (value == string.Empty)
                {
                    this.traceConfig.Body.Body.I2cAddress = 0;
                    return;
                }

                // Parsed as base 16, so "1A" stores 26, and that reads back as "1A". Text that is
                // not valid hex, or that is too large for a 32-bit int, makes Convert.ToInt32
                // throw from the setter.
                this.traceConfig.Body.Body.I2cAddress = Convert.ToInt32(value, 16);
            }
        }

        /// <summary>
        /// Gets or sets a value TraceModeBuffer
        /// </summary>
        public bool TraceModeBuffer
        {
            get
            {
                return this.traceConfig.Body.Body.TraceMode.HasFlag(TraceMode.Buffer);
            }

            set
            {
                if (value)
                {
                    // TraceMode is a bit mask; buffer, cyclic buffer and blocking are each toggled
                    // on their own, and the other mode bits are left as they are.
                    this.traceConfig.Body.Body.TraceMode |= TraceMode.Buffer;
                }
                else
                {
                    this.traceConfig.Body.Body.TraceMode &= ~TraceMode.Buffer;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value TraceModeBufferCyclic
        /// </summary>
        public bool TraceModeBufferCyclic
        {
            get
            {
                return this.traceConfig.Body.Body.TraceMode.HasFlag(TraceMode.Buffer_Cyclic);
            }

            set
            {
                if (value)
                {
                    this.traceConfig.Body.Body.TraceMode |= TraceMode.Buffer_Cyclic;
                }
                else
                {
                    this.traceConfig.Body.Body.TraceMode &= ~TraceMode.Buffer_Cyclic;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value BufferSize
        /// </summary>
        public int BufferSize
        {
            get
            {
                return this.traceConfig.Body.Body.BufferSize;
            }

            set
            {
                // The buffer size maximum is 512
                if (value > 512)
                {
                    // Values above 512 are clamped, so entering 600 stores 512. Values of 512 or
                    // less, including zero and negatives, are stored unchanged.
                    this.traceConfig.Body.Body.BufferSize = 512;
                    return;
                }

                this.traceConfig.Body.Body.BufferSize = value;
            }
        }

        /// <summary>
        /// Gets or sets a value ThreadBlocking
        /// </summary>
        public bool ThreadBlocking
        {
            get
            {
                return this.traceConfig.Body.Body.TraceMode.HasFlag(TraceMode.Blocking);
            }

            set
            {
                if (value)
                {
                    this.traceConfig.Body.Body.TraceMode |= TraceMode.Blocking;
                }
                else
                {
                    this.traceConfig.Body.Body.TraceMode &= ~TraceMode.Blocking;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value HostDebugEnabled
        /// </summary>
        public bool HostDebugEnabled
        {
            get
            {
                return this.traceConfig.Body.Body.HostDebugEnabled;
            }

            set
            {
                this.traceConfig.Body.Body.HostDebugEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets a value NotSaveToFlash
        /// </summary>
        public bool NotSaveToFlash
        {
            get
            {
                return this.notSaveToFlash;
            }

            set
            {
                this.notSaveToFlash = value;
            }
        }

        /// <summary>
        /// traceconfig definition.
        /// </summary>
        private TraceMessage<TraceConfig> traceConfig = new TraceMessage<TraceConfig>();

        #region ctor & dtor
        /// <summary>
        /// Initializes a new instance of the <see cref="TraceConfigViewModel" /> class.
        /// </summary>
        /// <param name="type">Heci type.</param>
        public TraceConfigViewModel(HeciType type)
        {
            // Kept so that every load and save asks for the transport of the same HECI type.
            this.heciType = type;

            // The device round trip runs off the UI thread, so the constructor returns at once.
            // Until it finishes, the properties show the default config message.
            System.Threading.Tasks.Task.Run(() => 
            {
                try
                {
                    this.Initialize();
                }
                catch (Exception ex)
                {
                    // This catch covers only this initial background load. Failures that
                    // RefreshConfig reports itself appear in its own message boxes instead.
                    MessageBox.Show("Failed to load trace config! " + ex.Message);
                }
            });
        }
        #endregion ctor & dtor

        /// <summary>
        /// Initialize trace config
        /// </summary>
        private void Initialize()
        {
            // Passing false suppresses the success message box for this automatic load.
            this.RefreshConfig(false);
        }

        /// <summary>
        /// Set Component tree-structural data
        /// </summary>
        private void SetTraceComponents()
        {
            // A new collection is built on every load rather than cleared. Views see the new
            // collection only after RefreshConfig raises PropertyChanged.
            this.traceComponents = new ObservableCollection<TraceConfigComponentViewModel>();

            XmlDocument doc = new XmlDocument();
            // The path is relative to the process's current directory, not to the executable's
            // folder.
            doc.Load(@".\Resource\TraceComponents.xml");
            XmlElement xe = doc.DocumentElement;
            for (int i = 0; i < xe.ChildNodes.Count; i++)
            {
                // Each top-level child becomes one group. The cast throws InvalidCastException if
                // a child node is not an element, such as a comment.
                XmlElement e = (XmlElement)xe.ChildNodes[i];
                // Each group gets mask 0xFFFF and its position as Index. Every group, and every
                // child below, shares the same ComponentsFilterMask taken from the freshly loaded
                // config.
                TraceConfigComponentViewModel parent = new TraceConfigComponentViewModel
                {
                    Name = e.GetAttribute("string"),
                    Component = this.traceConfig.Body.Body.ComponentsFilterMask,
                    Index = i,
                    Mask = 0xFFFF,
                };
                for (int j = 0; j < e.ChildNodes.Count; j++)
                {
                    XmlElement childElement = (XmlElement)e.ChildNodes[j];
                    // Each child keeps its group's Index and a back reference to its parent group.
                    TraceConfigComponentViewModel child = new TraceConfigComponentViewModel
                    {
                        Name = childElement.GetAttribute("string"),
                        Component = this.traceConfig.Body.Body.ComponentsFilterMask,
                        Index = i,
                        Parent = parent,
                    };
                    // A child element without a value attribute stops the whole tree build, and
                    // the exception reaches the caller.
                    if (childElement.GetAttribute("value") == string.Empty)
                    {
                        throw new FormatException("Trace component value is missing.");
                    }

                    // The hex value is the bit position, so "A" gives 1 << 10 = 0x400. C# uses
                    // only the low five bits of a uint shift count, so "20" (32) gives 1.
                    child.Mask = (uint)1 << Convert.ToInt32(childElement.GetAttribute("value"), 16);
                    parent.Items.Add(child);
                }

                this.traceComponents.Add(parent);
            }
        }

        /// <summary>
        /// Load config from the device
        /// </summary>
        private void OnLoadConfig()
        {
            this.RefreshConfig();
        }

        /// <summary>
        /// Read config data from the device.
        /// </summary>
        /// <param name="isRefresh">Show result in the form of a message box if it's true.</param>
        private void RefreshConfig(bool isRefresh = true)
        {
            // Each load asks for the transport again rather than keeping one in a field.
            TraceConfigTransport transport = TraceConfigTransport.GetInstance(this.heciType);
            if (transport.Connect())
            {
                TraceHeader requestConfigCommand = new TraceHeader();
                // The Get request is only a header with no body. The device's reply is expected to
                // be a full TraceMessage<TraceConfig>.
                requestConfigCommand.Command = TraceConfigCommand.Get;
                byte[] inBuffer = requestConfigCommand.Serialize();
                if (transport.Write(inBuffer))
                {
                    byte[] readBuffer = transport.Read();
                    // Replaced only when data is read, so a failed connect, write or read keeps
                    // the previous config.
                    if (readBuffer != null)
                    {
                        // A fresh message is deserialized instead of the old one being updated in
                        // place, so a deserialize that throws partway leaves the old message in
                        // the field.
                        this.traceConfig = new TraceMessage<TraceConfig>();
                        this.traceConfig.Deserialize(readBuffer);
                        this.SetTraceComponents();
                        // A null property name tells WPF that every property changed. This
                        // refreshes all the bound fields and the rebuilt TraceComponents
                        // collection together.
                        this.RaisePropertyChanged(null);
                        if (isRefresh)
                        {
                            MessageBox.Show("Trace config has been refreshed.");
                        }

                        return;
                    }
                }
            }

            // Reached when the connect, the write or the read fails; the message box shown depends
            // on isRefresh.
            if (isRefresh)
            {
                MessageBox.Show("Failed to load trace config!");
            }
            else
            {
                MessageBox.Show("Failed to refresh trace config!");
            }
        }

        /// <summary>
        /// Save config to the device
        /// </summary>
        private void OnSaveConfig()
        {
            // Saving uses the same transport lookup as loading.
            TraceConfigTransport transport = TraceConfigTransport.GetInstance(this.heciType);
            if (transport.Connect())
            {
                TraceMessage<TraceSetConfigRequest> traceSetConfigRequest = new TraceMessage<TraceSetConfigRequest>();
                traceSetConfigRequest.Header.Command = TraceConfigCommand.Set;
                // Sends the config body currently being edited, so any unsaved edits made through
                // the properties are included.
                traceSetConfigRequest.Body.Body.TraceConfig = this.traceConfig.Body.Body;
                if (this.notSaveToFlash)
                {
                    // Marks the request so the device does not write it to flash; without the
                    // checkbox, the Flag field keeps whatever the new request's default is.
                    traceSetConfigRequest.Body.Body.Flag |= TraceConfigFlag.NotSaveToFlash;
                }

                byte[] inBuffer = traceSetConfigRequest.Serialize();
                if (transport.Write(inBuffer))
                {
                    byte[] reply = transport.Read();
                    if (reply == null)
                    {
                        MessageBox.Show("Failed to save trace config!");
                        return;
                    }

                    TraceHeader traceHeader = new TraceHeader();
                    int offsetReply = 0;
                    // Only the reply header is parsed. Success is reported once a reply has been
                    // read.
                    traceHeader.Deserialize(reply, ref offsetReply);

                    MessageBox.Show("Trace config has been saved.");
                    return;
                }
            }

            // Reached when the connection or the write fails. A failed read is reported earlier,
            // inside the write branch.
            MessageBox.Show("Failed to save trace config!");
        }
    }
}
