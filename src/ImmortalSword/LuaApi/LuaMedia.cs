/*
 * Lua-facing audio controls: plays a sound by id through the game's audio player, and switches or
 * pauses music and sound through the SelmeTix Audio class.
 */
using UnityEngine;
using SelmeTix.Media;

namespace ImmortalSword.LuaApi
{
    [global::XLua.LuaCallCSharp]
    public static class LuaMedia
    {
        public static void PlaySound(uint id)
        {
            Game.AudioPlayer.PlaySound(id);
        }

        public static void SetMusicOn(bool enabled)
        {
            Audio.MusicOn = enabled;
        }

        public static void SetSoundOn(bool enabled)
        {
            Audio.SoundOn = enabled;
        }

        public static void PauseMusic()
        {
            Audio.PauseMusic();
        }

        public static void ResumeMusic()
        {
            Audio.ResumeMusic();
        }
    }
}
