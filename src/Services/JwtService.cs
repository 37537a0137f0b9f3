using Google.Apis.Auth;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

namespace TalneLin.APIs.Services
{
    public class JwtService
    {
        readonly string _secret;
        readonly string _expDate;

        /// <summary>
        /// Both settings are read once here. A missing value only surfaces when a token is
        /// generated.
        /// </summary>
        public JwtService(IConfiguration config)
        {
            _secret = config.GetSection("JwtConfig").GetSection("secret").Value; //Get the signing secret from the JwtConfig section of the configuration.
            _expDate = config.GetSection("JwtConfig").GetSection("expirationInMinutes").Value; //also contains expirationInMinutes
        }

        //Function used to create Token by jwt encoding of the configured user settings plus private payload information. 
        //This is the entire purpose of JWTService. 
        //It does NOT verify the id account token with credentials
        public string GenerateSecurityToken(string email, string dataJson) //Private payload is (email, dataJson).
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            // Encoding.ASCII turns every non-ASCII character into '?', so secrets that differ only
            // in such characters produce the same key.
            var key = Encoding.ASCII.GetBytes(_secret);
            // The claims are signed, not encrypted: anyone holding the token can read email and
            // dataJson. Expiry is issue time plus expirationInMinutes, parsed as a double in the
            // current culture, so 90 gives a token valid for 90 minutes.
            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[] //Main Subject: private payload to encode within the token
                    {
                        new Claim(ClaimTypes.Email, email),
                        new Claim("dataJson", dataJson)
                    }), //Main Subject
                Expires = DateTime.UtcNow.AddMinutes(double.Parse(_expDate)),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key),SecurityAlgorithms.HmacSha256Signature)
                //Signs the token with HMAC-SHA256 using the configured secret.
            };
            var token = tokenHandler.CreateToken(tokenDescriptor);
            return tokenHandler.WriteToken(token); //Serializes the token to its compact string form.
        }
    }
}
