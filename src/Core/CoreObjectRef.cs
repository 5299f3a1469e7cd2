using System;
using System.Collections.Generic;
using HMI.Utils;

namespace HMI.Core
{
	/// <summary>
	/// Represents a reference to another CoreObject.
	/// </summary>
	public class CoreObjectRef : CoreObject {
		public string refStr;
		public CoreObjectRefType RefType { get; set; }
		public CoreStruct Part { get; set; }

		public override string Type {
			get { return this.ReferencedObject != null ? this.ReferencedObject.Type : base.Type; }
			set { base.Type = value; }
		}

		/// <summary>
		/// Caps the subscription at one handler, so Dispose removes exactly what was added.
		/// </summary>
		private int refCounter;
		protected CoreObject _referencedObject;
		public virtual CoreObject ReferencedObject {
			get {
				// Resolved lazily on first access. A failed lookup leaves the field null, so the
				// lookup is repeated on every get.
				if(_referencedObject == null) {
					CoreObjectRefType r;
					_referencedObject = CoreObjectFactory.FindReferencedCoreObject(refStr, out r, Part);
					this.RefType = r;

					// Subscribes only for '@' references, and only once.
					if(_referencedObject != null && CoreObjectFactory.IsReferenceNotificationRequested(this.refStr) && refCounter == 0) {
						_referencedObject.Changed += new ChangedEventHandler(OnChanged);
						refCounter++;
					}
				}
				return this._referencedObject;
			}
			// Assignment has no effect; the target comes from the constructor or from the lookup.
			set {
			}
		}

		public CoreObjectRef(CoreObject refObj, string name, string type, bool enableNotifications, CoreObjectRefType refType, CoreObject parent = null)
				: base(name, type, parent) {
			this._referencedObject = refObj;
			this.RefType = refType;

			this.refCounter = 0;
			if(enableNotifications && refCounter == 0) {
				this.ReferencedObject.Changed += new ChangedEventHandler(this.OnChanged);
				refCounter++;
			}
		}

		public CoreObjectRef(string reference, string name, string type, CoreStruct part, CoreObject parent = null)
				: base(name, type, parent) {
			this.refStr = reference;
			this.Part = part;

			this.refCounter = 0;
		}

		/// <summary>
		/// This function finds the object within this object named by the path.
		/// </summary>
		public override CoreObject FindObject(List<string> namePathList) {
			if(this.ReferencedObject is CoreStruct || this.ReferencedObject is CoreArray || this.ReferencedObject is CoreValueRef) {
				return ReferencedObject.FindObject(namePathList);
			} else {
				return null;
			}
		}

		/// <summary>
		/// This function forwards a Changed event if a referenced object's Changed event fired
		/// </summary>
		public void OnChanged(object sender, EventArgs e) {
			FireChanged();
		}

		/// <summary>
		/// This function returns a debug string
		/// </summary>
		public override string DebugString() {
			return "NOT IMPLEMENTED";
		}

		/// <summary>
		/// This function cleans up all references on this object
		/// </summary>
		public override void Dispose() {
			if(!this._disposed) {
				// unregister from referenced object if this reference was under notification
				if(this._referencedObject != null)
					while(refCounter > 0) {
						_referencedObject.Changed -= new CoreObject.ChangedEventHandler(OnChanged);
						refCounter--;
					}

				Part = null;
			}
			base.Dispose();
		}
	}
}
