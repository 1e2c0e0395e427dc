/*
 * Keeps the names shown in a style part-info panel in step with the active part of its
 * StyleViewModel. On first load it subscribes UpdateView to the view model's UpdateViewEvent and
 * runs one PartSelection refresh. UpdateView then reacts to each flag value: selection flags
 * rebuild the panel, and singer or style flags refresh that name from the active part. Model
 * notifications refresh the singer, style or part name, but only when the notified MIDI part
 * equals the active part.
 */
using System;
using System.Windows;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.StyleDiv
{
	using VSM = Ralleria.VOCALOID.VSM;
	using Resources = Properties.Resources;

	public class PartInfoPanelStyleCommonControl : PartInfoPanelControl
	{
		public PartInfoPanelStyleCommonControl()
		{
			this.Loaded += OnLoaded;
		}
		
		private void OnLoaded(object sender, RoutedEventArgs args)
		{
			var vm = this.DataContext as StyleViewModel;
			if( vm != null )
				vm.UpdateViewEvent += UpdateView;
			UpdateView(this, UpdateViewTypeFlag.PartSelection);
			// Loaded can fire again when the control is re-added to the visual tree, so unhooking
			// here keeps the view-model subscription from being added twice.
			this.Loaded -= OnLoaded;
		}

		enum TypeDef
		{
			Selection = 2,
			Singer,
			Style,
		}

		private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
		{
			if (typeFlags == UpdateViewTypeFlag.None) return;

			var vm = this.DataContext as StyleViewModel;
			if (vm == null) return;

			var activePart = vm?.ActivePart;

			// The switch compares exact values, so a combined flag value matches no case and
			// nothing is refreshed.
			switch (typeFlags)
			{
				// TypeDef values 2, 3 and 4 are cast onto the flag enum so these cases can share
				// the switch with the named flags.
				case (UpdateViewTypeFlag)TypeDef.Selection:
				case UpdateViewTypeFlag.PartSelection:
					InitializePartInfo();
					break;
				case (UpdateViewTypeFlag)TypeDef.Singer:
					UpdateSingerName(activePart);
					break;
				case (UpdateViewTypeFlag)TypeDef.Style:
					UpdateStyleName(activePart);
					break;
				case UpdateViewTypeFlag.Model:
					if (activePart == null) return;
					if (observer.ObjectsType == typeof(WIVSMMidiPart))
					{
						foreach (var objectItem in observer.Objects)
						{
							var objectData = objectItem as WIVSMMidiPart;
							if (objectData != null && activePart.Equals(objectData))
							{
								if (observer.NotifyType == VSMNotifyType.DidUpdateSinger)
								{
									// A true result leaves the foreach loop and a false one
									// returns, so handling ends at the first matching part either
									// way.
									if (UpdateSingerName(objectData)) break;
									return;
								}
								else if (observer.NotifyType == VSMNotifyType.DidUpdateStyleName)
								{
									if (UpdateStyleName(objectData)) break;
									return;
								}
								else if (observer.NotifyType == VSMNotifyType.DidUpdateName)
								{
									if (UpdatePartName(objectData)) break;
									return;
								}
							}
						}
					}
					break;
			}
		}
	}
}
