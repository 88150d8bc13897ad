using System.Windows;
using System.Windows.Forms;

using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Prism.Ioc;
using Prism.Modularity;

using CyneTra.Application;
using CyneTra.Core.Utl;
using CyneTra.Core.ML;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
    }
}
