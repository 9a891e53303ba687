/*
 * Platform contract that performs a biometric request and reports its status.
 */
namespace App.Core.Features.Biometrics.Interfaces;

public interface IBiometricsProvider
{
    Task<BiometricsStatus> RequestAsync();
}
