using System;
using UnityEngine;

namespace Zaltara.Audio.Managers
{
    /// <summary>
    /// Will capture every audio frame reproduced to the output device (the mixer's master out).
    /// </summary>
    public class MasterAudioOutputCapturer : MonoBehaviour
    {
        /// <summary>
        /// Volatile so the audio thread sees a callback swap made on another thread.
        /// </summary>
        private volatile Action<float[], int> onAudioData;

        public void SetCallback(Action<float[], int> callback)
        {
            onAudioData = callback;
        }

        /// <summary>
        /// Unity calls this on the audio thread, not the main thread, so the callback must not
        /// touch the Unity API.
        /// </summary>
        private void OnAudioFilterRead(float[] data, int channels)
        {
            onAudioData?.Invoke(data, channels);
        }
    }
}
