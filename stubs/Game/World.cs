// Stand-in for the host game's world services (Sons.Environment, TheForest, Sons.Input): the clock, the debug
// console's weather and the input states.
using System.Collections.Generic;
using TheForest.Utils;
using UnityEngine;

namespace Sons.Environment
{
    public struct GameTime
    {
        public int Days;
        public int Hours;
        public int Minutes;
        public int Seconds;
    }

    // The clock runs with scaled time: one game minute per second, so one game hour per 60 s.
    public static class TimeOfDayHolder
    {
        // Game minutes since day 0 00:00 at the moment _setAt (Time.time).
        private static double _minutes = 10 * 60;
        private static float _setAt;

        private static double Now()
        {
            if (Time.time < _setAt) _setAt = Time.time;
            return _minutes + (Time.time - _setAt);
        }

        public static GameTime GetTimeOfDay()
        {
            long total = (long)System.Math.Floor(Now() * 60.0); // seconds
            return new GameTime
            {
                Days = (int)(total / 86400),
                Hours = (int)(total / 3600 % 24),
                Minutes = (int)(total / 60 % 60),
                Seconds = (int)(total % 60),
            };
        }

        // Sets the clock; day -1 keeps the current day. E.g. SetDirect(-1, 13, 45, 0, 0, …) on day 2 gives day 2 13:45.
        public static void SetDirect(int day, int hours, int minutes, int seconds, int milliseconds, bool a, float b, object c, bool d)
        {
            if (day < 0) day = GetTimeOfDay().Days;
            _minutes = day * 1440.0 + hours * 60 + minutes + seconds / 60.0 + milliseconds / 60000.0;
            _setAt = Time.time;
        }
    }
}

namespace TheForest
{
    public class DebugConsole
    {
        public static DebugConsole Instance = new DebugConsole();

        // The weather the last _forcerain set.
        public static string Weather = "Sunny";

        private static readonly Dictionary<string, string> Codes = new()
        {
            ["sunny"] = "Sunny", ["cloud"] = "Cloudy", ["light"] = "Light rain", ["medium"] = "Medium rain", ["heavy"] = "Heavy rain",
        };

        // "sunny", "cloud", "light", "medium" or "heavy"; an unknown code changes nothing.
        public void _forcerain(string code)
        {
            if (code != null && Codes.TryGetValue(code.Trim().ToLowerInvariant(), out var w)) Weather = w;
        }
    }
}

namespace Sons.Input
{
    public static class InputSystem
    {
        private static readonly Dictionary<InputState, bool> States = new();

        public static void SetState(InputState state, bool on) { States[state] = on; }

        // Stand-in: the state last set (false when never set), for the state print and tests.
        public static bool GetState(InputState state) => States.TryGetValue(state, out var on) && on;
    }
}
