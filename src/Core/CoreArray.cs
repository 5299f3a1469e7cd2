using System;
using System.Collections.Generic;

using HMI.Utils;

namespace HMI.Core
{
	/// <summary>
	/// Class representing an Array in the HMI.
	/// </summary>
	public class CoreArray:CoreObject
	{
		/// <summary>
		/// The CoreObject elements in this CoreArray.
		/// </summary>
		public List<CoreObject> elements;

		public int Count
		{
			get {
				return elements.Count;
			}
		}

		public CoreArray(string name, CoreObject parent = null):
		base(name, "Array", parent)
		{
			elements = new List<CoreObject>();
		}
			

		/// <summary>
		/// Gets or sets the CoreObject at the specified index.
		/// </summary>
		/// <param name="i">The zero-based index element to get or set.</param>
		public CoreObject this[int i]
		{
			get {
				return elements[i];
			}
			// Only indices 0..Count-1 work. Index Count does not append; the list throws and the
			// exception is caught and logged. The replaced element is detached from this parent. A
			// null value is stored before value.Parent throws, so null ends up in the array.
			set {
				try {
					CoreObject existingItem = null;
					if((i < Count) && (i>=0))
					{
						if (elements[i] != null)
						{
							existingItem = elements[i];
							existingItem.Parent = null;
						}
						elements[i] = value;
					} else {
						elements[i] = value;
					}
					value.Parent = this;
				}
				catch (Exception ex){
					Trace.Debug("Invalid array index "+i+" exception:"+ex.StackTrace);
				}
			}
		}
			
		/// <summary>
		/// Appends the new element to end of this CoreArray.
		/// </summary>
		/// <param name="newElement">New element to append to this array.</param>
		public void AppendElement(CoreObject newElement)
		{
			elements.Add(newElement);
			newElement.Parent = this;
		}

		/// <summary>
		/// Removes the given element from this CoreArray.
		/// </summary>
		/// <param name="elementToRemove">The element to remove from this array.</param>
		public void RemoveElement(CoreObject elementToRemove)
		{
			// The element must be in the array, otherwise IndexOf gives -1 and RemoveAt throws.
			int index = elements.IndexOf(elementToRemove);
			elements.RemoveAt(index);
			elementToRemove.Parent = null;
		}

		/// <summary>
		/// Removes the given element from this CoreArray.
		/// </summary>
		/// <param name="index">The index of the element to remove from this array.</param>
		public void RemoveElementAt(int index)
		{
			// The index must be in range, otherwise this throws before anything changes.
			CoreObject elementToRemove = elements[index];
			elements.RemoveAt(index);
			elementToRemove.Parent = null;
		}

		public override CoreObject FindObject(List<string> namePathList)
		{
			CoreObject target = null;
			int index;
			// A numeric segment is an index and throws when out of range; any other segment
			// matches the first element with that name. For example, "3.Speed" gives element 3,
			// then its member Speed.
			if(Int32.TryParse(namePathList[0], out index)) {
				target = this[index];
			} else {
				for(int i=0;i<elements.Count;i++) {
					if(elements[i].Name == namePathList[0]) {
						target = elements[i];
						break;
					}
				}
			}
			if(target != null) {
				// Consumes the caller's list in place.
				namePathList.RemoveAt(0);
				if(namePathList.Count >= 1) { 
					target = target.FindObject(namePathList);
				}
				return target;
			}
			return null;
		}

		// integer values
		public void AppendIntValues(int[] values)
		{
			for(int i = 0; i < values.Length; i++) {
				// Names restart at "0" on every call, so appending to a non-empty array repeats
				// names.
				CoreValue cv = new CoreValueInt(i.ToString(),values[i],parent:this);
				AppendElement(cv);
			}
		}

		// longs values
		public void AppendLongValues(long[] values)
		{
			for(int i = 0; i < values.Length; i++) {
				CoreValue cv = new CoreValueLong(i.ToString(),values[i],parent:this);
				AppendElement(cv);
			}
		}

		// float values
		public void AppendFloatValues(float[] values)
		{
			for(int i = 0; i < values.Length; i++) {
				CoreValue cv = new CoreValueFloat(i.ToString(),values[i],parent:this);
				AppendElement(cv);
			}
		}

		// double values
		public void AppendDoubleValues(double[] values)
		{
			for(int i = 0; i < values.Length; i++) {
				CoreValue cv = new CoreValueDouble(i.ToString(),values[i],parent:this);
				AppendElement(cv);
			}
		}

		// boolean values
		public void AppendBoolValues(bool[] values)
		{
			for(int i = 0; i < values.Length; i++) {
				CoreValue cv = new CoreValueBool(i.ToString(),values[i],parent:this);
				AppendElement(cv);
			}
		}
		
		// get values as arrays
		public int[] GetValuesAsIntArray()
		{
			try {
				// Any element that is not a CoreValue makes the result null. An empty array gives
				// an empty result.
				int[] cvs = new int[Count];
				for(int i=0;i<Count;i++) 
				{
					CoreValue cv = (CoreValue)elements[i];
					cvs[i] = cv.ValueAsInt();
				}
				return cvs;
			}
			catch(InvalidCastException) {
				return null;
			}
		}

		public long[] GetValuesAsLongArray()
		{
			try {
				long[] cvs = new long[Count];
				for(int i=0;i<Count;i++) 
				{
					CoreValue cv = (CoreValue)elements[i];
					cvs[i] = cv.ValueAsLong();
				}
				return cvs;
			}
			catch(InvalidCastException) {
				return null;
			}
		}
		
		public float[] GetValuesAsFloatArray()
		{
			try {
				float[] cvs = new float[Count];
				for(int i=0;i<Count;i++) 
				{
					CoreValue cv = (CoreValue)elements[i];
					cvs[i] = cv.ValueAsFloat();
				}
				return cvs;
			}
			catch(InvalidCastException) {
				return null;
			}
		}
		
		public double[] GetValuesAsDoubleArray()
		{
			try {
				double[] cvs = new double[Count];
				for(int i=0;i<Count;i++) 
				{
					CoreValue cv = (CoreValue)elements[i];
					cvs[i] = cv.ValueAsDouble();
				}
				return cvs;
			}
			catch(InvalidCastException) {
				return null;
			}
		}
		
		public bool[] GetValuesAsBoolArray()
		{
			try {
				bool[] cvs = new bool[Count];
				for(int i=0;i<Count;i++) 
				{
					CoreValue cv = (CoreValue)elements[i];
					cvs[i] = cv.ValueAsBool();
				}
				return cvs;
			}
			catch(InvalidCastException) {
				return null;
			}
		}
		
		public override string DebugString()
		{
			string str = String.Format("{0}[{2}] {1} = [\n", Type, Name, Count);
			for(int i=0;i<Count;i++) 
			{
				string str2 = elements[i].ToString();
				str2 = Util.IndentLines(str2, 4);
				str+=String.Format("{0}",str2);
				if(i<(Count-1)) {
					str+=",\n";
				}
			}
			str+="]";
			return str;
		}
	}
}
