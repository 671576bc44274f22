using System;
using System.Text.RegularExpressions;

namespace Zaltara.Client.Entities.Audio
{
    /// <summary>
    /// Allows to get/set Voice audio devices
    /// <list type="bullet">
    /// <item>CaptureDevices - Get the list of microphones and set the microphone to use</item>
    /// <item>PlaybackDevices - Get the list of speakers and set the speaker to use</item>
    /// </list>
    /// </summary>
    public readonly struct AudioDevice
    {
        /// <summary>
        /// In many cases, specify Id=-1 will use the computer's default device.
        /// </summary>
        public readonly int Id;

        /// <summary>
        /// The name of the audio device.
        /// </summary>
        /// <remarks>
        /// This property is internal because some Unity platforms (e.g. WebGL) may return invalid characters that can't be interpreted
        /// by the .NET CultureInfo class (used to display the name in ToString method). For end users there is a clean Name property
        /// that performs some heuristics to return a clean string.
        /// </remarks>
        internal readonly string InnerName;

        /// <summary>
        /// Is this audio device is currently selected for use by the SOLLAVOAudio for audio playback.
        /// </summary>
        public readonly bool IsSelected;


        /// <summary>
        /// Is this device the default device of this type for the other applications on this computer
        /// </summary>
        public readonly bool IsDefault;

        /// <summary>
        /// Every field is readonly, so a device value can't change after construction. A default
        /// instance has a null name.
        /// </summary>
        internal AudioDevice(int id, string name, bool isDefault, bool isSelected)
        {
            this.Id = id;
            this.InnerName = name;
            this.IsDefault = isDefault;
            this.IsSelected = isSelected;
        }

        /// <summary>
        /// Return the name of the audio device.
        /// </summary>
        public string Name
        {
            get
            {
                // Strips only a trailing space plus parenthesised digits: "Mic (2)" becomes "Mic",
                // while "Mic (2) USB" is unchanged. A null InnerName makes Regex.Replace throw.
                return Regex.Replace(InnerName, " \\(\\d+\\)$", "");
            }
        }

        public override string ToString()
        {
            // Uses InnerName, so a suffix such as " (2)" is kept here.
            return $"{InnerName} {(IsDefault ? "(default) " : "")} {(IsSelected ? "(selected)" : "")}";
        }
    }

    /// <summary>
    /// Specifies the list of audio devices that can be used for capturing and playing voice chat.
    /// </summary>
    public readonly struct AudioDevices
    {
        // Added for internal use cases, the enumeration method has different interfaces and return different types of exceptions in different cases
        internal readonly int statusCode;

        /// <summary>
        /// List of all microphones on this computer
        /// </summary>
        public readonly AudioDevice[] CaptureDevices;

        /// <summary>
        /// List of all speakers on this computer
        /// </summary>
        public readonly AudioDevice[] PlaybackDevices;

        internal AudioDevices(AudioDevice[] captureDevices, AudioDevice[] playbackDevices, int statusCode)
        {
            // The arrays are kept by reference. readonly on the struct does not stop their
            // elements being replaced.
            this.CaptureDevices = captureDevices;
            this.PlaybackDevices = playbackDevices;
            this.statusCode = statusCode;
        }
    }
}
