namespace Zaltara.Client.Util
{
    /// <summary>
    /// Represents a platform that the Client is running on
    /// </summary>
    enum Platform : int
    {
        /// <summary>
        /// Numbered 0 to 3 in declaration order, with Godot = 3.
        /// </summary>
        DotNet, Unity, UnityWebGL, Godot
    }
}
