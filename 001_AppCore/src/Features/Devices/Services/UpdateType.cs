/*
 * Three update kinds: normal, forced and signal.
 */
namespace App.Core.Features.Devices.Services;

public enum UpdateType
{
    Normal,

    Forced,

    Signal
}
