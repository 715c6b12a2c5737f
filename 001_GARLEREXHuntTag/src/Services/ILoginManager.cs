/*
 * Declares login by username and password, passing in and returning an
 * AuthenticationResponseViewModel.
 */
using GARLEREX.HuntTag.ViewModels;
using System.Threading.Tasks;

namespace GARLEREX.HuntTag.Services;

public interface ILoginManager
{
    Task<AuthenticationResponseViewModel> LoginAsync(string username, string password, AuthenticationResponseViewModel authenticationResponseViewModel);
}
