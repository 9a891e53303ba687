// Stand-in: Android.Security.Keystore. BiometricsProvider imports the namespace and calls nothing of it;
// the type keeps the namespace present.
namespace Android.Security.Keystore;

public static class KeyProperties
{
}
