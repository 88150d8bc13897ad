/*
 * Bridges Prism events to the ArcGIS Pro user interface. The constructor subscribes three static
 * handlers on the injected event aggregator. Messages go to the message dock pane, inspection
 * drawings go to the profile dock pane, and model commands refresh the UDF combo boxes. The two
 * pane handlers switch to the WPF dispatcher before touching any view.
 */
using CyneTra.Core.Info;
using Prism.Events;
using System;
using System.ComponentModel;
using static CyneTra.Application.ServiceModule;
using System.Windows;
using CyneTra.Core.Common;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Core.Events;
using System.Windows.Threading;
using CyneTra.Core.Exceptions;
using CyneTra.Core.UDF;
using CyneTra.Core.Water;

namespace CyneTra.ArcGISProUI
{
    public class UIService : CyneTra.Application.BaseService, IUIService
    {
        private IEventAggregator m_pEventAggregator;
        
        public UIService(IEventAggregator eventAggregator)
        {
            m_pEventAggregator = eventAggregator;
            m_pEventAggregator.GetEvent<OnMsgEvent>().Subscribe(OnMsg);
            m_pEventAggregator.GetEvent<OnDrawInspectionEvent>().Subscribe(OnDrawInspection);

            m_pEventAggregator.GetEvent<OnModelCmdEvent>().Subscribe(RunModelCmd);
        }


        /// <summary>
        /// Handles only AddUDFZone and AddUDFSequence. A null info or any other command type does
        /// nothing. Exceptions are reported through ShowMsg as error messages rather than thrown.
        /// </summary>
        public async static void RunModelCmd(ModelCmdInfo pModelCmdInfo)
        {
            try
            {
                if (pModelCmdInfo == null) return;
                switch (pModelCmdInfo.ModelCmdType)
                {
                    case ModelCmdType.AddUDFZone:
                        ComboUDFZone.UpdateCombo();
                        break;

                    case ModelCmdType.AddUDFSequence:
                        // DataObject is cast with as, so a value that is not a UDFZoneInfo arrives
                        // as null alongside the command ID.
                        ComboUDFSequence.UpdateCombo(pModelCmdInfo.DataObject as UDFZoneInfo, pModelCmdInfo.ID);
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }


        private static void OnMsg(MsgInfo pMsgInfo)
        {
            try
            {
                // Dispatcher.Invoke blocks until the pane update has run on the UI thread. Any
                // exception raised there is caught below and ignored.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DockPaneMessageViewModel.Show();
                    // ClearMessage takes precedence: when it is set, Description and IsValidation
                    // are not read.
                    if (pMsgInfo.ClearMessage)
                    {
                        DockPaneMessageView.ClearMessage();
                    }
                    else
                    {
                        if(!pMsgInfo.IsValidation)
                           DockPaneMessageView.ShowMsg(pMsgInfo.Description, pMsgInfo.Category,pMsgInfo.Data);
                        else 
                           DockPaneMessageView.ShowValidation(pMsgInfo);
                    }
                }));
            }
            catch (Exception)
            {

            }
        }


        private static void OnDrawInspection(HoloViewInfo pHoloViewInfo)
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DocPaneProfileViewModel.Show();
                    // DrawManhole selects the manhole inspection drawing; otherwise the general
                    // inspection drawing is used. Both go to the shared profile view instance.
                    if(pHoloViewInfo.DrawManhole)
                       DocPaneProfileView.Instance.DrawManholeInspection(pHoloViewInfo);
                    else
                       DocPaneProfileView.Instance.DrawInspection(pHoloViewInfo);
                }));
            }
            catch (Exception)
            {

            }
        }

    }
}
