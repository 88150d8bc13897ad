/*
 * Supplies the query editor with nested data types for SQL tokens and value candidates, builds the
 * rows of the value popup, and loads field names for the queried layer or table from the active
 * map. GetVisibleAdvancedValueItems turns a candidate result into display rows. GetAssetFields and
 * GetTableFields each find their source by name and await its fields. They pass those fields to
 * CacheArcGisFieldValueTypes and return the names with an empty first entry, or null when no
 * source is found.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
namespace CyneTra.AssetModule;

public partial class QueryEditorControl : UserControl, IMessageFilter
{
    private class SqlToken
    {
        public SqlTokenType Type { get; set; }

        public string Text { get; set; } = "";
    }

    /// <summary>
    /// ToString returns DisplayText, so list controls show the text while RawValue holds the value
    /// used in the query; the flags mark special rows.
    /// </summary>
    private class QueryValueDisplayItem
    {
        public string RawValue { get; set; } = "";

        public string DisplayText { get; set; } = "";

        public bool IsSampleNotice { get; set; } = false;

        public bool IsLoadAllValues { get; set; } = false;

        public bool IsFieldItem { get; set; } = false;

        public override string ToString()
        {
            return DisplayText;
        }
    }

    private class QueryValueCandidateResult
    {
        public QueryValueType ValueType { get; set; } = QueryValueType.Text;

        public List<string> Values { get; set; } = new List<string>();

        public List<QueryValueDisplayItem> DisplayItems { get; set; } = new List<QueryValueDisplayItem>();

        public bool IsSampleValues { get; set; } = false;

        public bool IsCategoricalValues { get; set; } = false;

        /// <summary>
        /// Null lists count as zero, so HasValues is true when either list has at least one entry.
        /// </summary>
        public bool HasValues => (Values?.Count ?? 0) > 0 || (DisplayItems?.Count ?? 0) > 0;
    }

    /// <summary>
    /// The value rows the popup lists: the load-all entry first for a sampled list, then the
    /// display items, or each plain value as both raw value and text.
    /// </summary>
    private List<QueryValueDisplayItem> GetVisibleAdvancedValueItems(QueryValueCandidateResult pResult)
    {
        var pItems = new List<QueryValueDisplayItem>();
        if (pResult.IsSampleValues) pItems.Add(CreateLoadAllValuesItem());
        // Display items take precedence; Values are used only when DisplayItems is null or empty.
        if (pResult.DisplayItems != null && pResult.DisplayItems.Count > 0) pItems.AddRange(pResult.DisplayItems);
        else pItems.AddRange(pResult.Values.Select(s => new QueryValueDisplayItem { RawValue = s, DisplayText = s }));
        return pItems;
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification = "Required for WPF dispatcher continuation.")]
    private async Task<string[]> GetAssetFields()
    {
        string sLayerName = m_pContext.LayerName;
        string sIDField = m_pContext.IDField;
        // For asset layers, the asset registry's mapping for the context's asset type replaces the
        // context's own layer name and ID field.
        if (m_pContext.DataSourceType == DataSourceType.eAssetLayer)
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            sLayerName = pAssetRegInfo.LayerMappingInfo(m_pContext.AssetType).LayerName;
            sIDField = pAssetRegInfo.LayerMappingInfo(m_pContext.AssetType).IDField;
        }
        if (string.IsNullOrEmpty(sLayerName)) return null;

        // Takes the first feature layer matching the name; with no active map or no match, the
        // method returns null.
        FeatureLayer pLayer = MapView.Active?.Map?.FindLayers(sLayerName, true)
                                          .OfType<FeatureLayer>()
                                          .FirstOrDefault();
        if (pLayer == null) return null;

        IReadOnlyList<Field> pLayerFields = await LayerWrapper.GetFields(pLayer);
        // Types are cached for every field before filtering, so the excluded fields are cached
        // too.
        CacheArcGisFieldValueTypes(pLayerFields);
        // For example, fields Shape, OBJECTID, AssetID and Diameter with ID field AssetID yield
        // ["", "Diameter"].
        return pLayerFields?
            .Where(p => p.Name != "Shape" && p.Name != "OBJECTID" && p.Name != sIDField)
            .Select(p => p.Name)
            .Prepend("")
            .ToArray();
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification = "Required for WPF dispatcher continuation.")]
    private async Task<string[]> GetTableFields()
    {
        StandaloneTable pTable = MapView.Active?.Map?.FindStandaloneTables(m_pContext.LayerName)?.FirstOrDefault();
        if (pTable == null) return null;

        IReadOnlyList<Field> pFields = await LayerWrapper.GetFields(pTable);
        CacheArcGisFieldValueTypes(pFields);
        // Unlike GetAssetFields, no fields are excluded here.
        return pFields?
            .Select(p => p.Name)
            .Prepend("")
            .ToArray();
    }

}
