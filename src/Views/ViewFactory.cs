/*
 * Builds runtime objects from project structs held in Global. For a panel, it creates the
 * PanelView and one child view per recognised struct in its Contents, attaches referenced remote
 * variables, and sets up trigger and animation managers. For the project, it registers protocols,
 * devices, alarm subscriptions and variables in a fixed order, starts animations and loads
 * optional demo alarms. Child views come from CreateViewForDisplayObject, which maps a Type string
 * to a view class and returns null for unknown types.
 */
using Android.Content;
using Android.OS;
using System;
using System.Collections.Generic;
using HMI.Core;
using HMI.Actions;
using HMI.Variables;
using HMI.Protocols;
using HMI.Devices;
using HMI.Utils;
using HMI.Communications;

namespace HMI.Views
{
    class ViewFactory
    {
        static public PanelView CreateViewForPanel(CoreStruct panel)
        {
            if ((Global.Activity == null) || (Global.Project == null)) return null;

            PanelView panelView = new PanelView(Global.Activity, panel);
            // The cast throws if Contents exists but is not a CoreArray; a null value is ignored
            // by CreateChildViewsFromArray.
            CoreArray array = (CoreArray)panel.GetMember("Contents");

            ViewFactory.CreateChildViewsFromArray(panelView, array);

            // Attaches the project's RemoteVariables whose names CoreObjectFactory reports as
            // referenced, after the child views are built.
            ViewFactory.CreateVariablesForPanel(panelView);

            // Set up Actions
            panelView.ActionTriggerManager = new TriggerManager(panel);
            // Both managers are built from the panel struct itself, after its views and variables.
            panelView.AnimationManager = new SEAnimationManager(panel);

            return panelView;
        }

        /// <summary>
        /// A null array is allowed and builds nothing.
        /// </summary>
        static public void CreateChildViewsFromArray(GroupView parentView, CoreArray array)
        {
            if (array is null) return;

            Trace.Info("Iterating over panel contents...");
            // childIdx counts only views actually added, so skipped entries leave no gaps: for
            // Rectangle, a plain value and Ellipse, the two views get indices 0 and 1.
            int childIdx = 0;
            for (int i = 0; i < array.Count; ++i)
            {
                CoreObject childObj = array[i];
                Trace.Info("Item: name=" + childObj.Name + " type=" + childObj.Type);
                if (childObj is CoreStruct)
                {
                    // Non-struct items and structs of unknown type are skipped. The parent is
                    // passed to the view's constructor, and AddChildView then inserts the view.
                    DisplayObjectView childView = CreateViewForDisplayObject((CoreStruct)childObj, parentView);
                    if (childView != null)
                    {
                        Trace.Info("Adding Child view");
                        parentView.AddChildView(childView, childIdx);
                        ++childIdx;
                    }
                }
            }
        }

        /// <summary>
        /// Builds child views from the members of a struct, in the order that Members.Values
        /// enumerates them. As for an array, only the views actually added are counted.
        /// </summary>
        static public void CreateChildViewsFromStruct(GroupView parentView, CoreStruct coreStruct)
        {
            Dictionary<string, CoreObject>.ValueCollection childrenObjs = coreStruct.Members.Values;
            int childIdx = 0;

            foreach (CoreObject childObj in childrenObjs)
            {
                Trace.Info("Item: name=" + childObj.Name + " type=" + childObj.Type);
                if (childObj is CoreStruct)
                {
                    DisplayObjectView childView = ViewFactory.CreateViewForDisplayObject((CoreStruct)childObj, parentView);
                    if (childView != null)
                    {
                        Trace.Info("Adding Child view");
                        parentView.AddChildView(childView, childIdx);
                        ++childIdx;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing without a project; a null name list also attaches nothing.
        /// </summary>
        static public void CreateVariablesForPanel(PanelView panelView)
        {
            if (Global.Project is null)
            {
                Trace.Debug("Project Null not creating Variables for panel");
                return;
            }

            // Names the project does not define, or that map to a plain Variable, are skipped.
            List<string> varNames = CoreObjectFactory.GetReferencedRemoteVariables();
            if (varNames != null)
            {
                foreach (string name in varNames)
                {
                    if (Global.Project.Variables.ContainsKey(name))
                    {
                        Variable var = Global.Project.Variables[name];
                        if (var is RemoteVariable)
                            panelView.AttachRemoteVariable((RemoteVariable)var);
                    }
                }
            }
        }

        /// <summary>
        /// The new view is returned without being added to the parent; callers do that.
        /// </summary>
        static public DisplayObjectView CreateViewForDisplayObject(CoreStruct coreStruct, DisplayObjectView parentView = null)
        {
            DisplayObjectView displayObjectView = null;
            // Global.Activity is read without a null check, so callers need it set. While the
            // activity is finishing, no view is built.
            if (Global.Activity.IsFinishing) return null;
            Trace.Info("Building view for " + coreStruct.Type);
            // The Type string picks the view class by exact, case-sensitive match. A new primitive
            // needs a case here; otherwise it falls to default and returns null.
            switch (coreStruct.Type)
            {
                case "Rectangle":
                    displayObjectView = new RectangleView(coreStruct, parentView);
                    break;
                case "Ellipse":
                    displayObjectView = new EllipseView(coreStruct, parentView);
                    break;
                case "Line":
                    displayObjectView = new LineView(coreStruct, parentView);
                    break;
                case "PolyLine":
                    displayObjectView = new PolyLineView(coreStruct, parentView);
                    break;
                case "Polygon":
                    displayObjectView = new PolygonView(coreStruct, parentView);
                    break;
                case "BezierCurve":
                    displayObjectView = new BezierView(coreStruct, parentView);
                    break;
                case "Arc":
                    displayObjectView = new ArcView(coreStruct, parentView);
                    break;
                case "Pie":
                    displayObjectView = new PieView(coreStruct, parentView);
                    break;
                case "Sector":
                    displayObjectView = new SectorView(coreStruct, parentView);
                    break;
                case "Text":
                    displayObjectView = new TextView(coreStruct, parentView);
                    break;
                case "Image":
                    displayObjectView = new ImageView(coreStruct, parentView);
                    break;
                case "SlicedImage":
                    displayObjectView = new SlicedImageView(coreStruct, parentView);
                    break;
                case "Part":
                    displayObjectView = new PartView(coreStruct, parentView);
                    break;
                case "Group":
                    displayObjectView = new GroupView(coreStruct, parentView);
                    break;
                case "LayerGroup":
                    displayObjectView = new LayerGroupView(coreStruct, parentView);
                    break;
                case "SliderPart":
                    displayObjectView = new SliderPartView(coreStruct, parentView);
                    break;
                case "BarGraphPart":
                    displayObjectView = new BarGraphPartView(coreStruct, parentView);
                    break;
                case "SwitchPart":
                    displayObjectView = new SwitchPartView(coreStruct, parentView);
                    break;
                case "Selector":
                    displayObjectView = new SelectorView(coreStruct, parentView);
                    break;
                case "Shell":
                    displayObjectView = new ShellView(coreStruct, parentView);
                   break;
                case "CircularScale":
                    displayObjectView = new CircularScaleView(coreStruct, parentView);
                    break;
                case "CircularScaleLabels":
                    displayObjectView = new CircularScaleLabelsView(coreStruct, parentView);
                    break;
                case "LinearScale":
                    displayObjectView = new LinearScaleView(coreStruct, parentView);
                    break;
                case "LinearScaleLabels":
                    displayObjectView = new LinearScaleLabelsView(coreStruct, parentView);
                    break;
                case "Callout":
                    displayObjectView = new CalloutView(coreStruct, parentView);
                    break;
                case "CircularGaugePart":
                    displayObjectView = new CircularGaugePartView(coreStruct, parentView);
                    break;
                case "Web":
                    displayObjectView = new HtmlWebView(coreStruct, parentView);
                    break;
                // Unknown types are traced and return null, which both child-building loops skip.
                default:
                    Trace.Info("Unknown primitive type!");
                    break;
            }
            return displayObjectView;
        }

        //////////////////////////////////////////////////////////////////////////
        /// Global Project Create Views section
        //////////////////////////////////////////////////////////////////////////
        public static void CreateProjectViews()
        {
            // Assumes Global.Project is set, since these steps read it without checks. Protocols
            // and devices are registered before variables, and alarm groups are subscribed inside
            // the device step after devices are registered. Animations start after all of these,
            // and demo alarms are loaded last.
            CreateProtocolViews();
            CreateDeviceViews();
            CreateVariableViews();
            FinalizeProjectEvents();
            ConfigureDemoAlarms();
        }

        private static void ConfigureDemoAlarms()
        {
            // Demo alarms are optional: without a "DemoAlarms" struct nothing is created.
            CoreStruct da = Global.Project.coreStruct.GetMember("DemoAlarms") as CoreStruct;
            if (da == null) return;

            // The manager is attached to the project before parsing, so a failure partway leaves
            // it with only the fields set so far.
            DemoAlarmManager dam = Global.Project.DemoAlarms = new DemoAlarmManager();

            try
            {
                dam.AckableCount = da.GetMemberValue("AckableCount").ValueAsInt();

                CoreArray groups = da.GetMember("Groups") as CoreArray;
                // Each group entry must be a CoreValueString; any other type makes cv null, and
                // the resulting exception ends parsing through the catch below.
                string[] groups_simple = new string[groups.Count];
                for (int i = 0; i < groups.Count; i++)
                {
                    CoreValue cv = (groups[i] as CoreValueString);
                    groups_simple[i] = cv.ValueAsString();
                }
                dam.GroupList = groups_simple;

                // alarm_records index 0 holds Active, 1 History and 2 Log, matching the order of
                // these member names.
                string[] lists = { "Active", "History", "Log" };

                List<DemoAlarmDisplayItem>[] alarm_records = new List<DemoAlarmDisplayItem>[3];
                // now is taken once so all records share one reference time; a TimeOffset of -90
                // places an alarm 90 seconds before it.
                DateTime now = DateTime.Now;
                for (int l = 0; l < 3; l++)
                {
                    List<DemoAlarmDisplayItem> records = alarm_records[l] = new List<DemoAlarmDisplayItem>();

                    CoreArray array = da.GetMember(lists[l]) as CoreArray;

                    for (int i = 0; i < array.Count; i++)
                    {
                        // An item that is not a struct leaves alarm null, so the next call throws
                        // and loading stops.
                        CoreStruct alarm = array[i] as CoreStruct;
                        records.Add(new DemoAlarmDisplayItem(
                            now.AddSeconds(alarm.GetMemberValue("TimeOffset").ValueAsInt()),
                            alarm.GetMemberValue("Message").ValueAsString(),
                            alarm.GetMemberValue("Ackable").ValueAsBool(),
                            alarm.GetMemberValue("State").ValueAsInt()));
                    }
                }
                // AlarmRecords is assigned only after all three lists parse; a missing or
                // non-array "Log" member ends in an exception and leaves it unset.
                dam.AlarmRecords = alarm_records;

            } catch (Exception e)
            {
                // Any exception is only traced with its message, and CreateProjectViews then goes
                // on normally.
                Trace.Debug(e.Message);
            }
        }

        /// <summary>
        /// Each struct in "Protocols" becomes a Protocol registered under the struct's Name. Other
        /// entries, or a missing or non-array member, are ignored.
        /// </summary>
        protected static void CreateProtocolViews()
        {
            CoreObject protocolArrayObj = Global.Project.coreStruct.GetMember("Protocols");
            if (protocolArrayObj is CoreArray)
            {
                CoreArray protocolArray = (CoreArray)protocolArrayObj;
                for (int i = 0; i < protocolArray.Count; ++i)
                {
                    if (protocolArray[i] is CoreStruct)
                    {
                        CoreStruct protocolObj = (CoreStruct)protocolArray[i];
                        Protocol protocol = new Protocol(protocolObj);
                        Global.Project.RegisterProtocol(protocolObj.Name, protocol);
                    }
                }
            }
        }

        /// <summary>
        /// Each struct in the project's "Devices" array is built according to its Protocol value
        /// and registered under the struct's Name.
        /// </summary>
        protected static void CreateDeviceViews(CoreArray devices)
        {
            CoreObject deviceArrayObj = Global.Project.coreStruct.GetMember("Devices");
            if (deviceArrayObj is CoreArray)
            {
                CoreArray deviceArray = (CoreArray)deviceArrayObj;
                for (int i = 0; i < deviceArray.Count; ++i)
                {
                    if (deviceArray[i] is CoreStruct)
                    {
                        CoreStruct deviceObj = (CoreStruct)deviceArray[i];
                        // deviceArrayObj is reused here to hold the Protocol value; the loop
                        // indexes deviceArray, so iteration is unaffected.
                        deviceArrayObj = deviceObj.GetMemberValue("Protocol");
                        if (deviceArrayObj != null && deviceArrayObj is CoreValue)
                        {
                            string protocolRef = ((CoreValue)deviceArrayObj).ValueAsString();
                            DataSharingDevice device;

                            // Only "DataSharing" and "Modbus" create devices; any other protocol
                            // leaves the device unregistered.
                            switch (protocolRef) {
                                case "DataSharing":
                                    device = new DataSharingDevice(deviceObj);
                                    Global.Project.RegisterDevice(deviceObj.Name, device);
                                    break;
                                case "Modbus":
                                    Device modbusDevice = new ModbusMasterDevice(deviceObj);
                                    Global.Project.RegisterDevice(deviceObj.Name, modbusDevice);
                                    break;
                                default: 
                                    break;
                            }
                        }
                    }
                }
            }

            // The group manager is reset before the alarm loop below subscribes groups on the
            // registered devices.
            DsRemoteAlarmGroupManager.ResetGroupManager();

            CoreObject alarms = Global.Project.coreStruct.GetMember("Alarms");
            if (alarms is CoreArray)
            {
                CoreArray alarmArray = (CoreArray) alarms;
                for (int i = 0; i < alarmArray.Count; ++i)
                {
                    if (alarmArray[i] is CoreStruct)
                    {
                        CoreStruct alarmObj = (CoreStruct) alarmArray[i];
                        CoreObject deviceObj = alarmObj.GetMemberValue("Device");
                        CoreObject groupNameObj = alarmObj.GetMemberValue("Name");

                        // An alarm needs Device and Name values. Alarms whose device is not
                        // registered, or is not a DataSharingDevice, are skipped.
                        if (deviceObj is CoreValue && groupNameObj is CoreValue)
                        {
                            string deviceRef = (deviceObj as CoreValue).ValueAsString();
                            string groupName = (groupNameObj as CoreValue).ValueAsString();

                            // The lookup uses the device name given in the alarm's Device value,
                            // so the devices registered above must use the same name.
                            if (Global.Project.Devices.TryGetValue(deviceRef, out Device d))
                            {
                                if (d is DataSharingDevice)
                                {
                                    (d as DataSharingDevice).SubscribeRemoteAlarmGroup(groupName);
                                }
                            }
                        }


                    }
                }
            }
        }

        /// <summary>
        /// Parameterless form used by CreateProjectViews. The cast throws if "Devices" exists but
        /// is not a CoreArray.
        /// </summary>
        protected static void CreateDeviceViews()
        {
            CreateDeviceViews((CoreArray)Global.Project.coreStruct.GetMember("Devices"));
        }

        /// <summary>
        /// Non-struct entries, and a missing or non-array "Variables" member, are ignored.
        /// </summary>
        protected static void CreateVariableViews()
        {
            CoreObject varArrayObj = Global.Project.coreStruct.GetMember("Variables");
            if (varArrayObj is CoreArray)
            {
                CoreArray varArray = (CoreArray)varArrayObj;
                for (int i = 0; i < varArray.Count; ++i)
                {
                    if (varArray[i] is CoreStruct)
                    {
                        CoreStruct varObj = (CoreStruct)varArray[i];
                        Variable variable = null;

                        // A struct with a "Device" member becomes a RemoteVariable; without one it
                        // becomes a local Variable.
                        if (varObj.GetMember("Device") is null)
                        {
                            variable = new Variable(varObj);
                        } else
                        {
                            variable = new RemoteVariable(varObj);
                        }

                        // Registered under the struct's Name, while events are found below by the
                        // Variable's own Name.
                        Global.Project.RegisterVariable(varObj.Name, variable);

                        // Events are looked up by "@Var:" plus the Variable's Name, for example
                        // "@Var:Speed".
                        List<Events.ConditionalEvent> condEvents = Global.Project.GetConditionalEventForVariableRef("@Var:" + variable.Name);
                        if (condEvents != null)
                        {
                            foreach (Events.ConditionalEvent ce in condEvents)
                            {
                                // This runs after RegisterVariable, so the variable is already in
                                // the project when each event tries to establish its reference.
                                ce.TryEstablishVariableReference();
                                variable.AddConditionalEvent(ce);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any additional things to inject
        /// </summary>
        protected static void FinalizeProjectEvents()
        {
            // Requires the project's AnimationManager to exist. It is started only after
            // protocols, devices and variables are set up.
            Global.Project.AnimationManager.Start();
        }

    }
}
