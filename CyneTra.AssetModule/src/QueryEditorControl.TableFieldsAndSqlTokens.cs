/*
 * Looks up the standalone table named by the context's layer in the active map, reads and caches
 * its field types, and returns the field names the query editor offers. It also declares the token
 * categories used when handling SQL text.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    public partial class QueryEditorControl : UserControl, IMessageFilter
    {

        private async Task<string[]> GetFieldNames()
        {
            if (string.IsNullOrEmpty(m_pContext.LayerName))
                return null;

            // Only standalone tables are searched. A missing active view or map gives null, the
            // same result as an unmatched name.
            StandaloneTable table = MapView.Active?.Map?.FindStandaloneTables(m_pContext.LayerName).FirstOrDefault();
            if (table == null)
                return null;

            var fields = await LayerWrapper.GetFields(table);
            CacheArcGisFieldValueTypes(fields);

            // Fields FID, OBJECTID, PIPE_ID (the IDField) and DIAM give ["", "DIAM"]. A null field
            // list makes the result null.
            string[] strList = fields?
                .Where(p => p.Name != "FID" && p.Name != "OBJECTID" && p.Name != m_pContext.IDField)
                .Select(p => p.Name)
                .Prepend("")
                .ToArray();
            return strList;
        }
        private enum SqlTokenType
        {
            Word,
            String,
            Number,
            Operator,
            OpenParen,
            CloseParen,
            Comma,
            End
        }
    }
}
