/*
 * Aligns a captured IQ record with its reference waveform and, when a pulse marker is routed,
 * narrows both to one marker pulse. Run gives the waveform's IQ data and the capture to the owned
 * WaveformSync and runs it, and its SyncedReference, Captured and Delay feed every later step. The
 * routed marker bit is then read at capture positions shifted by the truncated delay and wrapped
 * around the marker array. FindPulses lists the high runs, and the shortest one is cut from both
 * arrays. When no marker is routed or no usable pulse is found, the full-length WaveformSync
 * results are passed through.
 */
using SignalStudio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SignalStudio.Engine
{
    public class PulseSync : EngineBase
    {
        /// <summary>
        /// Must be set before Run, which reads its IQ samples, marker bytes and MarkerRoutingPulse.
        /// </summary>
        public SmallWaveform64 InputWaveform { get; set; }

        /// <summary>
        /// The marker scans cover exactly this many samples.
        /// </summary>
        public Complex[] InputCaptured { get; set; }

        public Complex[] SyncedReference { get; private set; }

        /// <summary>
        /// After Run, this is either the same array given to WaveformSync as Captured or a cut of
        /// it to the chosen pulse.
        /// </summary>
        public Complex[] SyncedCaptured { get; private set; }

        public WaveformSync WaveformSync { get; private set; }

        public PulseSync(IServiceProvider provider, bool rawSyncWithAllWaveform)
            : base(provider)
        {
            // The flag is passed on and decides whether the coarse search correlates the whole
            // common length or a shorter leading window.
            WaveformSync = new WaveformSync(provider, rawSyncWithAllWaveform);
        }

        public override void Run(Connection connection = null)
        {
            // sync with all waveform
            WaveformSync.Reference = InputWaveform.IQArray();
            WaveformSync.Captured = InputCaptured;
            WaveformSync.Run();

            if (InputWaveform.MarkerRoutingPulse == MarkerRouting.Unconnected)
            {
                SyncedReference = WaveformSync.SyncedReference;
                SyncedCaptured = WaveformSync.Captured;

                return;
            }
 
            // optimize for pulse
            int markerIndex = (int)InputWaveform.MarkerRoutingPulse - 1;
            byte[] markers = InputWaveform.MarkerArray();

            // The cast truncates toward zero, so a delay of 2.75 becomes 2 and -2.75 becomes -2.
            int offset = (int)WaveformSync.Delay;

            int pulseStart = -1;

            for (int i = 0; i < InputCaptured.Length; i++)
            {
                // Adding markers.Length before the modulo keeps the index nonnegative for offsets
                // down to minus the marker length, and the modulo wraps captures longer than the
                // waveform; with 1000 markers, i 5 and offset -10 give index 995.
                int mi = (i + offset + markers.Length) % markers.Length;
                int bitValue = markers.GetBit(markerIndex, mi);

                if (bitValue == 0) // pulse end == low
                {
                    pulseStart = i;
                    break;
                }
            }

            // If the marker stays high over the whole capture it never falls, so no pulse can be
            // isolated and the full-length alignment is kept.
            if (pulseStart < 0)
            {
                SyncedReference = WaveformSync.SyncedReference;
                SyncedCaptured = WaveformSync.Captured;

                return;
            }

            int capturedLength = InputCaptured.Length;
    
            List<Tuple<int, int>> pulses = FindPulses(markers, markerIndex, offset, capturedLength);

            // The shortest pulse wins. FirstOrDefault returns null on an empty list, which
            // happens, for example, when the marker never rises inside the capture.
            var pulse = pulses.OrderBy(x => x.Item2).FirstOrDefault();

            if (pulse == null)
            {
                SyncedReference = WaveformSync.SyncedReference;
                SyncedCaptured = WaveformSync.Captured;

                return;
            }

            // Pulse positions are already capture indices (FindPulses applied the offset) and the
            // end is inclusive. For example, pulse (10, 5) cuts samples 10 to 14.
            int start = pulse.Item1;
            int end = start + pulse.Item2 - 1;

            SyncedReference = WaveformSync.SyncedReference.Range(start, end, true);
            SyncedCaptured = WaveformSync.Captured.Range(start, end, true);

            return;
        }

        /// <summary>
        /// Returns (start, length) pairs in capture indices for each high run of the marker bit,
        /// using the same wrapped marker index as Run.
        /// </summary>
        public static List<Tuple<int, int>> FindPulses(byte[] markers, int pulseMarkerIndex, int offset, int capturedLength)
        {
            List<Tuple<int, int>> pulses = new List<Tuple<int, int>>();

            int start = -1;
            int end = -1;

            // Starting from 0 makes a marker that is already high at index 0 count as a rising
            // edge there.
            int lastBitValue = 0;

            for (int i = 0; i < capturedLength; i++)
            {
                int mi = (i + offset + markers.Length) % markers.Length;
                int bitValue = markers.GetBit(pulseMarkerIndex, mi);

                if (start < 0)
                {
                    if (bitValue == 1 && lastBitValue == 0) // 0 -> 1
                    {
                        start = i;
                    }
                }

                if (end < 0)
                {
                    if (bitValue == 0 && lastBitValue == 1) // 1 -> 0
                    {
                        // For bits 0, 0, 1, 1, 1, 0 the rise is at 2 and the fall at 5, so the
                        // pulse (2, 3) is added.
                        end = i;
                    }
                }

                if (end >= 0)
                {
                    // A pulse is added on its falling edge, then both edges reset, so a rising
                    // edge on the next sample starts the next pulse.
                    pulses.Add(new Tuple<int, int>(start, end - start));

                    start = -1;
                    end = -1;
                }

                lastBitValue = bitValue;
            }

            // A pulse still high at the end is closed at capturedLength. Because the test needs
            // start greater than 0, a capture that is high from index 0 to the end adds nothing.
            if (start > 0 && end < 0) // 1 -> N
            {
                pulses.Add(new Tuple<int, int>(start, capturedLength - start));
            }

            return pulses;
        }
    }
}
