/*
 * Holds one asset's result for a scoring item, as kept in COFItemInfo.Results: the asset ID, the
 * computed score and the original value it came from.
 */
using CyneTra.Core;
using CyneTra.Core.Common;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneTra.Core.Risk
{
    public class COFResult: BaseAssetInfo
    {

        public override string AssetId { get; set; }

        public float Score { get; set; }

        [DisplayName("Original Value")]
        public object Value { get; set; }
    }



}
