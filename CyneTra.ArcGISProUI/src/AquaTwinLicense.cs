/*
 * Plain data holder for one product-key string; it has no logic of its own.
 */
using System.Windows;
using Prism.Ioc;
using Prism.Modularity;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

using Unity;

using CyneTra.Core.Info;
using CyneTra.Core.Data;
using CyneTra.Core.Common;
using CyneTra.Core.Extensions;
using CyneTra.Core.Utility;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.ModelModule;
using CyneTra.License;
using ArcGIS.Desktop.Core;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;

namespace CyneTra.ArcGISProUI
{
    public class AquaTwinLicense
    {
        /// <summary>
        /// Nothing here checks the value, so it may be null, empty or any text until the code that
        /// reads it validates it.
        /// </summary>
        public string FaultViewProductKey { get; set; }
    }
}
