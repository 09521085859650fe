using System.Collections.Generic;

namespace Galtenor.Engine
{
    /// <summary>
    /// Unknown is -1. The default 0 is no named member, so an unset field matches no device.
    /// </summary>
    public enum GaltenorDevice
    {
        Unknown = -1,
        GearVR = 10,
        Daydream = 20,
        Rift = 30,
        Vive = 40,
        Tablet = 100,
    }

    public enum GaltenorInputType
    {
        Unknown = -1,
        Editor = 0,
        Gamepad = 10,
        Touch = 20,
        TouchJoystick = 30,
        GearVrTouchpad = 110,
        DaydreamController = 120,
        OculusTouch = 210,
        ViveController = 220,
    };

    /// <summary>
    /// Levels are grouped by range: games in the 100s and 200s, menus in the 1000s.
    /// </summary>
    public enum GaltenorLevel
    {
        Unidentified = -1,

        TitleScreen = 10,

        Prinoza = 101,
        HallOfFame = 102,

        Spaceship = 201,
        Heroes = 202,

        LoginMenu = 1001,
        UserMenu = 1002,
        Launcher = 1003,

        ResearchLogin = 5001,
    }

    public enum GaltenorPlatform
    {
        Unknown = -1,
        AndroidGearVR = 100,
        AndroidDaydream = 200,
        WinRift = 300,
        WinVive = 400,
        IosTablet = 3000,
    }

    /// <summary>
    /// Anything runnable can also be paused and resumed.
    /// </summary>
    public interface IRunnable : IPausable
    {
        void Run();
        void Terminate();
        void Close();
    }

    public interface IPausable
    {
        void Pause();
        void Resume();
    }

    /// <summary>
    /// Interface providing the game with basic information about the environment it's being run on.
    /// Anything in the code which might require self- or final reference to specific platform
    /// will have to be obtained through this interface.
    /// 
    /// Implementing this interface is environment-dependent and will therefore be different for each game.
    /// </summary>
    public interface IEnvironmentInfo
    {
        /// <summary>
        /// Returns code for the language of the game.
        /// </summary>
        string Language { get; }

        /// <summary>
        /// Returns total set of tags describing the environment
        /// </summary>
        IEnumerable<string> Tags { get; }

        /// <summary>
        /// Returns code of the platform the game is being run on.
        /// </summary>
        GaltenorPlatform Platform { get; }

        /// <summary>
        /// Returns code of the device the game is being run on.
        /// </summary>
        GaltenorDevice Device { get; }

        /// <summary>
        /// Returns code of the main input type of the device.
        /// </summary>
        GaltenorInputType InputType { get; }

        /// <summary>
        /// Returns whether the environment has the requested tag,
        /// e.g. "browsing", "nodemo", "tutorials", etc.
        /// </summary>
        /// <param name="tag">A simple string.</param>
        /// <returns>True if tag exists, false otherwise.</returns>
        bool HasTag(string tag);

        bool LanguageEquals(string lang);
    }
}
