/*
 * Platform source for the product name, package version and OS version strings.
 */
namespace App.Core.Utilities.Versioning.Interfaces;

public interface IVersionProvider
{
    string GetProductName();

    string GetPackageVersion();

    string GetOsVersion();
}
