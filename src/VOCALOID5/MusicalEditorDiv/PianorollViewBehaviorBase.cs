/*
 * Holds the piano roll's mouse-editing state machine, which every behavior attached to the view
 * derives from. Mode and the press, target-note and hit fields are static, so all derived
 * behaviors share one state: a behavior that records a press hands the drag to whichever behavior
 * handles the next mode.
 */
using System.Windows;
using System.Windows.Interactivity;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
public class PianorollViewBehaviorBase:Behavior<PianorollView>
{
	protected enum BehaviorMode:ushort{
		Idle,

		IsDoubleClick,
		NoteSingleSelect,
		NoteShiftSelect,
		NoteCtrlSelect,
		RectangleSelect,
		
		NoteInsertWait,
		NoteInsert,

		NoteMoveWait,
		NoteMove,
		NoteResizeLeftWait,
		NoteResizeLeft,
		NoteResizeRightWait,
		NoteResizeRight,
		NoteDivide,
		SongPositionJump
	}
    private static BehaviorMode _s_Mode = BehaviorMode.Idle;
	/// <summary>
	/// Setting Mode also copies whether it is Idle into the view model's EditorMode. With no
	/// attached view, or no MusicalEditorViewModel as DataContext, only the static field changes.
	/// </summary>
	protected BehaviorMode Mode{
		get { return _s_Mode; }
		set { _s_Mode=value; //ステートマシンの停止/動作中判定

					MusicalEditorViewModel vm = this.AssociatedObject?.DataContext as MusicalEditorViewModel;
					if(vm!=null){
						vm.EditorMode.IsIdleMouseOperation=(_s_Mode == BehaviorMode.Idle);
					}
				}
	}
	protected static Point _s_PtDownPianorollView;
	protected static int _s_TickDownPianorollView;

	//NoteMove or LyricsEdit
  	protected static UINote _s_targetNote;

  	protected static PianorollView.HitObjectTypeEnum _s_HitObjectType;
  	protected static bool _s_IsNoteEdgeLeft;
  	protected static bool _s_IsNoteEdgeRight;

  	protected static bool _s_OrgIsSelected=false;
	protected override void OnAttached()
	{
		base.OnAttached();
	}
	protected override void OnDetaching()
	{
		base.OnDetaching();
	}
}
}
