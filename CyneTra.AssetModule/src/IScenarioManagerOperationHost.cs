/*
 * Gives scenario manager code its asset category, a settable activation lifetime and three generic
 * calls over the scenario list.
 */
using System;
using System.Collections.Generic;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.AssetModule
{
    public interface IScenarioManagerOperationHost
    {
        AssetCategory ScenarioManagerAssetCategory { get; }

        ScenarioManagerActivationLifetime ActivationLifetime { get; set; }

        /// <summary>
        /// Each of these hands the scenario list to the caller's function and returns that
        /// function's result, as a snapshot, a live read or a live operation.
        /// </summary>
        TResult ReadScenarioCatalogSnapshot<TResult>(Func<List<ScenarioInfo>, TResult> reader);

        TResult ReadLiveScenarioCatalog<TResult>(Func<List<ScenarioInfo>, TResult> reader);

        TResult ExecuteLiveScenarioOperation<TResult>(Func<List<ScenarioInfo>, TResult> operation);
    }
}
