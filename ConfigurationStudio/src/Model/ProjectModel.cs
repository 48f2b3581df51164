/*
 * ProjectModel is the root item of the project tree. It saves its XML entries to an indented UTF-8
 * file and loads a configuration file back. When a loaded file has a "Config" root that names a
 * known device, the file's top-level elements are merged into a template taken from the matching
 * child. The template is wrapped in a copy of the project's first XML entry. The result reaches
 * LoadConfigurationNode only when its tag matches that first entry's tag.
 */
namespace ConfigurationStudio.Model
{
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;

    public class ProjectModel : ProjectTreeItemModel
    {
        /// <summary>
        /// Project roots report themselves as not copyable, whatever the base class would allow.
        /// </summary>
        public override bool IsCopyable 
        {
            get { return false; }
        }
        
        /// <summary>
        /// Chains to the two-argument constructor with a null image URI, so both name-based
        /// constructors set the PROJECT compatibility type.
        /// </summary>
        public ProjectModel(string name) : this(name, null)
        {
        }

        public ProjectModel(string name, string imageUri) : base(name, imageUri, true, false, false)
        {
            this.CompatibilityType = CompatiblityTypes.PROJECT;
        }

        /// <summary>
        /// Unlike the other constructors, this one leaves the compatibility type entirely to the
        /// base copy constructor.
        /// </summary>
        public ProjectModel(ProjectModel project) : base(project)
        {
        }

        /// <summary>
        /// Writes each entry's XML in the order XmlEntries enumerates them. Any exception,
        /// including failure to open the file, is swallowed and reported only as a false result.
        /// </summary>
        public bool WriteConfiguration(string filePath)
        {
            bool writtenOk = false;
            
            try
            {
                using (XmlTextWriter xmlTextWriter = new XmlTextWriter(filePath, Encoding.UTF8))
                {
                    xmlTextWriter.Formatting = Formatting.Indented;

                    xmlTextWriter.WriteStartDocument();

                    if ( this.XmlEntries.Count > 0 )
                    {
                        foreach ( KeyValuePair<int, XmlEntryModel> child in this.XmlEntries )
                        {
                            child.Value.WriteXml(xmlTextWriter);
                        }
                    }

                    xmlTextWriter.WriteEndDocument();
                    // Set inside the using block, so the flag becomes true only after every write
                    // call has returned.
                    writtenOk = true;
                }
            }
            catch
            {
                writtenOk = false;
            }

            return writtenOk;
        }

        /// <summary>
        /// Returns true only when the file parses to at least one entry, the project has entries,
        /// and the final root's tag equals the project's first entry's tag.
        /// </summary>
        public bool LoadConfiguration(string filePath)
        {
            XmlReaderSettings rootSettings = new XmlReaderSettings();
            List<XmlEntryModel> rootEntries = null;

            XmlEntryModel rootEntry = null;
            bool readOk = false;

            // Fragment conformance lets the file hold several top-level elements instead of
            // exactly one root.
            rootSettings.ConformanceLevel = ConformanceLevel.Fragment;
            // Parse errors and missing files are not caught here, so they reach the caller; readOk
            // becomes true only when the parse finishes with a root entry.
            using (XmlReader xmlReader = XmlReader.Create(filePath, rootSettings))
            {
                rootEntries = XmlEntryModel.ParseConfiguration(xmlReader);
                readOk = rootEntries.Count > 0;
            }

            // If the project has no XML entries, nothing is loaded and false is returned, even for
            // a valid file.
            if ( readOk && this.XmlEntries != null && rootEntries != null && this.XmlEntries.Count > 0 && rootEntries.Count > 0 )
            {
                rootEntry = rootEntries[0];

                // Index 0 is the project's first entry. Its tag is what the loaded root must match
                // below.
                KeyValuePair<int, XmlEntryModel> currentXmlEntry = this.XmlEntries[0];
                XmlEntryModel offlineConfigEntry = currentXmlEntry.Value;

                // Only a "Config" root is rebuilt. Any other root goes straight to the tag
                // comparison.
                if ( rootEntry.Tag == "Config" )
                {
                    XmlEntryModel newRootEntry = new XmlEntryModel(offlineConfigEntry);
                    XmlEntryModel newConfigEntry = rootEntry.Contents.Find(match => match.Tag == "Device");

                    if ( newConfigEntry != null ) 
                    {
                        ProjectTreeItemModel existingConfigEntry = null;

                        // Each recognized Device value selects a child by a fixed Id. An unknown
                        // value leaves the lookup null and skips the merge.
                        switch ( newConfigEntry.RawValue )
                        {
                            case "XLTR-1000":
                                existingConfigEntry = this.Children.Find(child => child.Id == 257u);
                                break;
                            case "PBDP-1000":
                                existingConfigEntry = this.Children.Find(child => child.Id == 513u);
                                break;
                            case "DNET-1000":
                                existingConfigEntry = this.Children.Find(child => child.Id == 769u);
                                break;
                            case "ETH-1000":
                                existingConfigEntry = this.Children.Find(child => child.Id == 1025u);
                                break;
                            case "ECAT-1000":
                                existingConfigEntry = this.Children.Find(child => child.Id == 1537u);
                                break;
                            case "PicoPort":
                                existingConfigEntry = this.Children.Find(child => child.Id == 8449u);
                                break;
                            case "Mirius":
                                existingConfigEntry = this.Children.Find(child => child.Id == 8450u);
                                break;
                            default:
                                existingConfigEntry = null;
                                break;
                        }

                        // A template exists only when the matched child holds exactly one XML
                        // entry. Otherwise the root is left as parsed.
                        if ( existingConfigEntry != null && existingConfigEntry.XmlEntries.Count == 1 )
                        {
                            newConfigEntry = new XmlEntryModel(existingConfigEntry.XmlEntries[0].Value);
                        }
                        else
                        {
                            newConfigEntry = null;
                        }

                        if ( newConfigEntry != null ) 
                        {
                            // Copies each template element's current Value into RawValue before
                            // file data is merged in.
                            foreach ( XmlEntryModel interfaceEntry in newConfigEntry.Contents )
                            {
                                if ( interfaceEntry.HasValue )
                                {
                                    interfaceEntry.RawValue = interfaceEntry.Value;
                                }
                            }

                            // Each top-level element from the file replaces the first template
                            // element with the same tag, or is appended. For example, template [A,
                            // B] with file entries [Config, B'] becomes [A, B', Config].
                            foreach ( XmlEntryModel rootConfigEntry in rootEntries )
                            {
                                XmlEntryModel offlineMatch = newConfigEntry.Contents.Find(match => match.Tag == rootConfigEntry.Tag);
                                if( offlineMatch != null )
                                {
                                    newConfigEntry.Contents[newConfigEntry.Contents.IndexOf(offlineMatch)] = rootConfigEntry;
                                }
                                else
                                {
                                    newConfigEntry.Contents.Add(rootConfigEntry);
                                }
                            }

                            newRootEntry.Contents.Add(newConfigEntry);
                            // From here the tag check compares the wrapper copied from the
                            // project's first entry, not the file's "Config" root.
                            rootEntry = newRootEntry;
                        }
                    }
                }
                
                // On a tag mismatch nothing loads and the method returns false.
                readOk = rootEntry.Tag == offlineConfigEntry.Tag;
                if ( readOk )
                {
                    // Only the root's children are passed on, not the root itself.
                    LoadConfigurationNode(rootEntry.Contents);
                }
            }

            return readOk;
        }
    }
}
