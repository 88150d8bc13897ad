/*
 * Declares, within the module's partial class, a callback signature for reacting when an asset is
 * chosen, where the asset is identified by an integer type and a string ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Events;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.CIM;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraEditors;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.CustomModelSolver;
using CyneTra.Editor;
using Microsoft.VisualBasic;
using Prism.Modularity;
using Unity;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        #region Inner Variables

        /// <summary>
        /// Handlers get the asset type as an int and the asset ID as a string. The delegate returns
        /// void, so subscribers cannot hand a result back to the caller that raises it.
        /// </summary>
        public delegate void AfterAssetSelected(int nAssetType, string sAssetID);

        #endregion
    }
}
