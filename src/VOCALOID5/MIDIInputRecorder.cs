/*
 * Opens every named MIDI input device and keeps only those that open. Their note events become
 * recorded notes: each note-on waits per controller for a matching note-off, and the pair is
 * passed to the note recorder, whose current tick also timestamps events.
 */
using System;
using System.Collections.Generic;
using static Ralleria.VOCALOID.VOCALOID5.MIDIInputController;

namespace Ralleria.VOCALOID.VOCALOID5 {
  public class MIDIInputRecorder {
    /// <summary>
    /// While false, incoming notes are neither sounded nor recorded.
    /// </summary>
    public bool IsRecordingReferencedByAnotherThread { get; set; }
    private INoteRecorder _noteRecorder;

    public MIDIInputRecorder(INoteRecorder noteRecorder) {
      _noteRecorder = noteRecorder;

      _noteInfo.Clear();
      foreach (string deviceName in MIDIInputDevice.DeviceNames) {
        MIDIInputController midiInController = new MIDIInputController(deviceName);
        _midiInControllers.Add(midiInController);
        midiInController.MidiInDeviceOpened += new MIDIInputController.MidiInDeviceOpenedEventHandler(MidiInDeviceOpened);
        midiInController.MidiInDeviceClosed += new MIDIInputController.MidiInDeviceClosedEventHandler(MidiInDeviceClosed);
        midiInController.MidiInNoteTick += new MIDIInputController.MidiInNoteTickEventHandler(MidiInNoteTick);
        midiInController.MidiInNoteOnOff += new MIDIInputController.MidiInNoteOnOffHandler(MidiInNoteOnOff);
        // Zero means the device opened; only then does it get a pending-note list, which
        // MidiInNoteOnOff looks up by controller.
        if(midiInController.Open() == 0) {
          // open success
          _noteInfo.Add(midiInController, new List<MidiInNoteInfo>());
          midiInController.Start();
        } else {
          // open error
          midiInController.Terminate();
          midiInController.Dispose();
          _midiInControllers.Remove(midiInController);
        }
      }
    }

    public void Dispose() {
      foreach (MIDIInputController midiInController in _midiInControllers) {
        midiInController.Dispose();
      }
      _midiInControllers.Clear();
    }

    private void MidiInDeviceOpened(MIDIInputController controller) {
    }

    private void MidiInDeviceClosed(MIDIInputController controller) {
    }

    private int MidiInNoteTick() {
      // With no recorder, events are stamped with tick 0.
      return _noteRecorder?.CurrentTick() ?? 0;
    }
    private void MidiInNoteOnOff(MIDIInputController controller, MidiInNoteInfo info) {
      if (IsRecordingReferencedByAnotherThread) {
        App.AudioEngine?.SoftSynthSound(info.noteNumber, info.noteOnOff);
        if (info.noteOnOff == 1) {
          // At most ten note-ons are held per controller; extra ones are dropped, so their
          // note-offs find no match.
          if (_noteInfo[controller].Count < 10) {
            _noteInfo[controller].Add(info);
          }
        } else {
          int i = 0;
          foreach (MidiInNoteInfo noteOnInfo in _noteInfo[controller]) {
            if (noteOnInfo.noteNumber == info.noteNumber && noteOnInfo.channel == info.channel) {
              // For example, on at 480 and off at 960 records a 480-tick note starting at 480;
              // non-positive lengths and negative start ticks are skipped, but the entry is still
              // removed.
              int length = info.tick - noteOnInfo.tick;
              if (length > 0 && noteOnInfo.tick >= 0) {
                _noteRecorder?.AddNote(new RecNoteInfo(noteOnInfo.tick, length, noteOnInfo.noteNumber));
              }
              _noteInfo[controller].RemoveAt(i);
              // Only the first match is removed, and breaking right after RemoveAt stops
              // enumerating the list just modified.
              break;
            }
            i++;
          }
        }
      }
    }

    private Dictionary<MIDIInputController, List<MidiInNoteInfo>> _noteInfo = new Dictionary<MIDIInputController, List<MidiInNoteInfo>>();

    private List<MIDIInputController> _midiInControllers = new List<MIDIInputController>();
  }
}
