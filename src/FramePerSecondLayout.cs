/*
 * Shows average, minimum and maximum frame rate over a sliding window of recent frame durations,
 * which Update appends to and trims each frame.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Ixmezo
{
    public class FramePerSecondLayout : MonoBehaviour
    {
        private readonly List<float> _lastFrameDurations = new List<float>();
        private TMP_Text _framePerSecondText;

        private void Start()
        {
            _framePerSecondText = GetComponent<TMP_Text>();
        }

        private void Update()
        {
            float totalAccumulatedDuration = 0;
            float minFrameDuration = float.PositiveInfinity;
            float maxFrameDuration = 0;

            // Unscaled, so a changed time scale does not distort the readings.
            _lastFrameDurations.Add(Time.unscaledDeltaTime);

            for(int i = _lastFrameDurations.Count - 1; i >= 0; i --)
            {
                float frameDuration = _lastFrameDurations[i];
                totalAccumulatedDuration += frameDuration;
                minFrameDuration = Mathf.Min(minFrameDuration, frameDuration);
                maxFrameDuration = Mathf.Max(maxFrameDuration, frameDuration);

                // Walking from newest to oldest, once the running sum plus the current frame
                // passes the window, every entry older than index i is dropped; with a 1 s window
                // and steady 0.25 s frames, four entries are kept.
                if (totalAccumulatedDuration + frameDuration > Config.FRAME_PER_SECOND_SAMPLE_DURATION)
                {
                    _lastFrameDurations.RemoveRange(0, i);
                    break;
                }
            }

            // The slowest frame gives the minimum rate and the fastest frame the maximum, hence
            // the swapped arguments.
            _framePerSecondText.SetText(string.Format("FPS: Avg: {0:f1} - Min: {1:f1} - Max: {2:f1}", 
                                                      1 / (totalAccumulatedDuration / _lastFrameDurations.Count),
                                                      1 / maxFrameDuration,
                                                      1 / minFrameDuration));
        }
    }
}
