/*
 * Computes the weighted consequence-of-failure score for a single attribute value, choosing a
 * unique-value or class-break lookup from the item's settings.
 */
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using CyneTra.ArcGISNative;
using CyneTra.Core.Risk;
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Risk
{
    public partial class RiskUtl
    {
      
        /// <summary>
        /// A null with ApplyNullValue set scores NullValueScore times Weight (score 4, weight 0.5
        /// gives 2); otherwise null is scored by class break as 0.
        /// </summary>
        private static float GetCOFValue(COFItemInfo pCOFItemInfo, dynamic oValue)
        {
            try
            {
                //Null 값 체크
                if (pCOFItemInfo.ApplyNullValue == true && oValue == null) return pCOFItemInfo.NullValueScore * pCOFItemInfo.Weight;
                else
                {
                    //속성값에 대한 COF 값을 얻어오기 위해 COFItemInfo 의 GetUniqueValueCOF 호출
                    if (pCOFItemInfo.UniqueValue) return (GetUniqueValueCOF(pCOFItemInfo, Convert.ToString(oValue)) * pCOFItemInfo.Weight);
                    //속성값이 구간별 속성인 경우는 GetClassBreakCOF 호출
                    else if (oValue == null) return GetClassBreakCOF(pCOFItemInfo, 0d) * pCOFItemInfo.Weight;
                    else return (GetClassBreakCOF(pCOFItemInfo, oValue) * pCOFItemInfo.Weight);
                }

            }
            catch { }
            // Reached only when a lookup or conversion throws, so failures score 0.
            return 0;
        }

    }
}
