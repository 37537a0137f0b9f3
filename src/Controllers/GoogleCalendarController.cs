/*
 * Exposes two POST endpoints that pass a GoogleCalendar request body to static
 * GoogleCalendarHelper methods. get-calendar returns the helper's result unchanged, while
 * google-authen reduces the helper's result to a success-or-failure Response.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3.Data;
using TalneLin.APIs.Helper;
using TalneLin.Models;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace TalneLin.APIs.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GoogleCalendarController : Controller
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public GoogleCalendarController()
        {
        }

        #endregion

        [HttpPost("get-calendar")]
        public async Task<IActionResult> CreateGoogleCalendar([FromBody] GoogleCalendar request)
        {
            // The helper is static, so this controller keeps no state between requests.
            var rt = await GoogleCalendarHelper.CreateGoogleCalendar(request);

            return Ok(rt);
        }


        [HttpPost("google-authen")]
        public async Task<IActionResult> GoogleAuthenticate([FromBody] GoogleCalendar request)
        {
            var rt = await GoogleCalendarHelper.GoogleAuthen(request);
            // Success depends only on whether the helper returned a non-null value. Both outcomes
            // are sent as HTTP 200, so callers must read IsSuccess rather than the status code.
            if (rt != null)
            {
                var response = new Response()
                {
                    IsSuccess = true,
                    Message = "Successful"
                };
                return Ok(response);
            }
            var response1 = new Response()
            {
                IsSuccess = false,
                Message = "Failed"
            };

            return Ok(response1);
        }

    }
}
