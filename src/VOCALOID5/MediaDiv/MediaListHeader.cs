/*
 * Template-driven header whose style supplies five sort toggle buttons, one per key (name, key,
 * tempo, type, vendor), along with three object-typed icon properties per key that the template
 * can bind to. OnApplyTemplate finds the buttons by their PART_ names and wires all of them to one
 * click handler. On a click the button is mapped back to its ButtonType by name, and a SortRule is
 * built whose order follows the button's new IsChecked state. That rule is stored in the
 * MediaViewModel taken from DataContext and used to sort the view model's media list. The other
 * four buttons are then set to the null check state and the view is told to refresh its media
 * list. SetMediaSortButtonCheckedStatus lets outside code set one button's check state directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
    /// <summary>
    /// ソートボタン+ソート順切替ボタン+展開ボタンを配置するメディア一覧のヘッダー
    /// </summary>
    public class MediaListHeader : Control
    {
        /// <summary>
        /// メディア一覧のソートボタンの種類
        /// </summary>
        public enum ButtonType : int
        {
            /// <summary>
            /// Returned when a button cannot be mapped; the real keys run from NAME = 0 to VENDOR =
            /// 4 in declaration order.
            /// </summary>
            INVALID = -1,   // 無効なボタンタイプ
            NAME,           // 名前順ボタン
            KEY,            // 調号順ボタン
            TEMPO,          // テンポ順ボタン
            TYPE,           // 種類順ボタン
            VENDOR,         // 作者順ボタン
        }

        /// <summary>
        /// メディア一覧のソートボタンへのバインド
        /// ■名前
        /// </summary>
        public static readonly DependencyProperty NameSortOrdinalIconProperty =
            DependencyProperty.Register(
            "NameSortOrdinalIcon",
            typeof(object),
            typeof(MediaListHeader)
            );
        /// <summary>
        /// CLR wrapper only; XAML and bindings go through the dependency property directly, so
        /// logic added to these accessors would not run on those paths.
        /// </summary>
        public object NameSortOrdinalIcon
        {
            get
            {
                return GetValue(NameSortOrdinalIconProperty);
            }
            set
            {
                SetValue(NameSortOrdinalIconProperty, value);
            }
        }
        /// <summary>
        /// Registered with no metadata, so its default value is null until a style or binding
        /// supplies one.
        /// </summary>
        public static readonly DependencyProperty NameSortReverseIconProperty =
            DependencyProperty.Register(
            "NameSortReverseIcon",
            typeof(object),
            typeof(MediaListHeader)
            );
        public object NameSortReverseIcon
        {
            get
            {
                return GetValue(NameSortReverseIconProperty);
            }
            set
            {
                SetValue(NameSortReverseIconProperty, value);
            }
        }
        /// <summary>
        /// Typed as object, so any content the template can present may be supplied, not only
        /// images.
        /// </summary>
        public static readonly DependencyProperty NameUnselectedIconProperty =
            DependencyProperty.Register(
            "NameUnselectedIcon",
            typeof(object),
            typeof(MediaListHeader)
            );
        public object NameUnselectedIcon
        {
            get
            {
                return GetValue(NameUnselectedIconProperty);
            }
            set
            {
                SetValue(NameUnselectedIconProperty, value);
            }
        }

        /// <summary>
        /// ■調号
        /// </summary>
        public static readonly DependencyProperty KeySortOrdinalIconProperty =
            DependencyProperty.Register(
            "KeySortOrdinalIcon",
            typeof(object),
            typeof(MediaListHeader)
            );
        /// <summary>
        /// The key, tempo, type and vendor groups repeat the name group's three-property pattern;
        /// adding a sort key needs its own trio, a template button, a ButtonType value and a case
        /// in each switch below.
        /// </summary>
        public object KeySortOrdinalIcon
        {
            get
            {
                return GetValue(KeySortOrdinalIconProperty);
            }
            set
            {
                SetValue(KeySortOrdinalIconProperty, value);
            }
        }
        /// <summary>
        /// The registered name string must match the CLR property name for XAML and bindings to
        /// resolve it.
        /// </summary>
        public static readonly DependencyProperty KeySortReverseIconProperty =
            DependencyProperty.Register(
            "KeySortReverseIcon",
            typeof(object),
            typeof(MediaListHeader)
            );
        public object KeySortReverseIcon
        {
            get
            {
                return GetValue(KeySortReverseIconProperty);
            }
            set
            {
                SetValue(KeySortReverseIconProperty, value);
            }
        }
        public static readonly DependencyProperty KeyUnselectedIconProperty =
            DependencyProperty.Register(
            "KeyUnselectedIcon",
            typeof(object),
            typeof(MediaListHeader)
            );
        public object KeyUnselectedIcon
        {
            get
            {
                return GetValue(KeyUnselectedIconProperty);
            }
            set
            {
                SetValue(KeyUnselectedIconProperty, value);
            }
        }

        /// <summary>
        /// ■テンポ
        /// </summary>
        public static readonly DependencyProperty TempoSortOrdinalIconProperty =
            DependencyProperty.Register(
            "TempoSortOrdinalIcon",
            typeof(object),
            typeof(MediaListHeader)
            );
        public object TempoSortOrdinalIcon
        {
            get
            {
                return GetValue(TempoSortOrdinalIconProperty);
            }
            set
            {
                SetValue(TempoSortOrdinalIconProperty, value);
            }
        }
        /// <summary>
        /// Like the other icon properties, it has no change callback, so setting it only affects
        /// what the template binds to.
        /// </summary>
        public static readonly DependencyProperty TempoSortReverseIconProperty =
            DependencyProperty.Register(
            "TempoSortReverseIcon",
            typeof(object),
            typeof(MediaListHeader)
            );
        public object TempoSortReverseIcon
        {
            get
            {
                return GetValue(TempoSortReverseIconProperty);
            }
            set
            {
                SetValue(TempoSortReverseIconProperty, value);
            }
        }
        public static readonly DependencyProperty TempoUnselectedIconProperty =
            DependencyProperty.Register(
            "TempoUnselectedIcon",
            typeof(object),
            typeof(MediaListHeader)
            );
        public object TempoUnselectedIcon
        {
            get
            {
                return GetValue(TempoUnselectedIconProperty);
            }
            set
            {
                SetValue(TempoUnselectedIconProperty, value);
            }
        }

        /// <summary>
        /// ■種類
        /// </summary>
        public static readonly DependencyProperty TypeSortOrdinalIconProperty =
        DependencyProperty.Register(
        "TypeSortOrdinalIcon",
        typeof(object),
        typeof(MediaListHeader)
        );
        public object TypeSortOrdinalIcon
        {
            get
            {
                return GetValue(TypeSortOrdinalIconProperty);
            }
            set
            {
                SetValue(TypeSortOrdinalIconProperty, value);
            }
        }
        /// <summary>
        /// Owner type is MediaListHeader, so the property can only be set on this control or its
        /// subclasses.
        /// </summary>
        public static readonly DependencyProperty TypeSortReverseIconProperty =
            DependencyProperty.Register(
            "TypeSortReverseIcon",
            typeof(object),
            typeof(MediaListHeader)
            );
        public object TypeSortReverseIcon
        {
            get
            {
                return GetValue(TypeSortReverseIconProperty);
            }
            set
            {
                SetValue(TypeSortReverseIconProperty, value);
            }
        }
        public static readonly DependencyProperty TypeUnselectedIconProperty =
            DependencyProperty.Register(
            "TypeUnselectedIcon",
            typeof(object),
            typeof(MediaListHeader)
            );
        public object TypeUnselectedIcon
        {
            get
            {
                return GetValue(TypeUnselectedIconProperty);
            }
            set
            {
                SetValue(TypeUnselectedIconProperty, value);
            }
        }

        /// <summary>
        /// ■作者
        /// </summary>
        public static readonly DependencyProperty VendorSortOrdinalIconProperty =
            DependencyProperty.Register(
            "VendorSortOrdinalIcon",
            typeof(object),
            typeof(MediaListHeader)
            );
        public object VendorSortOrdinalIcon
        {
            get
            {
                return GetValue(VendorSortOrdinalIconProperty);
            }
            set
            {
                SetValue(VendorSortOrdinalIconProperty, value);
            }
        }
        /// <summary>
        /// Same registration pattern as the other groups; the vendor group corresponds to
        /// ButtonType.VENDOR.
        /// </summary>
        public static readonly DependencyProperty VendorSortReverseIconProperty =
            DependencyProperty.Register(
            "VendorSortReverseIcon",
            typeof(object),
            typeof(MediaListHeader)
            );
        public object VendorSortReverseIcon
        {
            get
            {
                return GetValue(VendorSortReverseIconProperty);
            }
            set
            {
                SetValue(VendorSortReverseIconProperty, value);
            }
        }
        public static readonly DependencyProperty VendorUnselectedIconProperty =
            DependencyProperty.Register(
            "VendorUnselectedIcon",
            typeof(object),
            typeof(MediaListHeader)
            );
        public object VendorUnselectedIcon
        {
            get
            {
                return GetValue(VendorUnselectedIconProperty);
            }
            set
            {
                SetValue(VendorUnselectedIconProperty, value);
            }
        }

        /// <summary>
        /// Makes WPF look up the default style keyed by this type, normally in the theme
        /// dictionary, so the control shows nothing unless such a style supplies its template.
        /// </summary>
        static MediaListHeader()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MediaListHeader), new FrameworkPropertyMetadata(typeof(MediaListHeader)));
        }

        /// <summary>
        /// ヘッダーに配置されたボタンインスタンス
        /// </summary>
        MediaSortButton _nameButton;
        /// <summary>
        /// These five fields are filled by OnApplyTemplate; any of them stays null when the
        /// template lacks that PART_ name or the element is not a MediaSortButton.
        /// </summary>
        MediaSortButton _keyButton;
        MediaSortButton _tempoButton;
        MediaSortButton _typeButton;
        MediaSortButton _vendorButton;

        /// <summary>
        /// コントロールがテンプレートに渡されるたびに実行されます。
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Handlers are taken off the previous template's buttons before the new lookup, so
            // reapplying a template neither keeps old buttons wired nor subscribes the same button
            // twice.
            base.OnApplyTemplate();

            // ソートボタンのクリックイベントのアタッチ解除
            if (_nameButton != null) _nameButton.Click -= OnClickSortButton_Click;
            if (_keyButton != null) _keyButton.Click -= OnClickSortButton_Click;
            if (_tempoButton != null) _tempoButton.Click -= OnClickSortButton_Click;
            if (_typeButton != null) _typeButton.Click -= OnClickSortButton_Click;
            if (_vendorButton != null) _vendorButton.Click -= OnClickSortButton_Click;

            // XAML上のソートボタンを取得
            _nameButton = this.GetTemplateChild("PART_NameButton") as MediaSortButton;
            // GetTemplateChild returns null for a name the template lacks, and the as-cast yields
            // null for an element of another type.
            _keyButton = this.GetTemplateChild("PART_KeyButton") as MediaSortButton;
            _tempoButton = this.GetTemplateChild("PART_TempoButton") as MediaSortButton;
            _typeButton = this.GetTemplateChild("PART_TypeButton") as MediaSortButton;
            _vendorButton = this.GetTemplateChild("PART_VendorButton") as MediaSortButton;

            // ソートボタンのクリックイベントのアタッチ
            if (_nameButton != null) _nameButton.Click += OnClickSortButton_Click;
            if (_keyButton != null) _keyButton.Click += OnClickSortButton_Click;
            if (_tempoButton != null) _tempoButton.Click += OnClickSortButton_Click;
            if (_typeButton != null) _typeButton.Click += OnClickSortButton_Click;
            if (_vendorButton != null) _vendorButton.Click += OnClickSortButton_Click;
        }

        /// <summary>
        /// メディアソートボタンのクリックイベント
        /// </summary>
        private void OnClickSortButton_Click(object sender, RoutedEventArgs e)
        {
            // All five buttons share this handler; SortMediaList tells them apart through sender.
            SortMediaList(sender);
        }

        /// <summary>
        /// メディア一覧ソートボタンの押下状態を設定する
        /// </summary>
        /// <param name="buttonType">メディア一覧ソートボタンの種類</param>
        /// <param name="status">設定すべき状態</param>
        /// <returns>true:正常終了 false:設定がない</returns>
        public bool SetMediaSortButtonCheckedStatus(ButtonType buttonType, bool status)
        {
            // Only the chosen button's check state changes; the list is not re-sorted, and setting
            // IsChecked in code raises no Click, so SortMediaList does not run.
            switch (buttonType)
            {
                case ButtonType.NAME:
                    _nameButton.IsChecked = status;
                    break;

                case ButtonType.KEY:
                    _keyButton.IsChecked = status;
                    break;

                case ButtonType.TEMPO:
                    _tempoButton.IsChecked = status;
                    break;

                case ButtonType.TYPE:
                    _typeButton.IsChecked = status;
                    break;

                case ButtonType.VENDOR:
                    _vendorButton.IsChecked = status;
                    break;

                // INVALID and any value outside the enum, such as (ButtonType)7, return false
                // without touching a button.
                case ButtonType.INVALID:
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// MediaListHeader.ButtonTypeをMediaViewModel.SortTypeへ変換する
        /// </summary>
        /// <param name="buttonType"></param>
        /// <returns>変換できなかった場合はSortType.Name</returns>
        private MediaViewModel.SortType ButtonTypeToSortType(ButtonType buttonType)
        {
            // Each valid ButtonType maps to the SortType of the same name; INVALID and unknown
            // values fall through to Name.
            switch (buttonType)
            {
                case ButtonType.NAME:
                    return MediaViewModel.SortType.Name;
                case ButtonType.KEY:
                    return MediaViewModel.SortType.Key;
                case ButtonType.TEMPO:
                    return MediaViewModel.SortType.Tempo;
                case ButtonType.TYPE:
                    return MediaViewModel.SortType.Type;
                case ButtonType.VENDOR:
                    return MediaViewModel.SortType.Vendor;
                                    
            }

            return MediaViewModel.SortType.Name;
        }

        /// <summary>
        /// メディア一覧をソートする
        /// </summary>
        private void SortMediaList(object sender)
        {
            // MediaViewModelを取得
            MediaViewModel viewModel = this.DataContext as MediaViewModel;
            // Without a MediaViewModel as DataContext the click only toggles the button and
            // nothing is sorted.
            if(viewModel == null)
            {
                return;
            }

            if (sender == null)
            {
                return;
            }
            ToggleButton button = sender as ToggleButton;
            if (button == null)
            {
                return;
            }

            // 該当するMediaListのソートボタンのタイプを取得する
            ButtonType buttonType = GetMediaSortButtonType(button);
            // A button whose name matches none of the five ends the click here with no sort.
            if (buttonType == ButtonType.INVALID)
            {
                return;
            }

            // ソートルールを書き換え
            MediaViewModel.SortOrder order = (((!button.IsChecked) ?? true) ?
                MediaViewModel.SortOrder.Asc : MediaViewModel.SortOrder.Desc);
            // The order above follows the state the click has just set: true gives Desc, false
            // gives Asc, and null also gives Asc because the negation of null is null and ?? true
            // then picks Asc.
            MediaViewModel.SortRule rule = new MediaViewModel.SortRule()
            {
                Type = ButtonTypeToSortType(buttonType),
                Order = order,
            };
            // The rule is stored on the view model before sorting, so the view model keeps the key
            // and order now in effect.
            viewModel.Rule = rule;

            // ソートを実行
            MediaViewModel.SortMediaListWithRule(
                viewModel.MediaList,
                viewModel.Rule);

            // 他のソートボタンのチェックを外す
            if (!SetMediaSortButtonIsCheckedNull(buttonType))
            {
                return;
            }

            // コントロールの更新通知
            viewModel.UpdateViewNotified(UpdateViewTypeFlag.MediaList);
        }

        /// <summary>
        /// ToggleButtonからメディア一覧のソートボタンタイプに変換する
        /// </summary>
        private ButtonType GetMediaSortButtonType(ToggleButton button)
        {
            // Matching is by the Name property rather than by reference, checked in the order
            // name, key, tempo, type, vendor, so the first button whose name matches wins.
            if (button == null)
            {
                return ButtonType.INVALID;
            }
            // An unnamed button maps to INVALID, which makes SortMediaList ignore the click.
            if (String.IsNullOrEmpty(button.Name))
            {
                return ButtonType.INVALID;
            }
            if (button.Name == _nameButton.Name)
            {
                return ButtonType.NAME;
            }
            if (button.Name == _keyButton.Name)
            {
                return ButtonType.KEY;
            }
            if (button.Name == _tempoButton.Name)
            {
                return ButtonType.TEMPO;
            }
            if (button.Name == _typeButton.Name)
            {
                return ButtonType.TYPE;
            }
            if (button.Name == _vendorButton.Name)
            {
                return ButtonType.VENDOR;
            }

            return ButtonType.INVALID;
        }

        /// <summary>
        /// ソートボタンのチェックを解除
        /// </summary>
        private bool SetMediaSortButtonIsCheckedNull(ButtonType buttonType)
        {
            // Null is the toggle's indeterminate state; every button but the clicked one is set to
            // it, and the clicked button keeps the state its click gave it.
            switch (buttonType)
            {
                case ButtonType.NAME:
                    _keyButton.IsChecked = null;
                    _tempoButton.IsChecked = null;
                    _typeButton.IsChecked = null;
                    _vendorButton.IsChecked = null;
                    break;

                case ButtonType.KEY:
                    _nameButton.IsChecked = null;
                    _tempoButton.IsChecked = null;
                    _typeButton.IsChecked = null;
                    _vendorButton.IsChecked = null;
                    break;

                case ButtonType.TEMPO:
                    _nameButton.IsChecked = null;
                    _keyButton.IsChecked = null;
                    _typeButton.IsChecked = null;
                    _vendorButton.IsChecked = null;
                    break;

                case ButtonType.TYPE:
                    _nameButton.IsChecked = null;
                    _keyButton.IsChecked = null;
                    _tempoButton.IsChecked = null;
                    _vendorButton.IsChecked = null;
                    break;

                case ButtonType.VENDOR:
                    _nameButton.IsChecked = null;
                    _keyButton.IsChecked = null;
                    _tempoButton.IsChecked = null;
                    _typeButton.IsChecked = null;
                    break;

                // INVALID and unknown values return false and change no button.
                case ButtonType.INVALID:
                default:
                    return false;
            }

            return true;
        }
    }
}
