/*
 * Outcomes a biometric request can report: canceled, unsupported or success.
 */
namespace App.Core.Features.Biometrics;

public enum BiometricsStatus
{
    Canceled,
    Unsupported,
    Success
}
