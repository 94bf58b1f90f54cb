/*
 * Builds and drives a WPF configuration window for connected devices, with the whole interface
 * generated from JSON view templates and localization files. At startup the constructor blocks a
 * second copy of the program and prepares the log folder and log viewer. It then selects the saved
 * language, and that selection rebuilds everything through SetLocalization. A new connection or an
 * opened save file is registered in DeviceContainer, and its device-type template is parsed
 * recursively into a TreeView branch plus one hidden StackPanel per parameter block, each
 * control's model being added to the Device as an IParam. Tree selection shows the panel whose
 * "block:serial" tag matches and updates the shared _deviceType, _deviceSerial and
 * _deviceConnection fields, which every command handler reads. Device reads and writes run on
 * background tasks that disable the tree node through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using System.IO;
using System.Xml;
using VALDAFEN.Primitives.model;
using VALDAFEN.Controls;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using VALDAFEN.Primitives.view;
using MahApps.Metro.Controls;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DataClasses;
using System.Threading;

namespace VALDAFEN
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Root "connected devices" node; every device branch is added under it. Selected is a
        /// bubbling routed event, so the one handler attached in the constructor also receives
        /// selections of all descendant items. SetLocalization clears its Items but keeps the
        /// object, so the handler survives language switches.
        /// </summary>
        static TreeViewItem _treeViewItem;
        enum ViewMode { Factory, User };
        /// <summary>
        /// Decides in Prime whether a #TextBox honours its factoryOnly attribute; in Factory mode
        /// every text box is created enabled.
        /// </summary>
        readonly ViewMode _mode = ViewMode.Factory;

        /// <summary>
        /// Stays false until SetUserSettings has made the initial language selection, so that
        /// selection does not write UserSettings.json back to disk.
        /// </summary>
        bool _localParam;
        /// <summary>
        /// Device created from an opened save file rather than from a live connection.
        /// </summary>
        Device _device;

        /// <summary>
        /// Device type of the current device; SetLocalization uses it to choose the device
        /// localization file, and the file dialogs use it as the extension filter.
        /// </summary>
        string _deviceType;
        /// <summary>
        /// Serial of the device whose node or block is selected; the command handlers use it as the
        /// DeviceContainer lookup key.
        /// </summary>
        string _deviceSerial;

        /// <summary>
        /// Connection text of the selected device, taken from the third token of its tree header.
        /// It is "[File]" for devices loaded from a save and null when no device is left, and
        /// CommandBinding_OnCanExecute enables commands from this value.
        /// </summary>
        string _deviceConnection;
        /// <summary>
        /// Path of the per-device localization file last read by SetLocalization.
        /// </summary>
        string _localizationDeviceFile;

        /// <summary>
        /// The order matters here: the single-instance check runs before anything is created, and
        /// the log folder exists before logging starts. The language list is filled before
        /// SetUserSettings selects from it, and that selection is what builds the actual interface.
        /// </summary>
        public MainWindow()
        {     
            // Если был запущен показываем сообщение и закрываем эту попытку. Логи доступны по другому запуску.
            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location)).Length > 1)
            {
                // A second running process with the same executable name means the program is
                // already open; the user is told so and this process kills itself before any
                // window is created.
                MessageBox.Show(AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["LogFileRunManyError"],
                                AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["ProgramRunError"]);

                Process.GetCurrentProcess().Kill();
            }

            // CreateDirectory does nothing when the folder already exists, so repeated starts are
            // harmless.
            Directory.CreateDirectory(AppConstanst.LogFilePath);

            InitializeComponent();

            // Grants the current Windows account Modify rights on the log folder through its ACL,
            // so log files there can be written and replaced under that account.
            DirectoryInfo directoryInfo = new DirectoryInfo(AppConstanst.LogFolder);
            var directorySecurity = directoryInfo.GetAccessControl();
            directorySecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().Name,
                                    System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.AccessControlType.Allow));
            directoryInfo.SetAccessControl(directorySecurity);

            _mode = ViewMode.Factory;

            // The root is created once and expanded; its header and tag are filled later by
            // SetLocalization from the "$Translation$" section.
            _treeViewItem = new TreeViewItem { IsExpanded = true };
            _treeViewItem.Selected += TreeViewItemOnSelected;

            // Default type used before any device connects, so the first SetLocalization call
            // loads the localization file for this type.
            _deviceType = "AGSM";

            // Fills the Languages combo box with the folder names under localization/;
            // SetUserSettings must run after this, because it selects one of those entries.
            LocalizationConfig();
            Logger.Log(" ", null);
            // Any growth of the session log file is appended to the log editor through
            // Watcher_Changed.
            CreateWatcher(AppConstanst.SessionLogFile);

            try
            {
                // Loads the log highlighting definition; any failure here is caught and ignored,
                // and the editor keeps its default highlighting.
                var avalonStream = new FileStream("settings/LogHighlighting.xshd", FileMode.OpenOrCreate);

                textEditor.SyntaxHighlighting = HighlightingLoader.Load(new XmlTextReader(avalonStream), HighlightingManager.Instance);
                avalonStream.Close();
            }
            catch (Exception e)
            {

            }

            // Calling with true and then false leaves the splitter and editor collapsed, with both
            // of their grid rows at zero height, until the Log menu item is checked.
            SetLogVisible(true);
            SetLogVisible(false);
            // Setting the language raises Languages_OnSelectionChanged, which calls
            // SetLocalization; this call is what builds the tree, panels and menu texts.
            SetUserSettings();
        }

        /// <summary>
        /// Reads the "Language" property from UserSettings.json and assigns it to the combo box.
        /// The assignment raises SelectionChanged synchronously, so _localParam is set only after
        /// that handler has finished and the initial choice is not written back. A missing settings
        /// file makes this throw out of the constructor.
        /// </summary>
        void SetUserSettings()
        {
            using (StreamReader r = new StreamReader("settings/UserSettings.json"))
            {
                var userSettings = (JsonConvert.DeserializeObject<JContainer>(r.ReadToEnd()))["Language"];
                Languages.SelectedItem = userSettings.ToString();
            }
            _localParam = true;
        }

        /// <summary>
        /// Raised by the ConnectionSettings control created in SetLocalization. The device is
        /// checked for a serial number, registered, given a log file path and a tree branch. Each
        /// failure step undoes what came before it and disconnects the device.
        /// </summary>
        void ConnOnNewConnectionEvent(Device device)
        {
            _deviceType = device.GetDeviceType();
            _deviceConnection = device.GetConnectionString();

            Logger.Log(AppConstanst.LocalizationInterfaceAdapter["$Logfile"]["$FirstRequest"] + " "
            + _deviceType + "; "
            + AppConstanst.LocalizationInterfaceAdapter["$Logfile"]["$ConnectionType"] + " "
            + _deviceConnection + "; "
            + AppConstanst.LocalizationInterfaceAdapter["$Logfile"]["$RequestedObject"] + " 1.", null);

            // An empty serial means the device gave no usable identity; it is disconnected before
            // anything is registered.
            string serialNo = device.SerialNo();

            if (string.IsNullOrEmpty(serialNo))
            {
                device.Disconnect();
                return;
            }

            string errMsg;

            // When DeviceContainer refuses the device, the user is warned and the connection is
            // closed, so no tree branch is built for it.
            if (!DeviceContainer.AddDevice(device, out errMsg))
            {
                MessageBox.Show(AppConstanst.LocalizationInterfaceAdapter["$MessageBox$"]["$DeviceContainerSerialNoErr"],
                AppConstanst.LocalizationInterfaceAdapter["$MessageBox$"]["$Attantion"]);

                device.Disconnect();
                return;
            }

            // The log path is registered once per serial, so reconnecting the same serial keeps
            // the first path. For example, type AGSM with serial 123 maps to
            // "<LogFilePath>\AGSM_123.txt".
            if (!AppConstanst.LogFilePathDictionary.ContainsKey(serialNo))
            {
                AppConstanst.LogFilePathDictionary.Add(serialNo, string.Format(@"{0}\{1}_{2}.txt", AppConstanst.LogFilePath, _deviceType, serialNo));
            }

            // For type AGSM the template is "ViewTemplates/AGSM.json"; GetInterface clears the
            // device's parameter list and sets before parsing it.
            TreeViewItem parent = GetInterface("ViewTemplates/" + _deviceType + ".json", device);

            // Null means the template could not be read or parsed; the device is removed from the
            // container and disconnected, which undoes the AddDevice above.
            if (parent == null)
            {
                MessageBox.Show(AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$CouldNotReadFile"],
                AppConstanst.LocalizationInterfaceAdapter["$MessageBox$"]["$Attantion"]);

                DeviceContainer.RemoveDevice(serialNo);
                device.Disconnect();
                return;
            }

            // TreeViewItemOnSelected splits this header on spaces: token 0 is the type, token 1 is
            // "№:" plus the serial, token 2 is the bracketed connection. For example, "AGSM №:123
            // [conn]" gives "AGSM", "123" and "[conn]", so the header must keep this layout.
            parent.Header = _deviceType + " №:" + serialNo + " [" + device.GetConnectionString() + "]";
            _treeViewItem.Items.Add(parent);

            // All other device branches are collapsed first. Selecting the new one raises
            // Selected, which updates the current-device fields and shows the device actions
            // panel.
            foreach (TreeViewItem treeViewItem in _treeViewItem.Items) treeViewItem.IsExpanded = false;
            parent.IsSelected = true;
            parent.IsExpanded = true;
        }

        /// <summary>
        /// Every registered device is disconnected before the session-stop entry is logged.
        /// Environment.Exit then ends the process, including running background tasks and the log
        /// watcher.
        /// </summary>
        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                foreach (var device in DeviceContainer.DeviceList())
                {
                    device.Disconnect();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$OnClosingWindowError"], null);
                Console.WriteLine(ex);
            }

            Logger.Log(AppConstanst.LocalizationInterfaceAdapter["$Logfile"]["$SessionStop"], null);
            Environment.Exit(0);
        }

        /// <summary>
        /// Returns the union of both key sets, where a key present in both takes dictA's value. For
        /// example, A {x:"1"} and B {x:"2", y:"3"} give {x:"1", y:"3"}. The merge is shallow, so
        /// with nested dictionaries the whole inner dictionary from A wins.
        /// </summary>
        static IDictionary<TKey, TValue> Merge<TKey, TValue>(IDictionary<TKey, TValue> dictA,
            IDictionary<TKey, TValue> dictB) where TValue : class
        {
            return dictA.Keys.Union(dictB.Keys).ToDictionary(k => k, k => dictA.ContainsKey(k) ? dictA[k] : dictB[k]);
        }

        private void SoftCheckButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Every StackPanel in the shared panel is shown only if its tag equals the selected item's
        /// tag, and all others are collapsed. A failure on one panel is printed and does not stop
        /// the loop.
        /// </summary>
        void TreeViewItemOnSelected(object sender, RoutedEventArgs routedEventArgs)
        {
            foreach (var item in panel.Children)
            {
                if (item is StackPanel)
                {
                    try
                    {
                        if (((StackPanel)item).Tag.ToString() == ((TreeViewItem)routedEventArgs.OriginalSource).Tag.ToString())
                        {
                            ((StackPanel)item).Visibility = Visibility.Visible;

                            // Block tags have the form "block name:serial", so index 1 is the
                            // serial, and the current-device fields follow the selected block.
                            // When the root is selected, its tag matches ConnectionStackPanel's
                            // tag, which has no colon; that panel is shown, and the index here
                            // throws and is caught after the visibility has already been set.
                            string s = ((StackPanel)item).Tag.ToString().Split(':')[1];
                            _deviceSerial = s;
                            _deviceConnection = DeviceContainer.GetDeviseFromSerial(s).GetConnectionString();
                            _deviceType = DeviceContainer.GetDeviseFromSerial(s).GetDeviceType();
                        }
                        else
                        {
                            ((StackPanel)item).Visibility = Visibility.Collapsed;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
            }

            // The item's parent is the root only for a device node, because blocks and sub-nodes
            // sit deeper in the tree. Only device nodes show the device actions panel and reset
            // the current-device fields from the header.
            if (ReferenceEquals(sender, ((TreeViewItem)routedEventArgs.OriginalSource).Parent))
            {
                DeviceStackPanel.Visibility = Visibility.Visible;
                // For example, "AGSM №:123 [File]" gives type "AGSM", serial "123" once the "№"
                // and ":" characters are trimmed from the front, and connection "[File]".
                string[] s = ((TreeViewItem)routedEventArgs.OriginalSource).Header.ToString().Split(' ');
                _deviceType = s[0];
                _deviceSerial = s[1].TrimStart('№', ':');
                _deviceConnection = s[2];
            }
            else
            {
                DeviceStackPanel.Visibility = Visibility.Collapsed;
            }

        }

        #region GetJson

        /// <summary>
        /// Both the parameter list and the parameter sets of the device are reset, and then the
        /// file is parsed. Any read failure is logged and turns into a null result, which callers
        /// treat as "could not read file".
        /// </summary>
        TreeViewItem GetInterface(string configFile, Device device)
        {
            try
            {
                device.SetParamList(new List<IParam>());
                device.ParamSetClear();

                using (StreamReader sr = new StreamReader(configFile))
                {
                    return ParseFile(sr, device);
                }
            }
            catch (Exception e)
            {
                Logger.Log(AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$CouldNotReadFile"], null);
                Console.WriteLine(@"The file could not be read:");
                Console.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// The template root must be a JSON object whose first property holds the device tree, as
        /// in {"AGSM": {...}}. The property name itself is ignored, and a root without properties
        /// makes the cast fail, which is caught and returns null.
        /// </summary>
        TreeViewItem ParseFile(StreamReader stream, Device device)
        {
            try
            {
                var jArray = JsonConvert.DeserializeObject<JContainer>(stream.ReadToEnd());

                var item = jArray.First as JProperty;

                return ActionWithChild(item.Value as JObject, device);
            }
            catch (Exception e)
            {
                Logger.Log(AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$ParseFileError"], null);
                Console.WriteLine(@"The file could not be read:");
                Console.WriteLine(e);
                return null;
            }
        }

        /// <summary>
        /// Recursive walk over one template object that returns a tree node. An array under
        /// "$MODULES$" lists other templates whose nodes are merged in here, and any other array is
        /// a parameter block made of primitives. A nested object becomes a sub-node built by
        /// recursion. On an exception, the node built so far is still returned.
        /// </summary>
        TreeViewItem ActionWithChild(JObject jObject, Device device)
        {
            TreeViewItem currentTreeViewItem = new TreeViewItem();
            try
            {
                currentTreeViewItem.Header = device.GetDeviceType();
                currentTreeViewItem.Tag = device.GetDeviceType();

                foreach (var item in jObject)
                {
                    if (item.Value is JArray)
                    {
                        if (item.Key == "$MODULES$")
                        {
                            foreach (var modul in item.Value)
                            {
                                // Each array entry names a module template; for example, "GSM"
                                // becomes "ViewTemplates/GSM.json".
                                string path = string.Format("ViewTemplates/{0}.json", modul);
                                TreeViewItem mudulInterface = GetInterface(path, device);

                                // A WPF item can sit in only one Items collection, so each node is
                                // removed from the module's temporary root before it is added
                                // here.
                                while (mudulInterface.Items.Count > 0)
                                {
                                    object ob = mudulInterface.Items.GetItemAt(0);

                                    mudulInterface.Items.Remove(ob);
                                    currentTreeViewItem.Items.Add(ob);
                                }
                            }
                        }
                        else
                        {
                            Console.WriteLine(item.Key);
                            // The tag links this panel to its tree leaf, as in "Settings:123" for
                            // block "Settings" and serial 123. Selection and the block commands
                            // split it on ':', so a translated block name must not contain a
                            // colon.
                            StackPanel stackPanel = new StackPanel
                            {
                                Tag = AppConstanst.LocalizationInterfaceAdapter["$Translation$"][item.Key] + ":" + device.SerialNo(),
                                Visibility = Visibility.Collapsed
                            };

                            TreeViewItem itm = new TreeViewItem
                            {
                                Header = AppConstanst.LocalizationInterfaceAdapter["$Translation$"][item.Key],
                                Tag = AppConstanst.LocalizationInterfaceAdapter["$Translation$"][item.Key] + ":" + device.SerialNo()
                            };

                            currentTreeViewItem.Items.Add(itm);

                            var paramsSetsList = new List<string>();

                            // One primitive can yield several models: a group box returns its
                            // children plus itself. Primitives without a model return null and are
                            // dropped here.
                            foreach (var primitive in (JArray)item.Value)
                            {
                                List<IParam> iParams = SetPrimitive(stackPanel, primitive as JObject);
                                List<IParam> tIParams = new List<IParam>();

                                foreach (IParam param in iParams)
                                {
                                    if (param != null) tIParams.Add(param);
                                }

                                if (tIParams.Count > 0)
                                {
                                    foreach (IParam param in tIParams)
                                    {
                                        // Object IDs are collected as strings to form the block's
                                        // parameter set. For example, models 10, 11 and 12 give
                                        // "10, 11, 12" once joined below.
                                        paramsSetsList.Add(param.GetObjectId().ToString());
                                        device.AddParam(param);
                                    }
                                }
                            }

                            paramsSetsList.RemoveAll(string.IsNullOrWhiteSpace);

                            string consList = String.Join(", ", paramsSetsList);
                            // The set is stored under the translated block name, which is the
                            // first tag token that ReadBlock and WriteBlock pass back to the
                            // device.
                            device.AddParamSet(AppConstanst.LocalizationInterfaceAdapter["$Translation$"][item.Key], paramsSetsList);

                            // $LogFile$ and $DeviceState$ get a Read button only, $Other$ gets an
                            // empty button panel, and $UssdQuery$ gets no button panel at all.
                            // Every other block gets both Read and Write.
                            switch (item.Key)
                            {
                                case "$LogFile$":
                                    stackPanel.Children.Add(ReadWriteBtnsPanelCreated(consList, "$LogFile$"));
                                    break;
                                case "$DeviceState$":
                                    stackPanel.Children.Add(ReadWriteBtnsPanelCreated(consList, "$DeviceState$"));
                                    break;
                                case "$Other$":
                                    stackPanel.Children.Add(ReadWriteBtnsPanelCreated(consList, "$Other$"));
                                    break;

                                case "$UssdQuery$":
                                    break;
                                default:
                                    stackPanel.Children.Add(ReadWriteBtnsPanelCreated(consList));
                                    break;
                            }

                            // The block panel stays collapsed until its tree leaf is selected.
                            panel.Children.Add(stackPanel);
                        }

                    }
                    else
                    {
                        // A nested object becomes a sub-node through recursion; its header and tag
                        // are the device type, not the property name.
                        currentTreeViewItem.Items.Add(ActionWithChild(item.Value as JObject, device));
                    }
                }
                return currentTreeViewItem;
            }
            catch (Exception e)
            {
                Logger.Log(AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$ObjectCreateError"] + " " + device.GetDeviceType(), null);
                Console.WriteLine(e);
                return currentTreeViewItem;
            }
        }

        /// <summary>
        /// Builds the button row under a block. Without a block key it holds Read and Write; with
        /// any key other than $Other$ it holds Read only; $Other$ yields an empty row. The hidden
        /// label keeps the comma-joined object IDs of the block.
        /// </summary>
        StackPanel ReadWriteBtnsPanelCreated(string objectList, string blockKey = null)
        {
            StackPanel stackPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Bottom
            };

            if (blockKey == "$Other$")
            {
                return stackPanel;
            }

            stackPanel.Children.Add(new Button
            {
                Height = 50,
                Width = 120,
                Content = AppConstanst.LocalizationInterfaceAdapter["$Translation$"]["$Read$"],
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness { Left = 10, Right = 10, Top = 10, Bottom = 10 },
                Command = Commands.ReadBlock
            });



            if (blockKey == null)
            {
                stackPanel.Children.Add(new Button()
                {
                    Height = 50,
                    Width = 120,
                    Content = AppConstanst.LocalizationInterfaceAdapter["$Translation$"]["$Write$"],
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness { Left = 10, Right = 10, Top = 10, Bottom = 10 },
                    Command = Commands.WriteBlock

                });
            }

            stackPanel.Children.Add(new Label
            {
                Visibility = Visibility.Hidden,
                Content = objectList
            });
            return stackPanel;
        }

        /// <summary>
        /// First tries to read the primitive as a flat string map, which works when no value is an
        /// array, because Newtonsoft turns numbers and booleans into strings. If that throws, the
        /// properties are walked one by one; a "child" array of a #GroupBox builds a group, and
        /// other arrays are skipped.
        /// </summary>
        List<IParam> SetPrimitive(StackPanel stackPanel, JObject primitive)
        {
            var primitiveAttributes = new Dictionary<string, string>();
            var resultList = new List<IParam>();

            try
            {
                primitiveAttributes = JsonConvert.DeserializeObject<Dictionary<string, string>>(primitive.ToString());
            }
            catch
            {
                foreach (var item in primitive)
                {
                    if (item.Value is JArray)
                    {
                        // Only the "child" array of a "#GroupBox" is used; any other array
                        // property is skipped, and plain values keep being copied.
                        if (primitive["type"].ToString() != "#GroupBox" || item.Key != "child") continue;

                        StackPanel groupBoxStackPanel = new StackPanel();
                        uGroupBoxModel uGroupModel = new uGroupBoxModel
                        {
                            Description = AppConstanst.LocalizationInterfaceAdapter["$Translation$"][primitive["header"].ToString()],
                            ObjectId = int.Parse(primitive["object"].ToString())
                        };

                        // Each child must itself be a flat string map; a child holding an array
                        // makes this deserialization throw out of SetPrimitive to
                        // ActionWithChild's handler.
                        foreach (
                            var attributes in
                                JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(
                                    ((JArray)item.Value).ToString()))
                        {
                            resultList.Add(Prime(attributes, groupBoxStackPanel));
                        }

                        // The group box wraps the inner panel of children. The early return means
                        // properties after "child" are not copied, and the group model is listed
                        // last after its children.
                        stackPanel.Children.Add(new UGroupBox(uGroupModel, groupBoxStackPanel));
                        resultList.Add(uGroupModel);
                        return resultList;
                    }
                    primitiveAttributes.Add(item.Key, item.Value.ToString());
                }
            }

            // Prime can return null, which ActionWithChild filters out.
            return new List<IParam> { Prime(primitiveAttributes, stackPanel) };
        }

        /// <summary>
        /// Dispatches on the "type" attribute. Each case builds a model, adds its control to the
        /// given panel and returns the model as an IParam for the device. #ActionButton, #Query, a
        /// #TextBlock that fails and any unknown type return null, so they join no parameter set. A
        /// missing required attribute throws KeyNotFoundException to the caller.
        /// </summary>
        private IParam Prime(Dictionary<string, string> primitiveAttributes, StackPanel stackPanel)
        {
            Dictionary<string, string> answerVariants = new Dictionary<string, string>();

            string primitiveType = primitiveAttributes["type"];
            switch (primitiveType)
            {
                #region case: TextBox

                case @"#TextBox":

                    bool fEnable = true;

                    // In User mode a factoryOnly value of "true" (any case) disables the text box.
                    if (_mode == ViewMode.User)
                    {
                        fEnable = !Convert.ToBoolean(primitiveAttributes["factoryOnly"]);
                    }

                    UTextBoxModel textBoxModel = new UTextBoxModel
                    {
                        Description = AppConstanst.LocalizationInterfaceAdapter["$Translation$"][primitiveAttributes["description"]],
                        IsEnable = fEnable,
                        Value = primitiveAttributes["value"],
                        ObjectId = Convert.ToInt32(primitiveAttributes["object"]),
                        FilterType = primitiveAttributes["filterType"],
                        MaxLength = Convert.ToInt32(primitiveAttributes["maxLength"]),
                    };

                    stackPanel.Children.Add(new UTextBox(textBoxModel));

                    return textBoxModel;

                #endregion

                #region case: Label
                // "textSet" names a localization section used as the value-to-text map of the
                // label; if the attribute or section is missing, the map stays empty and the error
                // is printed.
                case @"#Label":

                    var objectId = primitiveAttributes["object"];

                    try
                    {
                        var listInitialization = primitiveAttributes["textSet"];
                        answerVariants = AppConstanst.LocalizationInterfaceAdapter[listInitialization];
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(@"#Label " + objectId + " " + e.Message);
                    }

                    ULabelModel uLabelModel = new ULabelModel
                    {
                        Description = AppConstanst.LocalizationInterfaceAdapter["$Translation$"][primitiveAttributes["description"]],
                        ObjectId = Convert.ToInt32(primitiveAttributes["object"]),
                        Value = primitiveAttributes["value"],
                        AnswerDictionary = answerVariants
                    };

                    stackPanel.Children.Add(new ULabel(uLabelModel));

                    return uLabelModel;

                #endregion

                #region case: ToggleSwitch

                // The section named by "textSet" must contain the keys "01" and "00". With an
                // empty map these lookups throw, and ActionWithChild's catch ends the block.
                case @"#ToggleSwitch":

                    try
                    {
                        var listInitialization = primitiveAttributes["textSet"];
                        answerVariants = AppConstanst.LocalizationInterfaceAdapter[listInitialization];
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }

                    UToggleSwitchModel uToggleSwitcheModel = new UToggleSwitchModel
                    {
                        Description = AppConstanst.LocalizationInterfaceAdapter["$Translation$"][primitiveAttributes["description"]],
                        ObjectId = Convert.ToInt32(primitiveAttributes["object"]),
                        OnLabel = answerVariants["01"],
                        OffLabel = answerVariants["00"]
                    };

                    stackPanel.Children.Add(new UToggleSwitch(uToggleSwitcheModel));

                    return uToggleSwitcheModel;

                #endregion

                #region case: ComboBox

                // Here the attribute is "items", naming the localization section that becomes the
                // combo box's choices.
                case @"#ComboBox":
                    try
                    {
                        var listInitialization = primitiveAttributes["items"];
                        answerVariants = AppConstanst.LocalizationInterfaceAdapter[listInitialization];
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }

                    UComboBoxModel uComboBoxModel = new UComboBoxModel
                    {
                        Description = AppConstanst.LocalizationInterfaceAdapter["$Translation$"][primitiveAttributes["description"]],
                        ObjectId = Convert.ToInt32(primitiveAttributes["object"]),
                        VariantList = answerVariants
                    };

                    stackPanel.Children.Add(new UComboBox(uComboBoxModel));

                    return uComboBoxModel;

                #endregion

                #region case: DateTime

                case @"#DateTime":
                    // An empty value is replaced by the current local time; "yyy" prints the year
                    // with at least three digits, which for four-digit years is the full year.
                    var value = primitiveAttributes["value"] != "" ? primitiveAttributes["value"] : DateTime.Now.ToString("MM-dd-yyy HH:mm:ss");
                    var description = AppConstanst.LocalizationInterfaceAdapter["$Translation$"][primitiveAttributes["description"]];

                    UDateTimeModel uDateTimeModel = new UDateTimeModel
                    {
                        Description = description,
                        ObjectId = Convert.ToInt32(primitiveAttributes["object"]),
                        Value = value
                    };

                    stackPanel.Children.Add(new UDateTime(uDateTimeModel));

                    return uDateTimeModel;

                #endregion

                #region case: ActionButton

                // The button gets no model in any parameter set. Its clicks reach
                // ActionButtonCommand_OnExecuted, which expects the button tag to read
                // "objectId:actionType".
                case "#ActionButton":

                    UActionButtonModel uActionButtonModel = new UActionButtonModel
                    {
                        Description = AppConstanst.LocalizationInterfaceAdapter["$Translation$"][primitiveAttributes["description"]],
                        ObjectId = Convert.ToInt32(primitiveAttributes["object"]),
                        ButtonContext = AppConstanst.LocalizationInterfaceAdapter["$Translation$"][primitiveAttributes["ButtonText"]],
                        ActionType = primitiveAttributes["ActionType"]
                    };

                    stackPanel.Children.Add(new UActionButton(uActionButtonModel));

                    break;

                #endregion

                #region case: Textblock

                case @"#TextBlock":

                    try
                    {
                        UTextBlokModel uTextBlokModel = new UTextBlokModel
                        {
                            ObjectId = Convert.ToInt32(primitiveAttributes["object"])
                        };

                        // The second argument is true only for a text block whose description is
                        // "$LogFile$".
                        UTextBlock _uTextBlock = new UTextBlock(uTextBlokModel, (primitiveAttributes["description"] == "$LogFile$"));

                        // Keeps the editor 150 px shorter than the shared panel whenever the panel
                        // is resized.
                        panel.SizeChanged += delegate {
                            _uTextBlock.textEditor.Height = (panel.ActualHeight - 150);
                        };

                        stackPanel.Children.Add(_uTextBlock);

                        return uTextBlokModel;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        Logger.Log(@"Папка журнала событий пуста. Создание файла событий.", null);
                    }

                    break;

                #endregion

                // Like #ActionButton this returns no model, and the request is sent from
                // QueryButtonCommand_OnExecuted.
                case @"#Query":
                    uQueryModel uquerymodel = new uQueryModel()
                    {
                        Description = AppConstanst.LocalizationInterfaceAdapter["$Translation$"][primitiveAttributes["description"]],
                        ObjectId = Convert.ToInt32(primitiveAttributes["object"]),
                        ButtonContext = AppConstanst.LocalizationInterfaceAdapter["$Translation$"][primitiveAttributes["ButtonText"]],
                        MaxLength = Convert.ToInt32(primitiveAttributes["maxLength"])

                    };

                    stackPanel.Children.Add(new uQuery(uquerymodel));

                    break;
            }
            return null;
        }


        #endregion

        #region Log

        /// <summary>
        /// Watches the log file's folder, filtered to that one file name, for size and last-write
        /// changes. LogWatcher raises TextChanged with the new contents.
        /// </summary>
        void CreateWatcher(string fileName)
        {
            LogWatcher _logWatcher = new LogWatcher(fileName)
            {
                Path = Path.GetDirectoryName(fileName),
                NotifyFilter = NotifyFilters.Size | NotifyFilters.LastWrite,
                Filter = Path.GetFileName(fileName)
            };

            _logWatcher.TextChanged += Watcher_Changed;
            _logWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// The watcher raises its event off the UI thread; BeginInvoke with Send priority queues
        /// the append on the Dispatcher without blocking the watcher.
        /// </summary>
        void Watcher_Changed(object sender, LogWatcherEventArgs e)
        {
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Send,
                new Action(() => AppendText(e.Contents)));
        }

        /// <summary>
        /// Appending through Text replaces the editor's whole text each time, and the view is then
        /// scrolled to the newest lines.
        /// </summary>
        void AppendText(string text)
        {
            textEditor.Text += text;
            textEditor.ScrollToEnd();
        }

        #endregion

        private void LogMenuItem_OnChecked(object sender, RoutedEventArgs e)
        {
            SetLogVisible(LogItem.IsChecked);
        }

        /// <summary>
        /// Visible gives the editor row a star share and the splitter row 5 px. Hidden sets both
        /// rows to zero and collapses the controls, so the block panel takes the full height.
        /// </summary>
        void SetLogVisible(bool state)
        {
            if (state)
            {
                Splitter.Visibility = Visibility.Visible;
                textEditor.Visibility = Visibility.Visible;
                panelGrid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
                panelGrid.RowDefinitions[1].Height = new GridLength(5, GridUnitType.Pixel);
            }
            else
            {
                Splitter.Visibility = Visibility.Collapsed;
                textEditor.Visibility = Visibility.Collapsed;
                panelGrid.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Star);
                panelGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Star);
            }
        }


        #region Localization

        /// <summary>
        /// One language per subfolder of localization/. For example, "localization/en" plus "/"
        /// gives GetDirectoryName "localization\en", whose Name is "en", and that folder name is
        /// what SetLocalization receives as the culture.
        /// </summary>
        void LocalizationConfig()
        {
            List<string> dirs = new List<string>(Directory.EnumerateDirectories("localization/"));

            foreach (var currentDir in dirs)
            {
                DirectoryInfo dirInfo = new DirectoryInfo(Path.GetDirectoryName(currentDir + "/"));
                Languages.Items.Add(dirInfo.Name);
            }
        }

        /// <summary>
        /// Clears the whole interface and rebuilds the shared localization table, then relabels the
        /// menus and recreates the connection and device panels. The table is built from the device
        /// file, then any module files, then Common.json. Because Merge keeps existing entries,
        /// values loaded earlier win. If anything fails, only what was loaded so far plus the
        /// common values remain.
        /// </summary>
        void SetLocalization(string culture)
        {
            Dictionary<string, Dictionary<string, string>> localizationCommonValueSet = new Dictionary<string, Dictionary<string, string>>();
            try
            {
                // Очищает полностью интерфейс
                _treeViewItem?.Items.Clear();
                // Device branches, block panels and both fixed panels are removed here;
                // Languages_OnSelectionChanged rebuilds the device branches afterwards.
                TreeView.Items.Clear();
                panel.Children.Clear();
                DeviceStackPanel.Children.Clear();
                ConnectionStackPanel.Children.Clear();

                // For culture "en" and type AGSM this gives "localization/en/AGSM.json" and
                // "localization/en/Common.json".
                var resPath = "localization/" + culture + "/";
                _localizationDeviceFile = resPath + _deviceType + ".json";
                var resCommonPath = resPath + "Common.json";

                // The common texts are read first so the catch block can still fall back to them
                // if the device file fails.
                using (StreamReader r = new StreamReader(resCommonPath))
                {
                    localizationCommonValueSet = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(r.ReadToEnd());
                }

                // Texts from the previous language are dropped before the new files are merged.
                AppConstanst.LocalizationInterfaceAdapter = new Dictionary<string, Dictionary<string, string>>();

                using (StreamReader r = new StreamReader(_localizationDeviceFile))
                {
                    var localization = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(r.ReadToEnd());

                    foreach (var source in localization.Keys)
                    {
                        if (source == "$MODULES$")
                        {
                            // Only the keys of the "$MODULES$" section are used, each naming
                            // "<culture folder>/<key>.json"; the values are ignored.
                            foreach (var module in localization[source])
                            {
                                using (StreamReader modulR = new StreamReader(resPath + module.Key + ".json"))
                                {
                                    var localizationModule = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(modulR.ReadToEnd());
                                    // Module sections are merged at the top level only, so a
                                    // section name that is already present keeps its existing
                                    // contents and the module's copy of it is ignored.
                                    AppConstanst.LocalizationInterfaceAdapter = new Dictionary<string, Dictionary<string, string>>
                                    (Merge(AppConstanst.LocalizationInterfaceAdapter, localizationModule));
                                }
                            }

                            continue;
                        }


                        if (AppConstanst.LocalizationInterfaceAdapter.ContainsKey(source))
                        {
                            // A section present from a module is merged key by key, and the
                            // existing values win. For example, {"$Read$":"R"} merged with
                            // {"$Read$":"Read","$Write$":"W"} gives {"$Read$":"R","$Write$":"W"}.
                            var merge = Merge(AppConstanst.LocalizationInterfaceAdapter[source], localization[source]);

                            AppConstanst.LocalizationInterfaceAdapter[source] = new Dictionary<string, string>(merge);
                            continue;
                        }
                        AppConstanst.LocalizationInterfaceAdapter.Add(source, localization[source]);
                    }
                }


                // Common sections are added only where no section of that name exists yet.
                AppConstanst.LocalizationInterfaceAdapter = new Dictionary<string, Dictionary<string, string>>
                (Merge(AppConstanst.LocalizationInterfaceAdapter, localizationCommonValueSet));

                // Menu texts require a "$MainMenu$" section; a missing key throws into the catch,
                // leaving the rest of the interface unbuilt.
                FileMenu.Header = AppConstanst.LocalizationInterfaceAdapter["$MainMenu$"]["$File"];
                OpenItem.Header = AppConstanst.LocalizationInterfaceAdapter["$MainMenu$"]["$Open"];
                SaveItem.Header = AppConstanst.LocalizationInterfaceAdapter["$MainMenu$"]["$Save"];

                DeviceMenu.Header = AppConstanst.LocalizationInterfaceAdapter["$MainMenu$"]["$Device"];
                SaveToFileItem.Header = AppConstanst.LocalizationInterfaceAdapter["$MainMenu$"]["$SaveToFile"];
                LoadFromFileItem.Header = AppConstanst.LocalizationInterfaceAdapter["$MainMenu$"]["$LoadFromFile"];
                ReadDeviceItem.Header = AppConstanst.LocalizationInterfaceAdapter["$MainMenu$"]["$ReadDevice"];

                ServiceMenu.Header = AppConstanst.LocalizationInterfaceAdapter["$MainMenu$"]["$Service"];
                LogItem.Header = AppConstanst.LocalizationInterfaceAdapter["$MainMenu$"]["$DeviceLog"];
                UpdateCheck.Header = AppConstanst.LocalizationInterfaceAdapter["$MainMenu$"]["$Updates"];
                About.Header = AppConstanst.LocalizationInterfaceAdapter["$MainMenu$"]["$About"];

                var header = AppConstanst.LocalizationInterfaceAdapter["$Translation$"]["$ConnectedDevices$"];

                _treeViewItem.Header = header;
                _treeViewItem.Tag = header;
                // The connection panel gets the same tag as the root node, so selecting the root
                // shows the connection settings.
                ConnectionStackPanel.Tag = header;
                ConnectionStackPanel.ToolTip = header;

                // A fresh connection control is created on each language change, and its
                // new-connection event is wired here.
                ConnectionSettings connectionSettings = new ConnectionSettings();
                connectionSettings.NewConnectionEvent += ConnOnNewConnectionEvent;
                ConnectionStackPanel.Visibility = Visibility.Collapsed;
                ConnectionStackPanel.Children.Add(connectionSettings);
                panel.Children.Add(ConnectionStackPanel);

                DeviceActions devActions = new DeviceActions();
                DeviceStackPanel.Visibility = Visibility.Collapsed;
                DeviceStackPanel.Children.Add(devActions);
                panel.Children.Add(DeviceStackPanel);

                // The root is added back last, after every panel it can select already exists.
                TreeView.Items.Add(_treeViewItem);
            }
            catch (Exception e)
            {
                // Тексты прибора не прочитаны: оставляем общие
                AppConstanst.LocalizationInterfaceAdapter = new Dictionary<string, Dictionary<string, string>>
                (Merge(AppConstanst.LocalizationInterfaceAdapter, localizationCommonValueSet));
                Logger.Log(AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$SetLocalizationError"], null);
                Console.WriteLine(e);
            }
        }
        #endregion
        /// <summary>
        /// Keeps device values across a language switch. Each device's values go to
        /// saves/&lt;serial&gt;.json before SetLocalization wipes the interface. Each device is
        /// then rebuilt from its template, its values are restored and the temporary file is
        /// deleted. The choice is finally stored in UserSettings.json unless this is the initial
        /// selection.
        /// </summary>
        private void Languages_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (var device in DeviceContainer.DeviceList())
            {
                var serial = device.SerialNo();

                // A device with no parameters writes no file, so LoadConfigFile below returns
                // false for it.
                SaveConfigFile(serial, string.Format("saves/{0}.json", serial));
            }

            SetLocalization(Languages.SelectedItem.ToString());

            var oldValue = ((ComboBox) e.OriginalSource).SelectionBoxItem;

            Logger.Log(AppConstanst.LocalizationInterfaceAdapter["$Logfile"]["$ChangeLanguage"] + string.Format(": {0} -> {1}", oldValue, Languages.SelectedItem), null);

            foreach (var device in DeviceContainer.DeviceList())
            {
                var serial = device.SerialNo();
                Dictionary<int, string> dictionary;

                if (LoadConfigFile(string.Format("saves/{0}.json", serial), out dictionary))
                {
                    // GetInterface rebuilds the device's parameter list from fresh controls, so
                    // the restore below matches the new models by object ID.
                    TreeViewItem parent = GetInterface(string.Format("ViewTemplates/{0}.json", device.GetDeviceType()), device);

                    var deviceType = device.GetDeviceType();
                    var connectionString = device.GetConnectionString();
                    parent.Header = string.Format("{0} №:{1} {2}", deviceType, serial, connectionString);

                    _treeViewItem.Items.Add(parent);

                    SetParamsToInterfase(serial, dictionary);
                }

                File.Delete(string.Format("saves/{0}.json", serial));
            }

            // Stored for later use; About_OnClick reads ReadMe.txt from this culture's folder.
            AppConstanst.CurrentCulture = Languages.SelectedValue.ToString();

            // False only during the selection made by SetUserSettings, which already matches the
            // file.
            if (!_localParam) return;

            Dictionary<string, string> dictionaryValues;

            // Read, change, write: other keys in the settings file are kept.
            using (StreamReader r = new StreamReader("settings/UserSettings.json"))
            {
                dictionaryValues = JsonConvert.DeserializeObject<Dictionary<string, string>>(r.ReadToEnd());
            }

            dictionaryValues["Language"] = Languages.SelectedValue.ToString();
            string serialiseValue = JsonConvert.SerializeObject(dictionaryValues, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText("settings/UserSettings.json", serialiseValue);
        }

        /// <summary>
        /// Writes object ID to value pairs as indented JSON, as in {"10": "abc"}. No file is
        /// written and false is returned when the device has no parameters. A duplicate object ID
        /// makes Add throw, which is logged and also gives false.
        /// </summary>
        static bool SaveConfigFile(string serial, string filePath)
        {
            Dictionary<int, string> dictionary = new Dictionary<int, string>();

            try
            {
                if (DeviceContainer.GetDeviseFromSerial(serial).GetParamList().Count == 0) return false;

                foreach (IParam param in DeviceContainer.GetDeviseFromSerial(serial).GetParamList())
                {
                    int id = param.GetObjectId();
                    string value = param.GetValue();

                    dictionary.Add(id, value);
                }

                string serialise = JsonConvert.SerializeObject(dictionary, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(filePath, serialise);

                return true;
            }
            catch (Exception e)
            {
                Logger.Log(AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$SaveConfigFileError"], null);
                Console.WriteLine(e);
                return false;
            }
        }

        /// <summary>
        /// Reads the JSON written by SaveConfigFile back into an ID-to-value map, with keys
        /// converted to int. On any failure the map is null and false is returned.
        /// </summary>
        static bool LoadConfigFile(string filePath, out Dictionary<int, string> dictionary)
        {
            try
            {
                using (StreamReader r = new StreamReader(filePath))
                {
                    dictionary = JsonConvert.DeserializeObject<Dictionary<int, string>>(r.ReadToEnd());
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Log(AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$LoadConfigFileError"], null);

                Console.WriteLine(e);
                dictionary = null;
                return false;
            }
        }

        /// <summary>
        /// Only parameters whose object ID is in the map are changed; the others keep their values,
        /// and IDs with no matching parameter are ignored. A null map throws inside the try and is
        /// only logged.
        /// </summary>
        static void SetParamsToInterfase(string serial, Dictionary<int, string> dictionary)
        {
            try
            {
                foreach (IParam param in DeviceContainer.GetDeviseFromSerial(serial).GetParamList())
                {
                    if (dictionary.ContainsKey(param.GetObjectId()))
                    {
                        var value = dictionary[param.GetObjectId()];

                        param.SetValue(value);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$SetParamsToInterfaseError"], null);
                Console.WriteLine(e);
            }
        }

        #region CommandBinding

        /// <summary>
        /// Creates an offline device from a save file. The type is the second dot-separated part of
        /// the file name, so "dev.AGSM" gives "AGSM". The serial is the value under object ID 1, or
        /// a generated one when that value is empty. The "[File]" header makes
        /// CommandBinding_OnCanExecute allow only SaveToFile for it.
        /// </summary>
        private void OpenFile_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Filter = @"AGSM (*.AGSM)|*.AGSM|All files (*.*)|*.*",
                    InitialDirectory = Environment.CurrentDirectory + @"\saves",
                    CheckFileExists = true,
                    Multiselect = false,
                };

                var result = openFileDialog.ShowDialog();

                if (result == true)
                {
                    Dictionary<int, string> dictionary;

                    LoadConfigFile(openFileDialog.FileName, out dictionary);

                    var deviceType = openFileDialog.SafeFileName.Split('.')[1];
                    // If LoadConfigFile failed, the map is null and this lookup throws; the catch
                    // below logs the error and shows its message.
                    var serialVal = dictionary[1] == "" ? ErrorNameHelper.GetSerial() : dictionary[1];

                    _device = new Device(deviceType, serialVal);

                    var errMsg = "";

                    if (!DeviceContainer.AddDevice(_device, out errMsg))
                    {
                        MessageBox.Show(AppConstanst.LocalizationInterfaceAdapter["$MessageBox$"]["$DeviceContainerSerialNoErr"],
                        AppConstanst.LocalizationInterfaceAdapter["$MessageBox$"]["$Attantion"]);

                        _device.Disconnect();
                        return;
                    }

                    TreeViewItem parent = GetInterface(string.Format("ViewTemplates/{0}.json", deviceType), _device);

                    if (parent == null)
                    {
                        MessageBox.Show(AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$CouldNotReadFile"],
                        AppConstanst.LocalizationInterfaceAdapter["$MessageBox$"]["$Attantion"]);

                        DeviceContainer.RemoveDevice(serialVal);
                        return;
                    }

                    parent.Header = string.Format("{0} №:{1} [File]", deviceType, serialVal);

                    _treeViewItem.Items.Add(parent);

                    foreach (TreeViewItem treeViewItem in _treeViewItem.Items) treeViewItem.IsExpanded = false;
                    parent.IsSelected = true;
                    parent.IsExpanded = true;

                    SetParamsToInterfase(serialVal, dictionary);
                }

            }
            catch (Exception ex)
            {
                Logger.Log(AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$OpenFileCommandError"], null);
                Console.WriteLine(ex);

                MessageBox.Show(ex.Message, @"Command ERROR");
            }
        }

        /// <summary>
        /// Applies values from a chosen save file to the currently selected device, matched by
        /// object ID; the filter becomes, for example, "AGSM (*.AGSM)|*.AGSM".
        /// </summary>
        private void LoadFromFile_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Filter = string.Format("{0} (*.{1})|*.{2}", _deviceType, _deviceType, _deviceType),
                    InitialDirectory = Environment.CurrentDirectory + @"\saves",
                    CheckFileExists = true,
                    Multiselect = false,
                };

                var result = openFileDialog.ShowDialog();

                if (result == true)
                {
                    Dictionary<int, string> dictionary;
                    LoadConfigFile(openFileDialog.FileName, out dictionary);
                    var deviceType = openFileDialog.SafeFileName.Split('.')[1]; //Для расширных проверок.

                    SetParamsToInterfase(_deviceSerial, dictionary);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$LoadFromFileCommandError"], null);
                Console.WriteLine(ex);
                MessageBox.Show(ex.Message, @"Command ERROR");
            }
        }

        /// <summary>
        /// Writes the selected device's current values to the chosen file, named with the current
        /// device type as extension.
        /// </summary>
        private void SaveToFile_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    InitialDirectory = Environment.CurrentDirectory + @"\saves",
                    Filter = "Type (*." + _deviceType + ")|*." + _deviceType
                };

                var result = saveFileDialog.ShowDialog();

                if (result == true)
                {
                    SaveConfigFile(_deviceSerial, saveFileDialog.FileName);    
                }

            }
            catch (Exception ex)
            {
                Logger.Log(AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$SaveToFileCommandError"], null);
                Console.WriteLine(ex);
                MessageBox.Show(ex.Message, "Command ERROR");
            }
        }

        /// <summary>
        /// Writes the block whose panel is visible. The panel tag gives the parameter-set name and
        /// serial. CheckParamSet returns 1 for empty fields, which the user may still accept, and 2
        /// for values rejected by a filter, which are logged and stop the write. The write runs on
        /// a background task while the device node is disabled.
        /// </summary>
        private void WriteBlock_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            TreeViewItem currItem = null;
            try
            {
                // With a block leaf selected, its parent is the device node that is disabled
                // during the write.
                currItem = (TreeViewItem)((TreeViewItem)TreeView.SelectedItem).Parent;

                foreach (var item in panel.Children)
                {
                    if (((StackPanel)item).IsVisible)
                    {
                        string[] t = ((StackPanel)item).Tag.ToString().Split(':');

                        Device device = DeviceContainer.GetDeviseFromSerial(t[1]);

                        List<IParam> errorParams;
                        int errorCode = device.CheckParamSet(t[0], out errorParams);

                        if ((errorCode == 1) && (MessageBox.Show(AppConstanst.LocalizationInterfaceAdapter["$MessageBox$"]["$NullFieldsMessage"],
                                AppConstanst.LocalizationInterfaceAdapter["$MessageBox$"]["$Attantion"], MessageBoxButton.OKCancel) == MessageBoxResult.Cancel))
                        {
                            break;
                        }

                        if (errorCode == 2)
                        {
                            foreach (IParam param in errorParams)
                            {
                                // Each reported parameter is read as a text box model so its
                                // FilterType can be logged.
                                Logger.Log(string.Format("{0}: {1} {2}{3}", AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$TextBoxMSGPart0"], param.Description, AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$TextBoxRegexError1"], (param as UTextBoxModel).FilterType), null);
                            }

                            break;
                        }

                        // A device already reading or writing is left alone, and the click does
                        // nothing.
                        if (device.IsBusy) return;

                        // Dispatcher.Invoke is needed because the task runs off the UI thread, and
                        // tree items can only be changed on the thread that created them.
                        Task _tBlockWrite = new Task(() => 
                        {
                            Dispatcher.Invoke(delegate
                            {
                                currItem.IsEnabled = false;
                            });

                            device.WriteParamSet(t[0]);

                            Dispatcher.Invoke(delegate
                            {
                                currItem.IsEnabled = true;
                            });
                        }
                        );
                        _tBlockWrite.Start();
                        // Only the first visible block panel is handled.
                        break;
                    }
                }
            }
            catch (Exception ex) {
                Logger.Log(AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$WriteBlockCommandError"], null);
                Console.WriteLine(ex);
                ((TreeViewItem)((TreeViewItem)TreeView.SelectedItem).Parent).IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies every parameter value into the device by object ID, sends them all, then reloads
        /// the device. The selected item itself, the device node whose actions panel is showing, is
        /// disabled and collapsed while this runs.
        /// </summary>
        private void WriteAll_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            TreeViewItem currItem = (TreeViewItem)TreeView.SelectedItem;

            try
            {
                Device device = DeviceContainer.GetDeviseFromSerial(_deviceSerial);
                if (device.IsBusy)
                {
                    return;
                }

                List<IParam> list = device.GetParamList();

                Task taskWriteAll = new Task(delegate
                {
                    Dispatcher.Invoke(delegate
                    {
                        currItem.IsEnabled = false;
                        currItem.IsExpanded = false;
                    });

                    foreach (IParam param in list)
                    {
                        device.SetParam(param.GetObjectId().ToString(), param.GetValue());
                    }

                    device.WriteAllParam();

                    Dispatcher.Invoke(delegate
                    {
                        currItem.IsEnabled = true;
                        currItem.IsExpanded = true;
                    });

                    // Reload runs after the node is re-enabled, so the node is usable while it
                    // proceeds.
                    device.Reload();
                });
                taskWriteAll.Start();
            }
            catch (Exception error)
            {
                Console.WriteLine(error);
                Dispatcher.Invoke(delegate
                {
                    currItem.IsEnabled = true;
                    currItem.IsExpanded = true;
                });
            }
        }

        // Вычитка блока и распределение его по аттрибутам
        private void ReadBlock_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Reads the visible block's parameter set on a background task and writes the returned
            // values into the controls, keeping the device node disabled meanwhile. The tag
            // parsing and busy check match WriteBlock.
            TreeViewItem currItem = null;
            try
            {
                currItem = (TreeViewItem)((TreeViewItem)TreeView.SelectedItem).Parent;

                foreach (var item in panel.Children)
                {
                    if (((StackPanel)item).IsVisible)
                    {
                        string[] t = ((StackPanel)item).Tag.ToString().Split(':');

                        Device device = DeviceContainer.GetDeviseFromSerial(t[1]);

                        if (device.IsBusy)
                        {
                            break;
                        }

                        Task tBlockRead = new Task(delegate
                        {
                            Dispatcher.Invoke(delegate
                            {
                                currItem.IsEnabled = false;
                            });

                            device.ReadParamSet(t[0]);
                            // A 10 ms pause sits between the read and collecting the values.
                            Thread.Sleep(10);

                            var dictionary = device.ValueDictionary();
                            SetParamsToInterfase(device.SerialNo(), dictionary);

                            Dispatcher.Invoke(delegate
                            {
                                currItem.IsEnabled = true;
                            });

                        });

                        tBlockRead.Start();
                        break;
                    }
                }
                ((TreeViewItem)((TreeViewItem)TreeView.SelectedItem).Parent).IsEnabled = true;
            }
            catch (Exception ex)
            {
                Logger.Log(AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$ReadBlockCommandError"], null);
                Console.WriteLine(ex);
                ((TreeViewItem)((TreeViewItem)TreeView.SelectedItem).Parent).IsEnabled = true;
            }
        }

        // Вычитка аттрибутов прибора со всех страниц
        private void ReadAll_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Reads all parameters of the current device on a background task and applies the
            // returned ID-to-value map to every control, keeping the selected device node disabled
            // and collapsed meanwhile.
            TreeViewItem currItem = (TreeViewItem)TreeView.SelectedItem;

            try
            {
                Device device = DeviceContainer.GetDeviseFromSerial(_deviceSerial);

                if (device.IsBusy)
                {
                    return;
                }

                Task tAllRead = new Task(delegate
                {
                    Dispatcher.Invoke(delegate
                    {
                        currItem.IsEnabled = false;
                        currItem.IsExpanded = false;
                    });

                    device.ReadAllParam();

                    var dictionary = device.ValueDictionary();

                    SetParamsToInterfase(device.SerialNo(), dictionary);

                    Dispatcher.Invoke(delegate
                    {
                        currItem.IsEnabled = true;
                        currItem.IsExpanded = true;
                    });
                });

                tAllRead.Start();
            }
            catch (Exception error)
            {
                Console.WriteLine(error);
                Dispatcher.Invoke(delegate
                {
                    currItem.IsEnabled = true;
                    currItem.IsExpanded = true;
                });
            }
        }

        /// <summary>
        /// After confirmation, a live device is disconnected, while a "[File]" device is offered a
        /// save instead. Either way it leaves the container, the tree and the panel, and the first
        /// remaining device is selected. With no devices left, _deviceConnection becomes null,
        /// which disables the commands.
        /// </summary>
        private void DisableConnection_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show(AppConstanst.LocalizationInterfaceAdapter["$MessageBox$"]["$BreakeConnectiobMsg"],
                        AppConstanst.LocalizationInterfaceAdapter["$MessageBox$"]["$Attantion"],
                        MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return;
                }

                if (_deviceConnection != "[File]")
                {
                    DeviceContainer.GetDeviseFromSerial(_deviceSerial).Disconnect();
                }
                else
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog
                    {
                        InitialDirectory = Environment.CurrentDirectory + @"\saves",
                        Filter = "Type (*." + _deviceType + ")|*." + _deviceType
                    };

                    var result = saveFileDialog.ShowDialog();

                    if (result == true)
                    {
                        SaveConfigFile(_deviceSerial, saveFileDialog.FileName);
                    }
                }

                DeviceContainer.RemoveDevice(_deviceSerial);

                _treeViewItem.Items.Remove(TreeView.SelectedItem);

                List<StackPanel> deleteController = new List<StackPanel>();

                // The connection panel's tag has no colon, so its index lookup throws and is
                // ignored; its serial stays empty and it is kept.
                foreach (StackPanel eItem in panel.Children)
                {
                    string serial = string.Empty;

                    try
                    {
                        serial = eItem.Tag.ToString().Split(':')[1];
                    }
                    catch
                    {
                        // ignored
                    }

                    if (serial == _deviceSerial)
                    {
                        deleteController.Add(eItem);
                    }
                }

                // Removal happens in a second loop because a collection cannot be changed while it
                // is being enumerated.
                foreach (StackPanel item in deleteController)
                {
                    panel.Children.Remove(item);
                }

                if (_treeViewItem.Items.Count > 0)
                {
                    ((TreeViewItem)_treeViewItem.Items.GetItemAt(0)).IsSelected = true;
                }
                else
                {
                    _deviceConnection = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$DisableConnectionCommandError"], null);
                Console.WriteLine(ex);
                MessageBox.Show(ex.Message, @"Command ERROR");
            }
        }

        /// <summary>
        /// Offers to save the selected device, then removes it even when the dialog is cancelled or
        /// saving fails, since the removal sits outside the try. ElementAtOrDefault yields null for
        /// tags without a colon, so the fixed panels never match, and ToList takes a copy before
        /// removing.
        /// </summary>
        private void CloseFile_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                SaveFileDialog filedialog = new SaveFileDialog
                {
                    InitialDirectory = Environment.CurrentDirectory + @"\saves",
                    Filter = "Type (*." + _deviceType + ")|*." + _deviceType,

                };

                bool? result = filedialog.ShowDialog();

                if (result == true)

                    SaveConfigFile(_deviceSerial, filedialog.FileName);

            }
            catch (Exception ex)
            {
                Logger.Log(AppConstanst.LocalizationInterfaceAdapter["$ErrorList$"]["$CloseFileCommandError"], null);
                Console.WriteLine(ex);
                MessageBox.Show(ex.Message, @"Command ERROR");
            }

            DeviceContainer.RemoveDevice(_deviceSerial);

            foreach (StackPanel item in panel.Children.OfType<StackPanel>().Where(p => Convert.ToString(p.Tag).Split(':').ElementAtOrDefault(1) == _deviceSerial).ToList())
            {
                panel.Children.Remove(item);
            }

            _treeViewItem.Items.Remove(TreeView.SelectedItem);
        }

        private void ActionButtonCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The tag reads "objectId:actionType"; for example, "25:Clear" asks for confirmation
            // and then clears target "25", and "25:Action" runs action "25". Other action types do
            // nothing.
            var tag = ((Button)e.OriginalSource).Tag.ToString();
            var tagList = tag.Split(':');

            //tagList = id : actionType

            switch (tagList[1])
            {
                case "Action":
                    DeviceContainer.GetDeviseFromSerial(_deviceSerial).Action(tagList[0]);
                    break;
                case "Clear":
                    if (MessageBox.Show(AppConstanst.LocalizationInterfaceAdapter["$MessageBox$"]["$ClearLogConfirm"],
                        AppConstanst.LocalizationInterfaceAdapter["$MessageBox$"]["$Attantion"],
                        MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        DeviceContainer.GetDeviseFromSerial(_deviceSerial).ClearTarget(tagList[0]);
                    }
                    break;
            }
        }

        /// <summary>
        /// Shared enable rule for the commands bound to it. With no device, everything is disabled.
        /// For a "[File]" device only the command named "SaveToFile" is enabled, so ReadAll gives
        /// false, for example. For a connected device every command is enabled.
        /// </summary>
        private void CommandBinding_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (_deviceConnection == null)
            {
                e.CanExecute = false;
                return;
            }


            e.CanExecute = _deviceConnection != "[File]";

            if ((_deviceConnection == "[File]") && (((System.Windows.Input.RoutedCommand)e.Command).Name == "SaveToFile"))
                e.CanExecute = true;
        }

        private void QueryButtonCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((Button)e.OriginalSource).IsEnabled = false;
            // The question is the text of the first child in the button's parent panel. The
            // request runs synchronously on the UI thread with the button disabled, and the reply
            // goes to the uQuery's Answer box while the input is cleared.
            TreeViewItem currItem = (TreeViewItem)((TreeViewItem)TreeView.SelectedItem).Parent;
            String questmsg = ((TextBox)((StackPanel)((FrameworkElement)e.OriginalSource).Parent).Children[0]).Text;
            var tag = ((Button)e.OriginalSource).Tag.ToString();
            var tagList = tag.Split(':');
            String answmsg = DeviceContainer.GetDeviseFromSerial(_deviceSerial).SetRequest(Int32.Parse(tagList[0]), questmsg);
            ((uQuery)e.Source).Answer.Text = answmsg;
            ((uQuery)e.Source).TextBox.Text = string.Empty;
            ((Button)e.OriginalSource).IsEnabled = true;
        }
        #endregion

        #region Menu

        /// <summary>
        /// Reads ReadMe.txt from the current culture's folder as UTF-8 and shows it in a non-modal
        /// window titled from the "$MainMenu$" section.
        /// </summary>
        private void About_OnClick(object sender, RoutedEventArgs e)
        {
            string readMeFile = @"localization/" + AppConstanst.CurrentCulture + @"/ReadMe.txt";
            var text = File.ReadAllText(readMeFile, Encoding.UTF8);

            DevConf.About about = new DevConf.About
            {
                Block = { Text = text },
                Title = AppConstanst.LocalizationInterfaceAdapter["$MainMenu$"]["$About"]
            };
            about.Show();
        }

        #endregion
    }
}
