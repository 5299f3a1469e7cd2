using System;
using System.Xml;

namespace HMI.Core
{
	/// <summary>
	/// A project file the parser cannot take, naming the line and position the reader stands at.
	/// </summary>
	public class XmlParserException : Exception
	{
		public XmlParserException(XmlTextReader reader)
			: base(string.Format("XML parse error at line {0}, position {1}", reader.LineNumber, reader.LinePosition))
		{
		}
	}
}
