using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NetTopologySuite.IO.Esri.Dbf;

namespace CyneTra.Core.Utl;

/// <summary>Reads dBASE (.dbf) tables, such as the attribute tables of imported models, into a DataTable.</summary>
public static class DBFUtl
{
    /// <summary>
    /// The table named by the file, one column a field (typed by the values the field holds) and
    /// one row a record; deleted records are skipped. Null, with sError set, when the file can't be read.
    /// </summary>
    public static DataTable ReadDbf(string sFile, ref string sError)
    {
        try
        {
            // The file named is read as it is: the reader given a path opens it under a ".dbf" extension.
            using (System.IO.FileStream pStream = System.IO.File.OpenRead(sFile))
            using (DbfReader pReader = new DbfReader(pStream))
            {
                var pFields = pReader.Fields.ToList();
                List<object[]> pRows = new List<object[]>();
                foreach (var pRecord in pReader)
                    pRows.Add(pFields.Select(f => pRecord[f.Name]).ToArray());

                DataTable pTable = new DataTable(System.IO.Path.GetFileNameWithoutExtension(sFile));
                for (int i = 0; i < pFields.Count; i++)
                {
                    Type nType = pRows.Select(r => r[i]).FirstOrDefault(v => v != null && v != DBNull.Value)?.GetType() ?? typeof(string);
                    pTable.Columns.Add(pFields[i].Name, nType);
                }
                foreach (object[] pValues in pRows)
                    pTable.Rows.Add(pValues.Select(v => v ?? DBNull.Value).ToArray());
                return pTable;
            }
        }
        catch (Exception ex)
        {
            sError = ex.Message;
            return null;
        }
    }
}
