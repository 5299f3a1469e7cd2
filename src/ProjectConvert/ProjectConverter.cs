/*
 * Upgrades a project folder to the current format version and writes the result to a second
 * folder. ConvertProject reads the Version attribute from project.xml into the static
 * projectVersion, then loads and rewrites each panel file through ConvertPanel, which decides
 * which upgrade steps to apply by comparing against that field. ExportXml then copies project.xml
 * (with its version raised), tables.xml and the images tree, and saves the converted panels.
 * ConvertProject must set projectVersion before the other methods read it. Failures print "NG" to
 * the console.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;


namespace ProjectConvert
{
	public class ProjectConverter
	{
        /// <summary>
        /// Starts at CURRENT_VERSION and is overwritten with the value from project.xml;
        /// ConvertPanel and ExportXml read it after that.
        /// </summary>
        public static int projectVersion = CURRENT_VERSION;

		public ProjectConverter()
		{
		}

        public const int VERSION_1 = 1;						// Beginning
        public const int VERSION_2 = 2;						// [20140821]
        public const int VERSION_3 = 3;						// [20141107]    // indexed expressions convert "$Var:" -> "@Var:"

        /// <summary>
        /// The highest project version accepted as input and the value written into the exported
        /// project.xml.
        /// </summary>
        public const int CURRENT_VERSION = VERSION_3;

        /// <summary>
        /// args[0] is the source project folder and args[1] the destination folder; any other
        /// argument count returns without output.
        /// </summary>
        public static void ConvertProject(string[] args)
        {
            if (args.Length != 2)
            {
                return;
            }

            string orgDir = Directory.GetCurrentDirectory();

            XPathDocument projectDoc;
            XPathNavigator projectNav = null;
            try
            {
                // Every failure here is caught, including a missing file, malformed XML, a missing
                // Project root (GetAttribute on null), and a missing or non-numeric Version,
                // because Convert.ToInt32 throws on the empty string GetAttribute returns.
                projectDoc = new XPathDocument(Path.Combine(args[0], "project.xml"));
                if (projectDoc != null)
                {
                    projectNav = projectDoc.CreateNavigator().SelectSingleNode("Project");
                    projectVersion = Convert.ToInt32(projectNav.GetAttribute("Version", projectNav.NamespaceURI));
                    // A project newer than this converter is rejected rather than downgraded.
                    if (projectVersion > CURRENT_VERSION)
                    {
                        projectNav = null;
                    }
                }
            }
            catch
            {
                projectNav = null;
            }
            if (projectNav == null)
            {
                System.Console.WriteLine("NG");
                return;
            }

            // load panel.xml
            Dictionary<string, XmlDocument> panelInfo = new Dictionary<string, XmlDocument>();
            // Only panel*.xml files directly inside panels are taken, and the key is the name
            // without extension, e.g. "panel3" from panel3.xml; that key becomes the output file
            // name.
            string[] fileNames = Directory.GetFiles(Path.Combine(args[0], "panels"), "panel*.xml");
            foreach (string fileName in fileNames)
            {
                string key = Path.GetFileNameWithoutExtension(fileName);
                XmlDocument doc = ConvertPanel(fileName);
                // A panel that fails to convert is left out of the export, and the remaining
                // panels are still written.
                if (doc != null)
                {
                    panelInfo.Add(key, doc);
                }
            }

            ExportXml(args, panelInfo);

            // ExportXml leaves the current directory at args[1]/panels, so the caller's directory
            // is restored here.
            Directory.SetCurrentDirectory(orgDir);
        }

        /// <summary>
        /// The steps are cumulative: a version 1 project gets both the version 2 and version 3
        /// changes, in that order. Returns null after printing "NG" if loading fails, if the root
        /// is not Panel, or if any step throws.
        /// </summary>
        private static XmlDocument ConvertPanel(string fileName)
        {
            XPathNavigator panelNav = null;

            XmlDocument doc = new XmlDocument();

            // guess file version from project.xml
            try
            {
                doc.Load(fileName);
                if (doc != null)
                {
                    panelNav = doc.CreateNavigator().SelectSingleNode("Panel");
                    if (panelNav != null)
                    {
                        if (projectVersion < 2)
                        {
                            // The "//" path searches the whole document, so matching elements at
                            // any depth are changed.
                            XPathNodeIterator iTer = panelNav.Select("//EditValueWithKeyboardAction");
                            while (iTer.MoveNext())
                            {
                                XPathNavigator element = iTer.Current;
                                // Each matching element gains <Int
                                // name="DecimalDigits">@Part:Format.DecimalDigits</Int> and then
                                // <Bool
                                // name="EnableDigitGrouping">@Part:Format.DigitGrouping</Bool>.
                                XmlNode decimalDigitsNode = doc.CreateElement("Int");
                                decimalDigitsNode.InnerText = "@Part:Format.DecimalDigits";
                                XmlAttribute decimalDigitsNodeNameAttr = doc.CreateAttribute("name");
                                decimalDigitsNodeNameAttr.Value = "DecimalDigits";
                                decimalDigitsNode.Attributes.Append(decimalDigitsNodeNameAttr);
                                element.AppendChild(decimalDigitsNode.CreateNavigator());

                                XmlNode digitGroupingNode = doc.CreateElement("Bool");
                                digitGroupingNode.InnerText = "@Part:Format.DigitGrouping";
                                XmlAttribute digitGroupingNodeNameAttr = doc.CreateAttribute("name");
                                digitGroupingNodeNameAttr.Value = "EnableDigitGrouping";
                                digitGroupingNode.Attributes.Append(digitGroupingNodeNameAttr);
                                element.AppendChild(digitGroupingNode.CreateNavigator());
                            }
                        }

                        if (projectVersion < 3)		// indexed expressions convert "$Var:" -> "@Var:"
                        {
                            // Matches any element named Operand at any depth below an Array whose
                            // name attribute is OnTouchUp.
                            XPathNodeIterator iTer = panelNav.Select("//Array[@name='OnTouchUp']//*[@name='Operand']");
                            while (iTer.MoveNext())
                            {
                                XPathNavigator element = iTer.Current;
                                decimal cnvTemp = new decimal(0);

                                // Numeric operands such as "5" or "1.5" stay as they are.
                                // "$Var:Count + 1" first becomes "@Var:Count + 1" and then
                                // "@Exp:@Var:Count + 1".
                                if (!decimal.TryParse(element.InnerXml, out cnvTemp))
                                {
                                    element.InnerXml = element.InnerXml.Replace("$Var:", "@Var:");
                                    element.InnerXml = "@Exp:" + element.InnerXml;

                                    System.Console.WriteLine(element.InnerXml);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                panelNav = null;
            }
            if (panelNav == null)
            {
                System.Console.WriteLine("NG");
                return null;
            }

            return doc;
        }

        /// <summary>
        /// A missing source folder is skipped silently. Existing files in the destination are
        /// overwritten, and subfolders are copied recursively only when copySubDirs is true.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                return;
            }

            DirectoryInfo[] dirs = dir.GetDirectories();

            // コピー先のディレクトリがなければ作成する
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            //Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);
            }

            // 再帰が(true)の場合は、サブディレクトリもコピーする
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        public static void ExportXml(string[] args, Dictionary<string, XmlDocument> panelInfo)
        {
            // The source path is made absolute before the directory change below. Otherwise a
            // relative source would resolve against the destination. An empty args[0] means the
            // current directory.
            string sourceDir = string.IsNullOrEmpty(args[0]) ? Directory.GetCurrentDirectory() : Path.GetFullPath(args[0]);

            if (!Directory.Exists(args[1]))
            {
                Directory.CreateDirectory(args[1]);
            }
            // From here on, bare file names such as "project.xml" refer to the destination folder.
            Directory.SetCurrentDirectory(args[1]);

            string filePath = Path.Combine(sourceDir, "project.xml");

            // A project.xml that already exists in the destination is kept. The version update
            // below then applies to that existing file.
            if (File.Exists(filePath) && !File.Exists("project.xml"))
            {
                File.Copy(filePath, "project.xml");
            }
            // The panels are converted, so the project file carries the current version
            if (File.Exists("project.xml") && projectVersion < CURRENT_VERSION)
            {
                XmlDocument projectXml = new XmlDocument();
                // Keeping whitespace leaves the rest of the file's layout unchanged while only the
                // attribute is replaced. For example, version 1 becomes "3".
                projectXml.PreserveWhitespace = true;
                projectXml.Load("project.xml");
                projectXml.DocumentElement.SetAttribute("Version", CURRENT_VERSION.ToString());
                projectXml.Save("project.xml");
            }

            filePath = Path.Combine(sourceDir, "tables.xml");

            if (File.Exists(filePath) && !File.Exists("tables.xml"))
            {
                File.Copy(filePath, "tables.xml");
            }

            // Copies the images tree recursively; existing files are overwritten.
            DirectoryCopy(Path.Combine(sourceDir, "images"), "images", true);

            // iparts is only created, not filled.
            if (!Directory.Exists("iparts"))
            {
                Directory.CreateDirectory("iparts");
            }

            if (!Directory.Exists("panels"))
            {
                Directory.CreateDirectory("panels");
            }
            // Panels are saved into destination/panels, and the current directory stays there for
            // the caller to restore.
            Directory.SetCurrentDirectory("panels");

            // save panel.xml
            foreach (KeyValuePair<string, XmlDocument> item in panelInfo)
            {
                // Key "panel3" is saved as panel3.xml, replacing any file of that name.
                item.Value.Save(string.Format("{0}.xml", item.Key));
            }
        }
	}
}
