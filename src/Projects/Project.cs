using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using HMI.Core;
using HMI.Utils;
using HMI.Views;
using HMI.Utils.Tables;
using HMI.Actions;
using HMI.Protocols;
using HMI.Devices;
using HMI.Variables;
using HMI.Communications;
using HMI.Events;
using HMI.Notification;

namespace HMI.Projects
{
	/// <summary>
	/// A loaded operator-panel project holding its settings, tables, panel families, triggers and
	/// conditional events.
	/// </summary>
	public class Project : DisplayObjectView
	{
		private Tables tables; // Project-specific tables
		public CoreStruct currPanel;
		public string[] panelNames;	// List of panel names in the project.

		#region Remote Variables and Events
		public DemoAlarmManager DemoAlarms;

		protected PeriodicEventManager periodicEventManager;

		/*
		 * References of conditional events, including a variable and the associated associated list of conditional events where
		 * the key 'conditional event' to run if the value is true. PeriodicEventManager will update the
		 * control variables as well as the conditional Event states. When the Event 
		 * state is true, this indicates that the associated actions are to be 
		 * performed. When the event state goes from active to inactive a different action can be associated.
		 */
		protected Dictionary<string, List<ConditionalEvent>> conditionalEvents;
		protected List<System.Action> continuousActions; // Actions that should happen during every execution cycle
		#endregion

		#region HMI.Core.CoreObject overrides
		public Dictionary<string, Protocol> Protocols;
		public Dictionary<string, Device> Devices;
		public Dictionary<string, Variable> Variables;
		private ArrayList panelgroups;
		#endregion

		public Tables Tables { 
			get {
				return tables; 
			} 
			set {
				tables = value;
			}
		}
		
		public PanelView CurrentPanel { get; 
			set; 
		}
		
		// Creates a listener object that defines delegates to handle when various methods are called
		// on this project
		protected IProjectListener ProjectListener { get; set; }

		#region Add Protocol, Device, Variable
		public void RegisterProtocol(string name, Protocol protocol) 
		{
			try
			{
				// Dictionary.Add throws on a duplicate name. The catch logs it and keeps the first
				// registration.
				Protocols.Add(name, protocol);
			}
			catch
			{
				Trace.Debug("Project. Unabled to add protocol: "+name);
			}
		}
		
		public void RegisterDevice(string name, Device device) 
		{
			try
			{
				Devices.Add(name, device);
			} 
			catch
			{
				Trace.Debug("Project. Unabled to add device: "+name);
			}
		}
		
		public void RegisterVariable(string name, Variable variable) 
		{
			try
			{
				Variables.Add(name, variable);
			} 
			catch
			{
				Trace.Debug("Project. Unabled to add variable: "+name);
			}
		}
		#endregion

		#region Properties
		public TriggerManager ActionTriggerManager { get; set; }
		public SEAnimationManager AnimationManager { get; set; }
		public INotifier Notifier { get; set; }
		public NotificationDatabase NotificationDB { get; set; }
		public bool IsLandscape { get; set; }
		public int ScreenWidth { get; set; }
		public int ScreenHeight { get; set; }
		public string Signature { get; set; }
		public string FirstPanel { get; set; }
		public string ProjectUuid { get; set; }
		public string DeviceUuid { get; set; }
		public string Version { get; set; }
		public string UrlDataPath { get; set; }
		#endregion

		public Project (string deviceUuid, string projectUuid, string version)
		{
			DeviceUuid = deviceUuid;
			ProjectUuid = projectUuid;
			Version = version;
			// This runs before loading, so Protocols, Devices and Variables exist even if the
			// load fails, and entries added while the XML is instantiated are kept.
			InitializeLocalMembers();
			LoadProject(deviceUuid, projectUuid, version);
		}

		public Project(string xmlPath)
		{
			InitializeLocalMembers();
			LoadProjectFromXML(xmlPath);
		}
		
		private void InitializeLocalMembers()
		{
			Protocols = new Dictionary<string, Protocol>();
			Devices = new Dictionary<string, Device>();
			Variables = new Dictionary<string, Variable>();
		}

		protected override void Initialize ()
		{
			ProjectListener = null;
			
			// Events
			continuousActions = new List<System.Action>();
			periodicEventManager = new PeriodicEventManager(this);
			conditionalEvents = new Dictionary<string, List<ConditionalEvent>>();			
		}

		#region CoreObject overrides
		/// <summary>
		/// UpdateMember will fill in Project properties with values from loaded project xml.
		/// This information is used by Device and Protocol classes to establish communication with devices.
		/// </summary>
		/// <param name="member">
		/// A <see cref="CoreObject"/>
		/// </param>
		public override void UpdateMember (CoreObject member)
		{
			// The base update runs first. Only the names listed are copied, and any other member
			// name is ignored.
			base.UpdateMember (member);
			
			try
			{
				switch (member.Name)
				{
					case "IsLandscape":
						IsLandscape = ((CoreValue)member).ValueAsBool();
						break;
					case "Signature":
						Signature = ((CoreValue)member).ValueAsString();
						break;
					case "ScreenWidth":
						ScreenWidth = ((CoreValue)member).ValueAsInt();
						break;
					case "ScreenHeight":
						ScreenHeight = ((CoreValue)member).ValueAsInt();
						break;
					case "FirstPanel":
						FirstPanel = ((CoreValue)member).ValueAsString();
						break;
					case "ProjectUuid":
						ProjectUuid = ((CoreValue)member).ValueAsString();
						break;
					case "DeviceUuid":
						DeviceUuid = ((CoreValue)member).ValueAsString();
						break;
					// These names are recognised but deliberately set nothing here.
					case "Protocols":
						break;
					case "Devices":
						break;
					case "Variables":
						break;
				}
			}
			catch (Exception)
			{
				// A member that is not a CoreValue, or whose value does not convert, lands here
				// and the property keeps its old value.
				Trace.Debug("Error in UpdateMember() for Project");
			}
		}

		public void OnObjectChanged(CoreObject changedObject)
		{
		}

		protected void CreateSystemVariables()
		{
		}
		#endregion

		public string GetProjectPath()
		{
			return Util.GetProjectFolder(DeviceUuid, ProjectUuid, Version);
		}

		public Dictionary<string, Device> LoadDeviceConfigurationFromXML(string filePath)
		{
			Dictionary<string, Device> devices = new Dictionary<string, Device> ();
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				// Without a resolver, external DTDs and entities are not fetched while loading.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(filePath);
				// The root must be /Array. If it is absent, SelectSingleNode returns null, the
				// foreach throws, and the whole method returns null.
				foreach (XmlNode node in xmlDoc.SelectSingleNode("/Array"))
				{
					Device newDevice = null;
					CoreStruct deviceStruct = new CoreStruct(node.Name,"Device", null);
					foreach (XmlNode n in node)
					{
						// Each child must have a "name" attribute; a missing one throws and aborts
						// the whole load.
						deviceStruct.AddMember(new CoreValueString(n.Attributes["name"].Value, n.InnerText, null));
					}
					
					// Only DataSharing and Modbus devices are created; any other protocol value is
					// skipped without a message.
					switch (deviceStruct.GetMemberValue("Protocol").ValueAsString())
					{
						case "DataSharing": 
							newDevice = new DataSharingDevice(deviceStruct);
							break;
						case "Modbus":
							newDevice = new ModbusMasterDevice(deviceStruct);
							break;
					}

					if (newDevice != null)
					{
						newDevice.Name = node.Attributes["name"].Value;
						// A repeated device name makes Add throw, so the method returns null
						// instead of a partial dictionary.
						devices.Add(node.Attributes["name"].Value, newDevice);
					}
				}
			}
			catch (Exception e)
			{
				Trace.Debug(e.Message);
				return null;
			}

			return devices;
		}

		/// <summary>
		/// Assume that the CoreArray 'defaultDevices' contains all possible devices that
		/// an HMI can support out of the box.  Integrate those devices that have been 
		/// parsed from configured devices file with the defaults
		/// </summary>
		/// <param name="configuredDevices">
		/// A dictionary of devices loaded from 'configured devices' location
		/// </param>
		/// <Returns>
		/// A <see cref="CoreArray"/> of device configurations
		/// </Returns>
		public CoreArray IntegrateDeviceConfiguration(CoreArray defaultDevices, Dictionary<string, Device> configuredDevices)
		{
		    // A configured device replaces the default with the same name. Configured devices with
		    // no matching default are not added.
		    foreach (KeyValuePair<string, Device> dvc in configuredDevices)
			{
				for (int i=0; i<defaultDevices.Count; i++)
				{
					if (defaultDevices[i].Name == dvc.Key)
					{
						dvc.Value.coreStruct.Name = defaultDevices[i].Name;
						// Removing and appending moves the replaced entry to the end, so device
						// order changes. The break is needed because the array was just modified.
						defaultDevices.RemoveElement (defaultDevices [i]);
                        defaultDevices.AppendElement(dvc.Value.coreStruct);
						break;
					}
				}
			}	
			return defaultDevices;
		}
		
		public void LoadProject(string deviceUuid, string projectUuid, string version)
		{
			string projectFolder = Util.GetProjectFolder (deviceUuid, projectUuid, version);
			string pathToProject = projectFolder + "/project.xml";
			
			// Load the tables		
			tables = new Tables(projectFolder+"/tables.xml");
			
			LoadProjectFromXML(pathToProject);
		}

		public void LoadProjectFromXML(string filePath)
		{
			try
			{
				CoreStruct projectStruct = null;
				using XmlTextReader reader = new XmlTextReader(filePath);
				reader.XmlResolver = null;
				reader.WhitespaceHandling = WhitespaceHandling.None;
				// This skips the declaration and comments so the check below sees the root
				// element.
				reader.MoveToContent();

				projectStruct = new CoreStruct("Project", "Project", null);
				
				if (reader.NodeType.Equals(XmlNodeType.Element))
				{
					if (reader.LocalName == "Project")
					{
					    // Steps into the first child so ParseObjectMembers starts on the Project's
					    // members, not the root.
					    reader.Read();
					    CoreObjectFactory.ParseObjectMembers(reader, projectStruct);
						// The dictionaries must exist before Instantiate so registrations made
						// during instantiation have somewhere to go.
						InitializeLocalMembers();
					    Instantiate (projectStruct, null);

						ActionTriggerManager = new TriggerManager (projectStruct);
						// Every project loaded through this path gets a periodic
						// NotificationUpdateAction trigger.
						PeriodicTrigger urlTrigger = new PeriodicTrigger(1000);
						urlTrigger.AddActionToEventQueueItem(new NotificationUpdateAction());
						ActionTriggerManager.AddItem(urlTrigger);

						AnimationManager = new SEAnimationManager(projectStruct);
					}
				}
			}
			catch (Exception e)
			{
				// Failures are only logged, so ActionTriggerManager and AnimationManager can be
				// left null.
				Trace.Debug (e.Message);
			}
		}
		
		/* Generates an array containing the names of all of the panels in the
		 * project's panel folder, in natural sort order, and stores it in panelNames.
		 */
		public void ScanPanels()
		{
			// The scan runs once. Later calls keep the cached names even if the folder changes.
			// HasPanel and Panelgroups read panelNames, so this must run first.
			if (panelNames == null)
			{
				string panelFolder = Util.GetProjectFolder (DeviceUuid, ProjectUuid, Version) + "/panels/";

				try
				{
					string[] files = Directory.GetFiles(panelFolder);

					// Remove the extension '.xml' from the file name
					string[] outFiles = new string[files.Length];
					if (files != null)
					{
						for (int i=0; i<files.Length; i++)
						{
							outFiles[i] = System.IO.Path.GetFileNameWithoutExtension (files[i]);
						}
					}

					// Remove any nulls and reorder
					panelNames = outFiles.ToList().Where(item => item != null).AsEnumerable().OrderBy(item => item, new NaturalSortComparer<string>(true)).ToList().ToArray();
				}
				catch (IOException)
				{
					// DirectoryNotFoundException derives from IOException, so a missing folder
					// gives an empty list here.
					panelNames = new string[0];
					Trace.Debug (String.Format("Path {0} not found", panelFolder));
				}
				catch
				{
					panelNames = new string[0];
				}
			}
		}
		
		public bool HasPanel(string panelName)
		{
			foreach (string name in panelNames)
			{
				if (name == panelName)
					return true;
			}
			return false;
		}
		
		/* GetPanelIndexFromGroup()
		 * 
		 * Takes a panel (eg main3) and returns the index where the 
		 * panel's adjacent panels are stored, and the adjacent panels
		 * themselves. Returns -1 if it is not in any groups. Returns
		 * the panelGroup if it is found in a group. 
		 */
		public int GetPanelIndexFromGroup(string panelName, out int groupIndex, out ArrayList panelGroup)
		{
			// Returns the position inside the group; groupIndex receives the group's index. For
			// example, with groups [[main1,main2,main3],[alarmpanel]], "main3" returns 2 with
			// groupIndex 0.
			int panelID;
			
			for (int j = 0; j < Panelgroups.Count; j++)
			{
				panelID = ((ArrayList)Panelgroups[j]).IndexOf (panelName);
				
				if (panelID != -1)
				{
					panelGroup = (ArrayList)Panelgroups[j];
					groupIndex = j;
					return panelID;
				}
			}
			
			panelGroup = null;
			groupIndex = -1;
			return groupIndex;
		}

		/* PanelGroups
		 * 
		 * A public property that returns an ArrayList of all the distinct panel families.
		 * 
		 * Can be changed by us.
		 */
		public ArrayList Panelgroups
		{
			get
			{
				// Groups are built lazily on first access and never rebuilt. Assign null through
				// the setter to force a rebuild.
				if (panelgroups == null)
				{
					MakePanelGroups();
				}
				return panelgroups;
			}
			set
			{
				panelgroups = value;
			}
		}

		/* MakePanelGroups()
		 * 
		 * LIMITATIONS: This function only supports the linking of panels that are 
		 * 				'child adjacent'.
		 * 
		 * 				If this function is through a series of panels from '1' to '2'
		 * 				to '3' then the current group is created from '1'. If the
		 * 				panels are ordered '1' to '3' to '2' then the current group
		 * 				is created only from panel '1'.
		 * 
		 * 				This limitation can be overcome if adjacent panels are linked
		 * 				bi-directionally. So 'panels1' could have a next panel called
		 * 				'panels2' and 'panels2' could have a previous panel called
		 * 				'panels1'.
		 * 
		 * A private function that goes through the Project.panelGroups and assigns each
		 * panel to its appropriate grouping. If a panel has no adjacent panel it is set
		 * a member of its own grouping. 
		 */
		private int MakePanelGroups()
		{
			// Example: the names [main1, main2, setup1] give
			// [[main1,main2],[setup1],[alarmpanel]]. An empty name list gives [[],[alarmpanel]].
			if (panelgroups == null)
			{
				panelgroups = new ArrayList();
			}
			
			// If the panels were already created, do not create a
			// second set.
			if (panelgroups.Count > 0)
			{
				return panelgroups.Count;
			}
			
			int currPanel = 0;
			panelgroups.Add(new ArrayList());
			
			
			// For every panel in the HMI.Projects.panelNames do 
			for (int j = 0; j < panelNames.Length; j++)
			{
				// The successor may already have been added on the previous pass; this check stops
				// it being added twice.
				if (((ArrayList)panelgroups[currPanel]).IndexOf(panelNames[j]) == -1)
				{
					((ArrayList)panelgroups[currPanel]).Add (panelNames[j]);
				}
				
				string adjacentPanel = NextPanel(panelNames[j]);
					
				// Check to see if the next panel name is in the panel list.
				// Not all systems require all panels.  For instance, top level
				// menu typically doesn't include one.  Also need to make sure
				// we haven't wrapped around the end of the array. 
				if (((j + 1) <= panelNames.Length-1))
				{
					// NextPanel returns null when the successor does not exist. That never equals
					// a name, so a new group starts.
					if (panelNames[j+1] == adjacentPanel)
					{
						((ArrayList)panelgroups[currPanel]).Add (adjacentPanel);
					}
					else
					{
						panelgroups.Add(new ArrayList());
						currPanel++;
					}
				}
			}

			// Deal with the special case panel called "alarmPanel"
			panelgroups.Add(new ArrayList());
			((ArrayList)panelgroups[panelgroups.Count - 1]).Add(ALARM_PANEL_NAME);

			return panelgroups.Count;
		}
		
		/* NextPanel
		 * 
		 * Given the name of a current panel as a string, return the name of
		 * the next panel in the HMIProject. This makes the following
		 * assumptions.
		 * 		1) The panel is named by its family.
		 * 		2) Every member of a panel family is numbered n ... n + 1 with
		 * no skips.
		 */
		public string NextPanel(string panelName)
		{
			return GetAdjacentPanel(panelName, true);
		}
		
		/*
		 * PreviousPanel
		 * 
		 * Given the name of a current panel as a string, return the name of
		 * the previous panel in the HMIProject. This makes the following
		 * assumptions.
		 * 		1) The panel is named by its family.
		 * 		2) Every member of a panel family is numbered n ... n + 1 with
		 * no skips.
		 */
		public string PreviousPanel(string panelName)
		{
			return GetAdjacentPanel(panelName, false);
		}
		
		/*
		 * GetAdjacentPanel
		 * 
		 * Returns the name of the next or previous panel of the same family,
		 * or null if that panel does not exist.
		 */
		public string GetAdjacentPanel(string panelName, bool isNext)
		{
			
			// For example, "main3" gives "main4" or "main2", but only if that name is in
			// panelNames. A name without digits has ID 0, so "main" goes to "main1".
			int currentPanelId = ParsePanelID(panelName);
			string panelFamilyName = ParsePanelName(panelName);
			
			int step = isNext ? 1 : -1;
			
			string adjacentPanel = panelFamilyName + (currentPanelId + step);
			
			// To ensure the new panel actually exists, check it
			if (HasPanel(adjacentPanel))
				return adjacentPanel;
			
			return null;
		}
		
		public CoreStruct LoadPanel(string panelName)
		{
			string nodePath = "Panel";
			string pathToProject = Util.GetProjectFolder (DeviceUuid, ProjectUuid, Version);
			pathToProject = pathToProject + "/panels/" + panelName + ".xml";

			return LoadPanelFromXML(panelName, pathToProject, nodePath);
		}

		public void ShowPanel(string panelName, Transition transition, EaseType easeType)
		{
			if (ProjectListener != null)
			{
				ProjectListener.OnShowPanel (panelName, transition, easeType);
			}
		}

		/// <summary>
		/// Stateful Notifications are stored in the Notification Database.  
		/// A subscriber will subscribe to the NotificationDatabase object if
		/// it wants to receive updates about notifications that are in some state
		/// </summary>
		public bool RegisterNotification(IStatefulNotification isn)
		{
		    if (NotificationDB == null)
		    {
			    return false;
		    }
		    else
		    {
				NotificationDB.RegisterStatefulNotification (isn);
				return true;
		    }
		}

		public void SetCurrentPanel(PanelView panelView)
		{
			currPanel = panelView.coreStruct;
			CurrentPanel = panelView;
		}

		/* ParsePanelName()
		 * 
		 * Given the name of a panel (eg. main3) this function returns the name
		 * only (eg main).
		 */
		public string ParsePanelName(string fullName)
		{
			int idx = -1;
			int i = 0;
			// Length + 1 is a sentinel meaning no digit was found.
			int lowestIdx = fullName.Length + 1;
			
			// The cut is at the first digit anywhere in the name, so "tank2a" gives "tank".
			for (; i <= 9; i++)
			{
				idx = fullName.IndexOf(string.Format("{0}",i));
				if (idx != -1 && idx < lowestIdx)
					lowestIdx = idx;
			}
			
			if (lowestIdx != fullName.Length + 1)
			{
				return fullName.Substring(0, lowestIdx);	
			}
			
			return fullName;
		}

		/* ParsePanelID()
		 * 
		 * Given the name of a panel (eg. main3) this function returns an int 
		 * of the panel number, the id (3).
		 * 
		 */
		public int ParsePanelID(string fullName)
		{
			int idx = -1;
			int i = 0;
			int lowestIdx = fullName.Length + 1;
			
			// Go through the numbers 0-9 and determine the lowest index of any digit.
			// Everything from that index on is parsed as the id number.
			for (; i <= 9; i++)
			{
				idx = fullName.IndexOf(string.Format("{0}",i));
				if (idx != -1 && idx < lowestIdx)
					lowestIdx = idx;
			}
			
			int id = 0;
			if (lowestIdx != fullName.Length + 1)
			{
				try
				{
					// Everything from the first digit on must parse. "main03" gives 3, so its next
					// panel is "main4", not "main04". "tank2a" fails and gives 0.
					id = Convert.ToInt32(fullName.Substring(lowestIdx));
				}
				catch
				{
					Trace.Debug("Error the panel ID did not parse out correctly");
					id = 0;
				}
			}
			else
			{
				return 0;
			}
				
			return id;
		}
		
		// Actual panel load function
		protected CoreStruct LoadPanelFromXML(string panelNameToLoad, string filePath, string nodePath)
		{
			try
			{
				CoreStruct panelStruct = null;
				using XmlTextReader reader = new XmlTextReader(filePath);
				reader.XmlResolver = null;
				reader.WhitespaceHandling = WhitespaceHandling.None;
				reader.MoveToContent();

				// A remote-variable group is begun on every attempt, including ones that then fail
				// the root check.
				CoreObjectFactory.BeginRemoteVariableGroup(); 
				
				if (reader.NodeType.Equals(XmlNodeType.Element))
				{
					if (reader.LocalName == "Panel")
					{
						panelStruct = new CoreStruct(panelNameToLoad, "panel", null);
						reader.Read();
					    // This is set only while this panel's members are being parsed.
					    CoreObjectFactory.panelBeingParsed = panelStruct;
					    CoreObjectFactory.ParseObjectMembers(reader, panelStruct);
					    CoreObjectFactory.panelBeingParsed = null;

					    Trace.Info("Parsing Panel done");	
					    return panelStruct;
					}
				}
				
				Trace.Info("Error parsing '"+panelNameToLoad+"'!"); 	    	
				return null;
			}
			catch(FileNotFoundException)
			{
				// A missing panel file returns null without logging; other errors are logged.
				return null;
			}
			catch (Exception e)
			{
				Trace.Debug (e.Message);
				return null;
			}
		}

		public void AddProjectListener(IProjectListener listener)
		{
			// Only one listener is held; adding another replaces it.
			ProjectListener = listener;
		}

		public void RemoveProjectListener(IProjectListener listener)
		{
			// This clears the listener whatever the argument is.
			ProjectListener = null;
		}

		#region Project level Periodic Events and Variable Links
		public override void SchedulePeriodicEvent(PeriodicEvent periodicEvent)
		{
			periodicEventManager.SchedulePeriodicEvent(periodicEvent);
		}

		public void StartPeriodicActions()
		{
			// ActionTriggerManager is only set when the project XML had a Project root; otherwise
			// this throws.
			ActionTriggerManager.Start();
			periodicEventManager.Start();	// Global scheduler
		}

		public void StopPeriodicActions()
		{
			ActionTriggerManager.Stop();
			periodicEventManager.Stop();	// Global scheduler
		}

		public void EstablishPeriodicEventVariableLinks()
		{
			// Project level periodic events
			periodicEventManager.EstablishVariableLinks();  
		}
		#endregion		

		#region  Conditional Events
		public override void AddConditionalEventReference(string variableReference, ConditionalEvent conditionalEvent)
		{
			// If there are no references to the specified variable yet create an empty list.
			if (variableReference != null)
			{
				// Null references are ignored. The list is created on first use, and the same
				// event can be added more than once.
				if (!conditionalEvents.ContainsKey(variableReference))
				{
					List<ConditionalEvent> newEventList = new List<ConditionalEvent>();
					conditionalEvents.Add(variableReference, newEventList);
				}
		
				// Add the conditional event to the list.
				conditionalEvents [variableReference].Add(conditionalEvent);
			}
		}
			
		public List<ConditionalEvent> GetConditionalEventForVariableRef(string variableRef)
		{
			if (variableRef != null)
			{
				// Returns null rather than an empty list, so callers must check for it.
				if ((conditionalEvents.ContainsKey(variableRef)) && (conditionalEvents[variableRef].Count > 0))
				{
					return conditionalEvents[variableRef];
				}
			}
			return null;
		}
		
		public void EstablishConditionalEventVariableLinks()
		{
			// Run this after all references are added; adding during this enumeration would throw.
			foreach (string variableRef in conditionalEvents.Keys)
			{
                foreach (ConditionalEvent conditionalEvent in conditionalEvents[variableRef])
                {
                    conditionalEvent.EstablishVariableLinks();
                }
			}
		}
		#endregion

		protected int ProcessContinuousActions()
		{
		    // Currently no continuous actions happen.	
		    return 0; 
		}
		
		public override void Dispose()
		{
			// currPanel is disposed only once; base.Dispose runs every time.
			if (!_disposed)
			{
				// Any structures reserved for border actions must be disposed
				if (this.currPanel != null)
				{
					currPanel.Dispose();
					currPanel = null;
				}
			}
			
			base.Dispose ();
		}

		public void ParseURLDataPath(string data)
		{
            // The first character is dropped as a prefix, and an empty string throws here.
            // Lower-casing lets "/Alarm/x" match "alarm".
            var urlParts = data.Substring(1).ToLower().Split (new char[] { '/' }, StringSplitOptions.None);

			// Only the first path segment is checked. The panel is shown through Global.Project,
			// not this instance.
			if (urlParts [0] == ALARM_PAGE_DATA_URL)
			{
				Global.Project.ShowPanel(Project.ALARM_PANEL_NAME, Transition.None, EaseType.None);
			}
		}
			
		#region Static Class Members
		/// <summary>
		/// The lower-case name is used both as the last panel group entry and as the target panel.
		/// </summary>
		public static readonly string ALARM_PANEL_NAME = "alarmpanel";	
		public static readonly string ALARM_PAGE_DATA_URL = "alarm";
		#endregion

		public interface IDataModel
		{
			String StringValue
			{
				get;
				set;
			}

			String Name
			{
				get;
				set;
			}
		}
	}
}
