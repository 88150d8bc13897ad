/*
 * Stores field values grouped by layer in one nested dictionary, created empty so callers can add
 * entries without a null check.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace CyneTra.Core.Info
{
    public class GeoLayerRecord
    {
        public Dictionary<string, Dictionary<string, Object>> GeoFields = new Dictionary<string, Dictionary<string, Object>>(); // layer name, fieldname, values
    }
}
