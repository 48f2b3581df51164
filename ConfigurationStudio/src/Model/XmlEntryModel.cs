/*
 * Binds XML elements and attributes to SettingModel values through delegates, so one tree of
 * entries can both read a configuration file and write it back. ParseConfiguration turns an
 * XmlReader into a bare tree that holds only tag names and RawValue strings. CopySettings then
 * walks a template tree against that bare tree, matching children by tag and, where ID entries
 * exist, by identifying values, and runs each template's parse delegate to store the parsed
 * results in its settings. On output, Value runs the get delegate over the current setting values,
 * and WriteXml serialises the tree, leaving out conditional entries whose settings are not
 * enabled. The copy constructor, UpdateSettingReferences, IsMatch and SearchForMatch let a
 * template be cloned, pointed at another settings list and traced back to its source, while the
 * static Get and Parse methods fit the delegate signatures.
 */
namespace ConfigurationStudio.Model
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Xml;

    /// <summary>
    /// A node can carry a tag, attribute nodes, child content nodes and a value computed from its
    /// settings. A node with no tag writes nothing of its own but still writes its contents, so it
    /// can act as a plain grouping container.
    /// </summary>
    public class XmlEntryModel
    {
        /// <summary>
        /// Shared by all instances. Every constructor chain ends in the main constructor, which
        /// takes the next value, so each instance gets its own _id until the uint wraps.
        /// </summary>
        private static uint nextID;

        /// <summary>
        /// Receives the current values of Settings in list order, or null when there are no
        /// settings, and returns the text written as this entry's value. A null return makes
        /// HasValue false.
        /// </summary>
        private Func<List<object>, string> _getValueFunction;
        /// <summary>
        /// Receives a list of the current setting values plus the raw text from the file, and
        /// overwrites slots in that list. CopySettings then copies the list back into Settings
        /// index by index.
        /// </summary>
        private Action<List<object>, string> _parseValueFunction;
        /// <summary>
        /// Same contract as the get delegate, but produces a byte array and is read through
        /// ResourceValue.
        /// </summary>
        private Func<List<object>, byte[]> _getResourceValueFunction;
        /// <summary>
        /// Writes a byte array into the list slots; the ResourceValue setter copies the changed
        /// list back into Settings.
        /// </summary>
        private Action<List<object>, byte[]> _setResourceValueFunction;
        /// <summary>
        /// Unique per instance, taken from nextID in the main constructor.
        /// </summary>
        private uint _id;
        /// <summary>
        /// Equals _id for an entry built directly, and equals the source's _id for an entry made by
        /// the copy constructor. IsMatch compares these values to link a clone to its source and to
        /// other clones of the same source.
        /// </summary>
        private uint _matchID;

        public XmlEntryModel.XmlEntryTypes EntryType { get; set; }

        public List<SettingModel> Settings { get; private set; }

        /// <summary>
        /// With no settings, or an empty list, this returns true. A conditional entry with no
        /// settings and the AllSettingsEnabled condition is therefore always written.
        /// </summary>
        public bool AllSettingsEnabled
        {
            get
            {
                if (Settings != null && Settings.Count > 0)
                {
                    foreach (SettingModel setting in Settings)
                    {
                        if (!setting.IsSettingNameEnabled)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// With no settings this returns false, so a conditional entry with no settings and the
        /// AnySettingEnabled condition is never written.
        /// </summary>
        public bool AnySettingEnabled
        {
            get
            {
                if (Settings != null && Settings.Count > 0)
                {
                    foreach (SettingModel setting in Settings)
                    {
                        if (setting.IsSettingNameEnabled)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public string FilePath { get; set; }

        public string Tag { get; private set; }

        /// <summary>
        /// The text read from a file by ParseConfiguration or copied in by SetRawValues. It is
        /// separate from Value, which is always recomputed from the settings.
        /// </summary>
        public string RawValue { get; set; }

        public List<XmlEntryModel> Attributes { get; private set; }

        /// <summary>
        /// Recomputed on every read and never cached. HasValue, WriteXml and the ID comparisons all
        /// call this getter again, and each call runs the get delegate afresh.
        /// </summary>
        public string Value
        {
            get
            {
                // Left null rather than empty when there are no settings, so delegates must handle
                // a null list. All of the static Get methods do this by returning null.
                List<object> settingValues = null;

                if (Settings != null && Settings.Count > 0)
                {
                    settingValues = new List<object>();

                    foreach (SettingModel setting in Settings)
                    {
                        settingValues.Add(setting.CurrentValue);
                    }
                }

                if (_getValueFunction != null)
                {
                    return _getValueFunction.Invoke(settingValues);
                }

                return null;
            }
        }

        /// <summary>
        /// Uses the same snapshot pattern as Value, but through the byte-array delegates. Each
        /// access builds a new list from the current values of Settings.
        /// </summary>
        public byte[] ResourceValue
        {
            get
            {
                List<object> settingValues = null;

                if (Settings != null && Settings.Count > 0)
                {
                    settingValues = new List<object>();

                    foreach (SettingModel setting in Settings)
                    {
                        settingValues.Add(setting.CurrentValue);
                    }
                }

                if (_getResourceValueFunction != null)
                {
                    return _getResourceValueFunction.Invoke(settingValues);
                }

                return null;
            }

            // The delegate changes the snapshot list and not the settings themselves. The loop
            // below is what makes the change visible in Settings.
            set
            {
                List<object> settingValues = null;

                if (Settings != null && Settings.Count > 0)
                {
                    settingValues = new List<object>();

                    foreach (SettingModel setting in Settings)
                    {
                        settingValues.Add(setting.CurrentValue);
                    }
                }

                if (_setResourceValueFunction != null)
                {
                    _setResourceValueFunction.Invoke(settingValues, value);

                    // The snapshot was filled in the order of Settings, so slot i goes back to
                    // Settings[i]. A delegate that only touches slot 0 leaves the other settings
                    // holding their own values again.
                    for (int i = 0; i < Settings.Count; i++)
                    {
                        Settings[i].CurrentValue = settingValues[i];
                    }
                }
            }
        }

        public List<XmlEntryModel> Contents { get; private set; }

        /// <summary>
        /// When true, WriteXml writes this entry, its attributes' inclusion and its contents only
        /// if EntryCondition holds for its settings.
        /// </summary>
        public bool IsConditionalEntry { get; set; }

        /// <summary>
        /// Has effect only when IsConditionalEntry is true. The constructor defaults it to
        /// AllSettingsEnabled.
        /// </summary>
        public XmlEntryWriteConditions EntryCondition { get; set; }

        /// <summary>
        /// Marks an attribute or child whose value identifies which file element the parent stands
        /// for. CopySettings and IsIdMatch compare its Value against the file's RawValue before
        /// copying or reporting a match.
        /// </summary>
        public bool IsIdTag { get; set; }

        /// <summary>
        /// Controls when the ID loops stop. A loop over ID entries stops at the first non-partial
        /// ID that matches, so any one of them is enough. It stops at the first partial ID that
        /// fails, so every partial ID must match.
        /// </summary>
        public bool IsPartialIdTag { get; set; }

        /// <summary>
        /// When the file has no attribute or child with this ID's tag, the ID counts as matched
        /// instead of failed.
        /// </summary>
        public bool MatchesMissingId { get; set; }

        public bool HasAttributes
        {
            get
            {
                return Attributes != null && Attributes.Count > 0;
            }
        }

        public bool HasTag
        {
            get
            {
                return Tag != null;
            }
        }

        /// <summary>
        /// Calls the Value getter, so it runs the get delegate each time it is read.
        /// </summary>
        public bool HasValue
        {
            get
            {
                return Value != null;
            }
        }

        public bool HasContents
        {
            get
            {
                return Contents != null && Contents.Count > 0;
            }
        }

        /// <summary>
        /// Checks Settings for null rather than empty. An entry given an empty settings list is not
        /// blank, even though it has no values.
        /// </summary>
        public bool IsBlankEntry
        {
            get
            {
                return !HasTag && !HasValue && !HasAttributes && Settings == null && _getValueFunction == null && _parseValueFunction == null && _getResourceValueFunction == null && _setResourceValueFunction == null;
            }
        }

        /// <summary>
        /// Applied to both sides before ID values are compared, so two spellings of the same
        /// identifier can be made equal. The default returns the text unchanged, so the comparison
        /// is then exact and case-sensitive.
        /// </summary>
        public Func<string, string> GetIdStringFromValue { get; set; }

        public XmlEntryModel() : this(null, null, null, null, null, null)
        {
        }

        public XmlEntryModel(string tag) : this(tag, null, null, null, null, null)
        {
        }

        public XmlEntryModel(string tag, List<SettingModel> settings, Func<List<object>, string> getValueFunction, Action<List<object>, string> parseValueFunction) : this(tag, settings , getValueFunction, parseValueFunction, null, null)
        {
        }

        /// <summary>
        /// Every other constructor chains here, so this is the only place that assigns _id. After
        /// it runs, Attributes and Contents are always non-null lists, while Settings stays null
        /// unless a list was passed in.
        /// </summary>
        public XmlEntryModel(string tag, List<SettingModel> settings, Func<List<object>, string> getValueFunction, Action<List<object>, string> parseValueFunction, Func<List<object>, byte[]> getResourceValueFunction, Action<List<object>, byte[]> setResourceValueFunction)
        {
            // Post-increment: the first instance created gets 0 and the counter moves on to 1.
            _id = nextID++;
            _matchID = _id;

            EntryType = XmlEntryModel.XmlEntryTypes.Content;
            Settings = settings;
            _getValueFunction = getValueFunction;
            _parseValueFunction = parseValueFunction;
            _getResourceValueFunction = getResourceValueFunction;
            _setResourceValueFunction = setResourceValueFunction;
            FilePath = null;
            Tag = tag;
            Attributes = new List<XmlEntryModel>();
            Contents = new List<XmlEntryModel>();
            IsConditionalEntry = false;
            EntryCondition = XmlEntryWriteConditions.AllSettingsEnabled;
            IsIdTag = false;
            IsPartialIdTag = false;
            MatchesMissingId = false;
            // The identity default keeps ID comparison at plain string equality unless a caller
            // replaces it.
            GetIdStringFromValue = (rawValue) =>
            {
                return rawValue;
            };
        }

        /// <summary>
        /// Builds a deep structural copy. Attributes, contents and settings are new objects, while
        /// the delegates and the ID normaliser are the same references as in the source. It
        /// consumes a fresh _id through this() and records the source's _id in _matchID. RawValue
        /// is not copied and stays null.
        /// </summary>
        public XmlEntryModel(XmlEntryModel entry) : this()
        {
            if (entry != null)
            {
                _matchID = entry._id;
                EntryType = entry.EntryType;
                _getValueFunction = entry._getValueFunction;
                _parseValueFunction = entry._parseValueFunction;
                _getResourceValueFunction = entry._getResourceValueFunction;
                _setResourceValueFunction = entry._setResourceValueFunction;
                FilePath = entry.FilePath;
                Tag = entry.Tag;

                if (entry.Settings != null)
                {
                    // Each setting is replaced by a new SettingModel built from the original. Call
                    // UpdateSettingReferences afterwards to swap these copies for instances from a
                    // shared list.
                    Settings = entry.Settings.Select((setting) =>
                    {
                        return new SettingModel(setting);
                    }).ToList();
                }
                if (entry.Attributes != null)
                {
                    foreach (XmlEntryModel attribute in entry.Attributes)
                    {
                        Attributes.Add(new XmlEntryModel(attribute));
                    }
                }
                if (entry.Contents != null)
                {
                    foreach (XmlEntryModel content in entry.Contents)
                    {
                        Contents.Add(new XmlEntryModel(content));
                    }
                }
                IsConditionalEntry = entry.IsConditionalEntry;
                EntryCondition = entry.EntryCondition;
                IsIdTag = entry.IsIdTag;
                IsPartialIdTag = entry.IsPartialIdTag;
                MatchesMissingId = entry.MatchesMissingId;
                GetIdStringFromValue = entry.GetIdStringFromValue;
            }
        }

        /// <summary>
        /// Walks this entry and every attribute and content below it. Each setting is replaced by
        /// the first item in the given list for which the current setting's IsMatch returns true. A
        /// setting with no match keeps its current reference, and a null list leaves everything
        /// unchanged.
        /// </summary>
        public void UpdateSettingReferences(List<SettingModel> settings)
        {
            if (settings != null)
            {
                if (Settings != null)
                {
                    for (int i = 0; i < Settings.Count; i++)
                    {
                        // List.Find returns the first item that satisfies the predicate, so when
                        // several candidates match, the earliest one in the list is used.
                        SettingModel newSetting = settings.Find(Settings[i].IsMatch);

                        if (newSetting != null)
                        {
                            Settings[i] = newSetting;
                        }
                    }
                }

                if (Contents != null && Contents.Count > 0)
                {
                    foreach (XmlEntryModel content in Contents)
                    {
                        content.UpdateSettingReferences(settings);
                    }
                }

                if (Attributes != null && Attributes.Count > 0)
                {
                    foreach (XmlEntryModel attribute in Attributes)
                    {
                        attribute.UpdateSettingReferences(settings);
                    }
                }
            }
        }

        /// <summary>
        /// Call this on a template with a parsed file entry. It parses the file's raw text into
        /// this entry's settings, then recurses into attributes and contents with the same tag,
        /// gated by ID entries. A null entry does nothing.
        /// </summary>
        public void CopySettings(XmlEntryModel entry)
        {
            if (entry != null)
            {
                // Only entries that can parse text read a value. Without a parser, the entry is
                // passed on unchanged to the attribute and content steps, so a tagless container
                // lines up with the same level of the file tree.
                if (_parseValueFunction != null)
                {
                    // A tag mismatch with contents present means the file entry is one level above
                    // this template, so the search moves down to its children.
                    if (Tag != entry.Tag && entry.HasContents)
                    {
                        // FindLast means that when a tag repeats, the last occurrence in the file
                        // wins. This may set entry to null; the attribute and content blocks below
                        // then copy nothing.
                        entry = entry.Contents.FindLast(match => Tag == match.Tag);
                    }

                    // The tag check still guards the parse when no redirection happened. A file
                    // entry with a different tag and no children leaves the settings unchanged.
                    if (Settings != null && entry != null && Tag == entry.Tag)
                    {
                        List<object> settingValues = new List<object>(Settings.Count);

                        // A List created with a given capacity has exactly that Capacity, so this
                        // loop runs Settings.Count times and copies each current value once.
                        for (int i = 0; i < settingValues.Capacity; i++)
                        {
                            settingValues.Add(Settings[i].CurrentValue);
                        }

                        _parseValueFunction.Invoke(settingValues, entry.RawValue);

                        // The parse delegate wrote into the list and not into the settings, so
                        // each slot is copied back to the setting it came from.
                        for (int i = 0; i < Settings.Count; i++)
                        {
                            Settings[i].CurrentValue = settingValues[i];
                        }
                    }
                }

                // This runs only when the optional redirection above found an entry.
                if (Attributes.Count > 0 && entry != null)
                {
                    // Template attributes marked as IDs decide whether this file element is the
                    // right one before any attribute values are copied.
                    List<XmlEntryModel> idEntries = Attributes.FindAll((curEntry) => curEntry.IsIdTag);
                    bool idsMatched;

                    if (idEntries != null && idEntries.Count > 0)
                    {
                        idsMatched = false;

                        foreach (XmlEntryModel idEntry in idEntries)
                        {
                            if (idEntry != null)
                            {
                                // An ID matches when the file has an attribute with the same tag
                                // and both values are equal after GetIdStringFromValue. The
                                // template side uses the computed Value, and the file side uses
                                // RawValue.
                                if (idEntry.GetIdStringFromValue != null &&
                                    entry.Attributes.Find((curEntry) => curEntry.Tag == idEntry.Tag && idEntry.GetIdStringFromValue.Invoke(idEntry.Value) == idEntry.GetIdStringFromValue.Invoke(curEntry.RawValue)) != null)
                                {
                                    idsMatched = true;
                                }
                                else if (idEntry.MatchesMissingId &&
                                         entry.Attributes.Find((curEntry) => curEntry.Tag == idEntry.Tag) == null)
                                {
                                    // The ID is absent from the file and the template allows that,
                                    // so absence counts as a match.
                                    idsMatched = true;
                                }
                                else
                                {
                                    idsMatched = false;
                                }

                                // For example, with non-partial IDs a and b, if a matches the loop
                                // stops with true, and if a fails and b matches it ends true. With
                                // partial IDs a and b, if a matches and b fails, the loop stops
                                // false. The result is the outcome of the last ID looked at.
                                if (idEntry.IsPartialIdTag == false && idsMatched || idEntry.IsPartialIdTag && idsMatched == false)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no ID attributes, every attribute is copied without any gate.
                        idsMatched = true;
                    }

                    if (idsMatched)
                    {
                        foreach (XmlEntryModel attribute in Attributes)
                        {
                            // Each template attribute is given every file attribute with the same
                            // tag, in file order. When a tag repeats, the last one's value is what
                            // remains in the settings.
                            List<XmlEntryModel> entries = entry.Attributes.FindAll(curEntry => curEntry.Tag == attribute.Tag);

                            if (entries != null)
                            {
                                foreach (XmlEntryModel matchingEntry in entries)
                                {
                                    attribute.CopySettings(matchingEntry);
                                }
                            }
                        }
                    }
                }

                // Repeats the attribute logic for child elements, using ID children of this
                // template against the file entry's children.
                if (Contents.Count > 0 && entry != null)
                {
                    List<XmlEntryModel> idEntries = Contents.FindAll((curEntry) => curEntry.IsIdTag);
                    bool idsMatched;

                    if (idEntries != null && idEntries.Count > 0)
                    {
                        idsMatched = false;

                        foreach (XmlEntryModel idEntry in idEntries)
                        {
                            if (idEntry != null)
                            {
                                if (idEntry.GetIdStringFromValue != null &&
                                    entry.Contents.Find((curEntry) => curEntry.Tag == idEntry.Tag && idEntry.GetIdStringFromValue.Invoke(idEntry.Value) == idEntry.GetIdStringFromValue.Invoke(curEntry.RawValue)) != null)
                                {
                                    idsMatched = true;
                                }
                                else if (idEntry.MatchesMissingId &&
                                         entry.Contents.Find((curEntry) => curEntry.Tag == idEntry.Tag) == null)
                                {
                                    idsMatched = true;
                                }
                                else
                                {
                                    idsMatched = false;
                                }

                                if (idEntry.IsPartialIdTag == false && idsMatched || idEntry.IsPartialIdTag && idsMatched == false)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        idsMatched = true;
                    }

                    // A failed ID check skips every child, so none of this element's nested
                    // settings are taken from the file element.
                    if (idsMatched)
                    {
                        foreach (XmlEntryModel content in Contents)
                        {
                            // Every file child with the same tag is offered to the template child.
                            // The child's own value is parsed before its own ID check runs, and
                            // only its attributes and contents are gated by that check.
                            List<XmlEntryModel> entries = entry.Contents.FindAll(curEntry => curEntry.Tag == content.Tag);

                            if (entries != null)
                            {
                                foreach (XmlEntryModel matchingEntry in entries)
                                {
                                    content.CopySettings(matchingEntry);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects, depth first, this entry, then matches under each attribute, then matches under
        /// each content, in that order. A null tag matches nothing because HasTag is required, and
        /// the result is an empty list when nothing matches.
        /// </summary>
        public List<XmlEntryModel> FindMatchingEntries(string tag)
        {
            List<XmlEntryModel> matchingEntries = new List<XmlEntryModel>();

            if (HasTag && this.Tag == tag)
            {
                matchingEntries.Add(this);
            }

            if (HasAttributes)
            {
                foreach (XmlEntryModel attribute in Attributes)
                {
                    matchingEntries.AddRange(attribute.FindMatchingEntries(tag));
                }
            }

            if (HasContents)
            {
                foreach (XmlEntryModel content in Contents)
                {
                    matchingEntries.AddRange(content.FindMatchingEntries(tag));
                }
            }

            return matchingEntries;
        }

        /// <summary>
        /// Mirrors another entry's computed values into this tree as RawValue, but only where
        /// IsMatch links the two entries. When there is no match, nothing at or below this entry
        /// changes.
        /// </summary>
        public void SetRawValues(XmlEntryModel entry)
        {
            if (entry != null && IsMatch(entry))
            {
                // Reads entry.Value, so the other entry's get delegate runs now, over its current
                // settings.
                RawValue = entry.Value;

                // Every local attribute is tried against every attribute of the other entry, and
                // IsMatch inside the recursive call decides which pairs take effect. The work
                // grows with the product of the two counts.
                if (HasAttributes && entry.HasAttributes)
                {
                    foreach (XmlEntryModel attribute in Attributes)
                    {
                        foreach (XmlEntryModel entryAttribute in entry.Attributes)
                        {
                            attribute.SetRawValues(entryAttribute);
                        }
                    }
                }

                if (HasContents && entry.HasContents)
                {
                    foreach (XmlEntryModel content in Contents)
                    {
                        foreach (XmlEntryModel entryContent in entry.Contents)
                        {
                            content.SetRawValues(entryContent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses only the first slot. A null list, an empty list or a null first value all give
        /// null, which makes the entry have no value.
        /// </summary>
        public static string GetDefaultStringValue(List<object> settingValues)
        {
            if (settingValues != null && settingValues.Count > 0 && settingValues[0] != null)
            {
                return settingValues[0].ToInvariantString();
            }

            return null;
        }

        /// <summary>
        /// Formats the first value as uppercase hex without a prefix. It narrows 64-bit integers to
        /// 32 bits first. The narrowed value is written into the snapshot list built by the Value
        /// getter, and that getter never copies the list back, so the setting itself is not
        /// changed.
        /// </summary>
        public static string GetHexStringValue(List<object> settingValues)
        {
            if (settingValues != null && settingValues.Count > 0 && settingValues[0] != null)
            {
                try
                {
                    // A UInt64 is narrowed before formatting, so, for example, 255 becomes "FF".
                    if (settingValues[0] is UInt64)
                    {
                        settingValues[0] = SafeConvert.ToUInt32(settingValues[0]);
                    }
                    else if (settingValues[0] is Int64)
                    {
                        // Int64 values inside the Int32 range become Int32, so -1 formats as
                        // "FFFFFFFF" instead of sixteen F digits. Values outside that range go
                        // through the unsigned conversion instead.
                        if (SafeConvert.ToInt64(settingValues[0]) >= System.Int32.MinValue && SafeConvert.ToInt64(settingValues[0]) <= System.Int32.MaxValue)
                        {
                            settingValues[0] = SafeConvert.ToInt32(settingValues[0]);
                        }
                        else
                        {
                            settingValues[0] = SafeConvert.ToUInt32(settingValues[0]);
                        }
                    }

                    // The X format is defined only for integral types. A float or double value
                    // throws FormatException, which the catch below turns into null.
                    return String.Format(CultureInfo.InvariantCulture, "{0:X}", settingValues[0]);
                }
                catch (System.FormatException)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// true gives "1" and false gives "0". A first value that is not a bool throws
        /// InvalidCastException, which is caught and gives null.
        /// </summary>
        public static string GetBoolStringValue(List<object> settingValues)
        {
            if (settingValues != null && settingValues.Count > 0 && settingValues[0] != null)
            {
                try
                {
                    return String.Format(CultureInfo.InvariantCulture, "{0:D}", (bool)settingValues[0] ? 1 : 0);
                }
                catch (System.FormatException)
                {
                }
                catch (System.InvalidCastException)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Writes an IPv4 address as one hex number in network byte order. Only the first four
        /// address bytes are read.
        /// </summary>
        public static string GetHexIpAddressStringValue(List<object> settingValues)
        {
            if (settingValues != null && settingValues.Count > 0 && settingValues[0] != null)
            {
                try
                {
                    return String.Format(CultureInfo.InvariantCulture, "{0:X}", IPAddress.HostToNetworkOrder(BitConverter.ToInt32(((IPAddress)settingValues[0]).GetAddressBytes(), 0)));
                }
                catch (System.FormatException)
                {
                }
                catch (System.InvalidCastException)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// PhysicalAddress.ToString gives uppercase hex digits with no separators, for example
        /// "001122AABBCC".
        /// </summary>
        public static string GetHexMacAddressStringValue(List<object> settingValues)
        {
            if (settingValues != null && settingValues.Count > 0 && settingValues[0] != null)
            {
                try
                {
                    return ((PhysicalAddress)settingValues[0]).ToString();
                }
                catch (System.FormatException)
                {
                }
                catch (System.InvalidCastException)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// BitConverter.ToString gives text such as "0A-FF", and removing the dashes leaves "0AFF".
        /// ParseHexByteArrayStringValue reads that form back.
        /// </summary>
        public static string GetHexByteArrayStringValue(List<object> settingValues)
        {
            if (settingValues != null && settingValues.Count > 0 && settingValues[0] != null)
            {
                return BitConverter.ToString((byte[])settingValues[0]).Replace("-", "");
            }

            return null;
        }

        /// <summary>
        /// A first value that is not a byte array gives null through the as cast instead of
        /// throwing.
        /// </summary>
        public static string GetImageStringValue(List<object> settingValues)
        {
            if (settingValues != null && settingValues.Count > 0 && settingValues[0] != null)
            {
                byte[] imageData = settingValues[0] as byte[];

                if (imageData != null)
                {
                    return Convert.ToBase64String(imageData);
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the other parsers, this one stores empty or null text as it is, instead of
        /// turning it into null.
        /// </summary>
        public static void ParseTextStringValue(List<object> settingValues, string value)
        {
            if (settingValues != null && settingValues.Count > 0)
            {
                settingValues[0] = value;
            }
        }

        /// <summary>
        /// Empty text clears the setting to null. Any other text is stored as whatever
        /// SafeConvert.ToInvariantInt64 returns.
        /// </summary>
        public static void ParseDecimalStringValue(List<object> settingValues, string value)
        {
            if (settingValues != null && settingValues.Count > 0)
            {
                if (String.IsNullOrEmpty(value))
                {
                    settingValues[0] = null;
                }
                else
                {
                    settingValues[0] = SafeConvert.ToInvariantInt64(value);
                }
            }
        }

        /// <summary>
        /// The reverse of GetHexStringValue: the text is read in base 16 into a UInt32.
        /// </summary>
        public static void ParseHexStringValue(List<object> settingValues, string value)
        {
            if (settingValues != null && settingValues.Count > 0)
            {
                if (String.IsNullOrEmpty(value))
                {
                    settingValues[0] = null;
                }
                else
                {
                    settingValues[0] = SafeConvert.ToInvariantUInt32(value, 16);
                }
            }
        }

        /// <summary>
        /// Empty text becomes null, and other text is converted with the invariant culture, so a
        /// period is always the decimal separator.
        /// </summary>
        public static void ParseFloatStringValue(List<object> settingValues, string value)
        {
            if (settingValues != null && settingValues.Count > 0)
            {
                if (String.IsNullOrEmpty(value))
                {
                    settingValues[0] = null;
                }
                else
                {
                    settingValues[0] = SafeConvert.ToInvariantSingle(value);
                }
            }
        }

        /// <summary>
        /// Same rules as ParseFloatStringValue, but the result is a double.
        /// </summary>
        public static void ParseDoubleStringValue(List<object> settingValues, string value)
        {
            if (settingValues != null && settingValues.Count > 0)
            {
                if (String.IsNullOrEmpty(value))
                {
                    settingValues[0] = null;
                }
                else
                {
                    settingValues[0] = SafeConvert.ToInvariantDouble(value);
                }
            }
        }

        /// <summary>
        /// Any text that converts to a nonzero integer becomes true. So "1" and "2" both read as
        /// true, and GetBoolStringValue writes either one back as "1".
        /// </summary>
        public static void ParseBoolStringValue(List<object> settingValues, string value)
        {
            if (settingValues != null && settingValues.Count > 0)
            {
                if (String.IsNullOrEmpty(value))
                {
                    settingValues[0] = null;
                }
                else
                {
                    settingValues[0] = SafeConvert.ToInvariantInt32(value) != 0;
                }
            }
        }

        /// <summary>
        /// Text that IPAddress.TryParse rejects stores null instead of throwing, so a bad address
        /// in the file clears the setting.
        /// </summary>
        public static void ParseIpAddressStringValue(List<object> settingValues, string value)
        {
            if (settingValues != null && settingValues.Count > 0)
            {
                if (String.IsNullOrEmpty(value))
                {
                    settingValues[0] = null;
                }
                else
                {
                    IPAddress ipAddress;

                    if (IPAddress.TryParse(value, out ipAddress))
                    {
                        settingValues[0] = ipAddress;
                    }
                    else
                    {
                        settingValues[0] = null;
                    }
                }
            }
        }

        /// <summary>
        /// The reverse of GetHexIpAddressStringValue. Any failure in conversion or construction is
        /// caught and stores null.
        /// </summary>
        public static void ParseHexIpAddressStringValue(List<object> settingValues, string value)
        {
            if (settingValues != null && settingValues.Count > 0)
            {
                if (String.IsNullOrEmpty(value))
                {
                    settingValues[0] = null;
                }
                else
                {
                    try
                    {
                        // If the int is negative, masking with the uint literal widens it to a
                        // non-negative long, which IPAddress(long) requires. IPAddress(long) takes
                        // its first octet from the low byte. So on a little-endian host "C0A8010A"
                        // is swapped to 0x0A01A8C0 and becomes 192.168.1.10.
                        settingValues[0] = new IPAddress(IPAddress.NetworkToHostOrder(SafeConvert.ToInvariantInt32(value, 16)) & 0xFFFFFFFF);
                    }
                    catch
                    {
                        settingValues[0] = null;
                    }
                }
            }
        }

        /// <summary>
        /// PhysicalAddress.Parse throws on text it cannot read; that is caught and the setting
        /// becomes null.
        /// </summary>
        public static void ParseHexMacAddressStringValue(List<object> settingValues, string value)
        {
            if (settingValues != null && settingValues.Count > 0)
            {
                if (String.IsNullOrEmpty(value))
                {
                    settingValues[0] = null;
                }
                else
                {
                    try
                    {
                        settingValues[0] = PhysicalAddress.Parse(value);
                    }
                    catch
                    {
                        settingValues[0] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Reads hex digit pairs into bytes. A trailing odd digit becomes its own byte, so "ABC"
        /// gives 0xAB and 0x0C.
        /// </summary>
        public static void ParseHexByteArrayStringValue(List<object> settingValues, string value)
        {
            byte[] byteArray = null;

            if (settingValues != null && settingValues.Count > 0)
            {
                if (String.IsNullOrEmpty(value))
                {
                    settingValues[0] = null;
                }
                else
                {
                    // Rounds up, so a string with an odd length gets one extra byte for its last
                    // digit.
                    byteArray = new byte[(value.Length + 1) / 2];
                    
                    for (int i = 0; i < byteArray.Length; i++)
                    {
                        byte currentByte;

                        // Takes two characters at a time, or only one at the end of an odd-length
                        // string. Any pair that is not hex discards the whole array and leaves
                        // null.
                        if (Byte.TryParse(value.Substring(2 * i, ((2 * i) + 2 <= value.Length) ? 2 : 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out currentByte))
                        {
                            byteArray[i] = currentByte;
                        }
                        else
                        {
                            byteArray = null;
                            break;
                        }
                    }
                }

                // Runs for both empty and non-empty text. For empty text, byteArray is still null,
                // so the slot ends up null either way.
                settingValues[0] = byteArray;
            }
        }

        /// <summary>
        /// The reverse of GetImageStringValue: Base64 text back to raw bytes.
        /// </summary>
        public static void ParseImageStringValue(List<object> settingValues, string value)
        {
            if (settingValues != null && settingValues.Count > 0)
            {
                if (String.IsNullOrEmpty(value))
                {
                    settingValues[0] = null;
                }
                else
                {
                    settingValues[0] = Convert.FromBase64String(value);
                }
            }
        }

        /// <summary>
        /// Returns the first value only if it is a byte array; anything else gives null.
        /// </summary>
        public static byte[] GetDefaultResourceValue(List<object> settingValues)
        {
            if (settingValues != null && settingValues.Count > 0 && settingValues[0] != null)
            {
                return settingValues[0] as byte[];
            }

            return null;
        }

        /// <summary>
        /// Stores the bytes in slot 0 as they are, including null, for the ResourceValue setter to
        /// copy back.
        /// </summary>
        public static void SetDefaultResourceValue(List<object> settingValues, byte[] value)
        {
            if (settingValues != null && settingValues.Count > 0)
            {
                settingValues[0] = value;
            }
        }

        /// <summary>
        /// Writes the start tag, attributes, value, contents and end tag in that order. The same
        /// condition is checked before the start tag, before the contents and before the end tag. A
        /// tagless entry writes only its contents, at the level of its parent.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (HasTag)
            {
                // && binds tighter than ||. An entry is written when it is not conditional, or
                // when its chosen condition holds for its settings.
                if (!IsConditionalEntry || EntryCondition == XmlEntryWriteConditions.AllSettingsEnabled && AllSettingsEnabled || EntryCondition == XmlEntryWriteConditions.AnySettingEnabled && AnySettingEnabled)
                {
                    writer.WriteStartElement(Tag);

                    if (HasAttributes)
                    {
                        foreach (XmlEntryModel attribute in Attributes)
                        {
                            if (!attribute.IsConditionalEntry || attribute.EntryCondition == XmlEntryWriteConditions.AllSettingsEnabled && attribute.AllSettingsEnabled || attribute.EntryCondition == XmlEntryWriteConditions.AnySettingEnabled && attribute.AnySettingEnabled)
                            {
                                // Each attribute has its own condition. An attribute whose
                                // condition fails is left out of the element, while the element
                                // itself is still written.
                                writer.WriteAttributeString(attribute.Tag, attribute.Value); 
                            }
                        }
                    }

                    // The value is written after all attributes, because attributes must come
                    // before content in an XmlWriter.
                    if (HasValue)
                    {
                        writer.WriteValue(Value);
                    }
                }
            }

            // Contents share the parent's condition. A failed condition therefore leaves out the
            // whole subtree, even for tagless container entries.
            if (HasContents && (!IsConditionalEntry || EntryCondition == XmlEntryWriteConditions.AllSettingsEnabled && AllSettingsEnabled || EntryCondition == XmlEntryWriteConditions.AnySettingEnabled && AnySettingEnabled))
            {
                foreach (XmlEntryModel content in Contents)
                {
                    content.WriteXml(writer);
                }
            }

            // The condition is checked again so that an end tag is written only if the matching
            // start tag was.
            if (HasTag)
            {
                if (!IsConditionalEntry || EntryCondition == XmlEntryWriteConditions.AllSettingsEnabled && AllSettingsEnabled || EntryCondition == XmlEntryWriteConditions.AnySettingEnabled && AnySettingEnabled)
                {
                    // WriteEndElement can close an empty element as a short tag such as <a
                    // x="1"/>, while WriteFullEndElement always writes a separate closing tag. So
                    // elements without attributes always get <a></a>.
                    if (HasAttributes)
                    {
                        writer.WriteEndElement();
                    }
                    else
                    {
                        writer.WriteFullEndElement();
                    }
                }
            }
        }

        /// <summary>
        /// Reads a run of sibling elements at the reader's current depth into bare entries that
        /// hold only tags and RawValue. It returns when the reader reaches an element at a
        /// different depth or EOF. Starting at EOF gives an empty list.
        /// </summary>
        public static List<XmlEntryModel> ParseConfiguration(XmlReader reader)
        {
            List<XmlEntryModel> entries = new List<XmlEntryModel>();
            XmlEntryModel entry = null;

            // Move to the first element
            while (reader.MoveToContent() != XmlNodeType.Element && !reader.EOF)
            {
                reader.Read();
            }

            // Grab the depth of the beginning
            int startDepth = reader.Depth;

            // Each pass handles one element. The inner skip loops leave the reader on the next
            // element, which may be a sibling, a child or an element further up the tree.
            while (!reader.EOF && reader.Depth == startDepth)
            {
                // Entries built here have no settings or delegates, so only their RawValue carries
                // data, for CopySettings to use.
                entry = new XmlEntryModel(reader.Name);

                if (reader.HasAttributes)
                {
                    reader.MoveToFirstAttribute();

                    do
                    {
                        XmlEntryModel attribute = new XmlEntryModel(reader.Name);

                        // An empty attribute value leaves RawValue null, the same as a missing
                        // value.
                        if (reader.HasValue && !String.IsNullOrEmpty(reader.Value))
                        {
                            attribute.RawValue = reader.Value;
                        }

                        entry.Attributes.Add(attribute);

                    } while (reader.MoveToNextAttribute());
                }

                // Read from an attribute node moves past the element's start tag to the next node,
                // whether or not attributes were visited.
                reader.Read();

                // Only text that comes straight after the start tag is kept. Text after a child
                // element, and CDATA nodes, are not stored.
                if (reader.HasValue && !String.IsNullOrEmpty(reader.Value) && reader.NodeType == XmlNodeType.Text)
                {
                    entry.RawValue = reader.Value;
                }

                // MoveToContent stops on end tags as well, so this loop also steps over closing
                // tags until it reaches the next element start or EOF.
                while (reader.MoveToContent() != XmlNodeType.Element && !reader.EOF)
                {
                    reader.Read();
                }

                // One level deeper means the element just read has children. The recursive call
                // reads all of them and returns on the first element back at this depth or higher,
                // which the outer loop then checks.
                if (reader.Depth == startDepth + 1)
                {
                    List<XmlEntryModel> contents = ParseConfiguration(reader);

                    foreach (XmlEntryModel content in contents)
                    {
                        if (content != null)
                        {
                            entry.Contents.Add(content);
                        }
                    }
                }

                entries.Add(entry);
            }

            return entries;
        }

        /// <summary>
        /// Two entries match when their shape and flags agree and they are linked through _matchID.
        /// For example: original O has _id 5 and _matchID 5, its clone C has _id 9 and _matchID 5,
        /// and a clone D of C has _id 12 and _matchID 9. Then C and O match each other, and D
        /// matches C but not O.
        /// </summary>
        public bool IsMatch(XmlEntryModel entry)
        {
            // The last clause holds when this entry is a copy of entry, or when both share a
            // source, or when an original is compared with itself.
            if (this.Tag == entry.Tag &&
                this.IsConditionalEntry == entry.IsConditionalEntry &&
                this.IsIdTag == entry.IsIdTag &&
                this.IsPartialIdTag == entry.IsPartialIdTag &&
                this.MatchesMissingId == entry.MatchesMissingId &&
                this.HasAttributes == entry.HasAttributes &&
                this.HasTag == entry.HasTag &&
                this.HasContents == entry.HasContents &&
                (this._matchID == entry._id || this._matchID == entry._matchID))
            {
                // When one side has a settings list and the other does not, they do not match.
                if ((this.Settings == null && entry.Settings != null) || (this.Settings != null && entry.Settings == null))
                {
                    return false;
                }

                if (this.Settings != null && entry.Settings != null && this.Settings.Count == entry.Settings.Count)
                {
                    for (int i = 0; i < this.Settings.Count; i++)
                    {
                        if (!this.Settings[i].IsMatch(entry.Settings[i]))
                        {
                            return false;
                        }
                    }
                }

                if ((this.Attributes == null && entry.Attributes != null) || (this.Attributes != null && entry.Attributes == null))
                {
                    return false;
                }

                if (this.Attributes != null && entry.Attributes != null && this.Attributes.Count == entry.Attributes.Count)
                {
                    for (int i = 0; i < this.Attributes.Count; i++)
                    {
                        if (!this.Attributes[i].IsMatch(entry.Attributes[i]))
                        {
                            return false;
                        }
                    }
                }

                if ((this.Contents == null && entry.Contents != null) || (this.Contents != null && entry.Contents == null))
                {
                    return false;
                }

                if (this.Contents != null && entry.Contents != null && this.Contents.Count == entry.Contents.Count)
                {
                    for (int i = 0; i < this.Contents.Count; i++)
                    {
                        if (!this.Contents[i].IsMatch(entry.Contents[i]))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks this entry, then its contents depth first, and returns the first match in that
        /// order. Attributes are not searched, and the result is null when nothing matches.
        /// </summary>
        public XmlEntryModel SearchForMatch(XmlEntryModel entryToMatch)
        {
            XmlEntryModel match = null;

            if (IsMatch(entryToMatch))
            {
                match = this;
            }
            else
            {
                // The first content subtree that returns a match ends the search, so later
                // siblings are never checked.
                foreach (XmlEntryModel content in Contents)
                {
                    match = content.SearchForMatch(entryToMatch);

                    if (match != null)
                    {
                        break;
                    }
                }
            }

            return match;
        }

        /// <summary>
        /// Same traversal as SearchForMatch, but it compares FilePath. A null path returns null
        /// without searching.
        /// </summary>
        public XmlEntryModel SearchForFileEntryMatch(string filePath)
        {
            XmlEntryModel match = null;

            if (filePath != null)
            {
                if (FilePath == filePath)
                {
                    match = this;
                }
                else
                {
                    foreach (XmlEntryModel content in Contents)
                    {
                        match = content.SearchForFileEntryMatch(filePath);

                        if (match != null)
                        {
                            break;
                        }
                    }
                }
            }

            return match;
        }

        /// <summary>
        /// Checks whether a file entry has this template's shape. The tags must be equal. If there
        /// are attributes, at least one of them must find a hierarchy match among the file's
        /// attributes. If there are contents, at least one child must find a match among the file's
        /// children.
        /// </summary>
        public bool IsTagHierarchyMatch(XmlEntryModel entryToMatch)
        {
            bool isTagMatch = false;

            if (HasTag)
            {
                isTagMatch = this.Tag == entryToMatch.Tag;
            }

            // Attributes are checked only if the tag matched or this entry has no tag. isTagMatch
            // is overwritten for each attribute, so the result is true as soon as any one
            // attribute finds a match.
            if (HasAttributes)
            {
                if (!HasTag || isTagMatch)
                {
                    foreach (XmlEntryModel attribute in Attributes)
                    {
                        isTagMatch = entryToMatch.Attributes.Find(attribute.IsTagHierarchyMatch) != null;

                        if (isTagMatch)
                        {
                            break;
                        }
                    }
                }
            }

            // Contents are checked only if everything checked so far matched, or if there was no
            // tag and no attributes. A failed attribute check therefore skips the contents and
            // leaves the result false.
            if (HasContents)
            {
                if (!HasTag && !HasAttributes || isTagMatch)
                {
                    foreach (XmlEntryModel content in Contents)
                    {
                        isTagMatch = entryToMatch.Contents.Find(content.IsTagHierarchyMatch) != null;

                        if (isTagMatch)
                        {
                            break;
                        }
                    }
                }
            }

            // An entry with no tag, attributes or contents matches any file entry.
            if (isTagMatch == false && HasTag == false && HasAttributes == false && HasContents == false)
            {
                isTagMatch = true;
            }

            return isTagMatch;
        }

        /// <summary>
        /// Reports whether a file entry carries this template's identifying values. foundIdEntry is
        /// set when any ID entry is looked at, isIdNonMatch when an ID was present but different,
        /// and isMissingIdMatch when an ID was absent but allowed. The return value is true only
        /// for an actual value match.
        /// </summary>
        public bool IsIdMatch(XmlEntryModel entryToMatch, out bool foundIdEntry, out bool isIdNonMatch, out bool isMissingIdMatch)
        {
            List<XmlEntryModel> idEntries;
            XmlEntryModel match;
            bool isIDMatch = false;

            foundIdEntry = false;
            isIdNonMatch = false;
            isMissingIdMatch = false;

            // Precedence: this entry as an ID itself, then ID children, then ID attributes only if
            // no child is an ID, and finally recursion into children that have the same tag shape.
            if (IsIdTag)
            {
                foundIdEntry = true;

                // A differing tag does not count as a non-match. It can only give the missing-ID
                // flag, and the return value stays false.
                if (this.Tag == entryToMatch.Tag)
                {
                    if (GetIdStringFromValue.Invoke(this.Value) == GetIdStringFromValue.Invoke(entryToMatch.RawValue))
                    {
                        isIDMatch = true;
                    }
                    else
                    {
                        isIdNonMatch = true;
                    }
                }
                else if (MatchesMissingId)
                {
                    // The ID is treated as absent. Callers must read isMissingIdMatch separately,
                    // because the method still returns false.
                    isMissingIdMatch = true;
                }
            }
            else
            {
                // ID children are preferred, so ID attributes are ignored whenever at least one
                // child is marked as an ID.
                idEntries = Contents.FindAll((entry) => entry.IsIdTag);

                bool idChildFound;
                bool idChildMissing;
                bool idChildNonMatch;

                if (idEntries != null && idEntries.Count > 0)
                {
                    foundIdEntry = true;

                    foreach (XmlEntryModel idEntry in idEntries)
                    {
                        if (idEntry != null)
                        {
                            match = entryToMatch.Contents.Find((entry) => entry.Tag == idEntry.Tag);

                            if (match != null)
                            {
                                // A present ID clears any missing flag set by an earlier ID. A
                                // later absent ID leaves isIdNonMatch as it was.
                                isMissingIdMatch = false;

                                if (idEntry.GetIdStringFromValue.Invoke(idEntry.Value) == idEntry.GetIdStringFromValue.Invoke(match.RawValue))
                                {
                                    isIDMatch = true;
                                    isIdNonMatch = false;
                                }
                                else
                                {
                                    isIDMatch = false;
                                    isIdNonMatch = true;
                                }
                            }
                            else
                            {
                                isIDMatch = false;

                                if (idEntry.MatchesMissingId)
                                {
                                    isMissingIdMatch = true;
                                }
                            }

                            // Same stop rule as in CopySettings: stop at the first non-partial ID
                            // that matches, or at the first partial ID that fails. The flags then
                            // describe the IDs looked at up to that point.
                            if (idEntry.IsPartialIdTag == false && isIDMatch != false || idEntry.IsPartialIdTag && !isIDMatch)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Reached only when no child is an ID. It repeats the child logic against the
                    // file entry's attributes.
                    idEntries = Attributes.FindAll((entry) => entry.IsIdTag);

                    if (idEntries != null && idEntries.Count > 0)
                    {
                        foundIdEntry = true;

                        foreach (XmlEntryModel idEntry in idEntries)
                        {
                            if (idEntry != null)
                            {
                                match = entryToMatch.Attributes.Find((entry) => entry.Tag == idEntry.Tag);

                                if (match != null)
                                {
                                    isMissingIdMatch = false;

                                    if (idEntry.GetIdStringFromValue.Invoke(idEntry.Value) == idEntry.GetIdStringFromValue.Invoke(match.RawValue))
                                    {
                                        isIDMatch = true;
                                        isIdNonMatch = false;
                                    }
                                    else
                                    {
                                        isIDMatch = false;
                                        isIdNonMatch = true;
                                    }
                                }
                                else
                                {
                                    isIDMatch = false;

                                    if (idEntry.MatchesMissingId)
                                    {
                                        isMissingIdMatch = true;
                                    }
                                }

                                if (idEntry.IsPartialIdTag == false && isIDMatch != false || idEntry.IsPartialIdTag && !isIDMatch)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    else if (Contents.Count > 0)
                    {
                        // With no ID entries at this level, each template child is tested against
                        // every file child with a matching tag shape. Flags from any tested child
                        // are combined into the outputs with OR, and the loop stops at the first
                        // child ID that matches.
                        foreach (XmlEntryModel content in Contents)
                        {
                            List<XmlEntryModel> matches = entryToMatch.Contents.FindAll((entry) => content.IsTagHierarchyMatch(entry));

                            foreach (XmlEntryModel matchingEntry in matches)
                            {
                                // isIDMatch is overwritten on each call. If nothing matched, it
                                // holds the result of the last candidate tested, which is false.
                                isIDMatch = content.IsIdMatch(matchingEntry, out idChildFound, out idChildNonMatch, out idChildMissing);

                                if (idChildFound)
                                {
                                    foundIdEntry = true;

                                    if (idChildNonMatch)
                                    {
                                        isIdNonMatch = true;
                                    }

                                    if (idChildMissing)
                                    {
                                        isMissingIdMatch = true;
                                    }

                                    if (isIDMatch)
                                    {
                                        break;
                                    }
                                }
                            }

                            // The outer loop ends only when an ID was found and matched. Otherwise
                            // the remaining template children are still tried.
                            if (foundIdEntry)
                            {
                                if (isIDMatch)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return isIDMatch;
        }

        /// <summary>
        /// The constructor sets Content, and the copy constructor carries the value over to the
        /// clone.
        /// </summary>
        public enum XmlEntryTypes
        {
            Content = 0,
            Attribute = 1
        }

        /// <summary>
        /// Chooses which settings test a conditional entry must pass in WriteXml: all enabled, or
        /// at least one enabled.
        /// </summary>
        public enum XmlEntryWriteConditions
        {
            AllSettingsEnabled = 0,
            AnySettingEnabled = 1
        }
    }
}
