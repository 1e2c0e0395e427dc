/*
 * Handles hover and left-press on the emotion lane of the piano roll while the behavior Mode is
 * Idle. Mouse moves hit-test with FindEmotionObject, store the result in _s_FindArgs and set the
 * cursor and highlight rectangle from it. A left press repeats the hit test at the press point,
 * builds _s_DragArgs for the hit type, starts the emotion controller and switches Mode to Edit.
 * From then on every handler here returns early until Mode is Idle again. The base class handlers
 * for wheel, move, press and leave stay subscribed alongside these and also run.
 */
namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
	using System.Windows;
	using System.Windows.Input;
	using Ralleria.VOCALOID.VSM;
	using static Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv.PianorollView;

	public class EmotionIdleBehavior : EmotionIdleBehaviorBase
	{
		/// <summary>
		/// Subscribes after base.OnAttached, then raises a synthetic MouseMove so the cursor and
		/// hit rectangle match what is under the pointer right away instead of after the next real
		/// move.
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.MouseMove						+= OnMouseMove;
			AssociatedObject.MouseLeftButtonDown			+= OnMouseLeftButtonDown;
			AssociatedObject.MouseLeftButtonUp				+= OnMouseLeftButtonUp;
			AssociatedObject.KeyDown						+= OnKeyDown;
			AssociatedObject.MouseLeave						+= OnMouseLeave;
			var mouseEventArgs								= new MouseEventArgs(Mouse.PrimaryDevice, 0);
			mouseEventArgs.RoutedEvent						= Mouse.MouseMoveEvent;
			AssociatedObject.RaiseEvent(mouseEventArgs);
		}

		/// <summary>
		/// Removes exactly the handlers added in OnAttached, so a detached behavior no longer
		/// reacts.
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.MouseMove						-= OnMouseMove;
			AssociatedObject.MouseLeftButtonDown			-= OnMouseLeftButtonDown;
			AssociatedObject.MouseLeftButtonUp				-= OnMouseLeftButtonUp;
			AssociatedObject.KeyDown						-= OnKeyDown;
			AssociatedObject.MouseLeave						-= OnMouseLeave;
		}

		void OnMouseMove(object sender, MouseEventArgs args)
		{
			if (Mode != BehaviorMode.Idle) return;
			var viewModel = AssociatedObject.DataContext as MusicalEditorViewModel;
			if (viewModel == null) return;

			// While the active part is rendering, the rectangle is hidden and _s_FindArgs keeps
			// its previous value; the left press also refuses to start a drag in this state.
			if (viewModel.IsRenderingActivePart) {
				AssociatedObject.HideEmotionHitRectangle();
				return;
			}

			Point ptDownPianorollView				= args.GetPosition(AssociatedObject);
			_s_FindArgs								= AssociatedObject.FindEmotionObject(ptDownPianorollView);
			if (_s_FindArgs.TargetNote == null) {
				// A null cursor lets the element fall back to its inherited cursor.
				AssociatedObject.Cursor				= null;
				AssociatedObject.HideEmotionHitRectangle();
				return;
			} else {
				// A resizable hit shows the horizontal-resize cursor, except ReleaseHmmWeight,
				// which shows the arrow even when CanResize is set.
				if (_s_FindArgs.CanResize && _s_FindArgs.HitObjectType != HitObjectTypeEnum.ReleaseHmmWeight) {
					AssociatedObject.Cursor			= Cursors.SizeWE;
				} else {
					AssociatedObject.Cursor			= Cursors.Arrow;
				}
				AssociatedObject.UpdateEmotionHitRectangle(_s_FindArgs);
			}
		}

		void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
		{
			if (Mode != BehaviorMode.Idle) return;
			var viewModel							= AssociatedObject.DataContext as MusicalEditorViewModel;
			var sequence							= viewModel?.Sequence;
			if (sequence == null) return;

			if (viewModel.IsRenderingActivePart) return;

			// The press is processed only if capture succeeds; otherwise _s_FindArgs.CanResize is
			// cleared and nothing else changes.
			if (AssociatedObject.CaptureMouse()) {
				Point ptDownPianorollView				= args.GetPosition(AssociatedObject);
				_s_FindArgs								= AssociatedObject.FindEmotionObject(ptDownPianorollView);
				if (_s_FindArgs.TargetNote != null) {
					// The press X as a tick; the Velocity case turns it back into a view position
					// for the drag start.
					int ptDownViewTick					= viewModel.CalcViewPositionToTick(ptDownPianorollView.X, true);
					WIVSMNote note						= _s_FindArgs.TargetNote.Note;
					switch (_s_FindArgs.HitObjectType) {
						case HitObjectTypeEnum.Velocity:
							{
								double velocityStartMs		= sequence.GetMillisecFromTick(VSMAbsTick.Zero, new VSMAbsTick(ptDownViewTick));
								double velocityPeckMs		= sequence.GetMillisecFromTick(VSMAbsTick.Zero, note.AbsPosition);

								// A velocity of 64 or more uses the full 320 ms before the note.
								// Below 64 the range becomes (peak - start) * 64 / (64 - velocity)
								// when that is under 320. Example: velocity 32 and a press 80 ms
								// before the note give 80 / 160 = 0.5, so the range is 160 ms,
								// phaseShiftMs lies 160 ms before the note and velocityEndMs 30 ms
								// before it.
								const double defaultVelocityRange= 320;
								double velocityRange			= defaultVelocityRange;
								if (note.NoteVelocity < 64) {
									double velocityPart			= (velocityPeckMs - velocityStartMs) / (defaultVelocityRange * (64 - note.NoteVelocity) / 64);
									if (velocityPart < 1) velocityRange *= velocityPart;
								}
								double phaseShiftMs			= velocityPeckMs - velocityRange;
								double velocityEndMs		= velocityPeckMs - 30;
								int phaseShiftTick			= sequence.GetTickFromMillisec(VSMAbsTick.Zero, phaseShiftMs);
								int velocityEndTick			= sequence.GetTickFromMillisec(VSMAbsTick.Zero, velocityEndMs);
								// Keeps the end tick from lying before the phase-shift tick, which
								// would happen when the range is under 30 ms.
								if (velocityEndTick < phaseShiftTick) velocityEndTick = phaseShiftTick;
								_s_DragArgs					= new EmotionDragArgs(viewModel.CalcTickToViewPosition(ptDownViewTick), ptDownPianorollView.Y, true, viewModel.CalcTickToViewPosition(phaseShiftTick), viewModel.CalcTickToViewPosition(velocityEndTick), 0, 0 ,EmotionPadTypeEnum.None ,0 ,0);
							}
							break;
						case HitObjectTypeEnum.HmmWeightDuration:
							{
								// The part start in ms minus PresendTime is the origin that
								// phoneme times are added to. The last phoneme's EndFrame times
								// NumSampleInFrame gives a sample count, converted to ms at the
								// sequence sampling rate. Indexing Count - 1 requires at least one
								// phoneme for the note. The drag spans from the note start to that
								// end.
								double partPosistionMs		= sequence.GetMillisecFromTick(VSMAbsTick.Zero, viewModel.ActivePart.AbsPosition) - sequence.PresendTime;
								var phonemeDurationList		= viewModel.FindPhonemeDurationByNote(note);
								var lastPhoneme				= phonemeDurationList[phonemeDurationList.Count - 1];
								double endTimeMs			= sequence.GetMillisecFromSample(lastPhoneme.EndFrame * sequence.NumSampleInFrame, sequence.GetSamplingRate());
								int endTick					= sequence.GetTickFromMillisec(VSMAbsTick.Zero, partPosistionMs + endTimeMs);
								_s_DragArgs					= new EmotionDragArgs(0, ptDownPianorollView.Y, true,
														viewModel.CalcTickToViewPosition(note.AbsPosition.Tick),
														viewModel.CalcTickToViewPosition(endTick), 0, 0, EmotionPadTypeEnum.None, 0, 0);
							}
							break;
						case HitObjectTypeEnum.AttackHmmWeight:
						case HitObjectTypeEnum.ReleaseHmmWeight:
							{
								// The sixth and seventh arguments are 0 and 127. The last is the
								// note's current PreHmmWeight or PostHmmWeight, picked by whether
								// the attack or the release handle was hit.
								_s_DragArgs				= new EmotionDragArgs(ptDownViewTick, ptDownPianorollView.Y, false, 0 ,0 , 0, 127, EmotionPadTypeEnum.Two, 0,
															_s_FindArgs.HitObjectType == HitObjectTypeEnum.AttackHmmWeight ? note.PreHmmWeight : note.PostHmmWeight);
							}
							break;
						case HitObjectTypeEnum.AttackDvqmSpeed:
							{
								// Spans from the note start to its midpoint using integer
								// division, so a note at tick 1920 lasting 961 ticks gives a
								// midpoint of 2400.
								_s_DragArgs				= new EmotionDragArgs(0, ptDownPianorollView.Y, false,
														viewModel.CalcTickToViewPosition(note.AbsPosition.Tick),
														viewModel.CalcTickToViewPosition(note.AbsPosition.Tick + note.Duration.Tick / 2), 0, 0, EmotionPadTypeEnum.None,0,0);
							}
							break;
						case HitObjectTypeEnum.ReleaseDvqmSpeed:
						case HitObjectTypeEnum.VibratoLength:
							{
								double partPosistionMs      = sequence.GetMillisecFromTick(VSMAbsTick.Zero, viewModel.ActivePart.AbsPosition) - sequence.PresendTime;
								var phonemeDurationList     = viewModel.FindPhonemeDurationByNote(note);
								var lastPhoneme             = phonemeDurationList[phonemeDurationList.Count - 1];
								double endTimeMs            = sequence.GetMillisecFromSample(lastPhoneme.EndFrame * sequence.NumSampleInFrame, sequence.GetSamplingRate());
								int endTick                 = sequence.GetTickFromMillisec(VSMAbsTick.Zero, partPosistionMs + endTimeMs);
								// Uses the same end computation as HmmWeightDuration, but the span
								// starts at the note midpoint.
								_s_DragArgs					= new EmotionDragArgs(0, ptDownPianorollView.Y, false,
														viewModel.CalcTickToViewPosition(note.AbsPosition.Tick + note.Duration.Tick / 2),
														viewModel.CalcTickToViewPosition(endTick), 0, 0, EmotionPadTypeEnum.None, 0, 0);
							}
							break;
						case HitObjectTypeEnum.AttackDvqmTopFactor:
						case HitObjectTypeEnum.ReleaseDvqmTopFactor:
							{
								// TopFactor is multiplied by 10 against the 0 and 20 pair, so a
								// TopFactor of 1.5 is passed as 15.
								_s_DragArgs				= new EmotionDragArgs(ptDownViewTick, ptDownPianorollView.Y, false, 0, 0, 0, 20, EmotionPadTypeEnum.Two, 0,
															_s_FindArgs.HitObjectType == HitObjectTypeEnum.AttackDvqmTopFactor ? note.GetDvqm(true).TopFactor * 10 : note.GetDvqm(false).TopFactor * 10);
							}
							break;
						case HitObjectTypeEnum.Vibrato:
							{
								// Passes the note's rate limits and depth limits as the two ranges
								// and its current rate and depth as the last two values.
								_s_DragArgs				= new EmotionDragArgs(ptDownViewTick, ptDownPianorollView.Y, false,
															note.GetMinVibratoEventValue(VSMVibratoEventType.Rate), note.GetMaxVibratoEventValue(VSMVibratoEventType.Rate),
															note.GetMinVibratoEventValue(VSMVibratoEventType.Depth), note.GetMaxVibratoEventValue(VSMVibratoEventType.Depth),
															EmotionPadTypeEnum.All, note.GetVibratoRate(), note.GetVibratoDepth());
							}
							break;
						default:
							{
								// Any other hit type starts no drag; mode, cursor and capture are
								// reset so the press leaves nothing held.
								Mode					= BehaviorMode.Idle;
								AssociatedObject.Cursor = null;
								AssociatedObject.ReleaseMouseCapture();
								return;
							}
					}
					// Once the controller has started, Mode becomes Edit, so the Idle checks make
					// these handlers ignore further input.
					AssociatedObject.BeginEmotionController(_s_FindArgs.HitObjectType, ptDownPianorollView, _s_DragArgs);
					AssociatedObject.Cursor				= Cursors.Hand;
					Mode								= BehaviorMode.Edit;
					_s_PtDownPianorollView			= ptDownPianorollView;
					_s_FindArgs.CanResize			= true;
				}
			} else {
				_s_FindArgs.CanResize				= false;
				return;
			}
		}
		
		/// <summary>
		/// Acts only while Mode is still Idle, which holds when the press did not start a drag. It
		/// ends the controller for the last hit type recorded in _s_FindArgs and releases capture.
		/// </summary>
		void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
		{
			if (Mode != BehaviorMode.Idle) return;
			AssociatedObject.EndEmotionController(_s_FindArgs.HitObjectType);

			Mode									= BehaviorMode.Idle;
			AssociatedObject.Cursor					= null;
			AssociatedObject.ReleaseMouseCapture();
		}

		void OnKeyDown(object sender, KeyEventArgs args)
		{
			// While the mouse is captured, every key is marked handled so it does not route
			// further; Escape also releases the capture.
			if (AssociatedObject.IsMouseCaptured) {
				if (args.Key == Key.Escape) {
					AssociatedObject.ReleaseMouseCapture();
				}
				args.Handled						= true;
			}
		}

		void OnMouseLeave(object sender, MouseEventArgs args)
		{
			// Hides the rectangle only when idle, so leaving the element during a drag keeps it
			// shown.
			if (Mode != BehaviorMode.Idle) return;

			AssociatedObject.HideEmotionHitRectangle();
		}

	}
}
