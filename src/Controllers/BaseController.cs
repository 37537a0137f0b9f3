/*
 * Base MVC controller that keeps an injected ITokenAcquisition so derived controllers can request
 * tokens through it.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Identity.Web;

namespace TalneLin.APIs.Controllers
{
    public class BaseController : Controller
    {
        protected readonly ITokenAcquisition _tokenAcquisition;
        public BaseController(ITokenAcquisition tokenAcquisition)
        {
            _tokenAcquisition = tokenAcquisition;
        }
    }
}
