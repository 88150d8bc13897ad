/*
 * Routes application events to ArcGIS Pro UI helpers. The constructor subscribes to three Prism
 * aggregator events and to the static HoloViewService.DrawInspectionRequested event. Message and
 * inspection-drawing requests are marshalled onto the WPF dispatcher, and model commands refresh
 * the UDF combo boxes. The only instance state is the aggregator reference; every handler is
 * static.
 */
using System;
using Prism.Events;
using CyneTra.Application;
using CyneTra.Core.Events;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Core.Water;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// Service for operating on UI at ArcGIS Pro environment
    /// </summary>
    public class UIService : BaseService, IUIService
    {
        IEventAggregator m_pEventAggregator;
        public UIService(IEventAggregator eventAggregator)
        {
            m_pEventAggregator = eventAggregator;
            m_pEventAggregator.GetEvent<OnMsgEvent>().Subscribe(OnMsg);
            m_pEventAggregator.GetEvent<OnDrawInspectionEvent>().Subscribe(OnDrawInspection);
            m_pEventAggregator.GetEvent<OnModelCmdEvent>().Subscribe(RunModelCmd);
            // OnDrawInspection is static, so removing it before adding it leaves a single
            // subscription on the static event even when several UIService instances are
            // constructed.
            HoloViewService.DrawInspectionRequested -= OnDrawInspection;
            HoloViewService.DrawInspectionRequested += OnDrawInspection;
        }

        public async static void RunModelCmd(ModelCmdInfo pModelCmdInfo)
        {
            try
            {
                if (pModelCmdInfo != null)
                {
                    switch (pModelCmdInfo.ModelCmdType)
                    {
                        case ModelCmdType.UDFZones_Updated:
                            ComboUDFZone.UpdateCombo();
                            break;
                        // Both command types refresh the sequence combo for the zone carried in
                        // DataObject; a DataObject of another type throws on the cast and is
                        // reported through the catch below.
                        case ModelCmdType.UDFSequences_Updated:
                        case ModelCmdType.DeselectUDFSeq:
                            ComboUDFSequence.UpdateCombo((CyneTra.Core.UDF.UDFZoneInfo)pModelCmdInfo.DataObject, pModelCmdInfo.ID);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error, null);
            }
        }

        static void OnMsg(MsgInfo pMsgInfo)
        {
            try
            {
                // Invoke runs the lambda synchronously on the UI thread, so events raised from
                // worker threads can touch the dock pane.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    DockPaneMessageViewModel.Show();
                    // The batch check comes first, so a MessageBatchInfo is always shown as
                    // validations, even if its ClearMessage flag is set.
                    if (pMsgInfo is MessageBatchInfo lBatchInfo)
                    {
                        DockPaneMessageView.ShowValidations(lBatchInfo.Messages);
                    }
                    else if (pMsgInfo.ClearMessage)
                    {
                        DockPaneMessageView.ClearMessage();
                    }
                    else
                    {
                        if (!pMsgInfo.IsValidation)
                            DockPaneMessageView.ShowMsg(pMsgInfo.Description, pMsgInfo.Category, pMsgInfo.Data);
                        else
                            DockPaneMessageView.ShowValidation(pMsgInfo);
                    }
                });
            }
            catch (Exception ex)
            {
                // Failures are logged rather than shown, since showing them would go back through
                // the same message pane.
                DockPaneMessageView.LogException(ex);
            }
        }

        static void OnDrawInspection(HoloViewInfo pHoloViewInfo)
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    DocPaneProfileView.RequestDrawInspection(pHoloViewInfo);
                });
            }
            catch (Exception)
            {
            }
        }
    }
}
