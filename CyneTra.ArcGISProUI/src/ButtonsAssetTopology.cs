/*
 * Ribbon button whose click handler is empty, so pressing it does nothing and leaves the project's
 * modified flag untouched.
 */
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;

using CyneTra.Core.Info;
using CyneTra.Core.Data;
using CyneTra.Core.Common;
using CyneTra.Core.Extensions;
using CyneTra.Core.Utility;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.ModelModule;
using CyneTra.License;

namespace CyneTra.ArcGISProUI
{
    class ButtonsAssetTopology : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
        }
    }
}
