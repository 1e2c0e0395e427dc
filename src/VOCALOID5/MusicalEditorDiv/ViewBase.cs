/*
 * Makes a user control focusable and gives it keyboard focus on any mouse press, marking the press
 * handled only when the Focus call succeeds.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
	// ピアノロール/パラメータビューのフォーカス移動に関する共通コードをくくり出したクラス
	public abstract class ViewBase : UserControl
	{
		#region コンストラクタ/デストラクタ

		public ViewBase()
		{
			Focusable = true;
			MouseDown += OnMusicalViewMouseDown;
		}

		// 描画要素をクリックした時もフォーカスが移動するようにする
		private void OnMusicalViewMouseDown(object sender, MouseButtonEventArgs args)
		{
			if ( Focus() )
			{
				args.Handled = true;
			}
		}
		#endregion
	}
}
