/*
 * Palette for choosing an attack or release effect for the selected notes and adjusting its
 * strength with a knob slider, with IsAttack choosing which of the two it serves. UpdateEffectIcon
 * fills four category collections from the view model's effect manager, and
 * RestoreSelectAttackReleaseEffect selects the icon that matches a given Dvqm and switches to its
 * tab. Clicking an icon applies it through the view model and clears the selection in the other
 * three lists. Turning the knob writes the top factor to every selected note in one transaction,
 * and for release effects with vibrato it also writes a vibrato depth. SetInitializeValue raises
 * _isInitializing so its own slider writes are not pushed back into the notes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
	public partial class AttackReleaseEffectControl : ViewBase
	{
		/// <summary>
		/// Set only while SetInitializeValue moves the slider, so OnParameterKnobSliderValueChanged
		/// ignores those changes instead of writing them to notes.
		/// </summary>
		private bool _isInitializing = false;
		/// <summary>
		/// Holds Pitch category icons rebuilt by UpdateEffectIcon; the DYN, TON and ORN collections
		/// below hold Dynamic, Tone and Ornamentation icons the same way.
		/// </summary>
		private ObservableCollection<AttackReleaseEffectIcon> _pitCollection = new ObservableCollection<AttackReleaseEffectIcon>();
		public ObservableCollection<AttackReleaseEffectIcon> SourcePIT
		{
			get { return _pitCollection; }
			set { _pitCollection = value; }
		}

		private ObservableCollection<AttackReleaseEffectIcon> _dynCollection = new ObservableCollection<AttackReleaseEffectIcon>();
		public ObservableCollection<AttackReleaseEffectIcon> SourceDYN
		{
			get { return _dynCollection; }
			set { _dynCollection = value; }
		}

		private ObservableCollection<AttackReleaseEffectIcon> _tonCollection = new ObservableCollection<AttackReleaseEffectIcon>();
		public ObservableCollection<AttackReleaseEffectIcon> SourceTON
		{
			get { return _tonCollection; }
			set { _tonCollection = value; }
		}

		private ObservableCollection<AttackReleaseEffectIcon> _ornCollection = new ObservableCollection<AttackReleaseEffectIcon>();
		public ObservableCollection<AttackReleaseEffectIcon> SourceORN
		{
			get { return _ornCollection; }
			set { _ornCollection = value; }
		}

		/// <summary>
		/// Chooses attack (true, the default) or release effects: it sets the icon count and lookup
		/// in UpdateEffectIcon, which Dvqm is taken from each note, and whether vibrato depth is
		/// written.
		/// </summary>
		public bool IsAttack { get; set; } = true;

		public AttackReleaseEffectControl()
		{
			InitializeComponent();
			Loaded += OnAttackReleaseEffectControlLoaded;
			KeyDown += OnKeyDown;
		}
		private void OnAttackReleaseEffectControlLoaded(object sender, RoutedEventArgs args)
		{
			// The handler removes itself only once InitializeValueTextBox reports success, so a
			// failed attempt is tried again on the next Loaded event.
			if (xParameterKnobSlider.InitializeValueTextBox(IsAttack))
			{
				Loaded -= OnAttackReleaseEffectControlLoaded;
			}
		}

		// =====================================================================
		// 再クリック時の選択解除処理
		// =====================================================================
		#region PreviewMouseLeftButtonDownToSelectHandlerメソッド
		private void PreviewMouseLeftButtonDownToSelectHandler(object sender, MouseButtonEventArgs args)
		{
			ListBoxItem lbItem = sender as ListBoxItem;
			ListBox listbox = lbItem?.FindAncestor<ListBox>();
			if (listbox == null)
				return;

			MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
			if (vm == null)
				return;


			// Clicking the item that is already selected works as a toggle: this side's effect is
			// reset and nothing new is applied.
			if (lbItem.IsSelected)
			{
				vm.ResetAttackReleaseEffect(IsAttack);
				return;
			}

			AttackReleaseEffectIcon icon = lbItem.Content as AttackReleaseEffectIcon;
			if (icon != null)
			{
				// A new choice clears the hyphen state, unselects the other three category lists
				// so only one icon stays selected across tabs, and applies the icon with a factor
				// of 1.
				if (xParameterKnobSlider.IsHyphon)
				{
					xParameterKnobSlider.IsHyphon = false;
				}
				DeselectIcon(listbox.Name);
				vm.SetAttackReleaseEffect(icon, 1f);
			}
		}
		#endregion

		// =====================================================================
		// ノブ表示用の値の変更が確定したかどうかを受信するハンドラ
		// =====================================================================
		#region OnParameterKnobSliderValueChangedセグメント
		private void OnParameterKnobSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (_isInitializing)
			{
				return;
			}

			MusicalEditorViewModel vm = DataContext as MusicalEditorViewModel;
			if (vm == null)
				return;

			double newValue = xParameterKnobSlider.Value;

			// 選択ノートがなければ何もしない
			List<WIVSMNote> notes = vm.GetSelectedNotes();
			if (notes == null)
			{
				return;
			}
			// An empty selection does nothing; otherwise all notes change inside one Transaction
			// whose Result starts false and which is disposed when the using block ends.
			if (0 < notes.Count)
			{
				using (Transaction transaction = new Transaction(vm.Sequence, true))
				{
					transaction.Result = false;

					WIVSMDvqm dvqm = null;
					foreach (WIVSMNote note in notes)
					{
						// Dvqm の取得
						dvqm = note.GetDvqm(IsAttack);
						// Notes without a Dvqm for this side are skipped; the top factor is
						// written only when it differs, and the first failed write returns at once
						// with Result false.
						if (dvqm == null)
						{
							continue;
						}

						// Dvqm の原音設定
						if (dvqm.TopFactor != newValue)
						{
							transaction.Result = dvqm.SetTopFactor((float)newValue);
							if (!transaction.Result)
							{
								return;
							}
						}

						// ビブラート深さの設定
						if (!IsAttack)
						{
							DvqmDB dvqmDB = App.DatabaseManager?.GetDvqmDBByID(dvqm.DBID);
							bool hasVib = dvqmDB?.GetDvqmPropertyByID(IsAttack, dvqm.NameID)?.HasVibrato ?? false;
							// 「ﾋﾞﾌﾞﾗｰﾄを入れる」エフェクトを選んだ時
							if (hasVib)
							{
								// Maps the knob value to a depth as value × 127 / 2, truncated
								// toward zero, then clamps it to the note's own depth range; for
								// example 1.0 gives 63.5, cast to 63, and 2.0 gives 127.
								int depthValue = (int)(newValue * 10.0 * 127 / 20.0);
								int min = note.GetMinVibratoEventValue(VSMVibratoEventType.Depth);
								int max = note.GetMaxVibratoEventValue(VSMVibratoEventType.Depth);
								if (depthValue < min)
								{
									depthValue = min;
								}
								else if (max < depthValue)
								{
									depthValue = max;
								}
								if (note.GetVibratoDepth() != depthValue)
								{
									// A depth event is inserted at position 0 only when the depth
									// actually changes; a null return marks the transaction failed
									// and stops.
									if (note.InsertVibratoEvent(0, VSMVibratoEventType.Depth, depthValue) == null)
									{
										transaction.Result = false;
										return;
									}
								}
							}
						}
					}
					// Once every note has succeeded, the knob leaves the hyphen state because all
					// selected notes now share one value.
					if (transaction.Result && xParameterKnobSlider.IsHyphon)
					{
						xParameterKnobSlider.IsHyphon = false;
					}
				}
			}
		}
		#endregion

		// =====================================================================
		// パラメータ設定が入力中に何かのキー入力によって中断した場合の処理
		// =====================================================================
		#region OnKeyDownセグメント
		private void OnKeyDown(object sender, KeyEventArgs args)
		{
			// 下のテキストボックスでTabか、Escキー押下した場合はスライダーの値をスライスバーの値に合わせる
			if (args.Key == Key.Tab || args.Key == Key.Escape)
			{
				// Abandons an edit in progress: Tab or Escape puts the preview back to the
				// committed Value.
				xParameterKnobSlider.ValuePreview = xParameterKnobSlider.Value;
			}
		}
		#endregion

		#region クリック時の選択解除処理メソッド
		private void DeselectIcon(string listboxName)
		{
			// Any name other than the four listbox names changes nothing.
			switch (listboxName)
			{
				case "xListboxPIT":
					xListboxDYN.UnselectAll();
					xListboxTON.UnselectAll();
					xListboxORN.UnselectAll();
					break;
				case "xListboxDYN":
					xListboxPIT.UnselectAll();
					xListboxTON.UnselectAll();
					xListboxORN.UnselectAll();
					break;
				case "xListboxTON":
					xListboxPIT.UnselectAll();
					xListboxDYN.UnselectAll();
					xListboxORN.UnselectAll();
					break;
				case "xListboxORN":
					xListboxPIT.UnselectAll();
					xListboxDYN.UnselectAll();
					xListboxTON.UnselectAll();
					break;
			}
		}
		#endregion

		#region パレット画面を非表示から表示にするメソッド
		public void Show()
		{
			if (xTabControl.Visibility != Visibility.Visible)
			{
				xTabControl.Visibility = Visibility.Visible;
			}
			if (xParameterKnobSlider.Visibility != Visibility.Visible)
			{
				xParameterKnobSlider.Visibility = Visibility.Visible;
			}
		}
		#endregion

		#region パレット画面を表示から非表示にするメソッド
		public void Hide()
		{
			if (xTabControl.Visibility == Visibility.Visible)
			{
				// Uses Hidden rather than Collapsed, so the tab control and slider keep their
				// layout space while invisible.
				xTabControl.Visibility = Visibility.Hidden;
			}
			if (xParameterKnobSlider.Visibility == Visibility.Visible)
			{
				xParameterKnobSlider.Visibility = Visibility.Hidden;
			}
		}
		#endregion

		#region 原音設定パレット画面のエフェクトアイコンを更新するメソッド
		public void UpdateEffectIcon()
		{
			MusicalEditorViewModel vm = this.DataContext as MusicalEditorViewModel;
			if (vm == null)
				return;

			// The old icons are cleared first, so calling this again rebuilds the lists instead of
			// appending duplicates.
			ClearDisplayEffectIcon();

			int size = IsAttack ? vm.AttackReleaseEffectManager.NumAttackEffect : vm.AttackReleaseEffectManager.NumReleaseEffect;
			for (int index = 0; index < size; index++)
			{
				AttackReleaseEffectIcon icon = vm.AttackReleaseEffectManager.GetIconByIndex(IsAttack, index);
				if (icon == null)
					continue;

				// Null icons and categories other than these four are left out.
				switch (icon.Category)
				{
					case AttackReleaseEffectCategory.Pitch:
						SourcePIT.Add(icon);
						break;
					case AttackReleaseEffectCategory.Dynamic:
						SourceDYN.Add(icon);
						break;
					case AttackReleaseEffectCategory.Tone:
						SourceTON.Add(icon);
						break;
					case AttackReleaseEffectCategory.Ornamentation:
						SourceORN.Add(icon);
						break;
				}
			}
		}
		#endregion

		#region 原音設定パレット画面のエフェクトアイコンを クリアするメソッド
		public void ClearDisplayEffectIcon()
		{
			// Sourceのクリア
			SourcePIT.Clear();
			SourceDYN.Clear();
			SourceTON.Clear();
			SourceORN.Clear();
		}
		#endregion

		#region 選択されている原音設定エフェクトを復元するメソッド
		public void RestoreSelectAttackReleaseEffect(WIVSMDvqm dvqm)
		{
			// PITだったら
			var nsListboxPIT = xListboxPIT.Items;
			// Searches PIT, DYN, TON and ORN in that order and stops at the first icon whose DBID
			// and NameID both match, switching to tab 0, 1, 2 or 3. With no match, the current
			// selection is left as it is.
			for (int ii = 0; ii < nsListboxPIT.Count; ii++)
			{ 
				if (nsListboxPIT[ii] is AttackReleaseEffectIcon icon)
				{
					if (icon.DBID == dvqm.DBID && icon.NameID == dvqm.NameID)
					{
						xListboxPIT.SelectedIndex = ii;
						xTabControl.SelectedIndex = 0;
						return;
					}
				}
			}
			// DYNだったら
			var nsListboxDYN = xListboxDYN.Items;
			for (int ii = 0; ii < nsListboxDYN.Count; ii++)
			{
				if (nsListboxDYN[ii] is AttackReleaseEffectIcon icon)
				{
					if (icon.DBID == dvqm.DBID && icon.NameID == dvqm.NameID)
					{
						xListboxDYN.SelectedIndex = ii;
						xTabControl.SelectedIndex = 1;
						return;
					}
				}
			}
			// TONだったら
			var nsListboxTON = xListboxTON.Items;
			for (int ii = 0; ii < nsListboxTON.Count; ii++)
			{
				if (nsListboxTON[ii] is AttackReleaseEffectIcon icon)
				{
					if (icon.DBID == dvqm.DBID && icon.NameID == dvqm.NameID)
					{
						xListboxTON.SelectedIndex = ii;
						xTabControl.SelectedIndex = 2;
						return;
					}
				}
			}
			// ORNだったら
			var nsListboxORN = xListboxORN.Items;
			for (int ii = 0; ii < nsListboxORN.Count; ii++)
			{
				if (nsListboxORN[ii] is AttackReleaseEffectIcon icon)
				{
					if (icon.DBID == dvqm.DBID && icon.NameID == dvqm.NameID)
					{
						xListboxORN.SelectedIndex = ii;
						xTabControl.SelectedIndex = 3;
						return;
					}
				}
			}
		}
		#endregion

		#region 初期値を設定するメソッド
		public void SetInitializeValue(double value, bool isHyphon = false)
		{
			_isInitializing = true;

			// Rounds to one decimal, with halves moving away from zero; for example 0.25 becomes
			// 0.3 and -0.25 becomes -0.3.
			value = Math.Round(value, 1, MidpointRounding.AwayFromZero);
			if (isHyphon)
			{
				// In the hyphen state the value is stored and SetHyphon is called instead of the
				// two-step write below.
				xParameterKnobSlider.IsHyphon = true;
				xParameterKnobSlider.Value = value;
				xParameterKnobSlider.SetHyphon();
			}
			else
			{
				// Setting a nearby value first (value - 0.1, or 0.1 when value is 0) makes the
				// final assignment always a change rather than a no-op, even if the slider already
				// held value; for 1.5 it goes 1.4, then 1.5.
				if (value != 0)
				{
					// スライダー変更通知のため
					xParameterKnobSlider.Value = value - 0.1;
				}
				else
				{
					xParameterKnobSlider.Value = value + 0.1;
				}
				xParameterKnobSlider.Value = value;
			}

			_isInitializing = false;
		}
		#endregion
	}
}
