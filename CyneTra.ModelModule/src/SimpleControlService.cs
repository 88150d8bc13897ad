/*
 * Converts a water model's simple link controls to and from a line-based text form and checks
 * edits before they are stored. Controls are rendered as optional ';' comment lines followed by
 * 'LINK ... IF NODE ...' or 'LINK ... AT ...' statements, and TryParse turns such text back into
 * Control objects, looking up each referenced link and node in the model. TryPrepareMutation
 * builds one statement from form values, splices it into the rendered text of all existing
 * controls, and reparses the whole text, so a prepared list is returned only when the full set
 * still parses. Apply then writes a parsed list into the model, either replacing all controls or
 * only those of one link.
 */
using CyneTra.Core.Water;
using CyneTra.Core.Utl;
using System.Text;

namespace CyneTra.ModelModule
{
    public static class SimpleControlService
    {
        /// <summary>
        /// Returns all controls when assetId is null or empty, otherwise only those whose AssetId
        /// matches exactly; a null Controls collection is treated as empty.
        /// </summary>
        static IEnumerable<Control> SelectControls(WaterModelInfo model, string assetId)
        {
            var controls = model.Controls ?? Enumerable.Empty<Control>();
            return string.IsNullOrEmpty(assetId) ? controls : controls.Where(c => c.AssetId == assetId);
        }

        /// <summary>
        /// Renders the selected controls in model order, pairing each control's stored comments
        /// with the statement it produces, so the text can be fed back to TryParse.
        /// </summary>
        public static string GetEditorText(WaterModelInfo model, string assetId = null) =>
            GetEditorText(SelectControls(model, assetId).Select(c => (c.Comments, c.GetStatement())));

        static string GetEditorText(IEnumerable<(string Comments, string Statement)> definitions)
        {
            var text = new StringBuilder();
            // Each entry becomes an optional line of ';' plus its comment, then a line with its
            // statement, each ending in Environment.NewLine. For example, comment 'night' and
            // statement 'LINK P1 OPEN AT TIME 6' give the lines ';night' and 'LINK P1 OPEN AT TIME
            // 6'. A null or empty comment writes no comment line.
            foreach (var item in definitions) { if (!string.IsNullOrEmpty(item.Comments)) text.Append(';').Append(item.Comments).Append(Environment.NewLine); text.Append(item.Statement).Append(Environment.NewLine); }
            return text.ToString();
        }

        /// <summary>
        /// Lists controls for display, optionally filtered to one asset ID. Ordinal is assigned
        /// before the filter, so it is the position in the full model list, the same index
        /// TryPrepareMutation uses for edit and delete.
        /// </summary>
        public static IReadOnlyList<SimpleControlInfo> Read(WaterModelInfo model, string assetId = null)
        {
            var result = new List<SimpleControlInfo>();
            int ordinal = 0;
            var controls = model.Controls ?? Enumerable.Empty<Control>();
            foreach (var control in controls)
            {
                // Post-increment before the filter check means skipped controls still use up an
                // ordinal.
                int current = ordinal++;
                if (!string.IsNullOrEmpty(assetId) && control.AssetId != assetId) continue;
                int type = -1;
                string resolvedId = "", fromNode = "", toNode = "";
                // FindLink fills type and resolvedId through ref; when it returns false both are
                // reported as null rather than the -1 and empty starting values.
                bool isLink = model.FindLink(control.AssetId, ref type, ref resolvedId, ref fromNode, ref toNode);
                result.Add(new SimpleControlInfo { Ordinal = current, Uid = control.UID, AssetId = control.AssetId, AssetType = isLink ? type : null, ResolvedAssetId = isLink ? resolvedId : null, Enable = control.Enable, ControlType = control.ControlType, Setting = control.Setting, NodeId = control.NodeId, NodeSetting = control.NodeSetting, Time = control.Time, Comments = control.Comments, LinkDescription = control.LinkDescription, NodeDescription = control.NodeDescription, Statement = control.GetStatement() });
            }
            return result;
        }

        /// <summary>
        /// Builds the statement text TryParse reads: 'LINK', the asset ID, a status word, then the
        /// condition. For example, AssetId 'V2', Status Setting with Setting '40', HighLevel,
        /// NodeId 'T1' and Level '3.5' give 'LINK V2 40 IF NODE T1 ABOVE 3.5'. Values are inserted
        /// as given, with no formatting; an unrecognised status or control type contributes an
        /// empty string.
        /// </summary>
        public static string BuildStatement(SimpleControlStatementInfo input)
        {
            var status = input.Status == SimpleControlStatus.Closed ? "CLOSED" : input.Status == SimpleControlStatus.Open ? "OPEN" : input.Status == SimpleControlStatus.Setting ? input.Setting : "";
            var rule = input.ControlType switch { ControlType.LowLevel => "IF NODE " + input.NodeId + " BELOW " + input.Level, ControlType.HighLevel => "IF NODE " + input.NodeId + " ABOVE " + input.Level, ControlType.Time => "AT TIME " + input.Time, ControlType.ClockTime => "AT CLOCKTIME " + input.ClockTime, _ => "" };
            return "LINK " + input.AssetId + " " + status + " " + rule;
        }

        /// <summary>
        /// Checks a create, edit or delete request and returns the complete control list that would
        /// result, without changing the model. On success prepared holds the reparsed controls and
        /// error is null; on failure prepared is null and error explains why. Operation names are
        /// compared case-sensitively.
        /// </summary>
        public static bool TryPrepareMutation(WaterModelInfo model, string operation, Guid? controlUid, int? assetType,
            SimpleControlStatementInfo input, out SimpleControlMutationInfo prepared, out string error)
        {
            prepared = null; error = null;
            if (model is null) { error = "Digital twin information is empty."; return false; }
            if (operation is not ("create" or "edit" or "delete")) { error = "A Simple Control operation must be create, edit, or delete."; return false; }
            // Create must not carry a control UID, and delete must carry neither a link type nor
            // form values.
            if ((operation == "create" && controlUid.HasValue) || (operation == "delete" && (assetType.HasValue || input is not null))) { error = "The Simple Control operation contains inapplicable values."; return false; }
            // Copied to an array so indexes stay fixed while the candidate list is built.
            var controls = (model.Controls ?? Enumerable.Empty<Control>()).ToArray();
            // For create the affected index is the current count, which is the position the new
            // control takes at the end.
            int affected = controls.Length;
            if (operation != "create")
            {
                if (!controlUid.HasValue || controlUid.Value == Guid.Empty) { error = "A nonempty current control UID is required."; return false; }
                // Edit and delete locate the control by UID; zero matches and several matches both
                // fail, so a stale or duplicated UID cannot select a control.
                var matches = controls.Select((control, index) => (control, index)).Where(item => item.control.UID == controlUid.Value).ToArray();
                if (matches.Length != 1) { error = "The control UID must identify exactly one current control; refresh the control list."; return false; }
                affected = matches[0].index;
            }

            // Stays empty for delete, where no new statement is built.
            string statement = "";
            try
            {
                if (operation != "delete")
                {
                    if (!assetType.HasValue || input is null) { error = "A native link type and complete Simple Control definition are required."; return false; }
                    if (!ValidateMutationInput(input, out error)) return false;
                    var type = -1; var id = ""; var fromNode = ""; var toNode = "";
                    // The link must exist and FindLink's type must equal the caller's assetType,
                    // so a request made for a link whose type no longer matches is refused.
                    if (!model.FindLink(input.AssetId, ref type, ref id, ref fromNode, ref toNode) || type != assetType.Value) { error = "The requested link ID and asset type do not identify a native link."; return false; }
                    statement = BuildStatement(input);
                    var generated = new List<Control>();
                    // Parsing the new statement alone catches syntax and reference errors before
                    // the rest of the list is involved; an error text from TryParse is kept, and
                    // the generic message is used only when there was none.
                    if (!TryParse(model, new[] { statement }, generated, out error) || generated.Count != 1) { error ??= "The definition must produce exactly one native control."; return false; }
                }
                // Rebuilds every existing control as comment and statement text, so the candidate
                // is checked in the same form the editor shows.
                var definitions = controls.Select(c => (c.Comments, c.GetStatement())).ToList();
                // A created control is appended without a comment, an edit keeps the old comment
                // at the same index, and a delete drops that entry.
                if (operation == "create") definitions.Add((null, statement));
                else if (operation == "edit") definitions[affected] = (definitions[affected].Comments, statement);
                else definitions.RemoveAt(affected);
                var parsed = new List<Control>();
                // Listing '\r\n' before '\n' and '\r' makes a Windows line break one separator.
                // The trailing newline leaves a final empty element, which TryParse skips.
                var candidateLines = GetEditorText(definitions).Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
                if (!TryParse(model, candidateLines, parsed, out error)) return false;
                // Each definition must come back as exactly one control. A count mismatch means
                // some existing control does not round-trip through its text, and the whole
                // mutation is refused rather than changing other controls.
                if (parsed.Count != definitions.Count) { error = "The native editor text changes more than the selected control; refresh or repair the existing controls."; return false; }
                prepared = new SimpleControlMutationInfo { Operation = operation, Controls = parsed, AffectedOrdinal = affected, RequestedControlUid = controlUid };
                return true;
            }
            catch (Exception exception) when (exception is FormatException or OverflowException) { error = exception.Message; return false; }
        }

        /// <summary>
        /// Checks form values before a statement is built. Line breaks are rejected because a value
        /// containing one would split the statement into extra lines when the list is rendered and
        /// reparsed.
        /// </summary>
        static bool ValidateMutationInput(SimpleControlStatementInfo input, out string error)
        {
            error = null;
            string[] values = { input.AssetId, input.Setting, input.NodeId, input.Level, input.Time, input.ClockTime };
            if (values.Any(value => value is not null && (value.IndexOf('\r') >= 0 || value.IndexOf('\n') >= 0))) { error = "Simple Control form values must be single-line strings."; return false; }
            // Only the two level types use NodeId and Level.
            bool hasRule = input.ControlType is ControlType.HighLevel or ControlType.LowLevel;
            if (string.IsNullOrWhiteSpace(input.AssetId) || input.Status is not (SimpleControlStatus.Closed or SimpleControlStatus.Open or SimpleControlStatus.Setting)
                || input.ControlType is not (ControlType.LowLevel or ControlType.HighLevel or ControlType.Time or ControlType.ClockTime))
            { error = "A link ID, native status, and native control type are required."; return false; }
            // Each optional field must be non-blank when its status or control type needs it and
            // completely empty otherwise, where whitespace counts as a value. For example, Status
            // Open with Setting ' ' fails, as does ControlType Time with Time ''.
            if ((input.Status == SimpleControlStatus.Setting ? string.IsNullOrWhiteSpace(input.Setting) : !string.IsNullOrEmpty(input.Setting))
                || (hasRule ? string.IsNullOrWhiteSpace(input.NodeId) || string.IsNullOrWhiteSpace(input.Level) : !string.IsNullOrEmpty(input.NodeId) || !string.IsNullOrEmpty(input.Level))
                || (input.ControlType == ControlType.Time ? string.IsNullOrWhiteSpace(input.Time) : !string.IsNullOrEmpty(input.Time))
                || (input.ControlType == ControlType.ClockTime ? string.IsNullOrWhiteSpace(input.ClockTime) : !string.IsNullOrEmpty(input.ClockTime)))
            { error = "The Simple Control definition must provide exactly its applicable form values."; return false; }
            return true;
        }

		/// <summary>
		/// Parses control text into Control objects appended to pControlList, returning false with
		/// a one-based line number in error at the first bad line. Controls parsed before that line
		/// stay in pControlList. Null or empty input succeeds with nothing added, before the model
		/// is checked. When nLineIndex is zero or more only that line is read, so comment lines
		/// above it are not seen.
		/// </summary>
		public static bool TryParse(WaterModelInfo pModelInfo, string[] lines, List<Control> pControlList, out string error, int nLineIndex = -1)
		{
			error = null;
			if (lines == null) return true;
            List<string> aLines = lines.ToList();
            if (aLines.Count < 1) return true;
            if (pModelInfo == null)
            {
                error = "Digital twin information is empty.";
                return false;
            }
            int index = 0;
            int lastIndex = aLines.Count - 1;
            if (nLineIndex > -1)
            {
                index = nLineIndex;
                lastIndex = nLineIndex;
            }
            // Comment lines gather here, are attached to the next statement, then cleared;
            // comments with no statement after them are dropped.
            string sLastCommentMsg = "";
            while (index <= lastIndex)
            {
                string sLine = lines[index];
                if (string.IsNullOrWhiteSpace(sLine))
                {
                    index++;
                    continue;
                }
                sLine = sLine.Trim();
                if (sLine.Length < 1)
                {
                    index++;
                    continue;
                }
                else if (sLine.Substring(0, 1) == ";")
                {
                    if (!string.IsNullOrEmpty(sLastCommentMsg))
                    {
                        // Later comment lines are appended whole, ';' included, after a newline.
                        sLastCommentMsg = sLastCommentMsg + Environment.NewLine + sLine;
                    }
                    else
                    {
                        sLastCommentMsg = sLine.TrimFirstToken(";");
                    }
                    index++;
                    continue;
                }
                // Keywords are matched case-insensitively through ToUpper, while asset IDs are
                // compared exactly.
                string sKeyWord = sLine.GetFirstToken(" ");
				if (string.IsNullOrEmpty(sKeyWord) || sKeyWord.ToUpper() != "LINK")
				{
					error = "Line " + (index + 1).ToString() + " has an invalid key word '" + sKeyWord + "'.";
					return false;
				}
				sLine = sLine.TrimFirstToken(" ");
				if (string.IsNullOrEmpty(sLine))
				{
					error = "Line " + (index + 1).ToString() + ": invalid syntax.";
					return false;
				}
                string sLink = sLine.GetFirstToken(" ");
                int linkType = -1;
                // The link is looked up in pumps, then valves, then pipes, and the first hit sets
                // type code 3, 4 or 5; an ID found in none of them fails.
                if (pModelInfo.Pumps != null && pModelInfo.Pumps.Any(p => p.AssetId == sLink))
                {
                    linkType = 3;
                }
                else if (pModelInfo.Valves != null && pModelInfo.Valves.Any(p => p.AssetId == sLink))
                {
                    linkType = 4;
                }
                else if (pModelInfo.Pipes != null && pModelInfo.Pipes.Any(p => p.AssetId == sLink))
                {
                    linkType = 5;
                }
                if (linkType < 0)
                {
                    error = "Line " + (index + 1).ToString() + ": could not find link '" + sLink + "'.";
                    return false;
                }
				sLine = sLine.TrimFirstToken(" ");
				if (string.IsNullOrEmpty(sLine))
				{
					error = "Line " + (index + 1).ToString() + ": invalid syntax.";
					return false;
				}
                float fSetting = 0;
                float fNodeSetting = 0;
                string sNode = "";
                int nTime = 0;
                string sWord = sLine.GetFirstToken(" ");
                // The status must be OPEN, CLOSED or a number; OPEN is stored as setting 1 and
                // CLOSED as 0.
                if (string.IsNullOrEmpty(sWord) || sWord.ToUpper() != "OPEN" && sWord.ToUpper() != "CLOSED" && !StringHandling.IsNumeric(sWord))
                {
                    error = "Line " + (index + 1).ToString() + " has an invalid status (" + sWord + ").";
                    return false;
                }
                // Pipes (code 5) accept only OPEN or CLOSED, not a numeric setting.
                if (StringHandling.IsNumeric(sWord) && linkType == 5)
                {
                    error = "Line " + (index + 1).ToString() + ": invalid status for pipe '" + sLink + "'.";
                    return false;
                }
                if (sWord.ToUpper() == "CLOSED")
                {
                    fSetting = 0f;
                }
                else if (sWord.ToUpper() == "OPEN")
                {
                    fSetting = 1f;
                }
                else if (StringHandling.IsNumeric(sWord))
                {
                    fSetting = (float)StringHandling.Str2Dbl(sWord, 0);
                }
                sLine = sLine.TrimFirstToken(" ");
                if (string.IsNullOrEmpty(sLine))
                {
                    error = "Line " + (index + 1).ToString() + ": invalid syntax.";
                    return false;
                }
                string sCondition = sLine.GetFirstToken(" ");
                if (string.IsNullOrEmpty(sCondition) || (sCondition.ToUpper() != "IF" && sCondition.ToUpper() != "AT"))
                {
                    error = "Line " + (index + 1).ToString() + " has an invalid keyword (" + sCondition + ").";
                    return false;
                }
                sLine = sLine.TrimFirstToken(" ");
                if (string.IsNullOrEmpty(sLine))
                {
                    error = "Line " + (index + 1).ToString() + ": invalid syntax.";
                    return false;
                }
                sWord = sLine.GetFirstToken(" ");
                if (string.IsNullOrEmpty(sWord))
                {
                    error = "Line " + (index + 1).ToString() + ": invalid syntax.";
                    return false;
                }
                // Left null until the condition sets it: the IF branch gives LowLevel or
                // HighLevel, the AT branch Time or ClockTime.
                ControlType? type = null;
                if (sCondition.ToUpper() == "IF")
                {
                    if (sWord.ToUpper() != "NODE")
                    {
                        error = "Line " + (index + 1).ToString() + " has an invalid keyword (" + sWord + ").";
                        return false;
                    }
                    sLine = sLine.TrimFirstToken(" ");
                    if (string.IsNullOrEmpty(sLine))
                    {
                        error = "Line " + (index + 1).ToString() + ": invalid syntax.";
                        return false;
                    }
                    sNode = sLine.GetFirstToken(" ");
                    int nodeType = -1;
                    // Nodes are looked up in tanks, reservoirs, then junctions, giving codes 1, 2
                    // and 0; the code only confirms that the node exists and is not stored.
                    if (pModelInfo.Tanks != null && pModelInfo.Tanks.Any(p => p.AssetId == sNode))
                    {
                        nodeType = 1;
                    }
                    else if (pModelInfo.Reservoirs != null && pModelInfo.Reservoirs.Any(p => p.AssetId == sNode))
                    {
                        nodeType = 2;
                    }
                    else if (pModelInfo.Junctions != null && pModelInfo.Junctions.Any(p => p.AssetId == sNode))
                    {
                        nodeType = 0;
                    }
                    if (nodeType < 0)
                    {
                        error = "Line " + (index + 1).ToString() + ": could not find node '" + sNode + "'.";
                        return false;
                    }
                    sLine = sLine.TrimFirstToken(" ");
                    if (string.IsNullOrEmpty(sLine))
                    {
                        error = "Line " + (index + 1).ToString() + ": invalid syntax.";
                        return false;
                    }
                    sWord = sLine.GetFirstToken(" ");
                    if (string.IsNullOrEmpty(sWord) || sWord.ToUpper() != "ABOVE" && sWord.ToUpper() != "BELOW")
                    {
                        error = "Line " + (index + 1).ToString() + " has an invalid keyword (" + sWord + ").";
                        return false;
                    }
                    if (sWord.ToUpper() == "BELOW")
                    {
                        type = ControlType.LowLevel;
                    }
                    else
                    {
                        type = ControlType.HighLevel;
                    }
                    sLine = sLine.TrimFirstToken(" ");
                    if (string.IsNullOrEmpty(sLine))
                    {
                        error = "Line " + (index + 1).ToString() + ": invalid syntax.";
                        return false;
                    }
                    sWord = sLine.GetFirstToken(" ");
                    if (string.IsNullOrEmpty(sWord) || !StringHandling.IsNumeric(sWord))
                    {
                        error = "Line " + (index + 1).ToString() + " has an invalid value (" + sWord + ").";
                        return false;
                    }
                    // The level value is stored as a float in NodeSetting.
                    fNodeSetting = (float)StringHandling.Str2Dbl(sWord, 0);
                }
                else if (sCondition.ToUpper() == "AT")
				{
					if (sWord.ToUpper() != "TIME" && sWord.ToUpper() != "CLOCKTIME")
					{
						error = "Line " + (index + 1).ToString() + " has an invalid keyword (" + sWord + ").";
						return false;
					}
					sLine = sLine.TrimFirstToken(" ");
					if (string.IsNullOrEmpty(sLine))
					{
						error = "Line " + (index + 1).ToString() + ": invalid syntax.";
						return false;
					}
					if (sWord.ToUpper() == "TIME")
					{
						type = ControlType.Time;
						sWord = sLine.GetFirstToken(" ");
						if (string.IsNullOrEmpty(sWord))
						{
							error = "Line " + (index + 1).ToString() + " has an invalid value (" + sWord + ").";
							return false;
						}

						if (!StringHandling.IsNumeric(sWord))
						{
							nTime = ModelUtl.GetSeconds(sWord);
						}
						else
						{
							// A numeric TIME is hours from the start, rounded to whole seconds by
							// Convert.ToInt32, so 1.5 gives 5400. A result too large for int
							// throws OverflowException, which TryPrepareMutation catches.
							double result = StringHandling.Str2Dbl(sWord, 0) * 3600;
							nTime = Convert.ToInt32(result);
						}
					}
					else if (sWord.ToUpper() == "CLOCKTIME")
					{
						type = ControlType.ClockTime;
						sWord = sLine.GetFirstToken(" ");
						if (string.IsNullOrEmpty(sWord))
						{
							error = "Line " + (index + 1).ToString() + ": invalid syntax.";
							return false;
						}
						// A colon after the first character sends the token to
						// ModelUtl.GetSeconds; a plain number is hours truncated by the int cast,
						// so 7.5 gives 27000.
						if (sWord.IndexOf(":") > 0)
						{
							nTime = ModelUtl.GetSeconds(sWord);
						}
						else if (StringHandling.IsNumeric(sWord))
						{
							nTime = (int)(StringHandling.Str2Dbl(sWord, 0) * 3600);
						}
						else
						{
							error = "Line " + (index + 1).ToString() + " has an invalid value (" + sWord + ").";
							return false;
						}
						sLine = sLine.TrimFirstToken(" ");
						if (!string.IsNullOrEmpty(sLine))
						{
							// A remainder of "AM" or "PM" reads a 12-hour clock, so 12 AM is midnight
							// and 12 PM noon. For example, "CLOCKTIME 3 PM" gives 10800 + 43200 = 54000
							// seconds.
							if ((sLine.ToUpper() == "AM" || sLine.ToUpper() == "PM") && nTime >= 43200)
								nTime -= 43200;
							if (sLine.ToUpper() == "PM")
							{
								nTime += 43200;
							}
						}
					}
				}
                if (type == null)
                {
                    error = "Line " + (index + 1).ToString() + ": could not determine control type.";
                    return false;
                }
                // Each parsed control is enabled, and Comments holds the gathered comment text or
                // an empty string.
                Control control = new Control
                {
                    AssetId = sLink,
                    Enable = true,
                    ControlType = type.Value,
                    Setting = fSetting,
                    NodeId = sNode,
                    NodeSetting = fNodeSetting,
                    Time = nTime,
                    Comments = sLastCommentMsg
                };
                pControlList.Add(control);
                sLastCommentMsg = "";
				index++;
            }
            return true;
        }
		/// <summary>
		/// Writes a parsed list into the model. Without assetId the list object itself becomes the
		/// model's Controls. With assetId, every control of that link is removed and the new list
		/// is inserted where the first of them stood, or appended when the link had none; a null or
		/// empty list only removes. For example, controls A, B, A, C with assetId A and list X
		/// become X, B, C.
		/// </summary>
		public static void Apply(WaterModelInfo pModelInfo, List<Control> pList, string assetId = null)
		{
			if (string.IsNullOrEmpty(assetId))
			{
				pModelInfo.Controls = pList;
			}
			else
            {
                int insert = -1;
                var control = pModelInfo.Controls.FirstOrDefault(p => p.AssetId == assetId);
                if (control != null)
                {
                    insert = pModelInfo.Controls.IndexOf(control);
                }
				if (insert > -1)
				{
					pModelInfo.Controls.RemoveAll(p => p.AssetId == assetId);
				}
                if (pList != null && pList.Count > 0)
                {
                    if (insert > -1)
                    {
                        pModelInfo.Controls.InsertRange(insert, pList);
                    }
                    else
                    {
                        pModelInfo.Controls.InsertRange(pModelInfo.Controls.Count, pList);
                    }
                }
            }
		}
	}

    /// <summary>
    /// One control as shown to a caller, built by Read; AssetType and ResolvedAssetId are null when
    /// FindLink did not find the link.
    /// </summary>
    public sealed class SimpleControlInfo
    {
        /// <summary>
        /// Position in the model's full control list, not in a filtered result.
        /// </summary>
        public int Ordinal { get; init; }
        public Guid Uid { get; init; }
        public string AssetId { get; init; }
        public int? AssetType { get; init; }
        public string ResolvedAssetId { get; init; }
        public bool? Enable { get; init; }
        public ControlType ControlType { get; init; }
        public float Setting { get; init; }
        public string NodeId { get; init; }
        public float NodeSetting { get; init; }
        public int Time { get; init; }
        public string Comments { get; init; }
        public string LinkDescription { get; init; }
        public string NodeDescription { get; init; }
        public string Statement { get; init; } = "";
    }
    /// <summary>
    /// Form values for one statement, kept as raw strings and placed into the statement text by
    /// BuildStatement; inapplicable fields must be empty for ValidateMutationInput to accept them.
    /// </summary>
    public sealed class SimpleControlStatementInfo
    {
        public string AssetId { get; init; } = "";
        public SimpleControlStatus Status { get; init; }
        /// <summary>
        /// Nullable so a missing type can be detected; ValidateMutationInput rejects null.
        /// </summary>
        public ControlType? ControlType { get; init; }
        public string Setting { get; init; } = "";
        public string NodeId { get; init; } = "";
        public string Level { get; init; } = "";
        public string Time { get; init; } = "";
        public string ClockTime { get; init; } = "";
    }

    /// <summary>
    /// Result of TryPrepareMutation, holding the complete reparsed control list to pass to Apply.
    /// </summary>
    public sealed class SimpleControlMutationInfo
    {
        public string Operation { get; init; } = "";
        public List<Control> Controls { get; init; } = new();
        /// <summary>
        /// Index of the created, edited or removed control in the list; for create it equals the
        /// count before the addition.
        /// </summary>
        public int? AffectedOrdinal { get; init; }
        public Guid? RequestedControlUid { get; init; }
    }
}
