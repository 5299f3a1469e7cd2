using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace HMI.Utils.Tables
{
	/// <summary>
	/// The project's text tables, read from tables.xml:
	/// &lt;Tables&gt;&lt;Table name="T"&gt;&lt;Row key="K"&gt;&lt;Column name="C"&gt;text&lt;/Column&gt;...&lt;/Row&gt;...&lt;/Table&gt;&lt;/Tables&gt;.
	/// The rows sharing a key are that key's lines, numbered from 0 in file order. A missing file
	/// gives no tables.
	/// </summary>
	public class Tables
	{
		private XElement root;

		public Tables(string path)
		{
			root = File.Exists(path) ? XElement.Load(path) : new XElement("Tables");
		}

		/// <summary>
		/// The text of a column in a key's line, or null when the table, key, line or column is not there.
		/// </summary>
		public string Lookup(string table, string key, int line, string column)
		{
			XElement row = root.Elements("Table").Where(t => (string)t.Attribute("name") == table)
				.Elements("Row").Where(r => (string)r.Attribute("key") == key).ElementAtOrDefault(line);

			return row?.Elements("Column").FirstOrDefault(c => (string)c.Attribute("name") == column)?.Value;
		}
	}
}
