/*
 * Wraps a native audio library for capture and playback device setup, per-sound PCM sources, and
 * device listing and selection. Private P/Invoke entry points are exposed through internal
 * methods. The Destroy, capture start/stop and playback device init/destroy wrappers hold one
 * shared static lock around their native call. A sound being played is an opaque native pointer
 * kept in an AudioDataSource. PlaybackStop marks that object disposed and clears its pointer while
 * locking on the object itself. Device listing copies the native arrays into managed AudioDevice
 * objects.
 */
using System;
using System.Runtime.InteropServices;
using Zaltara.Audio.Util;
using Zaltara.Client.Entities.Audio;

namespace Zaltara.Audio.Embedded
{
    internal static class AudioEngine
    {
        #region NATIVE

        // Init Context + Capture/Playback device
        [DllImport("AudioEngine", EntryPoint = "AudioInit")]
        private static unsafe extern int init(void* ptrAp, bool enableDebug);

        [DllImport("AudioEngine", EntryPoint = "AudioDestroy")]
        private static extern void destroy();

        // Capture Device
        [DllImport("AudioEngine", EntryPoint = "AudioCaptureStart")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool captureStart(int sampleRate, int channels, uint periodSizeInFrames, CaptureCallback callback, NotificationCallback nfCallback);

        [DllImport("AudioEngine", EntryPoint = "AudioCaptureStop")]
        private static extern void captureStop();


        // Audio Playback

        // Before playing, InitPlaybackDevice is needed
        [DllImport("AudioEngine", EntryPoint = "InitPlaybackDevice")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool initPlaybackDevice(int sampleRate, int channels, uint periodSizeInFrames, NotificationCallback notification_callback);

        // Only called once it's proven the device was initiated with InitPlaybackDevice
        [DllImport("AudioEngine", EntryPoint = "DestroyPlaybackDevice")]
        internal static extern void destroyPlaybackDevice();


        // Play a PCM sound
        [DllImport("AudioEngine", EntryPoint = "AudioPlaybackStart")]
        internal static unsafe extern void* audioPlaybackStart(int sampleRate, int channels, AudioFormat format, PlaybackCallback callback, void* userData);

        // Stops and releases a PCM data source
        [DllImport("AudioEngine", EntryPoint = "AudioPlaybackStop")]
        internal static unsafe extern void audioPlaybackStop(void* dataSource);


        // Global Devices 
        [DllImport("AudioEngine", EntryPoint = "AudioDevicesList")]
        private static unsafe extern int audioDevicesList(CAudioDevice** cDevices, int* cCount, CAudioDevice** pDevices, int* pCount, bool forceUpdate);

        [DllImport("AudioEngine", EntryPoint = "GetSelectedCaptureDevice")]
        internal static extern int getSelectedCapDevice();

        [DllImport("AudioEngine", EntryPoint = "GetSelectedPlaybackDevice")]
        internal static extern int getSelectedPlayDevice();

        [DllImport("AudioEngine", EntryPoint = "SetSelectedCaptureDevice")]
        internal static extern void SetSelectedCaptureDevice(int devId);

        [DllImport("AudioEngine", EntryPoint = "SetSelectedPlaybackDevice")]
        internal static extern void SetSelectedPlaybackDevice(int devId);

        #endregion


        #region Audio playback 'live' functions

        // If applicable
        [DllImport("AudioEngine", EntryPoint = "SetPlaybackSpeed")]
        internal static extern unsafe void setPlaybackSpeed(void* dataSource, int speed);

        [DllImport("AudioEngine", EntryPoint = "IsPlaying")]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool IsPlaying();

        [DllImport("AudioEngine", EntryPoint = "IsCapturing")]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool IsCapturing();

        #endregion


        #region Interface with native code

        /// <summary>
        /// Calls the native listing with forceUpdate set to true, sizes both managed arrays from
        /// the returned counts, then copies each entry only when status is 0. On any other status
        /// the arrays stay unfilled, and the status is carried in the result for the caller to
        /// check.
        /// </summary>
        internal static unsafe AudioDevices GetAudioDevicesList()
        {
            CAudioDevice* cDeviceArray;
            int cDeviceCount;
            CAudioDevice* pDeviceArray;
            int pDeviceCount;
            int status = audioDevicesList(&cDeviceArray, &cDeviceCount, &pDeviceArray, &pDeviceCount, true);

            AudioDevice[] captureDevices = new AudioDevice[cDeviceCount];
            AudioDevice[] playbackDevices = new AudioDevice[pDeviceCount];

            if (status == 0)
            {
                for (int i = 0; i < cDeviceCount; i++)
                {
                    // Pointer arithmetic steps one whole CAudioDevice record at a time, so element
                    // i is read in place from the native array.
                    CAudioDevice* device = cDeviceArray + i;
                    // Reads the name as a null-terminated ANSI string starting at the native
                    // pointer.
                    string deviceName = Marshal.PtrToStringAnsi((IntPtr)device->name);
                    captureDevices[i] = new(device->id, deviceName, device->isDefault, device->isSelected);
                }

                for (int i = 0; i < pDeviceCount; i++)
                {
                    CAudioDevice* device = pDeviceArray + i;
                    string deviceName = Marshal.PtrToStringAnsi((IntPtr)device->name);
                    playbackDevices[i] = new(device->id, deviceName, device->isDefault, device->isSelected);
                }
            }

            return new(captureDevices, playbackDevices, status);
        }

        internal static AudioDevice GetSelectedCaptureDevice()
        {
            var audioDevices = GetAudioDevicesList();

            // The returned value is used directly as an index into the freshly fetched capture
            // array. It is treated as a position in that list, not matched against the id field.
            int idx = getSelectedCapDevice();

            // A negative index is the native signal that neither a selected nor a default device
            // exists.
            if (idx < 0)
                throw new InvalidOperationException("There are no selected/default capture devices!");

            return audioDevices.CaptureDevices[idx];
        }

        internal static AudioDevice GetSelectedPlaybackDevice()
        {
            var audioDevices = GetAudioDevicesList();

            // Same indexing rule as for capture: the value is a position in PlaybackDevices.
            int idx = getSelectedPlayDevice();

            if (idx < 0)
                throw new InvalidOperationException("There are no selected/default playback devices!");

            return audioDevices.PlaybackDevices[idx];
        }


        // Returns an opaque pointer to audio source
        internal static unsafe AudioDataSource PlaybackStart(int sampleRate, int channels, AudioFormat format, PlaybackCallback callback, void* userData)
        {
            void* dataSource = audioPlaybackStart(sampleRate, channels, format, callback, userData);

            // The native start returns null on failure, so no AudioDataSource is ever built around
            // a null pointer.
            if (dataSource == null)
            {
                throw new InvalidOperationException("Could not start audio datasource");
            }
            

            return new AudioDataSource(dataSource);
        }

        // Stops a PCM source
        internal static unsafe void PlaybackStop(AudioDataSource ds)
        {
            // Locking on the source object serializes stops of that one source. Once isDisposed is
            // set, later calls skip the native stop, so it runs at most once per source.
            lock (ds)
            {
                if (!ds.isDisposed)
                {
                    ds.isDisposed = true;

                    void* dataSource = ds.dataSource;

                    if (dataSource != null)
                        audioPlaybackStop(dataSource);

                    // Released: a later speed change finds no native source.
                    ds.dataSource = null;
                }
            }
        }

        internal static unsafe void SetPlaybackSpeed(AudioDataSource ds, int speed)
        {
            // After PlaybackStop has cleared the pointer, this skips both the stored speed and the
            // native call.
            void* dataSource = ds.dataSource;

            if (dataSource != null)
            {
                ds.speed = speed;
                setPlaybackSpeed(dataSource, speed);
            }
        }

        #endregion

        #region Explicit Audio Implementations

        /// <summary>
        /// Managed holder for one native playback source, its stopped flag and the last speed
        /// applied through SetPlaybackSpeed. PlaybackStop also uses the instance as its lock.
        /// </summary>
        internal class AudioDataSource
        {
            public unsafe void* dataSource;
            public bool isDisposed;

            public int speed;

            public unsafe AudioDataSource(void* dataSource)
            {
                this.dataSource = dataSource;
                this.isDisposed = false;
                this.speed = 0;
            }
        }

        internal enum InitStatus
        {
            Success = 0,
            ContextInitError = 1,
            DeviceInfoError = 2,

            NoCaptureDevices = 3,
            NoPlayebackDevices = 4,

            MemoryError = 5
        }

        internal enum NotificationType
        {
            Started = 0,
            Stopped = 1,
            Rerouted = 2,
            Interruption_began = 3,
            Interruption_ended = 4,
            Unlocked = 5
        }

        /// <summary>
        /// Instances passed to the native side must stay referenced by the caller for as long as it
        /// may call them, since the marshaled function pointer does not keep the delegate alive.
        /// </summary>
        internal unsafe delegate void CaptureCallback(void* device, void* pOutput, void* pInput, uint frameCount);
        internal unsafe delegate ulong PlaybackCallback(void* pFramesOut, ulong framesToRead, void* pUserData);

        internal delegate void NotificationCallback(int type);


        /// <summary>
        /// Read in place through pointers into native arrays, so its sequential field order and
        /// sizes must match the native record.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private unsafe struct CAudioDevice
        {
            public int id;
            public char* name;
            [MarshalAs(UnmanagedType.I1)]
            public bool isDefault;
            [MarshalAs(UnmanagedType.I1)]
            public bool isSelected;

            public CAudioDevice(int id, char* name, bool isDefault, bool isSelected)
            {
                this.id = id;
                this.name = name;
                this.isDefault = isDefault;
                this.isSelected = isSelected;
            }
        }

        #endregion

        // Lock
        static readonly object audioLock = new();


        #region Safe Static Interface

        /// <summary>
        /// Gives the engine the native handle of an AudioProcessing object, so that object has to
        /// be constructed before this call.
        /// </summary>
        internal static unsafe int Init(AudioProcessing ap, bool enableDebug)
        {
            return init(ap.NativePtr(), enableDebug);
        }

        internal static void Destroy()
        {
            // Each device-level wrapper from here on holds audioLock for its native call, so these
            // calls never overlap one another.
            lock (audioLock)
            {
                destroy();
            }
        }



        //  Capture Device
        internal static bool CaptureStart(int sampleRate, int channels, uint periodSizeInFrames, CaptureCallback callback, NotificationCallback nfCallback)
        {
            lock (audioLock)
            {
                return captureStart(sampleRate, channels, periodSizeInFrames, callback, nfCallback);
            }
        }

        internal static void CaptureStop()
        {
            lock (audioLock) 
            {
                captureStop();
            }
        }



        // Playback Device
        internal static bool InitPlaybackDevice(int sampleRate, int channels, uint periodSizeInFrames, NotificationCallback notification_callback)
        {
            lock(audioLock)
            { 
                return initPlaybackDevice(sampleRate, channels, periodSizeInFrames, notification_callback);
            }
        }

        internal static void DestroyPlaybackDevice()
        {
            lock (audioLock)
            {
                destroyPlaybackDevice();
            }
        }

        #endregion
    }
}
