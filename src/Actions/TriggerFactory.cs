/*
 * Builds the trigger subclass that matches a struct, or returns null.
 */
using System;

using HMI.Core;
using HMI.Utils;

namespace HMI.Actions
{
	public static class TriggerFactory
	{
		public static DefaultActionTrigger CreateActionTrigger(CoreStruct coreStruct)
		{			
			// Only structs whose Type is "Trigger" can become triggers.
			if (!coreStruct.Type.Equals(DefaultActionTrigger.TRIGGER_TYPE))
				return null;
				
			// Picks the subclass by Name: "Default", "PropertyChange" or "Periodic". Any other
			// name gives null.
			switch(coreStruct.Name)
			{
				case DefaultActionTrigger.TRIGGER_NAME:
					return new DefaultActionTrigger(coreStruct);
					
				case PropertyChangeTrigger.TRIGGER_NAME:
					return new PropertyChangeTrigger(coreStruct);
					
				case PeriodicTrigger.TRIGGER_NAME:
					return new PeriodicTrigger(coreStruct);
					
				default:
					return null;
			}
		}
	}
}
