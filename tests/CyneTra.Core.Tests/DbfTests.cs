/*
 * Writes a two-field dBase table with two records and reads it back through DBFUtl.ReadDbf,
 * checking that each field becomes a typed column and each record a row, and that a missing file
 * gives null with an error message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using CyneTra.Core.Utl;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using Xunit;

namespace CyneTra.Core.Tests;

public class DbfTests
{
    [Fact]
    public void ReadDbf_GivesOneTypedColumnAFieldAndOneRowARecord()
    {
        string sFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dbf");
        var pFields = new List<DbfField>();
        // A character field ten wide, enough for the three-letter IDs written below.
        pFields.AddCharacterField("ID", 10);
        pFields.AddNumericDoubleField("VALUE");
        using (DbfWriter w = new DbfWriter(sFile, pFields))
        {
            foreach (var (id, v) in new[] { ("TS1", 1.5), ("TS2", 0.25) })
            {
                // Values are set on the writer's fields and Write then stores them as one record,
                // so each pass of the loop adds one row.
                w.Fields["ID"].Value = id;
                w.Fields["VALUE"].Value = v;
                w.Write();
            }
        }

        string sError = "";
        DataTable t = DBFUtl.ReadDbf(sFile, ref sError);
        Assert.Equal(new[] { "ID", "VALUE" }, new[] { t.Columns[0].ColumnName, t.Columns[1].ColumnName });
        // The numeric field must come back as double, so the 0.25 below reads without conversion.
        Assert.Equal(typeof(double), t.Columns["VALUE"].DataType);
        Assert.Equal(("TS2", 0.25), ((string)t.Rows[1]["ID"], (double)t.Rows[1]["VALUE"]));

        // A missing file returns null and fills the error text instead of throwing.
        Assert.Null(DBFUtl.ReadDbf(sFile + ".missing", ref sError));
        Assert.False(string.IsNullOrEmpty(sError));
    }
}
