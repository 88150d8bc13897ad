/*
 * Lets a flow-direction tracking setting be edited through a modal editor launched from a
 * PropertyGrid. EditValue passes the current FlowDirectionTracker object itself to the shared
 * EditorCallback, unlike the editors that first make a JSON copy. It returns the command's
 * DataObject when the callback reports success. ToString shows only whether tracking is on.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace CyneTra.Editor.Water
{
    public class FlowDirectionTrackerEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext? context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext? context, IServiceProvider? provider, object value)
        {
            IWindowsFormsEditorService srv = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;

            FlowDirectionTracker ? flowDirection = value as FlowDirectionTracker;

            if (srv != null)
            {
                // A null or non-tracker value is replaced with a new tracker that has default
                // settings. The replacement is returned even if the callback fails.
                if (flowDirection == null)
                {
                    flowDirection = new FlowDirectionTracker();
                }

                EditorCmdInfo cmd = new EditorCmdInfo();
                cmd.EditorCmdType = EditorCmdType.FlowDirectionTracker;
                cmd.DataObject = flowDirection;

                // The live object is handed over, so any changes the handler makes in place remain
                // even when it returns false.
                if (EditorCallback.GetInstance().InvokeEditorCmd(cmd))
                {
                    flowDirection = (FlowDirectionTracker)cmd.DataObject;
                }
            }

            return flowDirection;
        }
    }

    [Editor(typeof(FlowDirectionTrackerEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public class FlowDirectionTracker
    {
        public bool TrackDirection { get; set; } = false;

        /// <summary>
        /// Both times default to -1 when no value has been set.
        /// </summary>
        public int StartTime { get; set; } = -1;

        public int EndTime { get; set; } = -1;

        public override string ToString()
        {
            return TrackDirection ? "Yes" : "No";
        }
    }
}
