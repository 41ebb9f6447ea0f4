/*
 * Static hub that passes race and HUD values between components. A publisher calls a Raise method,
 * and every current subscriber of the matching event receives the value. The null-conditional
 * Invoke makes raising with no subscribers do nothing. Because the events are static, each
 * subscriber stays referenced until it unsubscribes, as GameManager does in OnDestroy.
 */
using System;

public static class GameEvents
{
    public static event Action<int> OnGravitasChanged;
    public static event Action<float> OnSpeedChanged;
    public static event Action<float> OnEnergyChanged;
    public static event Action<int> OnChariotHPChanged;
    public static event Action<float> OnRunTimeChanged;
    public static event Action<bool> OnOffRoadStatusChanged;
    public static event Action<float> OnOffRoadTimerChanged;
    public static event Action<string> OnBoostMessage;
    public static event Action OnRaceEnded;

    public static void RaiseGravitasChanged(int gravitas) => OnGravitasChanged?.Invoke(gravitas);
    public static void RaiseSpeedChanged(float speed) => OnSpeedChanged?.Invoke(speed);
    public static void RaiseEnergyChanged(float energy) => OnEnergyChanged?.Invoke(energy);
    public static void RaiseChariotHPChanged(int hp) => OnChariotHPChanged?.Invoke(hp);
    public static void RaiseRunTimeChanged(float time) => OnRunTimeChanged?.Invoke(time);
    public static void RaiseOffRoadStatusChanged(bool isOffRoad) => OnOffRoadStatusChanged?.Invoke(isOffRoad);
    public static void RaiseOffRoadTimerChanged(float remainingTime) => OnOffRoadTimerChanged?.Invoke(remainingTime);
    public static void RaiseBoostMessage(string message) => OnBoostMessage?.Invoke(message);
    public static void RaiseRaceEnded() => OnRaceEnded?.Invoke();
}
