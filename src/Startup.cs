using TalneLin.APIs.Configurations;
using TalneLin.APIs.DataProvider;
using TalneLin.APIs.Hubs;
using TalneLin.APIs.Middleware;
using TalneLin.APIs.Services;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace TalneLin.APIs
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers();

            services.Configure<SmtpConfig>(Configuration.GetSection("SmtpConfig"));
            string connString = Configuration.GetConnectionString("DBConnection");
            // Scoped, so each request gets one context, and the transient data provider resolved
            // in that request shares it.
            // "DBProvider": "Sqlite" puts the data in a SQLite file where no SQL Server can be had.
            services.AddDbContext<TalneLinDbContext>(options => { if (Configuration["DBProvider"] == "Sqlite") options.UseSqlite(connString); else options.UseSqlServer(connString); }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);
            
            services.AddCors(options =>
            {
                // Credentials are allowed, and the CORS rules forbid that together with a wildcard
                // origin, so every front-end origin must be listed explicitly.
                options.AddPolicy("CorsPolicy",
                    builder => builder.AllowAnyMethod().AllowAnyHeader().AllowCredentials()
                    .WithOrigins(new string[] { 
                        "http://localhost:4200", 
                        "http://calendar-app.example",
                        "https://calendar-app.example"
                    }));
            });

            services.AddSignalR(); //This Service is required for SignalR
            // Singleton, so SmtpConfig is captured once when it is first resolved and later
            // configuration changes are not picked up.
            services.AddSingleton<IEmailSender, EmailSender>(); //custom class to extend user function
            services.AddTokenAuthentication(Configuration); //authentication method
            services.AddTransient<IEZCalDataProvider, TalneLinDataProvider>();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, TalneLinDbContext dbContext)
        {
            dbContext.Database.EnsureCreated();

            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            app.UseHttpsRedirection();

            app.UseRouting();

            // Must stay between UseRouting and UseEndpoints so the policy applies to both the
            // controllers and the hub.
            app.UseCors("CorsPolicy");

            app.UseAuthentication();

            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapHub<NotificationHub>("/notificationhub");
                endpoints.MapControllers();
            });
        }
    }
}
