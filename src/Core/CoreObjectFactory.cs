using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using HMI.Utils;
using HMI.Variables;

namespace HMI.Core
{
	/// <summary>
	/// The CoreObjectFactory class creates CoreObjects out of the specified XmlTextReader's current position.
	/// </summary>
	public class CoreObjectFactory {
		/// <summary>
		/// Constructor.
		/// </summary>
		private CoreObjectFactory() {
		}

		/// <summary>
		/// Starts a fresh list of remote variable names. Until this is first called the list is
		/// null, and RegisterVariableReference records nothing.
		/// </summary>
		public static void BeginRemoteVariableGroup() {
			referencedRemoteVariables = new List<string>();
		}
		/// <summary>
		/// Returns the live list rather than a copy, so later registrations show up in it. It is
		/// null before the first BeginRemoteVariableGroup.
		/// </summary>
		public static List<string> GetReferencedRemoteVariables() {
			return referencedRemoteVariables;
		}
		/// <summary>
		/// There is no de-duplication: a variable referenced several times is added once per
		/// reference.
		/// </summary>
		public static void RegisterVariableReference(string name) {
			if(referencedRemoteVariables != null) {
				referencedRemoteVariables.Add(name);
			}
		}

		/// <summary>
		/// This function reads a sequence of CoreObjects from the XmlTextReader and appends them to the parent CoreArray.
		/// On entry, the reader should be positioned on the tag for the Array element.
		/// On exit, the reader will be positioned after the closing tag for the Array element.
		/// </summary>
		public static void ParseArrayElements(XmlTextReader r, CoreArray parentArray) {
				r.MoveToContent();
				// Stops on the first end tag at this level, which is the parent's own end tag. The
				// reader is left there, where the caller's finally block expects it. Each
				// ParseOneMember call ends on its child's end tag, and the Read below steps past
				// it.
				while(r.NodeType != XmlNodeType.EndElement) {
					if(r.NodeType == XmlNodeType.Element) {
						// Text and other non-element nodes between children are skipped.
						CoreObject obj = ParseOneMember(r);
						if(obj != null) {
							parentArray.AppendElement(obj);
						}
					}

					r.Read();
					r.MoveToContent();
				}
		}
		
		/// <summary>
		/// This function reads a sequence of CoreObjects from the XmlTextReader and returns them as the members of
		/// the parent CoreStruct.
		/// On entry, the reader should be positioned on the tag for the parent.
		/// On exit, the reader will be positioned after the closing tag for the parent.
		/// </summary>
		public static void ParseObjectMembers(XmlTextReader r, CoreStruct parentStruct) {
			// Same walk as ParseArrayElements. AddMember drops a member whose name is already
			// present, so the first occurrence of a name wins.
			r.MoveToContent();
			while(r.NodeType != XmlNodeType.EndElement) {
				if(r.NodeType == XmlNodeType.Element) {
					CoreObject mem = ParseOneMember(r);
					if(mem != null) {
						parentStruct.AddMember(mem);
					}
				}

				r.Read();
				r.MoveToContent();
			}
		}

		/// <summary>
		/// This function returns true if the specified name has the format @Exp:<expression>
		/// </summary>
		public static bool IsExpression(string name) {
			if(Util.StartsWithChars("@Exp:", name)) {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// This function skips past leading open paren characters and returns the resulting string.
		/// </summary>
		protected static string SkipOpenParens(string s) {
			if(s.Length > 0) {
				int i = 0;
				if(s.Length > 0) {
					// Counts leading '(' only. For example, "((@Var:A" gives i = 2 and returns
					// "@Var:A".
					while(s[i] == '(') {
						i++;
					}
				}
				if(i > 0) {
					s = s.Substring(i);
				}
			}

			return s;
		}

		/// <summary>
		/// This function returns true if the specified name has the format @Kind:<reference> where <reference> is either
		/// a full or a relative reference (i.e., the name starts with a '@' character).
		/// </summary>
		public static bool IsCoreValueReference(string name) {
			// Parens are skipped so that a member access such as "(@Part:A).B" is still recognised
			// as a value reference.
			name = SkipOpenParens(name);
			// Both '@' and '$' mark a value reference. Only '@' also requests change notifications
			// (see IsReferenceNotificationRequested).
			if(Util.StartsWithChars("@", name) || Util.StartsWithChars("$", name)) {
				// Trim off the leading '@' or '$'
				name = name.Substring(1);

				// The colon is part of each match, so a bare "@Panel" is not a reference.
				if((Util.StartsWithChars("Project:", name) ||
								Util.StartsWithChars("Panel:", name) ||
								Util.StartsWithChars("Part:", name) ||
						Util.StartsWithChars("Var:", name))) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// This function returns true if the specified name has the format #Kind:Path
		/// </summary>
		public static bool IsCoreObjectReference(string name) {
			name = SkipOpenParens(name);
			// Object references use '#', and unlike value references they have no Var kind.
			if(Util.StartsWithChars("#", name)) {
				// Trim off the leading '#'
				name = name.Substring(1);

				if(Util.StartsWithChars("Project:", name) ||
						Util.StartsWithChars("Panel:", name) ||
						Util.StartsWithChars("Part:", name)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// This function returns true if the first character of the given string is an '@' character.
		/// Caller should validate the string content with one of the other functions in this class.
		/// </summary>
		public static bool IsReferenceNotificationRequested(string name) {
			// Leading parens are not skipped here, so "(@Part:A).B" never requests notification.
			return Util.StartsWithChars("@", name);
		}

		/// <summary>
		/// This function finds the referenced object described by the reference string and returns it.
		/// If no such object exists (e.g., if a local reference doesn't exist in the current panel),
		/// this function returns null.
		/// </summary>
		public static IValue FindReferencedCoreValue(string reference, out CoreValueRefType refType, 
				CoreStruct part = null, CoreStruct panel = null) {
			// A value of the form "(inner).member" resolves in two steps. The inner text must
			// resolve to a CoreValueRef whose target is a struct or a Variable, and the member is
			// then looked up inside that target.
			if(Util.StartsWithChars("(", reference)) {
				// The last ')' is used so that nested parens stay in the inner text. The member
				// starts two characters later. For example, "(@Part:A).B" gives inner "@Part:A"
				// and member "B".
				int matchingParen = reference.LastIndexOf(')');
				string origStructString = reference.Substring(1, matchingParen - 1);
				string newMemberString = reference.Substring(matchingParen + 2);

				// When the member is found, refType keeps the kind set by this inner lookup.
				IValue firstLevelRef = FindReferencedCoreValue(origStructString, out refType, part, panel);
				if(firstLevelRef != null && firstLevelRef is CoreValueRef) {
					CoreValueRef l = (CoreValueRef)firstLevelRef;
					if(l.ReferencedObject is CoreStruct) {
						CoreObject secondLevelRef = ((CoreStruct)l.ReferencedObject).FindObject(newMemberString);
						if(secondLevelRef is IValue) {
							return (IValue)secondLevelRef;
						}
					} else if(l.ReferencedObject is Variable) {
						CoreObject secondLevelRef = ((Variable)l.ReferencedObject).coreStruct.FindObject(newMemberString);
						if(secondLevelRef is IValue) {
							return (IValue)secondLevelRef;
						}
					}
				}
			} else {
				// Drops the leading '@' or '$'. refKind keeps its colon: "@Panel:Title" gives
				// refKind "Panel:" and reference "Title".
				reference = reference.Substring(1);
				// With no colon, IndexOf gives -1 and refKind is empty. No case then matches, and
				// null is returned.
				string refKind = reference.Substring(0, reference.IndexOf(":") + 1);
				reference = reference.Substring(refKind.Length);

				switch(refKind) {
					case "Project:":
						// Project references are not looked up. The path text itself comes back as
						// a string value.
						CoreValueString proj = new CoreValueString("String", reference);
						refType = CoreValueRefType.ProjectRef;
						return proj;
					case "Panel:":
						if(panel != null) {
							CoreObject panelMem = panel.FindObject(reference);
							// Only CoreValue members qualify; a struct of that name gives null.
							if(panelMem is CoreValue) {
								refType = CoreValueRefType.PanelRef;
								return (CoreValue)panelMem;
							}
						}
						break;
					case "Part:":
						if(part != null) {
							CoreObject partMem = part.FindObject(reference);
							if(partMem != null && partMem is CoreValue) {
								refType = CoreValueRefType.PartRef;
								return (CoreValue)partMem;
							}
						}
						break;
					case "Var:":
						// Only the first dot matters. "Tank.Level" reads member Level of variable
						// Tank, and "Tank" alone means its Value member. "Tank.A.B" reads A.
						string[] pathSections = reference.Split('.');
						string remainingVarName = "";
						string varName = pathSections[0];
						if(pathSections.Length > 1) {
							remainingVarName = pathSections[1];
						} else {
							remainingVarName = "Value";
						}

						// look up the variable in the project global list of variables
						if(Global.Project != null && Global.Project.Variables.ContainsKey(varName)) {
							Variable foundVar = Global.Project.Variables[varName];
							if(foundVar != null) {
								CoreStruct varStruct = foundVar.coreStruct;
								if(varStruct != null) {
									CoreObject varDevice = varStruct.GetMember("Device");
									CoreObject member = varStruct.GetMember(remainingVarName);
									if(member != null && member is CoreValue) {
										// The default Value member returns the Variable itself
										// rather than the member. It counts as remote only when
										// the variable's struct has a Device member.
										if(remainingVarName == "Value") {
											refType = (varDevice != null) ? CoreValueRefType.RemoteVarRef : CoreValueRefType.LocalVarRef;
											if(refType == CoreValueRefType.RemoteVarRef) {
												// let the cleanup code know that it needs to destroy this on panel transition
												RegisterVariableReference(varName);
											}
											return foundVar;
										} else {    // Not the default ".Value" member
											// Any other member is typed as local, yet its variable
											// is still registered in the remote list.
											refType = CoreValueRefType.LocalVarRef;
											RegisterVariableReference(varName);
											return (CoreValue)member;
										}
									}
								}
							}
						}

						// An unknown variable does not give null: the original text comes back as
						// a string value, so the caller builds a bound reference to that text.
						refType = CoreValueRefType.InvalidRef;
						return new CoreValueString("String", "@Var:" + reference);
				}
			}

			// was not able to find a matching object, so return null
			refType = CoreValueRefType.InvalidRef;
			return null;
		}

		/// <summary>
		/// This function finds the referenced object described by the reference string and returns it.
		/// If no such object exists (e.g., if a local reference doesn't exist in the current panel),
		/// this function returns null.
		/// </summary>
		public static CoreObject FindReferencedCoreObject(string reference, out CoreObjectRefType refType, CoreStruct part = null) {
			// Same two-step form as FindReferencedCoreValue, except that the member is returned
			// whatever its type.
			if(Util.StartsWithChars("(", reference)) {
				int matchingParen = reference.LastIndexOf(')');
				string origStructString = reference.Substring(1, matchingParen - 1);
				string newMemberString = reference.Substring(matchingParen + 2);

				CoreObject firstLevelRef = FindReferencedCoreObject(origStructString, out refType, part);
				if(firstLevelRef != null && firstLevelRef is CoreValueRef) {
					CoreValueRef l = (CoreValueRef)firstLevelRef;
					if(l.ReferencedObject is CoreStruct) {
						return ((CoreStruct)l.ReferencedObject).FindObject(newMemberString);
					} else if(l.ReferencedObject is Variable) {
						return ((Variable)l.ReferencedObject).coreStruct.FindObject(newMemberString);
					}
				}
			} else {
				reference = reference.Substring(1);
				string refKind = reference.Substring(0, reference.IndexOf(":") + 1);
				reference = reference.Substring(refKind.Length);

				switch(refKind) {
					case "Project:":
						CoreValueString projObj = new CoreValueString("String", reference);
						refType = CoreObjectRefType.ProjectRef;
						return projObj;
					case "Panel:":
						// Unlike the value lookup, this uses the project's current panel rather
						// than a passed-in one, so Global.Project must be set.
						CoreStruct panel = Global.Project.currPanel;
						if(panel != null) {
							CoreObject obj = panel.FindObject(reference);
							if(obj is CoreValue) {
								refType = CoreObjectRefType.PanelRef;
								return obj;
							}
						}
						break;
					case "Part:":
						if(part != null) {
							CoreObject partMem = part.FindObject(reference);
							// Part members of any type are returned, not only values.
							if(partMem != null) {
								refType = CoreObjectRefType.PartRef;
								return partMem;
							}
						}
						break;
				}
			}

			// was not able to find a matching object, so return null
			refType = CoreObjectRefType.InvalidRef;
			return null;
		}
		
		/// <summary>
		/// The ParseOneMember function is the key entry point for this class. It parses all kinds of CoreObjects,
		/// including CoreArray (potentially full of CoreObjects), CoreStruct (potentially with member CoreObjects),
		/// and CoreValue objects.
		/// </summary>
		public static CoreObject ParseOneMember(XmlTextReader r) {
			// Precondition: the reader is on the member's start tag. On return it is on that
			// member's end tag at the same depth.
			if(r.NodeType != XmlNodeType.Element) {
				throw new XmlException("ParseOneMember: Invalid XmlTextReader position");
			}

			// The finally block reads forward to an end tag at this depth, whatever happened
			// inside the try.
			int callDepth = r.Depth;

			CoreObject obj = null;
			try {
				// get the kind of the current section and its type or name attribute
				string kind = r.LocalName;
				// The name falls back from name to type to ID, then to the tag itself. For
				// example, <Int>5</Int> gets the name "Int".
				string memberName = r.GetAttribute("name") ?? r.GetAttribute("type") ?? r.GetAttribute("ID") ?? r.LocalName;
				Trace.Info("<" + kind + " name='" + memberName + "'>");
				string arrayElementsType = r.GetAttribute("of");
				bool elementsTypeIsValid = false;
				// The of attribute counts only on an Array tag. The element's text then holds all
				// of the values inline.
				if(arrayElementsType != null && kind == "Array") {
					elementsTypeIsValid = true;
				}

				r.Read();
				r.MoveToContent();

				// String-like unquoted contents are on char data nodes of the same depth as the kind
				// Struct and Array contents are on deeper depth element nodes
				string memberContents = null;
				// Text directly under the tag is a scalar value. The exception is an inline typed
				// array, whose text is parsed below instead.
				if(r.NodeType == XmlNodeType.Text && !elementsTypeIsValid) {
					memberContents = r.Value;
				} else if(r.NodeType == XmlNodeType.EndElement  && kind == "String") {
					// This is a more efficient way to represent an empty string
					memberContents = "";
				} else {
					// Arrays and structs return from inside the try. The finally still runs and
					// moves the reader to the end tag.
					if(IsArray(kind)) {
						if(elementsTypeIsValid) {
							// r.Value is the whole text node; splitting it is left to the Util
							// parse functions.
							memberContents = r.Value;
							Trace.Info("arrayType=" + arrayElementsType + " data=>" + memberContents + "<");
							switch(arrayElementsType) {
								case "Float":
									float[] floatArr = Util.ParseFloatArray(memberContents);
									CoreArray floatArray = new CoreArray(memberName);
									floatArray.AppendFloatValues(floatArr);
									obj = floatArray;
									break;
								case "Double":
									double[] doubleArr = Util.ParseDoubleArray(memberContents);
									CoreArray doubleArray = new CoreArray(memberName);
									doubleArray.AppendDoubleValues(doubleArr);
									obj = doubleArray;
									break;
								case "Bool":
									bool[] boolArr = Util.ParseBoolArray(memberContents);
									CoreArray boolArray = new CoreArray(memberName);
									boolArray.AppendBoolValues(boolArr);
									obj = boolArray;
									break;
								case "Int":
									int[] intArr = Util.ParseIntArray(memberContents);
									CoreArray intArray = new CoreArray(memberName);
									intArray.AppendIntValues(intArr);
									obj = intArray;
									break;
								case "Long":
									long[] longArr = Util.ParseLongArray(memberContents);
									CoreArray longArray = new CoreArray(memberName);
									longArray.AppendLongValues(longArr);
									obj = longArray;
									break;
								case "Color":
									// Color arrays are stored as ints parsed from hex text.
									int[] colorArr = Util.ParseHexIntArray(memberContents);
									CoreArray colorArray = new CoreArray(memberName);
									colorArray.AppendIntValues(colorArr);
									obj = colorArray;
									break;
								default:
									throw new XmlParserException(r);
							}
						} else {
							CoreArray theArray = new CoreArray(memberName);
							ParseArrayElements(r, theArray);
							obj = theArray;
						}
					} else {
						// The member is an element with child elements - a CoreStruct

						Trace.Info("Creating CoreObject: name=" + memberName + " type=" + kind);
						CoreStruct theStruct = new CoreStruct(memberName, kind);
						// A part stays pushed while its members are parsed, so @Part: and #Part:
						// references inside it resolve against the nearest enclosing part.
						if(IsPartType(kind)) {
							partsStack.Push(theStruct);
						}

						try {
							if(r.NodeType == XmlNodeType.Element) 		// <Struct></Struct> isn't skipped in a
								ParseObjectMembers(r, theStruct); 		// config file without this check (solvable with a <Struct/>)
						} finally {
							// Popped also when a member fails, so no later parse finds this part.
							if(IsPartType(kind)) {
								partsStack.Pop();
							}
						}
						obj = theStruct;
					}
					return obj;
				}

				// References and expressions are checked before the kind switch, so reference text
				// in an Int element never reaches Int32.Parse. Value references are tested first.
				if(IsCoreValueReference(memberContents)) {
					CoreValueRefType refType;
					CoreStruct part = null;
					if(partsStack.Count > 0)
						part = partsStack.Peek();
					// panelBeingParsed must be set by the caller. While it is null, @Panel:
					// lookups find nothing.
					IValue refObj = FindReferencedCoreValue(memberContents, out refType, part, panelBeingParsed);
					// A target found now gives a bound reference. Otherwise only the text and the
					// current part are kept.
					if(refObj != null) {
						bool refNotify = IsReferenceNotificationRequested(memberContents);
						obj = new CoreValueRef(refObj, memberName, kind, refNotify, refType) {
							Panel = panelBeingParsed
						};
					} else {
						obj = new CoreValueRef(memberContents, memberName, kind, part) {
							Panel = panelBeingParsed
						};
					}
				} else if(IsCoreObjectReference(memberContents)) {
					CoreStruct part = null;
					if(partsStack.Count > 0)
						part = partsStack.Peek();
					obj = new CoreObjectRef(memberContents, memberName, kind, part);
				} else if(IsExpression(memberContents)) {
					CoreStruct part = null;
					if(partsStack != null)
						if(partsStack.Count > 0)
							part = partsStack.Peek();
					obj = new HMI.Expressions.Expression(memberContents, kind, part) { Name = memberName };
				} else {
					switch(kind) {
						case "Double":
							// The invariant culture makes "1.5" parse with '.' as the decimal
							// point whatever the device locale.
							double d = Double.Parse(memberContents, System.Globalization.NumberFormatInfo.InvariantInfo);
							obj = new CoreValueDouble(memberName, d);
							break;
						case "Float":
							float f = Single.Parse(memberContents, System.Globalization.NumberFormatInfo.InvariantInfo);
							obj = new CoreValueFloat(memberName, f);
							break;
						case "Bool":
							bool v = Util.ParseBool(memberContents);
							obj = new CoreValueBool(memberName, v);
							break;
						case "Int":
							int i;
							// Hex is accepted with a 0x or # prefix: "0x1F" and "#1F" both give
							// 31. Base-16 Convert.ToInt32 accepts the 0x prefix itself.
							if(Util.StartsWithChars("0x", memberContents)) {
								i = Convert.ToInt32(memberContents, 16);
							} else if(Util.StartsWithChars("#", memberContents)) {
								i = Convert.ToInt32(memberContents.Substring(1), 16);
							} else {
								i = Int32.Parse(memberContents);
							}
							obj = new CoreValueInt(memberName, i);
							break;
						case "Long":
							long l = Int64.Parse(memberContents);
							obj = new CoreValueLong(memberName, l);
							break;
						case "Color":
							obj = new CoreValueColor(memberName, memberContents);
							break;
						case "String":
							obj = new CoreValueString(memberName, memberContents);
							break;
						default:
							throw new XmlParserException(r);
					}
				}
			} catch(Exception e) {
				// Any failure, including one from a nested member, is rethrown as an
				// XmlParserException built from the reader. The original exception is only logged.
				Trace.Debug(e.Message);
				throw new XmlParserException(r);
			} finally {
				// Consumes whatever content was not read, such as trailing text or comments. The
				// caller's loop then steps past the end tag.
				while(r.NodeType != XmlNodeType.EndElement || callDepth > r.Depth) {
					r.Read();
					r.MoveToContent();
				}

				// The loop also stops on a deeper end tag, for example when scalar text is
				// followed by a child element with content. That case is reported here.
				if(callDepth != r.Depth) {
					throw new XmlException("End ParseOneMember: Invalid XmlTextReader state");
				}
			}
			return obj;
		}

		/// <summary>
		/// This function returns true if the kind is a member of a set of known Array kinds
		/// </summary>
		private static bool IsArray(string type) {
			// These tag names are read as lists of child members rather than as structs.
			if(type == "Array" || type == "Triggers" || type == "Actions" || type == "Animations" || type == "OnFinishActions") {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// This function returns true if a string is equal to any of the known part types
		/// </summary>
		public static bool IsPartType(string typeName) {
			// Only these tag names push onto partsStack. Other structs nested in a part leave the
			// enclosing part current.
			if(typeName == "Part" || typeName == "SliderPart" || typeName == "BarGraphPart" || typeName == "SwitchPart" || typeName == "CircularGaugePart") {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Static and shared by every call, with the innermost enclosing part on top.
		/// </summary>
		private static Stack<CoreStruct> partsStack = new Stack<CoreStruct>();
		private static List<string> referencedRemoteVariables = null;
		public static CoreStruct panelBeingParsed = null;
	}
}
