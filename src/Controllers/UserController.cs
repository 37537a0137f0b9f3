/*
 * Serves user account and invitation endpoints, handing persistence to IEZCalDataProvider, mail to
 * IEmailSender and live notices to the SignalR NotificationHub. Register and login validate input
 * and answer with plain status text or a UserResponse, while get-users and delete-user pass
 * straight through to the data provider. send-email stores an organiser entry of Type "server" for
 * a MeshcalId, signs a token over the invitees and data, mails it and broadcasts the invitee list.
 * The two meshcal-client actions store a "client" entry under the same MeshcalId and mail HTML
 * with thirty-minute slot links, reading the title from the server entry. meshcal-client-free
 * mails the organiser address on that server entry, so send-email must already have run for the
 * same MeshcalId.
 */
using Microsoft.AspNetCore.Mvc;
using TalneLin.Models;
using TalneLin.APIs.DataProvider;
using System.Threading.Tasks;
using TalneLin.APIs.Hubs;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using TalneLin.APIs.Services;
using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Extensions.Configuration;

namespace TalneLin.APIs.Controllers
{    
    [Route("api/[controller]")]
    [ApiController]
    public class UserController : ControllerBase
    {
        #region private variables

        /// <summary>
        /// Used only by send-email, to push the invitee list to every connected client.
        /// </summary>
        private readonly IHubContext<NotificationHub> _hubContext;
        private readonly IEZCalDataProvider _talneLinDataProvider;
        private readonly IEmailSender _emailSender;
        /// <summary>
        /// Passed to JwtService in send-email so it can sign invitation tokens.
        /// </summary>
        private IConfiguration _config;

        #endregion

        #region public  variables

        public UserController(IEZCalDataProvider dataProvider, IHubContext<NotificationHub> hubContext, IEmailSender emailSender, IConfiguration config)
        {
            _talneLinDataProvider = dataProvider;
            _emailSender = emailSender;
            _config = config;
            _hubContext = hubContext;
        }

        #endregion

        [HttpGet("status")]
        public async Task<ActionResult> CheckStatus()
        {
            // Task.Run only wraps a constant, so this endpoint simply shows that the app is
            // answering requests.
            var status = await Task.Run(() =>
            {
                return "Running";
            });

            return Ok(status);
        }

        /// --------------- Authentication

        /// <summary>
        /// Creates a user
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        [HttpPost("register")]
        public async Task<IActionResult> Register(UserRequest user)
        {
            // The whole check-then-insert runs on a pool thread. The result is always one of three
            // plain strings, sent with HTTP 200.
            var status = await Task.Run(() =>
            {
                if (string.IsNullOrEmpty(user.Email))
                {
                    return "Email is null.";
                }
                // EmailExist runs before Register hashes the password and saves the row, so a
                // duplicate email never reaches the insert.
                if (_talneLinDataProvider.EmailExist(user.Email))
                {
                    return "Email already exists.";
                }
                // The saved User returned here is discarded; the caller sees only "Success".
                _talneLinDataProvider.Register(user);

                return "Success";
            });
            return Ok(status);
        }

        /// <summary>
        /// Verify user details
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        [HttpPost("login")]
        public async Task<IActionResult> Login(UserRequest user)
        {
            // An unknown email, a disabled account and a wrong password all produce the same "User
            // not exist" reply. On success no token or user data is returned, only the flag and
            // message.
            var loginStatus = await Task.Run(() =>
            {
                // 1. Login user 
                var exUser = _talneLinDataProvider.Login(user);

                // 2. Return if login success
                if (exUser != null)
                {
                    var enterUser = new UserResponse
                    {
                        IsSuccess = true,
                        Message = "Success"
                    };
                    return enterUser;
                }

                var userNotExist = new UserResponse
                {
                    IsSuccess = false,
                    Message = "User not exist"
                };
                return userNotExist;
            });

            return Ok(loginStatus);
        }


        [HttpPost("get-users")]
        public IActionResult GetUsers(UserRequest user)
        {            
            // The result is every enabled user except the caller, or null when the given email is
            // not registered.
            var ret =_talneLinDataProvider.GetUserList(user.Email);            
            return Ok(ret);
        }

        [HttpPost("delete-user")]
        public IActionResult DeleteUser(UserData usr)
        {
            // This is a soft delete: the row stays and only Enable is cleared. The result is true
            // only when the UserId was found.
            var ret = _talneLinDataProvider.DeleteUser(usr.UserId);
            return Ok(ret);
        }


        [HttpPost("send-email")]
        public async Task<IActionResult> SendEmail(MeshcalEmailRequest model)
        {
            try
            {
                // Type "server" marks this as the organiser entry that the client actions later
                // look up by MeshcalId. Its SubjectTitle is the title those actions reuse.
                var meshcal = new MeshcalManagement
                {
                    MeshcalId = model.MeshcalId,
                    UserName = model.InviterName,
                    Email = model.InviterEmail,
                    Data = model.Data,
                    Deleted = false,
                    CreateOd = DateTimeOffset.UtcNow,
                    Type = "server",
                    SubjectTitle = model.SubjectTitle
                };
                // Add server
                var ret = _talneLinDataProvider.AddMeshcalManagement(meshcal);

                // The entry is saved before any mail is sent, so a later failure leaves the stored
                // row in place.
                if (ret is null) return Ok("Failed");
                // Share result   
                var toEmail = model.InviteeMails;
                var data = model.Data;
                if (data == null)
                {
                    data = "test data";
                }
                // The whole semicolon-separated invitee string, not each address separately, is
                // passed to the token generator together with the data.
                var jwtService = new JwtService(_config);
                var tokenString = jwtService.GenerateSecurityToken(toEmail, data);
                // Body must contain the literal text tokenString, and every occurrence is replaced
                // with the signed token. A null Body throws and ends in the NotFound branch.
                var body = model.Body.Replace("tokenString", tokenString);
                var emailList = new List<string>();
                // Split keeps empty parts, so "a@x;b@x;" yields three entries, the last one empty.
                string[] result = model.InviteeMails.Split(";");

                foreach (var str in result)
                {
                    emailList.Add(str);
                }
                // One message goes to all addresses in the list. If sending fails, the broadcast
                // below is skipped and the error is logged.
                await _emailSender.SendEmailAsync(new Message(emailList, model.SubjectTitle, body));
                var response = new MeshcalClientRespone();
                response.MeshcalId = model.MeshcalId;
                response.ListEmail = emailList;
                var mshResult = JsonConvert.SerializeObject(response);
                // The broadcast reaches every connected hub client, not only the invitees, as JSON
                // carrying MeshcalId and ListEmail.
                await this._hubContext.Clients.All.SendAsync("notification", mshResult);
                return Ok(emailList);
            }
            catch (Exception ex)
            {
                // Every failure is logged by its message only and returned as 404 with that
                // message.
                _emailSender.WriteLogs(ex.Message);
                return NotFound(ex.Message);
            }
        }

        [HttpPost("meshcal-client")]
        public async Task<IActionResult> MeshcalClient(MeshcalClientRequest model)
        {
            try
            {
                string subjectTitle = "Meshcal Schedule";

                // Get subject title by meshcalId
                var subjectTitleDB = _talneLinDataProvider.GetSubjectTitleById(model.MeshcalId);
                // The provider returns an empty string when no server entry exists for this
                // MeshcalId, so the default title is used.
                if (string.IsNullOrEmpty(subjectTitleDB))
                {
                    subjectTitleDB = subjectTitle;
                }

                var meshcal = new MeshcalManagement
                {
                    MeshcalId = model.MeshcalId,
                    UserName = model.UserName,
                    Email = model.Email,
                    Data = model.Data,
                    Deleted = false,
                    CreateOd = DateTimeOffset.UtcNow,
                    Type = "client"
                };
                // Add client
                var ret = _talneLinDataProvider.AddMeshcalManagement(meshcal);

                if (ret is null) return Ok("Failed");

                string fromEmail = string.Empty;
                if (!string.IsNullOrEmpty(model.SchedulerEmail))
                {
                    fromEmail = model.SchedulerEmail.Split("@")[0];
                }

                var html = string.Format("<div><p>Hello {0},</p><p>Congratulations, please choose from the following Secured Meshcal Meeting availabilities</p>", WebUtility.HtmlEncode(fromEmail));
                var content = string.Empty;

                // ScheduleFrees holds start times as text, each parsed with the server's current
                // culture. A value that cannot be parsed, or a null list, throws and ends in the
                // NotFound branch.
                foreach (var schedule in model.ScheduleFrees)
                {
                    DateTime sD = DateTime.Parse(schedule);
                    // Every slot lasts exactly 30 minutes: a start of 9:45 gives an end of 10:15,
                    // shown as "9:45 - 10:15" because minutes are zero-padded and hours are not.
                    DateTime eD = sD.AddMinutes(30);
                    // The "s" format gives sortable yyyy-MM-ddTHH:mm:ss text with no offset, which
                    // is what the compose link receives as startdt and enddt.
                    string sT = sD.ToString("s");
                    string eT = eD.ToString("s");

                    // The link opens a new calendar event for this slot with the stored subject
                    // and the scheduler as recipient. Both values are URL-encoded.
                    var linkUrl = $"https://outlook.office.com/calendar/0/deeplink/compose?enddt={eT}&startdt={sT}&subject={WebUtility.UrlEncode(subjectTitleDB)}&to={WebUtility.UrlEncode(model.SchedulerEmail)}";
                    var linkStr  = $"<a href='{linkUrl}'" +
                                    "style='display: inline-block;padding: 0.46em 1.6em;color: #000000;text-align: left;border: 0.1em solid #000000;margin: 0 0.2em 0.2em 0;text-decoration: none'>" +
                                    $" <span>{sD.ToString("yyyy-MM-dd")}</span><br>" +
                                    $" <span>{sD.Hour}:{sD.Minute.ToString("00")} - {eD.Hour}:{eD.Minute.ToString("00")}</span><br>" +
                                    " <span>Available: Everyone</span>" +
                                    "</a>";
                    content = content + linkStr;
                }
                // The footer names a fixed time zone regardless of the slot times parsed above.
                var footer = "<p>Thank you for using <strong>scheduler.example</strong>. Your calendar is protected</p><p>SE Asia Standard Time </p></div>";
                var body = html + content + footer;

                var toList = new List<string>();
                // The mail goes only to the scheduler address taken from the request.
                toList.Add(model.SchedulerEmail);
                var emailMessage = new Message(toList, subjectTitleDB, body);
                await _emailSender.SendEmailAsync(emailMessage);

                return Ok("Success");
            }
            catch (Exception ex)
            {
                _emailSender.WriteLogs(ex.Message);
                return NotFound(ex.Message);
            }
        }

        [HttpPost("meshcal-client-free")]
        public async Task<IActionResult> MeshcalClientFree(MeshcalClientRequest model)
        {
            try
            {
                string subjectTitle = "Meshcal Schedule";
                // Unlike meshcal-client, this loads the whole server entry, so both its subject
                // and its organiser email can be used.
                var meshcalDB = _talneLinDataProvider.GetMeshcalManagement(model.MeshcalId);
                if (meshcalDB != null)
                {
                    // Only the entry's presence is checked, so a stored null SubjectTitle replaces
                    // the default.
                    subjectTitle = meshcalDB.SubjectTitle;
                }

                var meshcal = new MeshcalManagement
                {
                    MeshcalId = model.MeshcalId,
                    UserName = model.UserName,
                    Email = model.Email,
                    Data = model.Data,
                    Deleted = false,
                    CreateOd = DateTimeOffset.UtcNow,
                    Type = "client"
                };
                // Add client
                var ret = _talneLinDataProvider.AddMeshcalManagement(meshcal);

                if (ret is null) return Ok("Failed");

                string fromEmail = string.Empty;
                if (!string.IsNullOrEmpty(model.SchedulerEmail))
                {
                    fromEmail = model.SchedulerEmail.Split("@")[0];
                }

                var html = string.Format("<div><p>Hello {0},</p><p>Congratulations, please choose from the following Secured Meshcal Meeting availabilities</p>", WebUtility.HtmlEncode(fromEmail));
                var content = string.Empty;

                foreach (var schedule in model.ScheduleFrees)
                {
                    DateTime sD = DateTime.Parse(schedule);
                    DateTime eD = sD.AddMinutes(30);
                    string sT = sD.ToString("s");
                    string eT = eD.ToString("s");

                    // Here the link addresses model.Email, the client, whereas meshcal-client
                    // addresses the scheduler.
                    var linkUrl = $"https://outlook.office.com/calendar/0/deeplink/compose?enddt={eT}&startdt={sT}&subject={WebUtility.UrlEncode(subjectTitle)}&to={WebUtility.UrlEncode(model.Email)}";
                    var linkStr  = $"<a href='{linkUrl}'" +
                                    "style='display: inline-block;padding: 0.46em 1.6em;color: #000000;text-align: left;border: 0.1em solid #000000;margin: 0 0.2em 0.2em 0;text-decoration: none'>" +
                                    $" <span>{sD.ToString("yyyy-MM-dd")}</span><br>" +
                                    $" <span>{sD.Hour}:{sD.Minute.ToString("00")} - {eD.Hour}:{eD.Minute.ToString("00")}</span><br>" +
                                    " <span>Available: Everyone</span>" +
                                    "</a>";
                    content = content + linkStr;
                }
                var footer = "<p>Thank you for using <strong>scheduler.example</strong>. Your calendar is protected</p><p>SE Asia Standard Time </p></div>";
                var body = html + content + footer;

                var toList = new List<string>();
                // The mail goes to the organiser recorded on the server entry. When no entry was
                // found, meshcalDB is null, so this line throws into the NotFound branch.
                toList.Add(meshcalDB.Email);
                var emailMessage = new Message(toList, subjectTitle, body);
                await _emailSender.SendEmailAsync(emailMessage);

                return Ok("Success");
            }
            catch (Exception ex)
            {
                // Errors are logged by message and returned as 404, the same as in the other mail
                // actions.
                _emailSender.WriteLogs(ex.Message);
                return NotFound(ex.Message);
            }
        }

    }
}
