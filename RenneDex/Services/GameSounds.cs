/*
 * Names fourteen sounds as enum members, numbered implicitly from zero in the order they are
 * listed.
 */
using RenneDex.BranelinShared;

namespace RenneDex.Services
{
    public enum GameSounds
    {
        Correct,
        Wrong,
        Ping,
        Tick,
        SingleTick,
        Ding,
        Simon1,
        Simon2,
        Simon3,
        Simon4,
        Stop,
        CardFlip,
        Pop,
        Address,
    }
}
