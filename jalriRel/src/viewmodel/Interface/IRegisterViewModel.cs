/*
 * Contract for registration: two settable text fields and an awaitable register action.
 */
using System;
using System.Threading.Tasks;

namespace jalriRel.Viewmodel.Interface
{
    public interface IRegisterViewModel
    {
        String AccountName { get; set; }
        String Email { get; set; }
        Task RegisterAsync();
    }
}
