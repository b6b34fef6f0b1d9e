/*
 * Static fields that hold the single video driver, mouse, keyboard and sound manager shared by the
 * whole game. Each stays null until something assigns it.
 */
using JalleZo.Audio;
using JalleZo.Graphics;
using JalleZo.Input;

namespace JalleZo.Game
{
    /// <summary>
    /// Services, shared by the whole game
    /// </summary>
    public static class GameServices
    {
        public static VideoDriver videoDriver;		///< Video driver
        public static Mouse mouse;			///< Mouse
        public static Keyboard keyboard;		///< Keyboard
        public static SoundManager soundManager;	///< Sound manager
    }
}
