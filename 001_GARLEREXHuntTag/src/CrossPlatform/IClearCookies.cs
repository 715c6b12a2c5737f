/*
 * Declares one void, parameterless method whose contract is clearing all cookies.
 */
namespace GARLEREX.HuntTag.CrossPlatform;

public interface IClearCookies
{
   void ClearAllCookies();
}
