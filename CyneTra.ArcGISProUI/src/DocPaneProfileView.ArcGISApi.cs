/*
 * Handles double-clicks on the draft rehab list and the defect list in the profile pane. Each
 * handler takes the item from the clicked element's data context, falls back to the list's
 * selected item, and ignores the click if neither gives an item of the expected type. A draft
 * rehab is selected and flashed on the holo view. A defect must pass the pipe tolerance check
 * first. It then drives the inspection and media update, the timeline sync, the preview image, the
 * highlight, the holo-view flash and the map highlight, in that order.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using CyneTra.AquaView.Contracts;
using System;
using System.Drawing;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CyneTra.Mcp;
using Newtonsoft.Json;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using Clipboard = System.Windows.Clipboard;
using DataGrid = System.Windows.Controls.DataGrid;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using WpfContextMenu = System.Windows.Controls.ContextMenu;
using WpfImage = System.Windows.Controls.Image;
using WpfMenuItem = System.Windows.Controls.MenuItem;
using WpfTextBox = System.Windows.Controls.TextBox;
using Cursor = System.Windows.Input.Cursor;
using MessageBox = System.Windows.MessageBox;
using Color = System.Windows.Media.Color;

namespace CyneTra.ArcGISProUI
{
  public partial class DocPaneProfileView
  {
    public delegate void timerTick();

    private enum DefectMapLayerType
    {
      PipeDefects = 0,
      Connections = 1,
      Continuous = 2
    }

    private async void lstDraftRehab_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // The data context of the element under the mouse is read first, so the row that was
      // actually double-clicked is used even when the list's selection is different.
      var pDraft = (e.OriginalSource as FrameworkElement)?.DataContext as DraftRehabResult
        ?? lstDraftRehab.SelectedItem as DraftRehabResult;

      if (pDraft == null) return;

      SelectDraftRehab(pDraft, true, true);
      await FlashDraftRehabOnHoloViewAsync(pDraft);
    }

    private async void lstView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      var pSel = (e.OriginalSource as FrameworkElement)?.DataContext as CondtionDescription
        ?? lstView.SelectedItem as CondtionDescription;

      if (pSel == null) return;

      if (!IsDefectInsidePipeTolerance(pSel))
      {
        ShowDefectOutsidePipeMessage(pSel);
        return;
      }

      // The result of the inspection and media update is handed to the timeline sync, so the sync
      // knows whether the media changed.
      var uMediaUpdated = UpdateInspectionAndMediaFromDefect(pSel);
      QueueDefectTimelineSync(pSel, uMediaUpdated);

      if (!string.IsNullOrEmpty(pSel.Image))
      {
        // If the image URI or bitmap cannot be built, the error is swallowed. The previous image
        // stays shown and the highlight and flash steps still run.
        try
        {
          ImageSource pImage = new BitmapImage(GetUri(pSel.Image_Loc, pSel.Image, false));
          if (pImage != null)
            ddmImage.Source = pImage;
        }
        catch
        {
        }
      }

      HighlightDefect(pSel);
      await FlashDefectOnHoloViewAsync(pSel);
      // This call is not awaited, so the handler returns without waiting for the map highlight to
      // finish.
      HighlightDefectFeatureOnMapAsync(pSel);
    }
  }
}
