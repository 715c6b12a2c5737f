/*
 * Declares customer calls generic in customer type T: fetch by id, upload one TagResponse
 * reporting a bool, and Cognito sign-in.
 */
using GARLEREX.HuntTag.Models;
using GARLEREX.Shared.HuntTagApp.RequestResponse;
using System.Threading.Tasks;

namespace GARLEREX.HuntTag.Services;

public interface ICustomerService<T>
{
    Task<T> GetCustomerAsync(int id);
    Task<bool> UploadTagResponse(TagResponse tagResponse);
    Task<CustomerAuthenticationResponse> AuthenticateCognitoUser(
       CognitoAuthenticationRequest cognitoAuthenticationRequest);
}
