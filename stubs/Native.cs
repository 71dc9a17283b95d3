// Stand-in for ScriptHookVDotNet v3 and the game (Grand Theft Auto V), which can't be had here:
// only the members that the script, the example and the tests call.
using System;

namespace GTA.Native
{
    /// <summary>
    /// Each member's value is its place in the list (0, 1, 2 and on), unlike ScriptHookVDotNet,
    /// where each value is that native's hash.
    /// </summary>
    public enum Hash : ulong
    {
        ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME,
        BEGIN_TEXT_COMMAND_THEFEED_POST,
        CONTROL_LANDING_GEAR,
        END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT,
        END_TEXT_COMMAND_THEFEED_POST_TICKER,
        GET_GROUND_Z_FOR_3D_COORD,
        GET_HEADING_FROM_VECTOR_2D,
        HAS_NAMED_PTFX_ASSET_LOADED,
        HAS_STREAMED_TEXTURE_DICT_LOADED,
        REMOVE_PARTICLE_FX,
        REQUEST_NAMED_PTFX_ASSET,
        REQUEST_STREAMED_TEXTURE_DICT,
        SET_ENTITY_MAX_SPEED,
        SET_FACIAL_IDLE_ANIM_OVERRIDE,
        SET_PED_TO_RAGDOLL,
        SET_STREAMED_TEXTURE_DICT_AS_NO_LONGER_NEEDED,
        SET_VEHICLE_ENGINE_ON,
        SET_VEHICLE_FLIGHT_NOZZLE_POSITION,
        SHOOT_SINGLE_BULLET_BETWEEN_COORDS,
        START_PARTICLE_FX_LOOPED_ON_ENTITY,
        TASK_PLANE_LAND,
        TASK_VEHICLE_TEMP_ACTION,
        USE_PARTICLE_FX_ASSET
    }

    public sealed class InputArgument
    {
        private InputArgument(object value) => Value = value;

        internal object Value { get; }

        public static implicit operator InputArgument(bool value) => new InputArgument(value);
        public static implicit operator InputArgument(int value) => new InputArgument(value);
        public static implicit operator InputArgument(float value) => new InputArgument(value);
        public static implicit operator InputArgument(string value) => new InputArgument(value);
        public static implicit operator InputArgument(Entity value) => new InputArgument(value);
        public static implicit operator InputArgument(OutputArgument value) => new InputArgument(value);
    }

    public sealed class OutputArgument
    {
        internal object Value { get; set; }

        public T GetResult<T>() => Value is T result ? result : default;
    }

    public static class Function
    {
        private static int lastEffect;

        public static void Call(Hash hash, params InputArgument[] arguments) => Call<object>(hash, arguments);

        /// <summary>Records the call; the natives whose results the script reads work on the stand-in's state.</summary>
        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            // Only the natives in the switch read or change state or give a result; any other
            // native is just logged and returns default, where the game would run it.
            object[] args = Array.ConvertAll(arguments, argument => argument.Value);
            Host.Record("call", hash.ToString(), args);
            object result = null;
            switch (hash)
            {
                case Hash.GET_GROUND_Z_FOR_3D_COORD:
                    // The ground is flat: a probe from at or above it finds it.
                    bool found = (float)args[2] >= Host.Ground;
                    if (found) ((OutputArgument)args[3]).Value = Host.Ground;
                    result = found;
                    break;
                case Hash.REQUEST_NAMED_PTFX_ASSET:
                    Host.Loaded.Add(Game.GenerateHash((string)args[0]));
                    break;
                case Hash.HAS_NAMED_PTFX_ASSET_LOADED:
                    result = Host.Loaded.Contains(Game.GenerateHash((string)args[0]));
                    break;
                case Hash.START_PARTICLE_FX_LOOPED_ON_ENTITY:
                    Host.Effects.Add(++lastEffect);
                    result = lastEffect;
                    break;
                case Hash.REMOVE_PARTICLE_FX:
                    Host.Effects.Remove((int)args[0]);
                    break;
                case Hash.GET_HEADING_FROM_VECTOR_2D:
                    double degrees = System.Math.Atan2(-(float)args[0], (float)args[1]) * 180.0 / System.Math.PI;
                    result = (float)((degrees + 360.0) % 360.0);
                    break;
            }
            return result is T value ? value : default;
        }
    }
}
