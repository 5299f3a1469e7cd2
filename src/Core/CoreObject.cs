/*
 * Base type for the HMI object tree. Each object has a name, a type tag and a parent link, and
 * raises Changed through FireChanged. Dotted or indexed paths are resolved by splitting them into
 * segments that overriding FindObject methods consume one at a time.
 */
using System;
using System.Collections.Generic;

using HMI.Utils;

namespace HMI.Core
{
	/// <summary>
	/// Base class for all HMI objects
	/// </summary>
	public abstract class CoreObject
	{
		protected int TransactionDepth {get;set;}
		public bool _disposed;
		
		public delegate void ChangedEventHandler(object sender, EventArgs e);
		
		public event ChangedEventHandler Changed;

		public CoreObject Parent {get;set;}
		
		public virtual string Name {get;set;}
		public virtual string Type {get;set;}

		public bool IsInTransaction {
			get {
				return TransactionDepth > 0;
			}
		}

		public CoreObject(string name, string type, CoreObject parent=null)
		{
			Name = name;
			Type = type;
			Parent = parent;
			TransactionDepth = 0;
			_disposed = false;
		}

		public virtual void FireChanged()
		{
			if (Changed!=null)
				Changed(this,EventArgs.Empty);
		}

		/// <summary>
		/// Splits on '.', '[' and ']' and drops empty pieces, so "Pump.Levels[2]" becomes
		/// ["Pump","Levels","2"]. A null path returns null.
		/// </summary>
		public CoreObject FindObject(string namePath)
		{
			if(namePath == null) {
				return null;
			} 
			char[] separators = new char[]{'.', '[', ']'};
			List<string> nameList = new List<string>(namePath.Split(separators, StringSplitOptions.RemoveEmptyEntries));
			return FindObject(nameList);
		}

		/// <summary>
		/// Objects that do not override this end the search here with null.
		/// </summary>
		public virtual CoreObject FindObject(List<string> namePathList)
		{
			return null;
		}

		/// <summary>
		/// Release Resources
		/// </summary>
		public virtual void Dispose() {
			if(!_disposed) {
				_disposed = true;
			}
		}

		/// <summary>
		/// Return a debug string for this object.
		/// </summary>
		public abstract string DebugString();
	}

}
