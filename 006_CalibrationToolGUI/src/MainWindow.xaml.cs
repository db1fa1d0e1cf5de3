/*
 * Drives a WPF calibration front end. The window exposes bindable flags and paths, and once a
 * listener is attached, most property changes run FormChanged. FormChanged re-validates the whole
 * form and sets CanProceed, ErrorString and WarningString. The flow setters (Calibrate, Test,
 * InertialCal, InertialTest, MagTest, Offline, LoadDump and others) cascade into each other and
 * into SelectedStepsIndex, so one click can change many options. StartClicked checks the
 * environment, turns the options into a CLIParam through createCLI and hands it to a
 * CommandLineInterface. That object's MoveNext, Done and Abort events then drive the instruction
 * list, step pictures and result summary, while the done flag and the three tabs carry the run
 * state until restart returns to the settings tab.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using WinForms = System.Windows.Forms;
using System.Media;
using System.Security.Principal;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Xml.Linq;
using Xml = System.Xml;
using System.Reflection;
using System.Runtime.InteropServices;


namespace CalibrationToolGUI
{
    ///<summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Declared so the constructor can narrow the process's default DLL search directories as
        /// its very first step. The flag value is passed through as written, and the boolean result
        /// is not checked.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool SetDefaultDllDirectories(UInt64 flags);
        /// <summary>
        /// Raised by NotifyPropertyChanged. While no handler is attached, NotifyPropertyChanged
        /// also skips FormChanged, so validation starts only once something listens.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;



        /// <summary>
        /// Backing field for the step mode. createCLI maps index 0, 1 and 2 to 1, 4 and 7 steps.
        /// </summary>
        private int stepsindex;
        public int SelectedStepsIndex
        {
            get { return stepsindex; }
            set {

                // Only a real change resets the dependent options. Assigning the current index
                // again touches nothing, which is why the constructor's later SelectedStepsIndex =
                // 2 and the Test setter's repeat of index 1 have no side effects.
                if (value != stepsindex)
                {
                    // Every option tied to the step mode is first put back to one baseline: mag
                    // allowed, no orientation flags, axis-mapping checkbox hidden, dump off. The
                    // switch then turns on only what the chosen mode needs, so nothing from the
                    // previous mode survives.
                    stepsindex = value;
                    Face_up = false;
                    Full_rotation = false;
                    M_Enabled = true;
                    PrimaryOnly = false;
                    SecondaryOnly = false;
                    NoGyroRotation = false;
                    CheckAxisMapping = false;

                    // This touches a named XAML control, so the setter must not run before
                    // InitializeComponent has created it.
                    cbCheckAxisMapping.Visibility = Visibility.Hidden;
                    IsDumpEnabled = false;
                    switch (value)
                    {
                        //OneStep
                        case 0:
                            // One step: the magnetometer is forced off and locked, the device is
                            // expected face up, and the load-dump checkbox is unticked directly on
                            // the control.
                            M = false;
                            M_Enabled = false;
                            Face_up = true;
                            cbLoadDump.IsChecked = false;

                            break;
                        //FourStep
                        case 1:
                            // Four steps: the magnetometer is forced off and locked, and the
                            // axis-mapping checkbox is shown again.
                            M = false;
                            M_Enabled = false;
                            cbCheckAxisMapping.Visibility = Visibility.Visible;
                            if (InertialTest)
                            {
                                // The InertialTest setter stores inertialTest before assigning
                                // SelectedStepsIndex = 1. This branch therefore sees InertialTest
                                // true and re-enables the dump that the baseline reset above had
                                // just turned off.
                                IsDumpEnabled = true;
                            }
                            break;
                        //SevenStep:
                        case 2:
                            // Seven steps keeps the magnetometer selectable, because M_Enabled
                            // stays true from the reset, and only adds the full-rotation flag.
                            Full_rotation = true;
                            break;
                    }


                    // Raised after all dependent flags are set. The last FormChanged pass,
                    // triggered from here, therefore sees the final combination.
                    this.NotifyPropertyChanged("SelectedStepsIndex");
                }
            }
        }

        private bool m_Enabled;
        public bool M_Enabled {
            get { return m_Enabled; }
            // Unlike most setters here, this one notifies even when the value is unchanged. Each
            // step-mode change therefore re-runs FormChanged through it, and the same holds for
            // Face_up and Full_rotation.
            set { m_Enabled = value; this.NotifyPropertyChanged("M_Enabled"); }
        }

        private bool face_up = false;
        public bool Face_up
        {
            get { return face_up; }
            set { face_up = value;  this.NotifyPropertyChanged("Face_up"); }
        }


        private bool full_rotation;
        public bool Full_rotation
        {
            get { return full_rotation; }
            set { full_rotation = value; this.NotifyPropertyChanged("Full_rotation"); }
        }
        
        private bool dumpEnabled = false;
        /// <summary>
        /// The assigned value is not used. The stored flag becomes true only for an inertial test
        /// with Face_up set, or for a mag test, and false in every other case.
        /// </summary>
        public bool DumpEnabled
        {
            get
            {

                return dumpEnabled;
            }
            set
            {
                if ((InertialTest && Face_up) || MagTest)
                {
                    dumpEnabled = true;
                }
                else
                {
                    dumpEnabled = false;
                }
               
                this.NotifyPropertyChanged("Face_up");
            }
        }

        /// <summary>
        /// createCLI adds SensorsType.ACC for A, GYR for G and MAG for M. FormChanged warns when M
        /// or G is set without A.
        /// </summary>
        private bool a;
        public bool A
        {
            get { return a; }
            set
            {
                if (value != a)
                {
                    this.a = value;
                    this.NotifyPropertyChanged("A");                    
                }
            }
        }

        private bool m;
        public bool M
        {
            get { return m; }
            set
            {
                if (value != m)
                {
                    this.m = value;
                    this.NotifyPropertyChanged("M");
                }
            }
        }

        private bool g;
        public bool G
        {
            get { return g; }
            set
            {
                if (value != g)
                {
                    this.g = value;
                    this.NotifyPropertyChanged("G");                    
                }
            }
        }

        /// <summary>
        /// Written only by FormChanged. NotifyPropertyChanged excludes this name, so writing it
        /// does not start another validation pass.
        /// </summary>
        private string errorString;
        public string ErrorString{
            get
            {
                return errorString;
            }
            set
            {
                if (value != errorString)
                {
                    this.errorString = value;
                    this.NotifyPropertyChanged("ErrorString");
                }
            }
        }

        private string warningString;
        public string WarningString
        {
            get
            {
                return warningString;
            }
            set
            {
                if (value != warningString)
                {
                    this.warningString = value;
                    this.NotifyPropertyChanged("WarningString");
                }
            }
        }


        /// <summary>
        /// Kept as text from the form. FormChanged accepts only integers from 1 to 100: "0" and
        /// "101" fail the range check, while "abc" or an empty box fails the parse.
        /// </summary>
        private string numSteps;
        public string NumSteps
        {
            get { return numSteps; }
            set
            {
                if (value != numSteps)
                {
                    this.numSteps = value;
                    this.NotifyPropertyChanged("NumSteps");
                }
            }
        }
        

        /// <summary>
        /// Text typed for the light step. btnLight_Click forwards it only when it parses as an
        /// integer, then empties it.
        /// </summary>
        private string light;
        public string Light
        {
            get { return light; }
            set
            {
                if (value != light)
                {
                    this.light = value;
                    this.NotifyPropertyChanged("Light");
                }
            }
        }

        /// <summary>
        /// One line in the Instruction or Summary list together with its display style. Both
        /// AddOrClear methods always use size 14 and regular weight, and vary only the brush.
        /// </summary>
        public class LogItem
        {
            public string Log { get; set; }
            public Brush Color { get; set; }
            public FontWeight FontWeight { get; set; }
            public int FontSize { get; set; }
        }

        /// <summary>
        /// Both collections are changed through Dispatcher.Invoke from the command-line event
        /// handlers, and directly by restart and the button handlers.
        /// </summary>
        public ObservableCollection<LogItem> Summary { get; set; }
        public ObservableCollection<LogItem> Instruction { get; set; }

        /// <summary>
        /// Pictures for the seven-step flow, read only on odd instruction ids at index (id - 1) /
        /// 2. Ids 1, 3, 5 and 7 select entries 0 to 3.
        /// </summary>
        string[] image7 = new string[] {
                "Resources\\new1.jpg",
                "Resources\\new2.jpg",
                "Resources\\new3.jpg",
                "Resources\\new4.jpg"};

        /// <summary>
        /// Motion hint for each seven-step instruction, indexed by id - 1, so ids 1 to 7 are valid.
        /// </summary>
        string[] motion7 = new string[] {
                "" ,
                "Resources\\360.png",
                "Resources\\90X1.png",
                "Resources\\360.png",
                "Resources\\90Yleft.png" ,
                "Resources\\360.png" ,
                "Resources\\90Yleft.png" };

        /// <summary>
        /// Motion hint for each four-step instruction, indexed by id - 1, so ids 1 to 4 are valid.
        /// </summary>
        string[] motion4 = new string[] {
            "" ,
            "Resources\\90Y_CCV.png",
            "Resources\\90Z_CCV.png",
            "Resources\\90X_CV.png"};

        /// <summary>
        /// Motion entries for the mag test, indexed by id - 1 in the same way as motion4.
        /// </summary>
        string[] magTestMotion4 = new string[] {
            "" ,
            "",
            "",
            ""};

        /// <summary>
        /// Picture for each pre-test instruction, indexed by id - 1. Id 4 also switches the motion
        /// hint to REC.png.
        /// </summary>
        string[] pretest = new string[] { "Resources\\xrot.jpg", "Resources\\90Y_CCV.png", "Resources\\90Z_CCV.png", "Resources\\recImg.png" };
        string[] pretestimg = new string[] { "Resources\\360Img.png", "Resources\\recImg.png" };

        private string imageUrl;
        public string ImageUrl
        {
            get { return imageUrl; }
            set
            {
                if (value != imageUrl)
                {
                    this.imageUrl = value;
                    this.NotifyPropertyChanged("ImageUrl");
                }
            }
        }

        private string status;
        public string Status
        {
            get { return status; }
            set
            {
                if (value != status)
                {
                    this.status = value;
                    this.NotifyPropertyChanged("Status");
                }
            }
        }

        private Brush statusColor;
        public Brush StatusColor
        {
            get { return statusColor; }
            set
            {
                if (value != statusColor)
                {
                    this.statusColor = value;
                    this.NotifyPropertyChanged("StatusColor");
                }
            }
        }

        private string motionUrl;
        public string MotionUrl
        {
            get { return motionUrl; }
            set
            {
                if (value != motionUrl)
                {
                    this.motionUrl = value;
                    this.NotifyPropertyChanged("MotionUrl");
                }
            }
        }

        /// <summary>
        /// Required whenever Remote is set: FormChanged rejects an empty value. StartClicked passes
        /// it to the CommandLineInterface constructor.
        /// </summary>
        private string connectionString;
        public string ConnectionString
        {
            get { return connectionString; }
            set
            {
                if (value != connectionString)
                {
                    this.connectionString = value;
                    this.NotifyPropertyChanged("ConnectionString");
                }
            }
        }

        private bool remote;
        public bool Remote
        {
            get { return remote; }
            set
            {
                if (value != remote)
                {
                    remote = value;
                    NotifyPropertyChanged("Remote");
                }
            }
        }

        private bool readWrite;
        public bool ReadWrite
        {
            get { return readWrite; }
            set
            {
                if (value != readWrite)
                {
                    readWrite = value;
                    // Leaving the read/write flow clears both of its sub-options, so a later
                    // return to it starts with neither import nor export selected.
                    if (!readWrite)
                    {
                        Import = false;
                        Before = false;
                    }
                    NotifyPropertyChanged("ReadWrite");
                }
            }
        }

        private bool showImage;
        public bool ShowImage
        {
            get { return showImage; }
            set
            {
                if (value != showImage)
                {
                    showImage = value;
                    NotifyPropertyChanged("ShowImage");
                }
            }
        }

        private bool updateFW;
        public bool UpdateFW
        {
            get { return updateFW; }
            set
            {
                if (value != updateFW)
                {
                    updateFW = value;
                    NotifyPropertyChanged("UpdateFW");
                }
            }
        }

        private bool inertial;
        public bool Inertial
        {
            get { return inertial; }
            set
            {
                if (value != inertial)
                {
                    inertial = value;
                    NotifyPropertyChanged("Inertial");
                }
            }
        }

        private bool inertialCal;
        public bool InertialCal
        {
            get { return inertialCal; }
            set
            {
                if (value != inertialCal)
                {
                    inertialCal = value;

                    // Turning calibration on selects all three sensors and the inertial path. It
                    // picks four steps when Test is set and seven otherwise.
                    if (inertialCal == true)
                    {
                        Inertial = true;
                        A = true;
                        G = true;
                        M = true;
                        if (test == true)
                        {
                            SelectedStepsIndex = 1;
                        }
                        else
                        {
                            SelectedStepsIndex = 2;
                        }
                    }
                    

                    // Inertial is cleared only when the inertial test is off as well.
                    if (!inertialCal && !inertialTest)
                    {
                        Inertial = false;
                    }
                    NotifyPropertyChanged("InertialCal");
                    // isOffline is computed rather than stored, so every setter that feeds it
                    // raises its name by hand.
                    NotifyPropertyChanged("isOffline");
                }
            }
        }

        private bool inertialTest;
        public bool InertialTest
        {
            get { return inertialTest; }
            set
            {
                if (value != inertialTest)
                {
                    inertialTest = value;

                    // Order matters here. IsDumpEnabled is set from Face_up first, then
                    // SelectedStepsIndex = 1 either leaves it alone (index already 1) or resets it
                    // and turns it back on. Example starting from seven steps: Face_up false gives
                    // dump true, the index change resets it to false, and the four-step case sets
                    // it true again.
                    if (InertialTest == true)
                    {
                        Inertial = true;
                        IsDumpEnabled = !Face_up;
                        A = true;
                        G = true;
                        M = false;
                        SelectedStepsIndex = 1;
                    }
                    
                    // Inertial is dropped only when none of the three inertial flows remains on.
                    if (!inertialCal && !inertialTest && !MagTest)
                    {
                        Inertial = false;
                    }
                    NotifyPropertyChanged("InertialTest");
                    NotifyPropertyChanged("isOffline");
                }
            }
        }

        private bool als;
        public bool Als
        {
            get { return als; }
            set
            {
                if (value != als)
                {
                    als = value;
                    // Any ALS change hides the axis-mapping checkbox. Within this class, only the
                    // four-step case of SelectedStepsIndex shows it again.
                    cbCheckAxisMapping.Visibility = Visibility.Hidden;
                    NotifyPropertyChanged("Als");
                    NotifyPropertyChanged("isOffline");
                }
            }
        }

        private bool preTest;
        public bool PreTest
        {
            get { return preTest; }
            set
            {
                if (value != preTest)
                {
                    preTest = value;
                    if (preTest)
                    {
                        // Turning the pre-test on switches the dump option off.
                        IsDumpEnabled = false;
                    }
                    NotifyPropertyChanged("PreTest");
                }
            }
        }

        private bool magTest;
        public bool MagTest
        {
            get { return magTest; }
            set
            {
                if (value != magTest)
                {
                    magTest = value;
                    if (magTest)
                    {
                        // A mag test implies the inertial path, the magnetometer and the dump
                        // option. createCLI then sends only MAG with four steps, whatever A, G and
                        // SelectedStepsIndex hold.
                        Inertial = true;
                        IsDumpEnabled = true;
                        M = true;
                    }
                    if (!inertialCal && !inertialTest && !magTest)
                    {
                        Inertial = false;
                    }
                    NotifyPropertyChanged("MagTest");
                    NotifyPropertyChanged("isOffline");
                }
            }
        }

        private bool isDumpEnabled;
        public bool IsDumpEnabled
        {
            get
            {
                return isDumpEnabled;
            }
            set
            {
                if (value != isDumpEnabled)
                {
                    isDumpEnabled = value;
                    NotifyPropertyChanged("IsDumpEnabled");
                }
            }
        }

        private bool loadDump;
        public bool LoadDump
        {
            get { return loadDump; }
            set
            {
                if (value != loadDump)
                {
                    loadDump = value;
                    // Checked after the new value is stored. Turning LoadDump on while Offline and
                    // Calibrate are set, or while Test is set, clears FlushFw and
                    // CheckAxisMapping.
                    if (isOffline)
                    {
                        FlushFw = false;
                        CheckAxisMapping = false;
                    }
                    NotifyPropertyChanged("LoadDump");
                    NotifyPropertyChanged("isOffline");
                }
            }
        }

        private bool canProceed;
        public bool CanProceed
        {
            get { return canProceed; }
            set
            {
                if (value != canProceed)
                {
                    canProceed = value;
                    NotifyPropertyChanged("CanProceed");
                }
            }
        }
        public bool isOffline
        {
            get
            {
                // Computed on every read. It is true for Offline plus LoadDump plus Calibrate, or
                // for Test plus LoadDump whatever Offline holds. Example: Test and LoadDump on
                // with Offline off still counts as offline, which skips the administrator check in
                // FormChanged and the FlushFW flag in createCLI.
                if ((Offline && LoadDump && Calibrate) || (Test && LoadDump))
                {
                    return true;
                }
                return false;
            }
        }

        private bool flush;
        public bool FlushFw
        {
            get { return flush; }
            set
            {
                if (value != flush)
                {
                    flush = value;
                    NotifyPropertyChanged("FlushFw");
                }
            }
        }

        private bool import;
        public bool Import
        {
            get { return import; }
            set
            {
                if (value != import)
                {
                    import = value;
                    NotifyPropertyChanged("Import");
                }
            }
        }

        private bool calibrate;
        public bool Calibrate
        {
            get { return calibrate; }
            set
            {
                if (value != calibrate)
                {
                    calibrate = value;
                    // Switching Calibrate on only turns on InertialCal. Switching it off also
                    // clears ALS, axis mapping, the dump option and both dump paths, and Offline.
                    if (Calibrate)
                    {
                        InertialCal = true;
                    }
                    else
                    {
                        InertialCal = false;
                        Als = false;
                        CheckAxisMapping = false;
                        LoadDump = false;
                        LoadDumpPath = "";
                        LoadDumpBase = "";
                        Offline = false;
                    }
                    NotifyPropertyChanged("Calibrate");
                    NotifyPropertyChanged("isOffline");
                }
            }
        }

        private bool test;
        public bool Test
        {
            get { return test; }
            set
            {
                if (value != test)
                {
                    test = value;
                    // InertialTest already selects four steps, so the explicit index here repeats
                    // it. Switching Test off returns to seven steps and clears pre-test, dump and
                    // offline state.
                    if (test)
                    {
                        InertialTest = true;
                        SelectedStepsIndex = 1;
                    }
                    else
                    {
                        InertialTest = false;
                        PreTest = false;
                        SelectedStepsIndex = 2;
                        LoadDump = false;
                        LoadDumpPath = "";
                        LoadDumpBase = "";
                        Offline = false;
                    }
                    NotifyPropertyChanged("Test");
                    NotifyPropertyChanged("isOffline");
                }
            }
        }

        private string importPath;
        public string ImportPath
        {
            get { return importPath; }
            set
            {
                if (value != importPath)
                {
                    // Null or empty input is ignored and keeps the previous path.
                    if (String.IsNullOrEmpty(value))
                    {
                        return;
                    }

                    // A path with no extension gets .xml appended, so "cal" becomes "cal.xml".
                    // "cal.txt" is kept as typed and later rejected by FormChanged.
                    if (String.IsNullOrEmpty(Path.GetExtension(value)))
                    {
                        importPath = value + ".xml";
                    }
                    else
                    {
                        this.importPath = value;
                    }

                    NotifyPropertyChanged("ImportPath");
                }
            }
        }

        private string outputPath;
        public string OutputPath
        {
            get { return outputPath; }
            set
            {
                if (value != outputPath)
                {
                    // May be relative. createCLI resolves it against the current directory and
                    // creates the folder if it is missing.
                    outputPath = value;
                    NotifyPropertyChanged("OutputPath");
                }
            }
        }

        private bool showButton = false;
        public bool ShowButton
        {
            get { return showButton; }
            set
            {
                if (value != showButton)
                {
                    // Shows the Next button. AddOrClearInstruction turns it on for prompt lines
                    // and off whenever it clears the list.
                    showButton = value;
                    NotifyPropertyChanged("ShowButton");
                }
            }
        }

        private string loadDumpPath;
        public string LoadDumpPath
        {
            get { return loadDumpPath; }
            set
            {
                if (value != loadDumpPath)
                {
                    // Folder chosen with the load-dump buttons. createCLI prefixes the current
                    // directory when the path is not rooted.
                    loadDumpPath = value;
                    NotifyPropertyChanged("LoadDumpPath");
                }
            }
        }

        private string loadDumpBase;
        public string LoadDumpBase
        {
            get { return loadDumpBase; }
            set
            {
                if (value != loadDumpBase)
                {
                    loadDumpBase = value;
                    NotifyPropertyChanged("LoadDumpBase");
                }
            }
        }

        private bool offline;
        public bool Offline
        {
            get { return offline; }
            set
            {
                if (value != offline)
                {
                    // Any change of Offline, on or off, clears FlushFw and CheckAxisMapping.
                    offline = value;
                    FlushFw = false;
                    CheckAxisMapping = false;

                    NotifyPropertyChanged("Offline");
                    NotifyPropertyChanged("isOffline");
                }
            }
        }

        private bool checkAxisMapping;

        public bool CheckAxisMapping 
        {
            get { return checkAxisMapping; }
            set
            {
                if (value != checkAxisMapping)
                {
                    checkAxisMapping = value;
                    NotifyPropertyChanged("CheckAxisMapping");
                }
            }
        }
        
        private bool primaryOnly;

        public bool PrimaryOnly
        {
            get { return primaryOnly; }
            set
            {
                if (value != primaryOnly)
                {
                    // FormChanged rejects PrimaryOnly and SecondaryOnly together. Both are reset
                    // on every step-mode change.
                    primaryOnly = value;
                    NotifyPropertyChanged("PrimaryOnly");
                }
            }
        }

        private bool secondaryOnly;

        public bool SecondaryOnly
        {
            get { return secondaryOnly; }
            set
            {
                if (value != secondaryOnly)
                {
                    secondaryOnly = value;
                    NotifyPropertyChanged("SecondaryOnly");
                }
            }
        }

        private bool noGyroRotation;

        public bool NoGyroRotation
        {
            get { return noGyroRotation; }
            set
            {
                if (value != noGyroRotation)
                {
                    noGyroRotation = value;
                    NotifyPropertyChanged("NoGyroRotation");
                }
            }
        }


        private bool before;
        public bool Before
        {
            get { return before; }
            set
            {
                if (value != before)
                {
                    before = value;
                    NotifyPropertyChanged("Before");
                }
            }
        }

        private string beforePath;
        public string BeforePath
        {
            get { return beforePath; }
            set
            {
                if (value != beforePath)
                {
                    // Same handling as ImportPath: blank input is ignored and a name without an
                    // extension gets .xml.
                    if (String.IsNullOrEmpty(value))
                    {
                        return;
                    }

                    if (String.IsNullOrEmpty(Path.GetExtension(value)))
                    {
                        beforePath = value + ".xml";
                    }
                    else
                    {
                        this.beforePath = value;
                    }

                    NotifyPropertyChanged("BeforePath");
                }
            }
        }

        private bool auto;
        public bool Auto
        {
            get { return auto; }
            set
            {
                if (value != auto)
                {
                    // Chooses automatic ALS calibration, which needs ConfigFile with a .csv or
                    // .txt extension. Manual mode needs NumSteps instead.
                    auto = value;
                    NotifyPropertyChanged("Auto");
                }
            }
        }

        private string configFile;

        public string ConfigFile
        {
            get { return configFile; }
            set
            {
                if (value != configFile)
                {
                    configFile = value;
                    NotifyPropertyChanged("ConfigFile");
                }
            }
        }

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
                // The three names that FormChanged writes itself are excluded, otherwise
                // FormChanged would call itself while publishing its own result. Every other
                // change, including each one raised in the middle of a cascade, re-validates the
                // whole form.
                if (info != "ErrorString" && info != "WarningString" && info != "CanProceed")
                {
                    FormChanged();
                }
            }
        }

        public MainWindow()
        {
            // Done before any other setup, so the DLL search change is in place before the window
            // loads its components.
            SetDefaultDllDirectories(0x00000800);

            Summary = new ObservableCollection<LogItem>();
            Instruction = new ObservableCollection<LogItem>();
            InitializeComponent();
            CanProceed = false;
            // Must follow InitializeComponent, because InertialCal = true sets SelectedStepsIndex,
            // whose setter touches cbCheckAxisMapping. With Test false it selects seven steps,
            // which makes the later SelectedStepsIndex = 2 a no-op.
            InertialCal = true;
            OutputPath = "Result";
            // Placeholder line shown until a run sends real prompts.
            AddOrClearInstruction(new List<string>() { "Please wait..." });
            Remote = false;
            ShowImage = false;
            done = false;
            Auto = false;
            rbManual.IsChecked = true;
            NumSteps = "3";
            SelectedStepsIndex = 2;
            Full_rotation = true;
            Face_up = false;
            A = true;
            G = true;
            M = true;
            // The file version of the running executable is appended to the version label.
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            txtVersion.Text += myFileVersionInfo.FileVersion;

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves every browse button. The sender decides which dialog opens and
            // which property receives the choice, and any button not listed opens the XML import
            // dialog.
            if (sender == btnOutput || sender == btnOutputTest)
            {

                // The dialog result is not checked: OutputPath takes whatever SelectedPath holds
                // when the dialog closes.
                WinForms.FolderBrowserDialog fbd = new WinForms.FolderBrowserDialog();
                fbd.ShowDialog();
                OutputPath = fbd.SelectedPath;
                return;
            }
            else if (sender == btnSaveSdt1)
            {
                // Chooses the export target for the current calibration. BeforePath adds .xml when
                // the chosen name has none.
                Microsoft.Win32.SaveFileDialog openFileDialog = new Microsoft.Win32.SaveFileDialog();
                openFileDialog.Filter = "XML files |*.xml";

                var result = openFileDialog.ShowDialog();
                if (result == true)
                {
                    BeforePath = openFileDialog.FileName;
                }
            }
            else if (sender == btnLoadDump || sender == btnLoadDumpTest)
            {
                WinForms.FolderBrowserDialog fbd = new WinForms.FolderBrowserDialog();
                fbd.ShowDialog();
                LoadDumpPath = fbd.SelectedPath;
                return;
            }
            else if (sender == btnConfig)
            {
                // The ALS configuration can be any file here. FormChanged then accepts only .csv
                // and .txt.
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Filter = "All files |*.*";
                var result = openFileDialog.ShowDialog();
                if (result == true)
                {
                   ConfigFile = openFileDialog.FileName;
                }
            }
            else
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Filter = "XML files |*.xml";
                var result = openFileDialog.ShowDialog();
                if (result == true)
                {
                    ImportPath = openFileDialog.FileName;
                }
            }
        }

        private void FormChanged()
        {
            // Both messages are cleared first, so a form that has just become valid shows no stale
            // text.
            ErrorString = "";
            WarningString = "";
            // Error checks run in order and the first failing one throws. Its message becomes
            // ErrorString and CanProceed turns false, so only one error is shown at a time.
            try
            {
                // Checked before any flow: a remote run without an address fails whatever else is
                // set.
                if (Remote && string.IsNullOrEmpty(connectionString))
                {
                    throw new Exception("Remote mode error: No IP address was provided.");
                }
                if (Calibrate || Test)
                {
                    // Administrator rights are needed only for a local, live run. Remote mode and
                    // offline dump replay skip this check.
                    if (!Remote && !isOffline && !IsAdministrator())
                    {
                        throw new Exception("Calibration error: Process does not have required privileges.");
                    }
                    if (String.IsNullOrEmpty(OutputPath))
                    {
                        throw new Exception("Calibration error: No output folder was selected.");
                    }

                    // GetFullPath throws on a malformed path, and that exception is replaced by a
                    // single uniform message.
                    try
                    {
                        Path.GetFullPath(OutputPath);
                    }
                    catch
                    {
                        throw new Exception("Calibration error: Invalid output folder.");
                    }

                    if (LoadDump && String.IsNullOrEmpty(LoadDumpPath))
                    {
                        throw new Exception("Load RAW data dump error: No file path was provided.");
                    }

                    // Inertial flows are checked for a sensor choice. ALS is checked for its
                    // config file or step count only when Inertial is off.
                    if (Inertial)
                    {
                        if (!(A || G || M))
                        {
                            throw new Exception("No sensors were selected to " + (Calibrate ? "calibrate." : "test."));
                        }
                    }
                    else if (Als)
                    {
                        if (Auto)
                        {
                            if (String.IsNullOrEmpty(ConfigFile))
                            {
                                throw new Exception("Run automatic ALS calibration error: No file path was provided.");
                            }
                            else
                            {

                                // The comparison is case-sensitive, so "cfg.CSV" fails while
                                // "cfg.csv" passes.
                                if (Path.GetExtension(ConfigFile) != ".csv" && Path.GetExtension(ConfigFile) != ".txt")
                                {
                                    throw new Exception("Run automatic ALS calibration error: Valid extension for file is only .csv, or .txt");
                                }
                            }
                        }
                        else
                        {
                            int numOfSteps = 0;
                            // Example: "abc" fails TryParse and reports no steps. "0" parses and
                            // then fails the range check below.
                            if (!int.TryParse(NumSteps, out numOfSteps) || String.IsNullOrEmpty(NumSteps))
                            {
                                throw new Exception("Run manual ALS calibration error: No number of steps was provided.");
                            }
                            if (numOfSteps < 1 || numOfSteps >100)
                            {
                                throw new Exception("Run manual ALS calibration error: Invalid number of steps.");
                            }
                        }
                    }

                    if (PrimaryOnly && SecondaryOnly)
                    {
                        throw new Exception("The option 'PrimaryOnly' and 'SencondaryOnly' can not be selected together.");
                    }
                }
                else if (ReadWrite)
                {
                    // Unlike calibration, read/write always needs administrator rights, even in
                    // remote mode.
                    if (!IsAdministrator())
                    {
                        throw new Exception("Calibration error: Process does not have required privileges.");
                    }
                    // Export is checked before import when both are set, and having neither set is
                    // an error.
                    if (Before)
                    {
                        if (!String.IsNullOrEmpty(BeforePath))
                        {
                           if(Path.GetExtension(BeforePath).ToLower() != ".xml" )
                            {
                                throw new Exception("Only .xml files are valid for exporting calibration.");
                            }
                        }
                        else
                        {
                            throw new Exception("Export current calibration error: No file path was provided.");
                        }
                    }
                    else if (Import)
                    {
                        if (!String.IsNullOrEmpty(ImportPath))
                        {
                            if (Path.GetExtension(ImportPath).ToLower() != ".xml")
                            {
                                throw new Exception("Only .xml files are valid for importing calibration.");
                            }
                        }
                        else
                        {
                            throw new Exception("Import calibration from file error: No file path was provided.");
                        }
                    }
                    else
                    {
                        throw new Exception("No option to import or export was selected.");
                    }
                }
                else
                {
                    throw new Exception("No flow was selected.");
                }
                // Reached only when every error check has passed.
                CanProceed = true;
            }
            catch (Exception exception)
            {
                // Returning here skips the warning phase, so an error and a warning are never
                // shown together.
                CanProceed = false;
                ErrorString = exception.Message;
                return;
            }

            //if CanProceed, run the warning checks
            try
            {
                // A warning also blocks proceeding. Example: M on with A off produces the
                // accelerometer warning and leaves CanProceed false.
                if (Calibrate || InertialTest)
                {
                    if (Inertial)
                    {
                        if (M || G)
                        {
                            if (!A)
                            {
                                throw new Exception("WARNING: You must have an accelerometer sensor on your platform to run this flow.");
                            }
                        }
                    }
                }
                
            }
            catch (Exception exception)
            {
                CanProceed = false;
                WarningString = exception.Message;
            }
        }


        public bool IsAdministrator()
        {
            // Checks whether the current Windows identity is in the built-in Administrators role.
            // FormChanged calls this on each relevant change.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }


        private CLIParam createCLI()
        {
            // Turns the form into parameters for the command-line process. ReadWrite is tested
            // before Calibrate and Test, and only the branch taken fills its fields.
            CLIParam parameters = new CLIParam();
            if (ReadWrite)
            {
                if (Import)
                {
                    // A relative path is prefixed with the current directory and a backslash. A
                    // rooted path is appended as it is.
                    if (!Path.IsPathRooted(ImportPath))
                    {
                        parameters.ImportPath = Directory.GetCurrentDirectory() + "\\";
                    }
                    parameters.ImportPath += ImportPath;
                }
                if (Before)
                {
                    if (!Path.IsPathRooted(BeforePath))
                    {
                        parameters.BeforePath = Directory.GetCurrentDirectory() + "\\";
                    }
                    parameters.BeforePath += BeforePath;
                }
            }
            else if (Calibrate || Test)
            {

                // The output folder is joined with Path.Combine and created on disk right here, so
                // building the parameters already creates it. Example: "Result" becomes <current
                // directory>\Result.
                string newPath = OutputPath;
                if (!Path.IsPathRooted(OutputPath))
                {
                    newPath = Path.Combine(Directory.GetCurrentDirectory(), OutputPath);
                }
                if (!Directory.Exists(newPath))
                {
                    Directory.CreateDirectory(newPath);
                }
                parameters.OutputPath = newPath;
                parameters.Calibrate = Calibrate;
                parameters.Test = Test;
                parameters.InertialCal = InertialCal;
                parameters.InertialTest = InertialTest;
                parameters.MagAccuracyTest = MagTest;

                if (LoadDump)
                {
                    if (!Path.IsPathRooted(LoadDumpPath))
                    {
                        parameters.LoadDumpPath = Directory.GetCurrentDirectory() + "\\";
                    }

                    parameters.LoadDumpPath += LoadDumpPath;
                    parameters.LoadDumpBase = LoadDumpBase;
                    // Offline is passed only together with a dump.
                    if (Offline)
                    {
                        parameters.Offline = Offline;
                    }
                }
                if (Inertial)
                {
                    parameters.Sensors = new List<SensorsType>();
                    // A mag test sends MAG alone and ignores the A and G flags.
                    if (MagTest)
                    {
                        parameters.Sensors.Add(SensorsType.MAG);
                    }
                    else
                    {
                        if (A)
                        {
                            parameters.Sensors.Add(SensorsType.ACC);
                        }

                        if (G)
                        {
                            parameters.Sensors.Add(SensorsType.GYR);
                        }

                        if (M)
                        {
                            parameters.Sensors.Add(SensorsType.MAG);
                        }
                    }



                    // In the inertial path, firmware flush is requested only for a live
                    // calibration, never for a test or an offline replay.
                    if (!Test && !isOffline)
                    {
                        if (FlushFw)
                        {
                            parameters.FlushFW = true;
                        }
                    }

                    // The mag test is fixed at four steps. Otherwise index 0, 1, 2 becomes 1, 4,
                    // 7, and any other index leaves NumSteps untouched.
                    if (MagTest)
                    {
                        parameters.NumSteps = 4;
                    }
                    else
                    {
                        switch (SelectedStepsIndex)
                        {
                            case 0:
                                parameters.NumSteps = 1;
                                break;

                            case 1:
                                parameters.NumSteps = 4;
                                break;

                            case 2:
                                parameters.NumSteps = 7;
                                break;

                            default:
                                break;
                        }
                    }
                }
                else if (Als)
                {
                    parameters.Sensors = new List<SensorsType>();
                    parameters.Sensors.Add(SensorsType.ALS);
                    if (Auto)
                    {                       
                        if (!Path.IsPathRooted(ConfigFile))
                        {
                            parameters.AlsConfigPath = Directory.GetCurrentDirectory() + "\\";
                        }
                        parameters.AlsConfigPath += ConfigFile;
                    }
                    // The ALS path passes FlushFW without the test or offline condition used for
                    // inertial runs.
                    if (FlushFw)
                    {
                        parameters.FlushFW = true;
                    }
                }
                else
                {
                    // With neither Inertial nor ALS set, the run is sent as a pre-test.
                    parameters.Sensors = new List<SensorsType>();
                    parameters.Sensors.Add(SensorsType.PRETEST);
                }
                // These flags are copied for every Calibrate or Test run, whichever sensor branch
                // was taken.
                parameters.CheckAxisMapping = CheckAxisMapping;
                parameters.PrimaryOnly = PrimaryOnly;
                parameters.SecondaryOnly = SecondaryOnly;
                parameters.NoGyroRotation = NoGyroRotation;
            }

            return parameters;
        }

        private void AddOrClearInstruction(List<string> instructions, bool clear = false)
        {
            // Clearing also hides the Next button. It reappears only if a new line asks for input.
            if (clear)
            {
                Instruction.Clear();
                ShowButton = false;
            }

            // A null or empty list performs only the optional clear, which is how restart empties
            // the list.
            if (instructions != null && instructions.Count > 0)
            {
                // Prompts are reworded for the GUI with case-sensitive replacement: "Press Enter
                // to continue" becomes "Press Next button to continue".
                instructions = instructions.Select(x => x.Replace("any key", "Next button").Replace("Enter", "Next button")).ToList();
                foreach (string instr in instructions)
                {
                    Brush brush = Brushes.Black;
                    if(instr.ToLower().Contains("passed"))
                    {
                        brush = Brushes.Green;
                    }

                    Instruction.Add(new LogItem { Log = instr , Color = brush, FontSize = 14, FontWeight = FontWeights.Regular });
                    // Lines containing "press " or "start..." in any case show the Next button,
                    // such as the reworded example above.
                    if (instr.ToLower().Contains("press ") || instr.ToLower().Contains("start..."))
                    {
                        ShowButton = true;
                    }
                }
            }


        }

        private void AddOrClearSummary(List<string> summary, bool clear = false)
        {
            if (clear)
            {
                Summary.Clear();
            }

            if (summary != null && summary.Count > 0)
            {

                foreach (string instr in summary)
                {
                    Brush brush = Brushes.Black;
                    string instrLower = instr.ToLower();

                    // Red is tested after green and wins, so "success, error: x" ends up red.
                    if (instrLower.Contains("passed") || instrLower.Contains("success"))
                    {
                        brush = Brushes.Green;
                    }

                    // "Calibration Failed" is lowered and stripped of spaces to
                    // "calibrationfailed" and shows red. "calibration failed twice" matches none
                    // of these tests and stays black.
                    if (instrLower.Contains("error:") || instrLower.Contains("failure") || instrLower.Replace(" ","") == "calibrationfailed")
                    {
                        brush = Brushes.Red;
                    }
                    Summary.Add(new LogItem{Log = instr , Color = brush, FontSize = 14, FontWeight = FontWeights.Regular});
                }
            }
        }


        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The wheel is handled on the ScrollViewer itself and marked handled. A positive Delta
            // (wheel up) lowers the offset by Delta and scrolls up.
            ScrollViewer scv = (ScrollViewer)sender;
            scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
            e.Handled = true;
        }


        private void StartClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks the environment and files that FormChanged does not cover. A failure has
                // already shown its own message box.
                if (!validateInputs())
                {
                    return;
                }

                CLIParam cli_param = createCLI();

                // A new CommandLineInterface is created for each run, and its three events are
                // wired before start is called.
                cli = new CommandLineInterface(Remote, ConnectionString);
                cli.Abort += cli_Abort;
                cli.Done += cli_Done;
                cli.MoveNext += cli_MoveNext;

                // The manual step count is sent only for a manual ALS calibration.
                if (Calibrate && Als && !Auto)
                {
                    cli.NumOfSteps = NumSteps;
                }
                // If the remote connection fails, the method returns while the settings tab is
                // still active.
                if (remote)
                {
                    using (new Busy())
                    {
                        if (!cli.initiateConnection())
                        {
                            return;
                        }
                    }
                }
                cli.start(cli_param);
                // Tabs switch only after start returns. Done or Abort later moves the window to
                // the save tab.
                tabSettings.IsEnabled = false;
                tabSave.IsEnabled = false;
                tabCalibration.IsEnabled = true;
                MainTab.SelectedItem = tabCalibration;
            }
            catch (Exception exception)
            {
                // Any exception while preparing or starting shows a message box and tears the run
                // down through restart.
                MessageBox.Show("Error occurred. " + exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                restart();
            }
        }

        private bool validateInputs()
        {
            //first ensure the platform tools are on the path
            if (Remote)
            {
                //first search for adb
                string android_home = Environment.GetEnvironmentVariable("ANDROID_HOME");
                // Remote runs need adb from the Android SDK: ANDROID_HOME must be set and
                // platform-tools\adb.exe must exist under it.
                if (string.IsNullOrEmpty(android_home))
                {
                    MessageBox.Show("ANDROID_HOME environment variable does not exist. ANDROID_HOME should point to android SDK installation directory. ", "Input error");
                    return false;
                }
                else
                {
                    string adbLocation = android_home + @"\platform-tools\adb.exe";
                    if (!File.Exists(adbLocation))
                    {
                        MessageBox.Show("Failed to locate adb.exe. Expected location: " + adbLocation, "Input error");
                        return false;
                    }
                }
            }
            // Import is checked only when Calibrate is off. A load failure other than XmlException
            // propagates to StartClicked's handler.
            if (Calibrate)
            {
                if (Als)
                {
                    if (Auto)
                    {
                        if (!File.Exists(ConfigFile))
                        {
                            MessageBox.Show("Cannot find configuration file: " + configFile, "Input error");
                            return false;
                        }
                    }
                }
            }
            else if (Import)
            {
                if (!File.Exists(ImportPath))
                {
                    MessageBox.Show("Import XML source was not found.", "Input error");
                    return false;
                }
                else
                {
                    try
                    {
                        XDocument doc = new XDocument();
                        // The file is loaded only to prove it parses, and the result is discarded.
                        XDocument.Load(ImportPath);
                    }
                    catch (Xml.XmlException)
                    {
                        MessageBox.Show("Invalid XML file: " + ImportPath, "Input error");
                        return false;
                    }
                }
            }
            return true;
        }
        private void cli_MoveNext(object sender, MoveNextEventArgs e)
        {
            // An id of -1 appends lines to the current instructions without clearing them or
            // changing pictures. Any other id starts a new step: a sound, a fresh instruction list
            // and the pictures for that step.
            if (e.instructionId != -1)
            {
                SystemSounds.Hand.Play();

                // The collection is changed on the UI thread through the dispatcher. The image and
                // motion properties below are set on the event's own thread.
                Application.Current.Dispatcher.Invoke((Action)(() => { AddOrClearInstruction(e.instruction, true); }));

                if (MagTest)
                {
                    // Pictures are named by id, so id 2 loads Resources\2FourMagTest.jpg. The id
                    // must be 1 to 4 to index magTestMotion4.
                    ImageUrl = "Resources\\" + e.instructionId + "FourMagTest.jpg";
                    MotionUrl = magTestMotion4[e.instructionId - 1];
                }
                else if (Inertial)
                {
                    switch (SelectedStepsIndex)
                    {
                        case 0:
                            ImageUrl = "Resources\\1.jpg";
                            MotionUrl = "";
                            break;

                        case 1:
                            // Four steps name the picture by id, so id 3 loads Resources\3Four.jpg
                            // and motion4[2].
                            ImageUrl = "Resources\\" + e.instructionId + "Four.jpg";
                            MotionUrl = motion4[e.instructionId - 1];
                            break;

                        case 2:
                            // Seven steps alternate pictures. Odd ids 1, 3, 5 and 7 load image7[0]
                            // to image7[3], while even ids keep the previous picture and change
                            // only the motion hint. Example: id 5 gives image7[2] and motion7[4].
                            MotionUrl = motion7[e.instructionId - 1];

                            if (e.instructionId % 2 == 0)
                            {
                                //do nothing, Image stays the same as previously set.
                            }
                            else
                            {
                                ImageUrl = image7[(e.instructionId - 1) / 2];
                            }
                            break;

                        default:
                            break;
                    }
                }
                else if (PreTest)
                {
                    if (e.instructionId == 4)
                    {
                        MotionUrl = "Resources\\REC.png";
                    }
                    else
                    {
                        MotionUrl = "Resources\\360.png";

                    }
                    ImageUrl = pretest[e.instructionId - 1];
                }
                // The picture area is shown for any stepped instruction, even when no branch above
                // picked a picture.
                ShowImage = true;
            }
            else
            {
                Application.Current.Dispatcher.Invoke((Action)(() => { AddOrClearInstruction(e.instruction); }));
            }
        }

        /// <summary>
        /// Records whether this run has already reported an end. The first Done or Abort replaces
        /// the summary and later ones append to it; restart resets the flag.
        /// </summary>
        bool done = false;
        private void cli_Done(object sender, DoneEventArgs e)
        {

            // Tab changes go through this window's dispatcher. Status and StatusColor below are
            // set directly.
            this.Dispatcher.Invoke((Action)(() => {
                tabSettings.IsEnabled = false;
                tabSave.IsEnabled = true;
                tabCalibration.IsEnabled = false;
                MainTab.SelectedItem = tabSave;
            }));
            
            if (done)
            {
                Application.Current.Dispatcher.Invoke((Action)(() => { AddOrClearSummary(e.summary); }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke((Action)(() => { AddOrClearSummary(e.summary, true); }));
            }
            // Status follows the success flag of the event, and the summary text only colours its
            // lines.
            if (e.success)
            {
                Status = "Success";
                StatusColor = Brushes.Green;
            }
            else
            {
                Status = "Failure";
                StatusColor = Brushes.Red;
            }

            done = true;
        }

        private void cli_Abort(object sender, AbortEventArgs e)
        {
            this.Dispatcher.Invoke((Action)(() => {
                tabSettings.IsEnabled = false;
                tabSave.IsEnabled = true;
                tabCalibration.IsEnabled = false;
                MainTab.SelectedItem = tabSave;
            }));
            
            if (done)
            {
                Application.Current.Dispatcher.Invoke((Action)(() => { AddOrClearSummary(e.error); }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke((Action)(() => { AddOrClearSummary(e.error, true); }));
            }
            // An abort always reports failure, whatever the error lines say.
            Status = "Calibration Failure.";
            StatusColor = Brushes.Red;

            done = true;
        }
        CommandLineInterface cli;

        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (cli != null)
            {
                // The user is asked only when a run exists, has not finished and its tab is
                // showing. Answering No cancels the close and keeps the process running; otherwise
                // the process is closed.
                if (!done && MainTab.SelectedItem == tabCalibration)
                {
                    if (MessageBox.Show("Closing the application in the middle of the calibration process is highly not recommended. Are you sure you want to exit?", "Warning", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                cli.closeProcess();
            }
        }

        private void btnRestart_Click_1(object sender, RoutedEventArgs e)
        {
            restart();
        }
               
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the link's address through the shell and marks the navigation as handled.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void btnKeyPress_Click(object sender, RoutedEventArgs e)
        {
            // Needs a run to exist, since cli is created in StartClicked. The placeholder stands
            // in for the prompt until the next MoveNext arrives.
            AddOrClearInstruction(new List<string>() { "Please wait..." }, true);
            cli.keyClicked();
        }

       

        private void restart()
        {
            {
                // Returns the window to the settings state. It closes the process, resets the tabs
                // and pictures, clears done so the next end event replaces the summary, and
                // empties the instruction list, leaving the summary itself until then.
                if (cli != null)
                {
                    cli.closeProcess();
                }
                tabSettings.IsEnabled = true;
                tabSave.IsEnabled = false;
                tabCalibration.IsEnabled = false;
                ShowImage = false;
                MainTab.SelectedItem = tabSettings;
                done = false;
                Status = "";
                AddOrClearInstruction(null, true);

                ImageUrl = "";
                MotionUrl = "";
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            restart();
        }

        private void btnLight_Click(object sender, RoutedEventArgs e)
        {
            int result = 0;
            // The text must parse as an integer, but the text itself is forwarded, not the parsed
            // number. For example, " 42" with surrounding spaces parses and is sent with its
            // spaces.
            if (!int.TryParse(Light, out result))
            {
                MessageBox.Show("Cannot convert " + Light + " to a valid number", "Invalid Input");
                return;
            }
            cli.keyClicked(Light);
            Light = "";
            ShowImage = false;
            AddOrClearInstruction(new List<string>() { "Please wait..." }, true);
        }

        private void cbLoadDump_Checked(object sender, RoutedEventArgs e)
        {
            // Checking load dump forces automatic mode and disables the manual radio button.
            rbManual.IsChecked = false;
            rbManual.IsEnabled = false;
            rbAuto.IsChecked = true;
        }
    }
}
