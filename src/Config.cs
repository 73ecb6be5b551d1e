/*
 * Keeps the gateway's settings in static fields and a name-keyed user table, and moves them to and
 * from config.xml in a data folder that GetDataPath creates on demand. Load scans the file for a
 * Params element and a Users element. The Name/Value attribute pairs on each Param set the
 * listening ports and the anonymous-login flag, and each User entry is added to the table. A
 * missing file leaves the field defaults in place. Save rewrites the whole file in the layout Load
 * reads, so a saved file loads back to the same values.
 */
namespace GatewayConfig
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Xml;

    internal class Config
    {
        /// <summary>
        /// Load and Save neither read nor write this flag or AcceptUDPConnections, so they keep
        /// only their in-memory values.
        /// </summary>
        public static bool AcceptConnections = true;
        /// <summary>
        /// TCP and UDP ports both default to 33399 and keep that value when config.xml is missing
        /// or lacks the matching Param.
        /// </summary>
        public static int AcceptTCPPort = 33399;
        public static bool AcceptUDPConnections = false;
        public static int AcceptUDPPort = 33399;
        /// <summary>
        /// Stored in the file as 1 or 0; Load sets it true only when the Value parses to 1.
        /// </summary>
        public static bool AnonymousLogin = true;
        /// <summary>
        /// Maps user name to UserInfo. Load adds or replaces entries by name without clearing the
        /// table first, so users loaded earlier stay unless a later entry has the same name.
        /// </summary>
        public static Hashtable users = new Hashtable();

        /// <summary>
        /// Turns an element's text into a number through ReadValue, mapping an empty result to 0;
        /// text that is not an integer makes int.Parse throw.
        /// </summary>
        private static int ReadInt(XmlTextReader objXmlTextReader)
        {
            string str = ReadValue(objXmlTextReader);
            if (str == "")
            {
                return 0;
            }
            return int.Parse(str);
        }

        /// <summary>
        /// Same as ReadInt for 64-bit unsigned values; negative or non-numeric text throws.
        /// </summary>
        private static ulong ReadUInt64(XmlTextReader objXmlTextReader)
        {
            string str = ReadValue(objXmlTextReader);
            if (str == "")
            {
                return 0L;
            }
            return ulong.Parse(str);
        }

        /// <summary>
        /// Expects the reader on an element's start tag. The first Read moves onto the text and the
        /// second onto the end tag, so &lt;Port&gt;80&lt;/Port&gt; returns "80" with the reader
        /// left on &lt;/Port&gt;. For &lt;Port&gt;&lt;/Port&gt; the first Read lands on the end tag
        /// and the second moves past it, so the caller ends one node further on.
        /// </summary>
        private static string ReadValue(XmlTextReader objXmlTextReader)
        {
            string str = "";
            objXmlTextReader.Read();
            if (objXmlTextReader.NodeType == XmlNodeType.Text)
            {
                str = objXmlTextReader.Value;
            }
            objXmlTextReader.Read();
            return str;
        }

        /// <summary>
        /// Builds CommonApplicationData\FennoNix\DraletecControl\Gateway one level at a time,
        /// creating each folder that does not yet exist, and returns the full path.
        /// </summary>
        public static string GetDataPath()
        {
            // Paths are joined with backslashes, giving Windows-style paths. Load and Save both
            // call this method, so either one creates the folders.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\EsarWorks";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            path = path + @"\EsarControl";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            path = path + @"\Gateway";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        public static void Load()
        {
            string fileName = GetDataPath() + @"\config.xml";
            // With no file, the method returns without touching any field or the user table.
            if (File.Exists(fileName))
            {
                using XmlTextReader objXmlTextReader = new XmlTextReader(fileName);
                // A null resolver stops the reader from fetching external DTDs or entities named
                // in the file.
                objXmlTextReader.XmlResolver = null;
                // Drops whitespace nodes, so the indentation Save writes produces no extra nodes
                // between elements.
                objXmlTextReader.WhitespaceHandling = WhitespaceHandling.None;
                while (objXmlTextReader.Read())
                {
                    // Params and Users are matched by name at any depth and in either order, not
                    // only under the Gateway root; the Version element is ignored.
                    if ((objXmlTextReader.NodeType == XmlNodeType.Element) && (objXmlTextReader.Name == "Params"))
                    {
                        // Reads until the Params end tag and skips every node inside that is not a
                        // Param element.
                        while (objXmlTextReader.Read())
                        {
                            string name;
                            string value;
                            if (objXmlTextReader.NodeType == XmlNodeType.Element)
                            {
                                if (objXmlTextReader.Name == "Param")
                                {
                                    name = "";
                                    value = "";
                                    // Attributes may come in any order, and a repeated attribute
                                    // keeps its last value. A Param with no attributes leaves the
                                    // reader on the element itself, whose name matches neither
                                    // check, so name stays empty and the Param is skipped.
                                    objXmlTextReader.MoveToFirstAttribute();
                                    do
                                    {
                                        if (objXmlTextReader.Name == "Name")
                                        {
                                            name = objXmlTextReader.Value;
                                        }
                                        if (objXmlTextReader.Name == "Value")
                                        {
                                            value = objXmlTextReader.Value;
                                        }
                                    }
                                    while (objXmlTextReader.MoveToNextAttribute());
                                    if (name != "")
                                    {
                                        if (name != null)
                                        {
                                            // Unknown names are ignored. A Param that repeats a
                                            // name overrides the earlier one, because values are
                                            // assigned as they are read.
                                            if (!(name == "ListenTCPport"))
                                            {
                                                if (name == "ListenUDPport")
                                                {
                                                    // int.Parse throws on an empty or non-numeric Value,
                                                    // which aborts the whole load; the using closes the
                                                    // reader.
                                                    AcceptUDPPort = int.Parse(value);
                                                }
                                                else if (name == "AnonymousLogin")
                                                {
                                                    // Any Value that parses to 1, such as "1" or "01",
                                                    // gives true; "0" or "2" give false.
                                                    AnonymousLogin = int.Parse(value) == 1;
                                                }
                                            }
                                            else
                                            {
                                                AcceptTCPPort = int.Parse(value);
                                            }
                                        }
                                        continue;
                                    }
                                    continue;
                                }
                                continue;
                            }
                            if ((objXmlTextReader.NodeType == XmlNodeType.EndElement) && (objXmlTextReader.Name == "Params"))
                            {
                                break;
                            }
                        }
                        continue;
                    }
                    if ((objXmlTextReader.NodeType == XmlNodeType.Element) && (objXmlTextReader.Name == "Users"))
                    {
                        while (objXmlTextReader.Read())
                        {
                            string name;
                            string pwdHash;
                            UserInfo info;
                            if ((objXmlTextReader.NodeType == XmlNodeType.Element) && (objXmlTextReader.Name == "User"))
                            {
                                name = "";
                                pwdHash = "";
                                objXmlTextReader.MoveToFirstAttribute();
                                do
                                {
                                    if (objXmlTextReader.Name == "Name")
                                    {
                                        name = objXmlTextReader.Value;
                                    }
                                    if (objXmlTextReader.Name == "PwdHash")
                                    {
                                        pwdHash = objXmlTextReader.Value;
                                    }
                                }
                                while (objXmlTextReader.MoveToNextAttribute());
                                // A User without a Name attribute is dropped, and a missing
                                // PwdHash is stored as an empty string. A second User with the
                                // same Name replaces the first.
                                if (name != "")
                                {
                                    info = new UserInfo();
                                    info.Name = name;
                                    info.PasswordHash = pwdHash;
                                    users[info.Name] = info;
                                }
                            }
                            // The end tag of Users ends the users scan; a User written with its
                            // own end tag does not.
                            if ((objXmlTextReader.NodeType == XmlNodeType.EndElement) && (objXmlTextReader.Name == "Users"))
                            {
                                break;
                            }
                        }
                    }
                }
                objXmlTextReader.Close();
            }
        }

        /// <summary>
        /// Writes &lt;sElement&gt;sValue&lt;/sElement&gt; with the text escaped, which is the shape
        /// ReadValue reads back.
        /// </summary>
        private static void WriteValue(XmlTextWriter objXmlTextWriter, string sElement, string sValue)
        {
            objXmlTextWriter.WriteStartElement(sElement);
            objXmlTextWriter.WriteString(sValue);
            objXmlTextWriter.WriteEndElement();
        }

        /// <summary>
        /// Produces &lt;Param Name="..." Value="..." /&gt;, the form that Load's Params scan
        /// expects.
        /// </summary>
        private static void WriteParam(XmlTextWriter objXmlTextWriter, string sName, string sValue)
        {
            objXmlTextWriter.WriteStartElement("Param");
            objXmlTextWriter.WriteAttributeString("Name", sName);
            objXmlTextWriter.WriteAttributeString("Value", sValue);
            objXmlTextWriter.WriteEndElement();
        }

        public static void Save()
        {
            string dataPath = GetDataPath();
            // Creates or overwrites config.xml. A null encoding makes XmlTextWriter write UTF-8
            // with no encoding attribute in the declaration.
            XmlTextWriter objXmlTextWriter = new XmlTextWriter(dataPath + @"\config.xml", null);
            objXmlTextWriter.Formatting = Formatting.Indented;
            objXmlTextWriter.WriteStartDocument();
            objXmlTextWriter.WriteStartElement("Gateway");
            // Load does not read this Version element back.
            objXmlTextWriter.WriteStartElement("Version");
            objXmlTextWriter.WriteString("1.0");
            objXmlTextWriter.WriteEndElement();
            objXmlTextWriter.WriteStartElement("Params");
            // These three Param names are the only ones Load recognises; any other name in the
            // file has no effect.
            WriteParam(objXmlTextWriter, "AnonymousLogin", AnonymousLogin ? "1" : "0");
            WriteParam(objXmlTextWriter, "ListenTCPport", AcceptTCPPort.ToString());
            WriteParam(objXmlTextWriter, "ListenUDPport", AcceptUDPPort.ToString());
            objXmlTextWriter.WriteEndElement();
            objXmlTextWriter.WriteStartElement("Users");
            // Users are written in the hashtable's internal order, not insertion order, so the
            // order of User entries in the file can change between saves.
            IEnumerator enumerator = users.Values.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    UserInfo current = (UserInfo) enumerator.Current;
                    objXmlTextWriter.WriteStartElement("User");
                    objXmlTextWriter.WriteAttributeString("Name", current.Name);
                    objXmlTextWriter.WriteAttributeString("PwdHash", current.PasswordHash);
                    objXmlTextWriter.WriteEndElement();
                }
            }
            finally
            {
                if (enumerator is IDisposable)
                {
                    (enumerator as IDisposable).Dispose();
                }
            }
            // Closes Users; the next call closes the Gateway root, and WriteEndDocument then ends
            // the document.
            objXmlTextWriter.WriteEndElement();
            objXmlTextWriter.WriteEndElement();
            objXmlTextWriter.WriteEndDocument();
            // Flush and then Close write the buffered XML to disk and release the file, so a later
            // Load can open it.
            objXmlTextWriter.Flush();
            objXmlTextWriter.Close();
        }
    }
}
