namespace Zaltara.Audio.IO
{
    /// <summary>
    /// In the Godot player, Start sets RUN and Stop sets STOP, and Process does nothing unless the
    /// status is RUN.
    /// </summary>
    internal enum PlaybackStatus
    {
        NONE, RUN, STOP,
    }
}
