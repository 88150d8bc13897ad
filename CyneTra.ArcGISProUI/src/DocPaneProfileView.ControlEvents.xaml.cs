/*
 * Handles the profile pane's user input: the HoloView options dialog, view-mode switches, LibVLC
 * play/pause/stop, timeline seeking, viewport clicks, manhole label clicks, defect and draft-rehab
 * list selection, arrow keys and score legend colours. The timeline slider value is the shared
 * position: it is passed as a media seek time, scaled to a camera position for the internal view,
 * and scaled to a distance along the pipe for the map marker. Handlers that set the slider from
 * code raise _suppressTimelineSeek around the assignment, so SeekToMediaPosition only refreshes
 * the label and does not seek again. The _allowVideoPlayback and _pauseOnNextPlayingForPreview
 * flags are reset by every play, pause and stop button, and by tab switches. m_bDrawJunction picks
 * the manhole (junction) geometry over the pipe geometry in most handlers.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Diagnostics;
using CyneTra.AssetModule;
using CyneTra.AquaView.Contracts;
using System.Collections.Generic;
using System.IO;
using System.Windows.Documents;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Core.Rehab;
using ArcGIS.Desktop.Framework;
using CyneTra.Application;
using System.Runtime;
using CyneTra.Editor;
using System.Windows.Input;
using System.Windows.Threading;
using ArcGIS.Desktop.Mapping;
using Unity;
using CyneTra.AquaView.WebHost;
using LibVLCSharp.Shared;
using CyneTra.Core.Common;
using System.Windows.Media.Effects;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// Interaction logic for DocPaneProfileView.xaml
    /// </summary>
    public partial class DocPaneProfileView : UserControl
    {
		private bool fromEvent { get; set; }

		/// <summary>
		/// Snapshots the current control settings before opening the dialog. OK persists the
		/// dialog's options. Any other result re-applies the snapshot and redraws, which undoes
		/// changes that were previewed live.
		/// </summary>
		private void btnHoloOptions_Click(object sender, RoutedEventArgs e)
		{
			var adjustedOptions = GetHoloViewOptionsFromControls();
			var optionsWindow = new HoloOptions(adjustedOptions, GetDraftRehabMethodOptions());
			// Live preview: each change in the dialog is applied and redrawn at once, while the
			// dialog is still open.
			optionsWindow.OptionsChanged += (s, args) =>
			{
				ApplyHoloViewOptions(optionsWindow.Options);
				RedrawInspectionPreservingView(false);
				RefreshSelectedDefectLabel();
			};

			// GetWindow returns null when the control is not inside a WPF Window; the dialog is
			// then shown without an owner.
			var owner = Window.GetWindow(this);
			if (owner != null)
			{
				optionsWindow.Owner = owner;
			}

			if (optionsWindow.ShowDialog() == true)
			{
				ApplyHoloViewOptions(optionsWindow.Options);
				SaveHoloViewOptions();
			}
			else
			{
				ApplyHoloViewOptions(adjustedOptions);
				RedrawInspectionPreservingView(false);
				RefreshSelectedDefectLabel();
			}
		}

		/// <summary>
		/// Builds the draft rehab method list from the rehab costs of the active asset type. Null
		/// items and blank names are dropped, names are trimmed, duplicates that differ only in
		/// case are merged keeping the first spelling, and the result is sorted. Example: " Liner",
		/// "liner", "CIPP" gives "CIPP", "Liner". A missing registration or any exception yields an
		/// empty list, so the options dialog still opens.
		/// </summary>
		private List<string> GetDraftRehabMethodOptions()
		{
			try
			{
				var assetService = AssetService.GetInstance();
				var registration = assetService?.AssetRegInfo;
				if (registration == null)
				{
					return new List<string>();
				}

				var methodOptions = assetService.GetRehabCosts(registration.GetActiveAssetType());
				return methodOptions?
					.Where(item => item != null && !string.IsNullOrWhiteSpace(item.Name))
					.Select(item => item.Name.Trim())
					.Distinct(StringComparer.OrdinalIgnoreCase)
					.OrderBy(item => item)
					.ToList()
					?? new List<string>();
			}
			catch
			{
				return new List<string>();
			}
		}


		/// <summary>
		/// Redraws the current manhole or pipe inspection with the fault view pipe; the ! operators
		/// only silence nullable warnings and do not check for null.
		/// </summary>
		private void chkFaultView_Click(object sender, RoutedEventArgs e)
        {
            if (m_bDrawJunction)
                DrawManholeInspection(m_pManholeInspection, m_pFaultViewPipe!, true);
            else
                DrawInspection(m_pInspection, m_pFaultViewPipe!, true);
        }

        /// <summary>
        /// Profile mode resets the camera, redraws and shows the distance scale labels along the
        /// pipe.
        /// </summary>
        private void optProfile_Click(object sender, RoutedEventArgs e)
        {
			ApplyDefaultViewportView();
			RedrawInspectionPreservingView(false);
			UpdatePipeDistanceScaleLabels();
		}

		/// <summary>
		/// Internal mode uses the same reset and redraw but removes the distance scale labels.
		/// </summary>
		private void optInternal_Click(object sender, RoutedEventArgs e)
        {
			ApplyDefaultViewportView();
			RedrawInspectionPreservingView(false);
			ClearPipeDistanceScaleLabels();
		}

        /// <summary>
        /// Only moves the camera in internal view. A manhole moves along Z starting at 30, and a
        /// pipe moves along X starting at -15. Example: NewValue 100 puts a pipe camera at X = -5
        /// and a manhole camera at Z = 20.
        /// </summary>
        private void videoLocation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (optInternal.IsChecked!.Value)
            {
                if (m_bDrawJunction)
                    viewPort1.Camera.Position = new System.Windows.Media.Media3D.Point3D(0, 0, 30 - e.NewValue / 10);
                else
                    viewPort1.Camera.Position = new System.Windows.Media.Media3D.Point3D(e.NewValue / 10 - 15, 0, 0);
            }
        }

		
        /// <summary>
        /// Shows the "unavailable" overlay when LibVLC failed to load. Otherwise it allows playback
        /// and cancels any pending preview pause, then plays only if media is loaded and the video
        /// view is attached. When the slider sits at 0 but the player is more than 100 ms away from
        /// it, the player first seeks to the start.
        /// </summary>
        private void OnMouseDownPlayMedia(object sender, MouseButtonEventArgs args)
        {
            try
            {
                if (!_libVlcAvailable || _mediaPlayer == null)
                {
                    NoVideoMessage.Text = "Video engine unavailable";
                    SetNoVideoOverlayVisibility(true);
                    return;
                }

                _allowVideoPlayback = true;
                _pauseOnNextPlayingForPreview = false;

                if (_mediaPlayer != null && _mediaPlayer.Media != null)
                {
                    if (!IsVideoViewAttachedForPlayback())
                    {
                        return;
                    }

                    ResetPlaybackToStartIfEnded();

                    if (_mediaPlayer.IsSeekable && timelineSlider.Value <= 0 && Math.Abs(_mediaPlayer.Time) > 100)
                    {
                        try
                        {
                            QueueMediaSeek(0L);
                        }
                        catch
                        {
                            // Ignore seek failures and still attempt playback below.
                        }
                    }

                    TryPlayAttachedVideo("Video playback failed from the Video tab play button.");
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine($"Error playing media: {e.Message}");
                MessageBox.Show($"Error playing media: {e.Message}", "Playback Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
		
        /// <summary>
        /// Clearing _allowVideoPlayback marks the pause as the user's choice, in addition to
        /// pausing the player.
        /// </summary>
        private void OnMouseDownPauseMedia(object sender, MouseButtonEventArgs args)
        {
            try
            {
                _allowVideoPlayback = false;
                _pauseOnNextPlayingForPreview = false;
                if (_mediaPlayer != null && _mediaPlayer.Media != null)
                {
                    _mediaPlayer.Pause();
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine($"Error pausing media: {e.Message}");
                MessageBox.Show($"Error pausing media: {e.Message}", "Playback Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
		
        /// <summary>
        /// Stop also hides the playback marker and removes the video location from the map. It then
        /// schedules a scale label update, so the overlay matches the stopped state.
        /// </summary>
        private void OnMouseDownStopMedia(object sender, MouseButtonEventArgs args)
        {
            try
            {
                _allowVideoPlayback = false;
                _pauseOnNextPlayingForPreview = false;
                _showPlaybackMarker = false;
                if (_mediaPlayer != null && _mediaPlayer.Media != null)
                {
                    _mediaPlayer.Stop();
                }
				AssetModule.AssetModule.ClearMapLocation();
				SchedulePipeDistanceScalePositionUpdate();

			}
            catch (Exception e)
            {
                Debug.WriteLine($"Error stopping media: {e.Message}");
                MessageBox.Show($"Error stopping media: {e.Message}", "Playback Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Matches the tab by its header text, so renaming the "Video" header also changes the
        /// double-click behaviour in border_MouseLeftButtonDown.
        /// </summary>
        private bool IsVideoTabSelected()
        {
            if (tab.SelectedItem is TabItem selectedTab && selectedTab.Header.ToString() == "Video")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs the tick delegate synchronously on the UI thread, and only while the Video tab is
        /// showing.
        /// </summary>
        private void ticks_Tick(object? sender, object e)
        {
            if (tick == null || !IsVideoTabSelected())
            {
                return;
            }

            Dispatcher.Invoke(tick!);
        }


        /// <summary>
        /// The IsLoaded guard ignores selection changes raised before the tab control is loaded.
        /// Every switch stops the timer and disallows playback. Entering the Video tab attaches the
        /// view and pauses any running playback at Background priority, after pending layout work.
        /// Leaving the tab pauses the player and detaches the view.
        /// </summary>
        private async void Tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
				if (tab.IsLoaded)
				{
					_allowVideoPlayback = false;
					timer.Stop();
					if (IsVideoTabSelected())
					{
						SetVideoViewAttached(true);
						if (_mediaPlayer != null && _mediaPlayer.Media != null)
						{
							Dispatcher.BeginInvoke(new System.Action(() =>
							{
								try
								{
									if (_mediaPlayer != null && _mediaPlayer.Media != null && _mediaPlayer.IsPlaying)
									{
										_mediaPlayer.Pause();
									}
								}
								catch
								{
								}
							}), DispatcherPriority.Background);
						}
					}
					else
					{
						if (_mediaPlayer != null)
						{
							_mediaPlayer.SetPause(true);
							SetVideoViewAttached(false);
						}
						else
						{
							SetVideoViewAttached(false);
						}
					}
				}
			}
            catch (Exception ex)
            {
                Debug.WriteLine($"Error in Tab_SelectionChanged: {ex.Message}");
            }
        }
        
        /// <summary>
        /// When the value was set from code, only the distance label updates. Otherwise the slider
        /// value is truncated to int milliseconds. A manhole maps it linearly from 5 down to -5,
        /// and a pipe maps its display ratio from -5 to 5. Example: pipe ratio 0.5 gives progress 0
        /// and camera X = -15, and a manhole at a quarter of Maximum gives progress 2.5 and Z =
        /// 27.5.
        /// </summary>
        private void SeekToMediaPosition(object? sender, RoutedPropertyChangedEventArgs<double> args)
        {
            if (_suppressTimelineSeek || _updatingTimelineFromPlayer)
            {
                ShowDistanceLabel(timelineSlider.Value);
                return;
            }

            int timeInMilliseconds = (int)timelineSlider.Value;
            // A zero Maximum would divide by zero in the manhole mapping below.
            if (timelineSlider.Maximum <= 0) return;
            double progress = 0;
            double ratio = GetDisplayRatioFromSliderValue(timeInMilliseconds);
            if (m_bDrawJunction)
                progress = 5 - 10 * timeInMilliseconds / timelineSlider.Maximum;
            else
                progress = 10 * ratio - 5;


            if (optInternal.IsChecked!.Value)
            {
                if (m_bDrawJunction)
					viewPort1.Camera.Position = new System.Windows.Media.Media3D.Point3D(0, 0, 30 - progress);
                else
					viewPort1.Camera.Position = new System.Windows.Media.Media3D.Point3D(progress - 15, 0, 0);
			}

            SeekMediaToTimelineValue();

            ShowDistanceLabel(timeInMilliseconds);
        }

        /// <summary>
        /// The label uses the value plus the drag offset, while the seek uses the slider value
        /// before the offset.
        /// </summary>
        private void timelineSlider_DragDelta(object sender,DragDeltaEventArgs e)
        {
			int newValue = (int)timelineSlider.Value + (int)e.HorizontalChange;
			SeekMediaToTimelineValue();
			ShowDistanceLabel(newValue);
		}

		/// <summary>
		/// Caps the seek target at 250 ms before the end. Example: with Length 60000 a slider value
		/// of 60000 seeks to 59750. The end-reached flag is cleared only for targets below that
		/// cap. When Length is not positive, the raw slider value is used.
		/// </summary>
		private void SeekMediaToTimelineValue()
		{
			if (_mediaPlayer != null && _mediaPlayer.IsSeekable)
			{
				var targetSeekTime = (long)timelineSlider.Value;
				var playerLength = _mediaPlayer.Length;
				if (playerLength > 0)
				{
					targetSeekTime = Math.Min(targetSeekTime, Math.Max(0, playerLength - 250));
					if (targetSeekTime < Math.Max(0, playerLength - 250))
					{
						_mediaReachedEnd = false;
					}
				}

				QueueMediaSeek(targetSeekTime);
			}
		}

		/// <summary>
		/// Makes a track click jump straight to the clicked position. Example: width 200, click at
		/// x = 50 with range 0 to 120000 gives 30000. Clicks on the Thumb pass through so dragging
		/// still works. Marking the event handled stops the slider's own track-click handling.
		/// </summary>
		private void timelineSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (sender is not Slider slider || slider.ActualWidth <= 0 || slider.Maximum <= slider.Minimum)
			{
				return;
			}

			if (e.OriginalSource is DependencyObject originalSource && IsVisualDescendantOfType<Thumb>(originalSource, slider))
			{
				return;
			}

			double clickX = e.GetPosition(slider).X;
			double ratio = clickX / slider.ActualWidth;
			if (ratio < 0) ratio = 0;
			if (ratio > 1) ratio = 1;

			double newValue = slider.Minimum + (slider.Maximum - slider.Minimum) * ratio;
			slider.Value = newValue;
			e.Handled = true;
		}

		/// <summary>
		/// Walks visual parents from source up to and including root and returns true at the first
		/// element of type T. Stopping at root keeps ancestors outside the slider from counting.
		/// </summary>
		private static bool IsVisualDescendantOfType<T>(DependencyObject source, DependencyObject root) where T : DependencyObject
		{
			for (var current = source; current != null; current = VisualTreeHelper.GetParent(current))
			{
				if (current is T)
				{
					return true;
				}

				if (ReferenceEquals(current, root))
				{
					break;
				}
			}

			return false;
		}

		/// <summary>
		/// Distance is section length times SliderValue / Maximum, rounded to 0.1. Example: length
		/// 42 with value 30000 of 120000 gives 10.5. Only pipe inspections draw on the map, with
		/// the direction flag set to the inverse of IsUpstream. An empty PipeID returns before the
		/// scale update is scheduled.
		/// </summary>
		private void ShowDistanceLabel(double SliderValue)
        {
            if (SliderValue < 0)
                return;

            if (m_rLength > 0 && timelineSlider.Maximum > 0)
            {
                double sectionLength = m_rLength;

                double distance = sectionLength * SliderValue / timelineSlider.Maximum;
                distance = Math.Round(distance, 1);

                if (!m_bDrawJunction && m_pInspection != null)
                {
                    string pipeId = m_pInspection.PipeID;
                    if (string.IsNullOrEmpty(pipeId))
                        return;

                    AssetModule.AssetModule.DrawVideoLocation(pipeId, distance, !m_pInspection.IsUpstream());
                }
            }

            SchedulePipeDistanceScalePositionUpdate();
        }

        private void AdvanceVideo(double rDistance)
        {
            
        }

		/// <summary>
		/// Focusing the viewport lets viewPort1_PreviewKeyDown receive arrow keys. A left click
		/// first tries a defect hit within 28 px, then a draft rehab hit within 30 px. A click
		/// inside the projected video strip moves the timeline. A click outside the strip clears
		/// both selections. All exceptions are swallowed.
		/// </summary>
		private void viewPort1_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				viewPort1.Focus();

				if (e.LeftButton != MouseButtonState.Pressed)
				{
					return;
				}

				Point m = e.GetPosition(viewPort1);
				if (m_bDrawJunction)
				{
					CondtionDescription? junctionDefectHit = FindClosestRenderedDefect(m, 28);
					if (junctionDefectHit != null)
					{
						SelectDefect(junctionDefectHit, true);
						UpdateDefectImage(junctionDefectHit);
						return;
					}

					var junctionDraftRehabHit = FindClosestRenderedDraftRehab(m, 30);
					if (junctionDraftRehabHit != null)
					{
						SelectDraftRehab(junctionDraftRehabHit, true, e.ClickCount >= 2);
						return;
					}

					// Projects the manhole strip corners to screen space; inside the strip the
					// click is mapped by its vertical position.
					Matrix3D viewportTransformJunction = HelixToolkit.Wpf.Visual3DHelper.GetViewportTransform(mainPipe);
					Point3D pVideoTopLeftJunction = viewportTransformJunction.Transform(new Point3D(-3, 0, 5));
					Point3D pVideoBottomRightJunction = viewportTransformJunction.Transform(new Point3D(3, 0, -5));

					if (m.X < pVideoTopLeftJunction.X || m.Y < pVideoTopLeftJunction.Y)
					{
						SelectDefect(null, false);
						SelectDraftRehab(null, false);
						return;
					}

					if (m.X > pVideoBottomRightJunction.X || m.Y > pVideoBottomRightJunction.Y)
					{
						SelectDefect(null, false);
						SelectDraftRehab(null, false);
						return;
					}

					// Despite its name, this is the strip's vertical extent, because the manhole
					// timeline runs top to bottom.
					double widthJunction = pVideoBottomRightJunction.Y - pVideoTopLeftJunction.Y;
					if (widthJunction <= 0)
					{
						SelectDefect(null, false);
						SelectDraftRehab(null, false);
						return;
					}

					double yOffsetJunction = m.Y - pVideoTopLeftJunction.Y;
					double ratioJunction = yOffsetJunction / widthJunction;

					// Suppression stops SeekToMediaPosition from seeking and moving the camera
					// during this assignment. The seek below runs only when the Video tab is
					// showing.
					_suppressTimelineSeek = true;
					timelineSlider.Value = ratioJunction * timelineSlider.Maximum;
					_suppressTimelineSeek = false;

					if (IsVideoTabSelected() && _mediaPlayer != null)
					{
						if (_mediaPlayer.IsSeekable)
						{
							long ss = (long)timelineSlider.Value;
							QueueMediaSeek(ss);
						}
					}

					ShowDistanceLabel(timelineSlider.Value);
					SelectDraftRehab(null, false);
				}
				else
				{
					// Pipe defects are hit-tested only when the pipe has a length and at least one
					// condition.
					if (m_rLength > 0 && m_pInspection?.Conditions != null && m_pInspection.Conditions.Count > 0)
					{
						CondtionDescription? defectHit = FindClosestRenderedDefect(m, 28);
						if (defectHit != null)
						{
							SelectDefect(defectHit, true);
							UpdateDefectImage(defectHit);
							return;
						}
					}

					var draftRehabHit = FindClosestRenderedDraftRehab(m, 30);
					if (draftRehabHit != null)
					{
						SelectDraftRehab(draftRehabHit, true, e.ClickCount >= 2);
						return;
					}

					Matrix3D viewportTransform = HelixToolkit.Wpf.Visual3DHelper.GetViewportTransform(mainPipe);
					// The pipe strip spans X from -5 to 5. Example: projected left 100, right 500
					// and a click at 200 give a ratio of 0.25, which
					// GetSliderValueFromDisplayRatio turns into a slider value.
					Point3D pVideoTopLeft = viewportTransform.Transform(new Point3D(-5, 0, 0.5));
					Point3D pVideoBottomRight = viewportTransform.Transform(new Point3D(5, 0, -0.5));

					if (m.X < pVideoTopLeft.X || m.Y < pVideoTopLeft.Y)
					{
						SelectDefect(null, false);
						SelectDraftRehab(null, false);
						return;
					}

					if (m.X > pVideoBottomRight.X || m.Y > pVideoBottomRight.Y)
					{
						SelectDefect(null, false);
						SelectDraftRehab(null, false);
						return;
					}

					// Unlike the other exits, a degenerate strip here clears only the defect
					// selection.
					double width = pVideoBottomRight.X - pVideoTopLeft.X;
					if (width <= 0)
					{
						SelectDefect(null, false);
						return;
					}

					double xOffset = m.X - pVideoTopLeft.X;
					double ratio = xOffset / width;

					_suppressTimelineSeek = true;
					timelineSlider.Value = GetSliderValueFromDisplayRatio(ratio);
					_suppressTimelineSeek = false;

					if (IsVideoTabSelected() && _mediaPlayer != null)
					{
						if (_mediaPlayer.IsSeekable)
						{
							long ss = (long)timelineSlider.Value;
							QueueMediaSeek(ss);
						}
					}

					ShowDistanceLabel(timelineSlider.Value);
					SelectDefect(null, false);
				}
			}
			catch
			{
			}
		}
     
        /// <summary>
        /// Returns null when the BitmapImage constructor throws for the given Uri.
        /// </summary>
        private ImageSource? GetImageSource(Uri pUri)
        {
            try
            {
                var imgSrc = new BitmapImage(pUri); // Specify the image.
                return imgSrc;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A double-click on the Video tab opens the video in an external player. It uses the
        /// loaded media's MRL, or else a URI built from the inspection's video location and name.
        /// http(s) sources go to Windows Media Player at its fixed path when that file exists, and
        /// everything else goes to the shell's default handler. Errors, including a selected item
        /// that is not a TabItem, are swallowed.
        /// </summary>
        private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //---------------
            // Double_Clicked  
            //---------------
            if (e.ClickCount != 2) return;


            try
            {
                TabItem? selectedTabItem = (TabItem)tab.SelectedItem;
                if (selectedTabItem == null) return;
                if (selectedTabItem.Header.ToString() != "Video")
                    return;

                string sourceDDD = "";
                if (_mediaPlayer != null)
                {
                    if (_mediaPlayer.Media != null)
                    {
                        sourceDDD = _mediaPlayer.Media.Mrl;
                    }
                }
                if (string.IsNullOrEmpty(sourceDDD))
                {
                    if (m_pInspection != null)
                    {
                        string strVideoName = m_pInspection.VideoName;
                        if (string.IsNullOrEmpty(strVideoName))
                            return;
                        string strVideoLocation = GetInspectionVideoLocation(m_pInspection);
                        Uri vurl = GetUri(strVideoLocation, strVideoName, true);
						if (vurl == null)
                            return;
                        sourceDDD = vurl.ToString();
                    }
                }

                if (string.IsNullOrEmpty(sourceDDD)) return;

                if (sourceDDD.ToLower().StartsWith("http://") || sourceDDD.ToLower().StartsWith("https://"))
                {
                    string strWmpPath = @"C:\Program Files\Windows Media Player\wmplayer.exe";
                    if (File.Exists(strWmpPath))
                        Process.Start(new ProcessStartInfo(strWmpPath, sourceDDD) { UseShellExecute = true });
                    else
                        Process.Start(new ProcessStartInfo(sourceDDD) { UseShellExecute = true });
                }
                else
                {
                    Process.Start(new ProcessStartInfo(sourceDDD) { UseShellExecute = true });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stops the tick timer and detaches ticks_Tick; removing a handler that is not attached
        /// does nothing, so a repeated call has no further effect.
        /// </summary>
        public void StopTimer()
        {
            if (ticks != null)
            {
                ticks.Stop();
                ticks.Tick -= ticks_Tick;
            }
        }

        private void Element_MediaEnded(object? sender, RoutedEventArgs e)
        {
        }

		/// <summary>
		/// A double-click cancels the queued single-click highlight and highlights with the flag
		/// set to true. A single click is deferred through the timer so that a following
		/// double-click can cancel it.
		/// </summary>
		private void txtUpstreamManhole_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ClickCount >= 2)
			{
				_manholeSingleClickTimer.Stop();
				_pendingSingleClickManholeId = string.Empty;
				HighlightManholeOnMapAsync(_currentUpstreamManholeId, true);
				e.Handled = true;
				return;
			}

			QueueSingleClickManholeHighlight(_currentUpstreamManholeId);
			e.Handled = true;
		}

		private void txtDownstreamManhole_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ClickCount >= 2)
			{
				_manholeSingleClickTimer.Stop();
				_pendingSingleClickManholeId = string.Empty;
				HighlightManholeOnMapAsync(_currentDownstreamManholeId, true);
				e.Handled = true;
				return;
			}

			QueueSingleClickManholeHighlight(_currentDownstreamManholeId);
			e.Handled = true;
		}

		/// <summary>
		/// Restarting the timer means only the last of several quick clicks fires.
		/// </summary>
		private void QueueSingleClickManholeHighlight(string? manholeId)
		{
			_pendingSingleClickManholeId = manholeId ?? string.Empty;
			_manholeSingleClickTimer.Stop();
			_manholeSingleClickTimer.Start();
		}

		/// <summary>
		/// The timer is one-shot: it stops itself and consumes the pending id, so each queued click
		/// highlights at most once.
		/// </summary>
		private void ManholeSingleClickTimer_Tick(object? sender, EventArgs e)
		{
			_manholeSingleClickTimer.Stop();

			if (string.IsNullOrWhiteSpace(_pendingSingleClickManholeId))
			{
				return;
			}

			string manholeId = _pendingSingleClickManholeId;
			_pendingSingleClickManholeId = string.Empty;
			HighlightManholeOnMapAsync(manholeId, false);
		}

		/// <summary>
		/// Clearing the selection drops any pending timeline sync. A new defect clears the draft
		/// rehab selection, updates inspection and media, and queues the timeline sync. The
		/// returned flag says whether media selection finishes asynchronously. Highlight and
		/// distance label updates also run for null, which clears them.
		/// </summary>
		private void lstView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			CondtionDescription? pSelectedCondition = lstView.SelectedItem as CondtionDescription;
			if (pSelectedCondition == null)
			{
				_pendingDefectTimelineSync = null;
			}
			else
			{
                SelectDraftRehab(null, false);
				bool asyncMediaSelection = UpdateInspectionAndMediaFromDefect(pSelectedCondition);
				QueueDefectTimelineSync(pSelectedCondition, asyncMediaSelection);
			}

			HighlightDefect(pSelectedCondition);
			UpdateSelectedDefectDistanceLabel(pSelectedCondition);

			if (pSelectedCondition != null)
			{
				UpdateDefectImage(pSelectedCondition);
			}
		}

		/// <summary>
		/// Passes false as the third argument; the viewport click path passes true for
		/// double-clicks instead.
		/// </summary>
		private void lstDraftRehab_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			SelectDraftRehab(lstDraftRehab.SelectedItem as DraftRehabResult, true, false);
		}

		/// <summary>
		/// Handled arrow keys do not reach the viewport's own key handling. Left/Right spin a
		/// manhole by 5 per press and fully redraw it, or pan a pipe one step. Up/Down spin only a
		/// pipe, applying the transform now and deferring the visibility redraw. A manhole ignores
		/// Up/Down, but the keys are still consumed.
		/// </summary>
		private void viewPort1_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Right)
			{
				e.Handled = true;
				if (m_bDrawJunction)
				{
					_pipeSpinAngle += e.Key == System.Windows.Input.Key.Left ? 5 : -5;
					DrawManholeInspection(m_pManholeInspection!, m_pFaultViewPipe!, true, false, 0, false, false, false, true);
				}
				else
					PanPipeViewHorizontally(e.Key == System.Windows.Input.Key.Left ? 1 : -1);
			}
			else if (e.Key == System.Windows.Input.Key.Up || e.Key == System.Windows.Input.Key.Down)
			{
				e.Handled = true;
				if (m_bDrawJunction)
				{
					return;
				}
				_pipeSpinAngle += e.Key == System.Windows.Input.Key.Up ? 5 : -5;
				ApplyPipeSpinTransform();
				SchedulePipeVisibilityRedraw();
			}
		}

		/// <summary>
		/// Swallows right-button presses before the viewport sees them.
		/// </summary>
		private void viewPort1_PreviewMouseRightButton(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Right-button drags are swallowed the same way, so the viewport gets no right-drag
		/// movement.
		/// </summary>
		private void viewPort1_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (e.RightButton == System.Windows.Input.MouseButtonState.Pressed)
			{
				e.Handled = true;
				return;
			}
		}

		/// <summary>
		/// The button's Tag holds the score band index, and a non-integer tag ignores the click.
		/// The WinForms colour dialog starts at the band's current colour. On OK the brush is
		/// updated and saved, and the view is redrawn even if the save fails, with only a message
		/// shown. The dialog is disposed in every case.
		/// </summary>
		private void DefectLegendColor_Click(object sender, RoutedEventArgs e)
		{
			if (sender is not Button button)
			{
				return;
			}

			if (!int.TryParse(button.Tag?.ToString(), out int bandIndex))
			{
				return;
			}

			SolidColorBrush currentBrush = GetDefectScoreBrush(bandIndex);
			var dialog = new System.Windows.Forms.ColorDialog
			{
				FullOpen = true,
				AllowFullOpen = true,
				Color = System.Drawing.Color.FromArgb(
					currentBrush.Color.A,
					currentBrush.Color.R,
					currentBrush.Color.G,
					currentBrush.Color.B)
			};

			try
			{
				if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				{
					return;
				}

				System.Windows.Media.Color selectedColor = System.Windows.Media.Color.FromArgb(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B);
				UpdateScoreBrush(bandIndex, selectedColor);
				if (!SaveDefectLegendColors())
				{
					ServiceModule.ShowMsg("Could not save HoloView score legend colors.", MessageCategory.Information);
				}
				RedrawCurrentHoloViewAfterDefectColorChange();
			}
			finally
			{
				dialog.Dispose();
			}
		}

		/// <summary>
		/// Restores every band from 0 to DefaultsCount - 1 to its default colour, then saves and
		/// redraws the same way as a single colour change.
		/// </summary>
		private void ResetDefectLegendColors_Click(object sender, RoutedEventArgs e)
		{
			for (int bandIndex = 0; bandIndex < DefectScorePaletteDefaults.Count; bandIndex++)
			{
				UpdateScoreBrush(bandIndex, GetDefaultDefectScoreColor(bandIndex));
			}

			if (!SaveDefectLegendColors())
			{
				ServiceModule.ShowMsg("Could not save HoloView score legend colors.", MessageCategory.Information);
			}
			RedrawCurrentHoloViewAfterDefectColorChange();
		}

	}
}
