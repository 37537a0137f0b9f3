/*
 * Registers JWT bearer as the default authentication scheme and checks only each token's signature
 * against a symmetric key read from configuration. The issuer and audience are not checked.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using System.Text;

namespace TalneLin.APIs.Middleware
{
    public static class TokenAuthentication
    {
        /// <summary>
        /// JWT bearer authentication that accepts the tokens JwtService signs with JwtConfig:secret.
        /// </summary>
        public static IServiceCollection AddTokenAuthentication(this IServiceCollection services, IConfiguration config)
        {
            // Encoding.ASCII turns every non-ASCII character of the secret into '?'. If
            // JwtConfig:secret is missing, Value is null and GetBytes throws during service
            // registration.
            var key = Encoding.ASCII.GetBytes(config.GetSection("JwtConfig").GetSection("secret").Value);
            services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
                .AddJwtBearer(options =>
                {
                    options.TokenValidationParameters = new TokenValidationParameters
                    {
                        ValidateIssuerSigningKey = true,
                        IssuerSigningKey = new SymmetricSecurityKey(key),
                        ValidateIssuer = false,
                        ValidateAudience = false
                    };
                });
            // Returning the collection lets registrations be chained.
            return services;
        }
    }
}
